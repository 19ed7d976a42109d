/*
 * Declares the Wlanapi.dll entry points, constants and native layouts that WiFiInterface uses to
 * open a WLAN client handle, query and set an interface's radio state, register for notifications
 * and close the handle. Buffers come back as raw pointers, so callers read them with Marshal, as
 * WLAN_RADIO_STATE's constructor does, and release them with WlanFreeMemory.
 */
using System;
using System.Runtime.InteropServices;

namespace Quavilor.SecondScreen.Network.WiFi
{
    internal class NativeWiFi
    {
        #region Constants
        /// <summary>
        /// The WLAN functions return this on success; any other return value is an error code.
        /// </summary>
        internal const int ERROR_SUCCESS = 0;

        /// <summary>
        /// Source masks for WlanRegisterNotification: NONE turns delivery off, and ACM selects
        /// auto-configuration module events.
        /// </summary>
        internal const uint WLAN_NOTIFICATION_SOURCE_NONE = 0x00000000;
        internal const uint WLAN_NOTIFICATION_SOURCE_ACM = 0x00000008;

        internal const int WLAN_API_VERSION_2_0 = 2; //since Windows Vista

        #endregion

        #region Methods
        /// <summary>
        /// Opens the client handle that the other calls take; it stays usable until
        /// WlanCloseHandle.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanOpenHandle")]
        internal static extern int WlanOpenHandle(
            [In] uint dwClientVersion,
            [In] IntPtr pReserved,
            [Out] out int pdwNegotiatedVersion,
            [Out] out IntPtr ClientHandle);

        /// <summary>
        /// On success ppData points to a buffer the API allocates, with a layout set by OpCode and
        /// a size in pdwDataSize; the caller must free it with WlanFreeMemory.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanQueryInterface")]
        internal static extern int WlanQueryInterface(
            [In] IntPtr hClientHandle,
            [In] ref Guid pInterfaceGuid,
            [In] WLAN_INTF_OPCODE OpCode,
            [In] IntPtr pReserved,
            [Out] out int pdwDataSize,
            [In, Out] ref IntPtr ppData, 
            [In, Out] IntPtr pWlanOpcodeValueType);

        /// <summary>
        /// LPStruct marshals the Guid as a pointer to a GUID; pData must hold dwDataSize bytes laid
        /// out as OpCode requires.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanSetInterface")]
        internal static extern int WlanSetInterface(
            [In] IntPtr hClientHandle,
            [In, MarshalAs(UnmanagedType.LPStruct)] Guid pInterfaceGuid,
            [In] WLAN_INTF_OPCODE OpCode,
            [In] int dwDataSize,
            [In] IntPtr pData,
            [In] IntPtr pReserved);

        [DllImport("Wlanapi.dll", EntryPoint = "WlanFreeMemory")]
        internal static extern void WlanFreeMemory(
            [In] IntPtr pMemory);

        [DllImport("Wlanapi.dll", EntryPoint = "WlanCloseHandle")]
        internal static extern int WlanCloseHandle(
            [In] IntPtr hClientHandle,
            IntPtr pReserved);

        #endregion

        #region Registering Notifications

        /// <summary>
        /// funcCallback reaches native code as a function pointer, so the managed delegate must
        /// stay referenced while it can be called, or the garbage collector may reclaim it.
        /// </summary>
        [DllImport("Wlanapi.dll", EntryPoint = "WlanRegisterNotification")]
        public static extern uint WlanRegisterNotification(
                IntPtr hClientHandle,
                uint dwNotifSource,
                [MarshalAs(UnmanagedType.Bool)] bool bIgnoreDuplicate,
                WLAN_NOTIFICATION_CALLBACK funcCallback,
                IntPtr pCallbackContext,
                IntPtr pReserved,
                IntPtr pdwPrevNotifSource);

        #endregion

        #region Structures, Enums
        internal enum WLAN_INTERFACE_STATE
        {
            wlan_interface_state_not_ready = 0,
            wlan_interface_state_connected = 1,
            wlan_interface_state_ad_hoc_network_formed = 2,
            wlan_interface_state_disconnecting = 3,
            wlan_interface_state_disconnected = 4,
            wlan_interface_state_associating = 5,
            wlan_interface_state_discovering = 6,
            wlan_interface_state_authenticating = 7
        } ;

        /// <summary>
        /// Values count up from each block start: autoconf_start is 0, so radio_state, the fifth
        /// member, is 4, and msm_start is 0x10000100, so statistics is 0x10000101 and rssi
        /// 0x10000102. Members must keep their order because these numbers are what Wlanapi
        /// receives.
        /// </summary>
        internal enum WLAN_INTF_OPCODE
        {
            //autoconf opcodes
            wlan_intf_opcode_autoconf_start = 0x000000000,
            wlan_intf_opcode_autoconf_enabled,
            wlan_intf_opcode_background_scan_enabled,
            wlan_intf_opcode_media_streaming_mode,
            wlan_intf_opcode_radio_state,
            wlan_intf_opcode_bss_type,
            wlan_intf_opcode_interface_state,
            wlan_intf_opcode_current_connection,
            wlan_intf_opcode_channel_number,
            wlan_intf_opcode_supported_infrastructure_auth_cipher_pairs,
            wlan_intf_opcode_supported_adhoc_auth_cipher_pairs,
            wlan_intf_opcode_supported_country_or_region_string_list,
            wlan_intf_opcode_current_operation_mode,
            wlan_intf_opcode_supported_safe_mode,  // new in Vista
            wlan_intf_opcode_certified_safe_mode,  // new in Vista
            wlan_intf_opcode_hosted_network_capable, // new in Win7
            wlan_intf_opcode_management_frame_protection_capable, // new in Win8
            wlan_intf_opcode_secondary_sta_interfaces, // new in Win10
            wlan_intf_opcode_secondary_sta_synchronized_connections, // new in Win10
            wlan_intf_opcode_autoconf_end = 0x0fffffff,

            // msm opcodes
            wlan_intf_opcode_msm_start = 0x10000100,  // This is used to align the type with the complementary
                                      // MSM-level OID. Do not remove or renumber.
            wlan_intf_opcode_statistics,
            wlan_intf_opcode_rssi,
            wlan_intf_opcode_msm_end = 0x1fffffff,

            // security opcodes
            wlan_intf_opcode_security_start = 0x20010000,
            wlan_intf_opcode_security_end = 0x2fffffff,

            wlan_intf_opcode_ihv_start = 0x30000000,
            wlan_intf_opcode_ihv_end = 0x3fffffff
        }

        /// <summary>
        /// Implicit values give unknown 0, on 1 and off 2, and these integers are what crosses the
        /// native boundary.
        /// </summary>
        internal enum DOT11_RADIO_STATE
        {
            dot11_radio_state_unknown,
            dot11_radio_state_on,
            dot11_radio_state_off
        }

        /// <summary>
        /// Three 4-byte fields in default sequential layout, so Marshal.SizeOf gives 12 bytes per
        /// entry.
        /// </summary>
        internal struct WLAN_PHY_RADIO_STATE
        {
            public uint dwPhyIndex;
            public DOT11_RADIO_STATE dot11SoftwareRadioState;
            public DOT11_RADIO_STATE dot11HardwareRadioState;
        }
        /// <summary>
        /// Natively, a count is followed inline by the entries, which a managed array field cannot
        /// describe, so the constructor walks the buffer by hand instead of using PtrToStructure.
        /// </summary>
        internal struct WLAN_RADIO_STATE
        {
            public uint dwNumberOfPhys;
            public WLAN_PHY_RADIO_STATE[] PhyRadioState;
            public WLAN_RADIO_STATE(IntPtr ppData)
            {
                // The phy entries start right after the 4-byte count.
                int countSize = Marshal.SizeOf<uint>();
                dwNumberOfPhys = (uint)Marshal.ReadInt32(ppData);

                PhyRadioState = new WLAN_PHY_RADIO_STATE[dwNumberOfPhys];
                for (int i = 0; i < (int)dwNumberOfPhys; ++i)
                {
                    // Entry i starts 4 + 12 * i bytes past the buffer start; with two phys, the
                    // entries begin at offsets 4 and 16.
                    IntPtr ptr = new IntPtr(ppData.ToInt64() + countSize
                        + Marshal.SizeOf(typeof(WLAN_PHY_RADIO_STATE)) * i);
                    PhyRadioState[i] = (WLAN_PHY_RADIO_STATE)Marshal.PtrToStructure(ptr, typeof(WLAN_PHY_RADIO_STATE));
                }
            }
        }

        /// <summary>
        /// Implicit values start at 0, so operational_state_change, the one WiFiInterface acts on,
        /// is 27.
        /// </summary>
        internal enum WLAN_NOTIFICATION_ACM
        {
            wlan_notification_acm_start,
            wlan_notification_acm_autoconf_enabled,
            wlan_notification_acm_autoconf_disabled,
            wlan_notification_acm_background_scan_enabled,
            wlan_notification_acm_background_scan_disabled,
            wlan_notification_acm_bss_type_change,
            wlan_notification_acm_power_setting_change,
            wlan_notification_acm_scan_complete,
            wlan_notification_acm_scan_fail,
            wlan_notification_acm_connection_start,
            wlan_notification_acm_connection_complete,
            wlan_notification_acm_connection_attempt_fail,
            wlan_notification_acm_filter_list_change,
            wlan_notification_acm_interface_arrival,
            wlan_notification_acm_interface_removal,
            wlan_notification_acm_profile_change,
            wlan_notification_acm_profile_name_change,
            wlan_notification_acm_profiles_exhausted,
            wlan_notification_acm_network_not_available,
            wlan_notification_acm_network_available,
            wlan_notification_acm_disconnecting,
            wlan_notification_acm_disconnected,
            wlan_notification_acm_adhoc_network_state_change,
            wlan_notification_acm_profile_unblocked,
            wlan_notification_acm_screen_power_change,
            wlan_notification_acm_profile_blocked,
            wlan_notification_acm_scan_list_refresh,
            wlan_notification_acm_operational_state_change,
            wlan_notification_acm_end
        }

        /// <summary>
        /// Wlanapi calls this with a pointer to a WLAN_NOTIFICATION_DATA and the context pointer
        /// given at registration.
        /// </summary>
        public delegate void WLAN_NOTIFICATION_CALLBACK(IntPtr data, IntPtr context);

        /// <summary>
        /// Notification header: NotificationSource is one of the source masks above,
        /// NotificationCode is read per source, and pData points to dwDataSize bytes of
        /// source-specific data.
        /// </summary>
        internal struct WLAN_NOTIFICATION_DATA
        {
            public uint NotificationSource;
            public uint NotificationCode;
            public Guid InterfaceGuid;
            public uint dwDataSize;
            public IntPtr pData;
        }
        
        #endregion
    }
}
