/*
 * Turns the hotspot on and pairs two Wi-Fi Direct devices, then calls the logging, hotspot, Wi-Fi
 * radio and Wi-Fi Direct APIs in turn, printing what each reports; Log starts first so its
 * LogUpdated handler echoes each line written.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Quavilor.SecondScreen.Diagnostics;
using Quavilor.SecondScreen.Network.WiFi;
using Quavilor.SecondScreen.Network.WiFiDirect;
using Windows.Devices.Enumeration;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

// The host's part, through the stand-ins in stubs/: the hotspot on, two Wi-Fi Direct devices paired.
var hotspot = NetworkOperatorTetheringManager.CreateFromConnectionProfile(NetworkInformation.GetInternetConnectionProfile());
await hotspot.StartTetheringAsync();
// Each id always yields the same DeviceInformation, so the final printout reads these objects'
// pairing.
DeviceInformation[] devices = { await DeviceInformation.CreateFromIdAsync("WiFiDirect#Phone"), await DeviceInformation.CreateFromIdAsync("WiFiDirect#Tablet") };
foreach (DeviceInformation device in devices)
{
    await device.Pairing.PairAsync();
}

Log.Start("Quavilor.SecondScreen.Example", "Example");
Log.LogUpdated += (sender, log) => Console.WriteLine("LogUpdated: " + log);
Log.Write("Hello");
// Start 1 and length 8 over three bytes: the length is cut to the two bytes left, so FF and 10 are
// written in hex.
Log.WriteBytes(new byte[] { 0x0A, 0xFF, 0x10 }, 1, 8);
// Masks the first two of each four characters, giving **cd**gh.
Console.WriteLine("MaskString(\"abcdefgh\") = " + Log.MaskString("abcdefgh"));

Console.WriteLine("IsMobileHotspotOn() = " + MobileHotsot.IsMobileHotspotOn());
MobileHotsot.TurnOffMobileHotspot();
// TurnOffMobileHotspot is async void: wait for the hotspot to reach its new state.
for (int i = 0; i < 100 && hotspot.TetheringOperationalState != TetheringOperationalState.Off; i++)
{
    await Task.Delay(50);
}
Console.WriteLine("IsMobileHotspotOn() = " + MobileHotsot.IsMobileHotspotOn());

WiFiInterface wifi = WiFiInterface.Current;
using (var changed = new ManualResetEventSlim())
{
    wifi.WiFiRadioStateChanged += (sender, isWiFiOn) =>
    {
        Console.WriteLine("WiFiRadioStateChanged: " + isWiFiOn);
        changed.Set();
    };
    wifi.RegisterNotification();
    Console.WriteLine("IsWiFiOn() = " + wifi.IsWiFiOn());
    wifi.TurnOnWiFi();
    changed.Wait(TimeSpan.FromSeconds(5));
}
Console.WriteLine("IsWiFiOn() = " + wifi.IsWiFiOn());
wifi.DeregisterNotification();
wifi.Dispose();

// Unpairs every paired device, so each line below prints False.
await WiFiDirectDisconnector.Create().DisconnectWiFiDirect();
foreach (DeviceInformation device in devices)
{
    Console.WriteLine(device.Id + " paired = " + device.Pairing.IsPaired);
}

Log.Stop();
