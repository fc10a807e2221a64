/*
 * Builds a map from adapter caption to MAC address for the IP-enabled adapters that WMI's
 * Win32_NetworkAdapterConfiguration class reports. GetMacAddress rebuilds the whole map on every
 * call, looks up one caption, and returns an empty string when that caption is absent.
 */
using System.Collections.Generic;
using System.Management;

namespace ElviMex.Utils
{
    public class MacAddressMgr
    {
        static ManagementClass MANAGEMENT_CLASS = new ManagementClass("Win32_NetworkAdapterConfiguration");

        public static Dictionary<string, string> GetAllMacAddressByDeviceName()
        {
            Dictionary<string, string> myDict = new Dictionary<string, string>();
            foreach (ManagementObject obj in MANAGEMENT_CLASS.GetInstances())
            {
                if ((bool)obj["IPEnabled"] == true)
                {
                    // Dictionary.Add throws if two IP-enabled adapters report the same caption.
                    myDict.Add(obj["Caption"].ToString(), obj["MacAddress"].ToString());
                }
            }
            return myDict;
        }

        public static string GetMacAddress(string device)
        {
            Dictionary<string, string> allDevices = GetAllMacAddressByDeviceName();
            if (allDevices.ContainsKey(device))
            {
                return allDevices[device];
            }
            return string.Empty;
        }
    }
}
