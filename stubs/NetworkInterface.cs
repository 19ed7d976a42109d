// Stand-in for System.Net.NetworkInformation.NetworkInterface as Windows lists the Wi-Fi adapter: one
// wireless adapter named "Wi-Fi" whose Id is its GUID in the form "{...}" (on Linux an adapter's Id
// is its name, never a GUID). It is the adapter that wlanapi.c serves. It lies in the global namespace:
// C# name lookup reaches the global namespace before a file's using directives, so WiFiInterface.cs
// finds this class; the Windows build has no stubs and takes the real one.
using System.Net.NetworkInformation;

public class NetworkInterface
{
    public string Name { get; private set; }

    public NetworkInterfaceType NetworkInterfaceType { get; private set; }

    public string Id { get; private set; }

    public static NetworkInterface[] GetAllNetworkInterfaces()
    {
        return new[] { new NetworkInterface { Name = "Wi-Fi", NetworkInterfaceType = NetworkInterfaceType.Wireless80211, Id = "{5A1F4E2C-8B3D-4C6E-9F70-2D1E3B4A5C6D}" } };
    }
}
