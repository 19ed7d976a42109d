// Stand-in for the Windows Runtime namespaces Windows.Networking.Connectivity and
// Windows.Networking.NetworkOperators, which Linux lacks; only the members that the libraries call,
// and StartTetheringAsync for a test or the example to turn the hotspot on.
using System;
using System.Threading.Tasks;
using Windows.Networking.Connectivity;

namespace Windows.Networking.Connectivity
{
    public sealed class ConnectionProfile
    {
        internal ConnectionProfile()
        {
        }
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// Null when the machine has no connection, as Windows gives.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile()
        {
            return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() ? new ConnectionProfile() : null;
        }
    }
}

namespace Windows.Networking.NetworkOperators
{
    public enum TetheringOperationalState
    {
        Unknown,
        On,
        Off,
        InTransition
    }

    public sealed class NetworkOperatorTetheringManager
    {
        // The machine has one hotspot, so its state is process-wide.
        static volatile TetheringOperationalState state = TetheringOperationalState.Off;

        NetworkOperatorTetheringManager()
        {
        }

        public static NetworkOperatorTetheringManager CreateFromConnectionProfile(ConnectionProfile profile)
        {
            ArgumentNullException.ThrowIfNull(profile);
            return new NetworkOperatorTetheringManager();
        }

        public TetheringOperationalState TetheringOperationalState => state;

        public Task StartTetheringAsync()
        {
            return SetStateAsync(TetheringOperationalState.On);
        }

        public Task StopTetheringAsync()
        {
            return SetStateAsync(TetheringOperationalState.Off);
        }

        static Task SetStateAsync(TetheringOperationalState target)
        {
            state = TetheringOperationalState.InTransition;
            return Task.Run(() => { state = target; });
        }
    }
}
