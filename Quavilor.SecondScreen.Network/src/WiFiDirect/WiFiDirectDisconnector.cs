/*
 * Unpairs the Wi-Fi Direct device interfaces that a device watcher reports within half a second.
 * DisconnectWiFiDirect starts the watcher, waits WatchingTime and then stops it. Each Added event
 * starts UnpairAsync through an async void handler, so unpairing may still be running after the
 * method returns.
 */
using Quavilor.SecondScreen.Diagnostics;
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.WiFiDirect;

namespace Quavilor.SecondScreen.Network.WiFiDirect
{
    public sealed class WiFiDirectDisconnector
    {
        public static WiFiDirectDisconnector Create()
        {
            return new WiFiDirectDisconnector();
        }

        readonly TimeSpan WatchingTime = TimeSpan.FromSeconds(0.5);

        private WiFiDirectDisconnector()
        {
        }

        public async Task DisconnectWiFiDirect()
        {
            Log.Write("(+)");
            try
            {
                string selector = WiFiDirectDevice.GetDeviceSelector(WiFiDirectDeviceSelectorType.DeviceInterface);
                var watcher = DeviceInformation.CreateWatcher(selector);
                // The handler is attached before Start so that devices enumerated at once are not
                // missed.
                watcher.Added += WifiDirectWatcher_Added;

                watcher.Start();
                await Task.Delay(this.WatchingTime);
                watcher.Stop();
                watcher = null;
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        private async void WifiDirectWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            Log.Write("(+) Id = " + args.Id);
            try
            {
                Log.Write("Start unpairing...");
                // Failures are caught and logged here because no caller awaits this async void
                // handler.
                await args.Pairing.UnpairAsync();
                Log.Write("Unpairing is done.");
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }
    }
}
