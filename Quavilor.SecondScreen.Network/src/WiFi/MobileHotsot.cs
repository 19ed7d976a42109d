/*
 * Reads and stops Windows mobile hotspot tethering for the connection profile that currently
 * provides internet access. Both public methods build a new tethering manager through
 * GetTetheringManager on each call, and they log exceptions instead of throwing them.
 */
using Quavilor.SecondScreen.Diagnostics;
using System;
using Windows.Networking.Connectivity;
using Windows.Networking.NetworkOperators;

namespace Quavilor.SecondScreen.Network.WiFi
{
    public sealed class MobileHotsot
    {
        public static bool IsMobileHotspotOn()
        {
            // Stays false unless the state is read and is exactly On, so an exception or any other
            // state reports the hotspot as off.
            bool isMobileHotspotOn = false;
            try
            {
                if (GetTetheringManager().TetheringOperationalState == TetheringOperationalState.On)
                {
                    isMobileHotspotOn = true;
                }
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
            Log.Write("isMobileHotspotOn = " + isMobileHotspotOn);

            return isMobileHotspotOn;
        }

        /// <summary>
        /// Because this is async void, callers cannot await the stop or see its failures; errors
        /// while stopping are only logged.
        /// </summary>
        public static async void TurnOffMobileHotspot()
        {
            try
            {
                await GetTetheringManager().StopTetheringAsync();
            }
            catch (Exception e)
            {
                Log.Write("Exception : " + e.Message);
            }
        }

        private static NetworkOperatorTetheringManager GetTetheringManager()
        {
            return NetworkOperatorTetheringManager.CreateFromConnectionProfile(NetworkInformation.GetInternetConnectionProfile());
        }
    }
}
