// STAND-IN : remplace l'assemblage WMI System.Management, que Mono n'implémente pas.
// Seule la classe Win32_NetworkAdapterConfiguration est servie, lue sur les interfaces
// réseau de cette machine (System.Net.NetworkInformation).
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    /// <summary>
    /// Instance WMI : ses propriétés par nom
    /// </summary>
    public class ManagementObject
    {
        private readonly Dictionary<string, object> _dicProperties;

        internal ManagementObject(Dictionary<string, object> dicProperties)
        {
            _dicProperties = dicProperties;
        }

        public object this[string strPropertyName]
        {
            // An unknown property name throws KeyNotFoundException in this stub, unlike
            // System.Management, which throws ManagementException.
            get { return _dicProperties[strPropertyName]; }
        }
    }

    /// <summary>
    /// Classe WMI dont on lit les instances
    /// </summary>
    public class ManagementClass
    {
        private const string WIN32_NETWORK_ADAPTER_CONFIGURATION = "Win32_NetworkAdapterConfiguration";

        private readonly string _strClassName;

        public ManagementClass(string strPath)
        {
            _strClassName = strPath;
        }

        private static bool HasIpAddress(NetworkInterface nic)
        {
            foreach (UnicastIPAddressInformation ip in nic.GetIPProperties().UnicastAddresses)
            {
                if (ip.Address.AddressFamily == AddressFamily.InterNetwork || ip.Address.AddressFamily == AddressFamily.InterNetworkV6)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns a List instead of the ManagementObjectCollection that System.Management gives,
        /// and any class but Win32_NetworkAdapterConfiguration throws NotSupportedException instead
        /// of being queried through WMI.
        /// </summary>
        public List<ManagementObject> GetInstances()
        {
            if (_strClassName != WIN32_NETWORK_ADAPTER_CONFIGURATION)
                throw new NotSupportedException("Classe WMI non servie : " + _strClassName);

            List<ManagementObject> listInstances = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                byte[] abMac = nic.GetPhysicalAddress().GetAddressBytes();
                bool bHasMac = Array.Exists(abMac, b => b != 0);
                Dictionary<string, object> dicProperties = new Dictionary<string, object>();
                dicProperties["Caption"] = nic.Name;
                dicProperties["IPEnabled"] = bHasMac && nic.OperationalStatus == OperationalStatus.Up && HasIpAddress(nic);
                dicProperties["MacAddress"] = bHasMac ? BitConverter.ToString(abMac).Replace('-', ':') : null;
                listInstances.Add(new ManagementObject(dicProperties));
            }
            return listInstances;
        }
    }
}
