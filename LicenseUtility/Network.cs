/*
 * Lists the IPv4 addresses of IP-enabled adapters from WMI Win32_NetworkAdapterConfiguration. Each
 * address is paired with its subnet mask by position and stored with the adapter description and a
 * MAC address parsed from colon-separated hex. GetBroadcastAddress combines one address and its
 * mask bitwise.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Management;
using System.Collections;

namespace LicenseUtility
{
    public class IPAddress2
    {
        public readonly IPAddress Address;
        public readonly IPAddress Subnet;
        public readonly string DeviceName;
        public readonly byte[] MacAddress; //6バイト
        public readonly string MacString;
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Address.ToString());
            sb.Append("/");
            sb.Append(Subnet.ToString());
            sb.Append("\t");
            sb.Append(BitConverter.ToString(MacAddress));
            sb.Append("\t");
            sb.Append(DeviceName);
            return sb.ToString();
        }
        
        /// <summary>
        /// The mac string must hold at least six colon-separated hex parts, such as
        /// "00:1A:2B:3C:4D:5E". Fewer parts throw IndexOutOfRangeException, non-hex parts throw
        /// FormatException, and a null string throws NullReferenceException.
        /// </summary>
        private IPAddress2(IPAddress ip,IPAddress sub,string name,string mac)
        {
            Address = ip;
            Subnet = sub;
            DeviceName = name;
            MacString = mac;
            byte[] macaddress = new byte[6];
            string[] macs = mac.Split(":".ToCharArray());
            for (int i = 0; i < 6; i++)
            {
                macaddress[i] = Convert.ToByte(macs[i], 16);
            }
            MacAddress = macaddress;
        }
        public static IPAddress2[] GetIPAddress()
        {
            ManagementClass cls = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectSearcher search = new ManagementObjectSearcher("Select Description,IPAddress,IPSubnet,MACAddress from Win32_NetworkAdapterConfiguration where IPEnabled=True");
            ManagementObjectCollection info = search.Get();
            ArrayList list = new ArrayList();
            foreach (ManagementObject wmi in info)
            {
                string name = (string)wmi["Description"];
                string macAddress = (string)wmi["MACAddress"];
                Array ipAddresses = (Array)wmi["IPAddress"];
                Array subnets = (Array)wmi["IPSubnet"];
                IEnumerator ip = ipAddresses.GetEnumerator();
                IEnumerator sub = subnets.GetEnumerator();
                // Addresses and subnets are consumed in step, stopping at the shorter array; an
                // IPv6 entry is skipped after both enumerators advance, so its subnet entry is
                // consumed too.
                while (ip.MoveNext() && sub.MoveNext())
                {
                    IPAddress x = IPAddress.Parse(ip.Current.ToString());
                    if (x.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                    IPAddress y = IPAddress.Parse(sub.Current.ToString());
                    IPAddress2 ipaddress = new IPAddress2(x, y, name,macAddress);
                    list.Add(ipaddress);
                }
            }
            return (IPAddress2[])list.ToArray(typeof(IPAddress2));
        }
        public IPAddress GetBroadcastAddress()
        {
            uint ipAddress = System.BitConverter.ToUInt32(Address.GetAddressBytes(), 0);
            uint ipInverseMask = System.BitConverter.ToUInt32(Subnet.GetAddressBytes(), 0);
            uint ipBroadCast = ipAddress | ~ipInverseMask;
            return new IPAddress(ipBroadCast);
        }
    }
}
