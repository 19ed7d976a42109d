/*
 * Checks the hotspot, Wi-Fi Direct and Wi-Fi radio calls against the machine's shared state:
 * turning the hotspot off, unpairing every paired device, and raising one radio-change event
 * although two notifications arrive. The radio test holds its handler open while deregistering
 * starts and a garbage collection runs.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Network.WiFi;
using Quavilor.SecondScreen.Network.WiFiDirect;
using Windows.Devices.Enumeration;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;
using Xunit;

namespace Quavilor.SecondScreen.Tests
{
    public class NetworkTests
    {
        [Fact]
        public async Task MobileHotspot_IsOnUntilTurnedOff()
        {
            // The profile is null with no network connection, and CreateFromConnectionProfile
            // throws on null, so this test needs a connection.
            var manager = NetworkOperatorTetheringManager.CreateFromConnectionProfile(NetworkInformation.GetInternetConnectionProfile());
            await manager.StartTetheringAsync();
            Assert.True(MobileHotsot.IsMobileHotspotOn());

            MobileHotsot.TurnOffMobileHotspot();
            // TurnOffMobileHotspot is async void: wait for the hotspot to reach its new state.
            for (int i = 0; i < 100 && manager.TetheringOperationalState != TetheringOperationalState.Off; i++)
                await Task.Delay(50);

            Assert.False(MobileHotsot.IsMobileHotspotOn());
        }

        [Fact]
        public async Task DisconnectWiFiDirect_UnpairsEveryPairedDevice()
        {
            DeviceInformation[] devices = { await DeviceInformation.CreateFromIdAsync("Phone"), await DeviceInformation.CreateFromIdAsync("Tablet") };
            foreach (DeviceInformation device in devices)
                await device.Pairing.PairAsync();

            await WiFiDirectDisconnector.Create().DisconnectWiFiDirect();

            Assert.All(devices, device => Assert.False(device.Pairing.IsPaired));
        }

        [Fact]
        public void TurnOnWiFi_RaisesRadioStateChangedOnce_ThoughNotifiedTwice()
        {
            // Current is shared, so the handlers are removed in the finally block.
            WiFiInterface wifi = WiFiInterface.Current;
            var changes = new ConcurrentQueue<bool>();
            var stateChecks = new ConcurrentQueue<string>();
            using var changed = new ManualResetEventSlim();
            using var deregistering = new ManualResetEventSlim();
            EventHandler<bool> onChanged = (sender, isWiFiOn) =>
            {
                changes.Enqueue(isWiFiOn);
                changed.Set();
                // The second notification is still to come: let deregistering start and the
                // garbage collector run before it arrives.
                deregistering.Wait(TimeSpan.FromSeconds(5));
                // Sleeping and then collecting and finalizing means any callback not kept alive
                // would be gone when the second notification is delivered.
                Thread.Sleep(100);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            };
            EventHandler<string> onLog = (sender, log) =>
            {
                // Lines naming currentWiFiState are counted as notifications handled; two are
                // expected.
                if (log.Contains("currentWiFiState"))
                    stateChecks.Enqueue(log);
                // Releases the held handler once a DeregisterNotification line is logged.
                if (log.Contains("[DeregisterNotification]"))
                    deregistering.Set();
            };
            wifi.WiFiRadioStateChanged += onChanged;
            Log.LogUpdated += onLog;
            try
            {
                wifi.RegisterNotification();
                // The radio must start off so that TurnOnWiFi is a change.
                Assert.False(wifi.IsWiFiOn());

                wifi.TurnOnWiFi();
                // Waits for the first event; the handler is still blocked at this point.
                Assert.True(changed.Wait(TimeSpan.FromSeconds(5)));
                // Deregistering waits for the notification still in flight, whose callback must
                // stay alive until then.
                wifi.DeregisterNotification();

                // Both notifications were handled, yet only the first changed the state, so one
                // event carrying true was raised.
                Assert.Equal(2, stateChecks.Count);
                Assert.Equal(new[] { true }, changes.ToArray());
                Assert.True(wifi.IsWiFiOn());
            }
            finally
            {
                wifi.WiFiRadioStateChanged -= onChanged;
                Log.LogUpdated -= onLog;
            }
        }
    }
}
