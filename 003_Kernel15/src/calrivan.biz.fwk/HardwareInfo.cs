/*
 * Collects identifiers of the local server for license requests: an IPv4 address from the network
 * interfaces, and CPU and disk serial numbers read through WMI. Both serial methods share one
 * query routine. It returns one entry per matching instance, so a machine with two processors or
 * disks yields two entries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace calrivan.biz.fwk
{
    /// <summary>
    /// 服务器硬件信息（许可申请用）
    /// </summary>
    public static class HardwareInfo
    {
        /// <summary>
        /// 本机对外的IP地址
        /// </summary>
        public static string GetClientInternetIP()
        {
            // Only interfaces that are up are searched. The first IPv4 unicast address that is not
            // loopback is returned, in the order the system lists interfaces and addresses.
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up))
                foreach (UnicastIPAddressInformation address in nic.GetIPProperties().UnicastAddresses)
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                        return address.Address.ToString();
            return IPAddress.Loopback.ToString();
        }

        /// <summary>
        /// CPU 序列号
        /// </summary>
        public static List<string> GetCPUSerialNumber()
        {
            return Query("select ProcessorId from Win32_Processor", "ProcessorId");
        }

        /// <summary>
        /// 硬盘序列号
        /// </summary>
        public static List<string> GetDiskSerialNumber()
        {
            return Query("select SerialNumber from Win32_PhysicalMedia", "SerialNumber");
        }

        /// <summary>
        /// Runs the WQL query and reads one property from each result. A null value becomes an
        /// empty string and other values are trimmed, so the list keeps one entry per instance. The
        /// searcher is disposed after use.
        /// </summary>
        private static List<string> Query(string wql, string property)
        {
            var list = new List<string>();
            using (var searcher = new ManagementObjectSearcher(wql))
                foreach (ManagementBaseObject item in searcher.Get())
                    list.Add(item[property] == null ? "" : item[property].ToString().Trim());
            return list;
        }
    }
}
