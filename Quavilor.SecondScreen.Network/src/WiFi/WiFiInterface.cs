/*
 * Keeps one process-wide WLAN client handle, opened when Current is first read, and uses it to
 * report the Wi-Fi adapter's software radio state, turn that radio on, and raise
 * WiFiRadioStateChanged when the state flips. IsWiFiOn and TurnOnWiFi look up the adapter GUID
 * through GetWiFiInterfaceId before calling Wlanapi. RegisterNotification installs a native
 * callback that re-runs IsWiFiOn and compares the result with previousWiFiState.
 * DeregisterNotification swaps that callback out, and Dispose closes the handle.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Quavilor.SecondScreen.Diagnostics;

namespace Quavilor.SecondScreen.Network.WiFi
{
    public class WiFiInterface : IDisposable
    {
        #region Singleton
        /// <summary>
        /// Lazy defers opening the handle until first access, and in its default thread-safe mode
        /// it creates one instance even if threads race.
        /// </summary>
        private static readonly Lazy<WiFiInterface> current = new Lazy<WiFiInterface>(
            () => new WiFiInterface()
        );

        public static WiFiInterface Current => current.Value;
        #endregion

        private IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// Holds the delegate given to WlanRegisterNotification so that it is not collected while
        /// native code can still call it.
        /// </summary>
        private NativeWiFi.WLAN_NOTIFICATION_CALLBACK notificationCallback;

        // [workaround] Wlan Open Handle 이벤트(WiFi 상태 변경 등)가 두번씩 들어오는 문제
        private bool previousWiFiState;

        private WiFiInterface()
        {
            OpenHandle();
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
                NativeWiFi.WlanCloseHandle(handle, IntPtr.Zero);
        }

        private void OpenHandle()
        {
            // The negotiated version is discarded, and a failure shows only through the logged
            // return code.
            int ret = NativeWiFi.WlanOpenHandle(NativeWiFi.WLAN_API_VERSION_2_0, IntPtr.Zero, out _, out handle);
            Log.Write("WlanOpenHandle = " + ret);
        }

        /// <summary>
        /// When the state cannot be learned (no handle, no adapter, a failed query or no buffer),
        /// the result is on; only a reported software state other than on gives false.
        /// </summary>
        public bool IsWiFiOn()
        {
            Log.Write("(+)");
            IntPtr radioStatePtr = IntPtr.Zero;
            try
            {
                if (handle == IntPtr.Zero)
                    return true;

                Guid interfaceId = GetWiFiInterfaceId();
                if (interfaceId == Guid.Empty)
                    return true;

                int ret = NativeWiFi.WlanQueryInterface(handle,
                    ref interfaceId,
                    NativeWiFi.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                    IntPtr.Zero,
                    out int dataSize,
                    ref radioStatePtr,
                    IntPtr.Zero);

                Log.Write("WlanQueryInterface = " + ret);

                if (ret != NativeWiFi.ERROR_SUCCESS)
                    return true;

                if (radioStatePtr == IntPtr.Zero)
                    return true;

                // Only the first phy's software state is checked; its hardware state is ignored.
                var radioState = new NativeWiFi.WLAN_RADIO_STATE(radioStatePtr);

                if (radioState.PhyRadioState[0].dot11SoftwareRadioState == NativeWiFi.DOT11_RADIO_STATE.dot11_radio_state_on)
                    return true;

                return false;
            }
            finally
            {
                // Frees the Wlanapi buffer on every return path after a successful query.
                if (radioStatePtr != IntPtr.Zero)
                    NativeWiFi.WlanFreeMemory(radioStatePtr);
            }
        }

        public void TurnOnWiFi()
        {
            Log.Write("(+)");
            IntPtr radioStatePtr = IntPtr.Zero;
            try
            {
                if (handle == IntPtr.Zero)
                    return;

                Guid interfaceId = GetWiFiInterfaceId();
                if (interfaceId == Guid.Empty)
                    return;

                // Only the software state is set, and it targets phy index 0 because dwPhyIndex
                // keeps its default.
                var radioState = new NativeWiFi.WLAN_PHY_RADIO_STATE()
                {
                    dot11SoftwareRadioState = NativeWiFi.DOT11_RADIO_STATE.dot11_radio_state_on
                };
                int radioStateSize = Marshal.SizeOf<NativeWiFi.WLAN_PHY_RADIO_STATE>(radioState);
                // This buffer is allocated here rather than by Wlanapi, so it is released with
                // FreeHGlobal, not WlanFreeMemory.
                radioStatePtr = Marshal.AllocHGlobal(radioStateSize);
                Marshal.StructureToPtr(radioState, radioStatePtr, false);

                int ret = NativeWiFi.WlanSetInterface(handle,
                    interfaceId,
                    NativeWiFi.WLAN_INTF_OPCODE.wlan_intf_opcode_radio_state,
                    radioStateSize,
                    radioStatePtr,
                    IntPtr.Zero);

                Log.Write("WlanSetInterface result = " + ret);
            }
            finally
            {
                if (radioStatePtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(radioStatePtr);
            }
        }

        private Guid GetWiFiInterfaceId()
        {
            Log.Write("(+)");

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'NetworkInterface.GetAllNetworkInterfaces()' is unsupported on: 'ios', 'maccatalyst', 'tvos'
            // Matches by the adapter's display name first, then takes the first wireless adapter,
            // since Windows localizes, numbers or lets the user rename that name.
            var nics = NetworkInterface.GetAllNetworkInterfaces();
            var nic = nics.FirstOrDefault(x => 
                x.Name == "Wi-Fi" || x.Name == "WiFi"
            ) ?? nics.FirstOrDefault(x => x.NetworkInterfaceType == NetworkInterfaceType.Wireless80211);
#pragma warning restore CA1416 // This call site is reachable on all platforms. 'NetworkInterface.GetAllNetworkInterfaces()' is unsupported on: 'ios', 'maccatalyst', 'tvos'

            if (nic == null)
                return Guid.Empty;

            Log.Write("Id = " + nic.Id);
            // On Windows, nic.Id is the adapter's GUID in text form; new Guid throws if the text
            // is not in GUID format.
            return new Guid(nic.Id);
        }

        public event EventHandler<bool> WiFiRadioStateChanged;

        public void RegisterNotification()
        {
            Log.Write("(+)");
            if (handle == IntPtr.Zero)
                return;

            // Seeds the comparison so that the first notification raises the event only if the
            // state differs from the state now.
            previousWiFiState = IsWiFiOn();

            // A callback in flight may still run the delegate being replaced until registering
            // returns.
            var previousCallback = notificationCallback;
            notificationCallback = (data, context) =>
            {
                var wlanNotificationData = Marshal.PtrToStructure<NativeWiFi.WLAN_NOTIFICATION_DATA>(data);
                // The cast below has meaning only for ACM codes, so other sources are dropped
                // first.
                if (wlanNotificationData.NotificationSource != NativeWiFi.WLAN_NOTIFICATION_SOURCE_ACM)
                    return;

                var acmType = (NativeWiFi.WLAN_NOTIFICATION_ACM)wlanNotificationData.NotificationCode;
                Log.Write("notification = " + acmType);
                if (acmType != NativeWiFi.WLAN_NOTIFICATION_ACM.wlan_notification_acm_operational_state_change)
                    return;

                // The notification data is not read for the new state; the radio state is queried
                // again through Wlanapi instead.
                bool isWiFiOn = IsWiFiOn();
                Log.Write($"currentWiFiState = {isWiFiOn}, previousWiFiState = {previousWiFiState}");

                if (isWiFiOn == previousWiFiState)
                    return;

                previousWiFiState = isWiFiOn;
                // Raised inside the native callback, on whatever thread Wlanapi delivers it.
                WiFiRadioStateChanged?.Invoke(this, isWiFiOn);
            };

            uint ret = NativeWiFi.WlanRegisterNotification(handle,
                NativeWiFi.WLAN_NOTIFICATION_SOURCE_ACM,
                false,
                notificationCallback,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);
            GC.KeepAlive(previousCallback);

            Log.Write("WlanRegisterNotification = " + ret);
        }

        public void DeregisterNotification()
        {
            Log.Write("(+)");
            // Registering with source NONE turns notifications off and waits for a callback in
            // flight, so the old delegate is kept alive until that call returns.
            var previousCallback = notificationCallback;
            // The replacement does nothing, so any delivery that arrives after this point has no
            // effect.
            notificationCallback = (data, context) => { };

            uint ret = NativeWiFi.WlanRegisterNotification(handle,
                NativeWiFi.WLAN_NOTIFICATION_SOURCE_NONE,
                false,
                notificationCallback,
                IntPtr.Zero,
                IntPtr.Zero,
                IntPtr.Zero);
            GC.KeepAlive(previousCallback);

            Log.Write("WlanRegisterNotification = " + ret);
        }
    }
}
