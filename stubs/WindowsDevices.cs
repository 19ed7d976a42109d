// Stand-in for the Windows Runtime namespaces Windows.Devices.WiFiDirect and
// Windows.Devices.Enumeration, which Linux lacks; only the members that the libraries call, and
// CreateFromIdAsync and PairAsync for a test or the example to pair devices.
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Devices.WiFiDirect
{
    public enum WiFiDirectDeviceSelectorType
    {
        DeviceInterface,
        AssociationEndpoint
    }

    public static class WiFiDirectDevice
    {
        public static string GetDeviceSelector(WiFiDirectDeviceSelectorType type)
        {
            return "WiFiDirect:" + type;
        }
    }
}

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        // The machine's devices by id, so that an id always gives the same device.
        static readonly ConcurrentDictionary<string, DeviceInformation> devices = new ConcurrentDictionary<string, DeviceInformation>();

        DeviceInformation(string id)
        {
            Id = id;
            Pairing = new DeviceInformationPairing();
        }

        public string Id { get; }

        public DeviceInformationPairing Pairing { get; }

        public static Task<DeviceInformation> CreateFromIdAsync(string id)
        {
            return Task.FromResult(devices.GetOrAdd(id, _ => new DeviceInformation(id)));
        }

        /// <summary>
        /// Every device here is a Wi-Fi Direct one, so the selector matches them all.
        /// </summary>
        public static DeviceWatcher CreateWatcher(string selector)
        {
            return new DeviceWatcher();
        }

        internal static DeviceInformation[] PairedDevices()
        {
            return devices.Values.Where(device => device.Pairing.IsPaired).ToArray();
        }
    }

    public sealed class DeviceInformationPairing
    {
        volatile bool isPaired;

        internal DeviceInformationPairing()
        {
        }

        public bool IsPaired => isPaired;

        public Task PairAsync()
        {
            isPaired = true;
            return Task.CompletedTask;
        }

        public Task UnpairAsync()
        {
            isPaired = false;
            return Task.CompletedTask;
        }
    }

    public sealed class DeviceWatcher
    {
        volatile bool stopped;

        internal DeviceWatcher()
        {
        }

        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;

        /// <summary>
        /// Raises Added for each device paired now, on a thread-pool thread as Windows does.
        /// </summary>
        public void Start()
        {
            DeviceInformation[] found = DeviceInformation.PairedDevices();
            stopped = false;
            Task.Run(() =>
            {
                foreach (DeviceInformation device in found)
                {
                    if (stopped)
                        return;
                    Added?.Invoke(this, device);
                }
            });
        }

        public void Stop()
        {
            stopped = true;
        }
    }
}
