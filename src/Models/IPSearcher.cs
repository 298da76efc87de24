/*
 * Finds printer IP addresses on Windows from two sources: the registry entries of an installed
 * print queue, and the machine's ARP cache. For a queue, GetPrinterDeviceFromRegistry tries a
 * fixed order of registry locations and stops at the first non-empty value. Those locations are
 * the queue Location, the driver data, the TCP/IP port settings, and then WSD and device-container
 * lookups keyed by a UUID found from the port name. That value is stripped of scheme, port and
 * trailing text, resolved through DNS when it is not a dotted quad, and passed to
 * EmbeddedPrinterService. The ARP path parses 'arp -a' output into IPInfo entries and probes each
 * address in batches of parallel tasks. All registry reads use HKEY_LOCAL_MACHINE, and most
 * failures are logged and swallowed rather than thrown.
 */
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXVEVO.SupportFramework.Common.Utilities;
using System.Diagnostics;
using System.Net;
using System.Management;

namespace ObvoFen.Models
{
    /// <summary>
    /// Keeps no mutable state; the constants below are its only fields, so the parallel ARP tasks
    /// can share one instance.
    /// </summary>
    public class IPSearcher
    {
        /// <summary>
        /// Print queue key; %PRINTER_NAME% is replaced by the queue name before use, so queue
        /// "Office" opens ...\Printers\Office.
        /// </summary>
        const string _printerNameKey = @"SYSTEM\CurrentControlSet\Control\Print\Printers\%PRINTER_NAME%";
        /// <summary>
        /// Upper bound on a batch of ARP probes: at most this many tasks are started before the
        /// code waits for all of them.
        /// </summary>
        const int _maxThreads = 50;
        /// <summary>
        /// The port name is appended straight after the trailing backslash to reach that port's
        /// "Printer UUID" value.
        /// </summary>
        const string printerUUIDRegkey = @"System\CurrentControlSet\Control\Print\Monitors\WSD Port\Ports\";
        /// <summary>
        /// A printer UUID is appended after the "urn:UUID:" prefix to reach its LocationInformation
        /// value.
        /// </summary>
        const string locationInformationRegkey = @"System\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:UUID:";
        /// <summary>
        /// Only used with the brace-free UUID returned by GetPrinterUUID.
        /// </summary>
        const string DAFWSDProvider = @"SYSTEM\Setup\Upgrade\Pnp\CurrentControlSet\Control\DeviceMigration\Devices\SWD\DAFWSDProvider\urn:uuid:";
        /// <summary>
        /// Parent of the enumerated print devices; each subkey name is appended to it and its
        /// ContainerID is compared with a UUID.
        /// </summary>
        const string PRINTENUM = @"SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\";
        /// <summary>
        /// Children are named by a braced UUID, and each has BaseContainers\&lt;same name&gt; whose
        /// value names are matched against port names.
        /// </summary>
        const string DeviceContainersKey = @"SYSTEM\CurrentControlSet\Control\DeviceContainers\";

        public IPSearcher()
        {
        }

        #region Registry related functions to get the IP address
        /// <summary>
        /// Reads Name, PortName, WorkOffline and Default from the WMI printer object. Returns a
        /// PrinterDevice only when an address is found and EmbeddedPrinterService returns a device
        /// for it; otherwise it returns null, and an exception is logged and also yields null.
        /// </summary>
        public PrinterDevice GetPrinterDeviceFromRegistry(ManagementBaseObject windowsPrinter)
        {
            string IPKeyName = _printerNameKey;
            string PrinterDriverDataKeyName = @"SYSTEM\CurrentControlSet\Control\Print\Printers\%PRINTER_NAME%\PrinterDriverData";
            string PortConnectionKeyName = @"SYSTEM\CurrentControlSet\Control\Print\Monitors\Standard TCP/IP Port\Ports\%PORT_NAME%";
            PrinterDevice printerDevice = null;

            try
            {
                string LocationProperty = @"Location";
                string USBSupport_HPEWSIPAddress = @"HPEWSIPAddress";
                string IPAddressProperty = @"IPAddress";
                string HostNameProperty = @"HostName";

                string printerQueueName = windowsPrinter["Name"]?.ToString();
                string printerPortName = windowsPrinter["PortName"]?.ToString();
                // A missing property casts to null instead of throwing; WorkOffline keeps that
                // null, while Default falls back to false below.
                bool? isWorkingOffline = ((bool?)windowsPrinter["WorkOffline"]);
                bool? isDefaultPrinter = ((bool?)windowsPrinter["Default"]);

                IPKeyName = IPKeyName.Replace("%PRINTER_NAME%", printerQueueName);
                PrinterDriverDataKeyName = PrinterDriverDataKeyName.Replace("%PRINTER_NAME%", printerQueueName);

                PortConnectionKeyName = PortConnectionKeyName.Replace("%PORT_NAME%", printerPortName);
                string printerIPAddress = null;

                // Each attempt overwrites printerIPAddress, and || stops at the first success, so
                // the earliest source in this order wins. The last three attempts resolve a
                // printer UUID from the port name rather than reading a queue or port key
                // directly.
                if (GetIPFromPortConnection(IPKeyName, LocationProperty, out printerIPAddress)
                    || GetIPFromPortConnection(PrinterDriverDataKeyName, USBSupport_HPEWSIPAddress, out printerIPAddress)
                    || GetIPFromPortConnection(PortConnectionKeyName, IPAddressProperty, out printerIPAddress)
                    || GetIPFromPortConnection(PortConnectionKeyName, HostNameProperty, out printerIPAddress)
                    || MatchDeviceByDAFWSDProvider(printerPortName, out printerIPAddress)
                    || MatchDeviceByAlternativeDAFWSDProvider(printerPortName, out printerIPAddress)
                    || MatchDeviceByPrintEnum(printerPortName, out printerIPAddress))
                {
                    if(printerIPAddress != null)
                    {
                        ClearIPAddress(ref printerIPAddress);
                        // A dotted quad splits into four parts; a host name such as "printer01"
                        // splits into one and is replaced by an IPv4 address from DNS, or left as
                        // is if resolution fails.
                        if (printerIPAddress.Split('.').Length != 4)
                            ConvertoToIPv4(ref printerIPAddress);

                        // A null device leaves printerDevice null, and that is what the method
                        // returns.
                        printerDevice = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(printerIPAddress);
                        if (printerDevice != null)
                        {
                            printerDevice.IsDefault = isDefaultPrinter ?? false;
                            printerDevice.WorkOffline = isWorkingOffline;
                            // Location is overwritten with the cleaned address, whichever registry
                            // value it came from.
                            printerDevice.Location = printerIPAddress;
                            printerDevice.IsInstalled = true;
                            // Null when the DNS lookup fails or yields no addresses.
                            printerDevice.PnpXAddrs = GetIPAddresses(printerIPAddress);
                            printerDevice.PortName = printerPortName;
                            printerDevice.QueueName = printerQueueName;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterDeviceIPAddressFromRegistry(): " + Ex.Message);
                }
            }

            return printerDevice;
        }
        #endregion

        #region ARP related functions to get the IP Address
        /// <summary>
        /// Returns every device found across all ARP entries, or an empty array when there are no
        /// entries or parsing the arp output fails.
        /// </summary>
        public PrinterDevice[] GetPrinterDeviceFromARP()
        {
            ConcurrentBag<PrinterDevice> printerDevices = null;

            try
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage(string.Empty);
                    DebugLog.LogDebugMessage("Trying to get the IP Addresses using ARP - Starting");
                }

                // GetIPs throws when arp cannot run or its output cannot be parsed; the outer
                // catch turns that into an empty result.
                List<IPInfo> IPInfoList = GetIPs();
                if(IPInfoList.Count > 0)
                {
                    // With 120 entries the batches are 0–49, 50–99 and 100–119; with 30 entries a
                    // single batch of 30 is used.
                    int startIndex = 0, bunchSize = IPInfoList.Count > _maxThreads ? _maxThreads : IPInfoList.Count;
                    // The tasks add to this collection concurrently, so a thread-safe bag is used
                    // and the result order is not fixed.
                    printerDevices = new ConcurrentBag<PrinterDevice>();
                    List<IPInfo> BunchOfIPInfo = IPInfoList.GetRange(startIndex, bunchSize);

                    while (BunchOfIPInfo != null && BunchOfIPInfo.Count > 0)
                    {
                        List<Task> printerDiscoverTasks = new List<Task>();

                        foreach (IPInfo entry in BunchOfIPInfo)
                        {
                            Action action = () =>
                            {
                                PrinterDevice printerDevice = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(entry.IPAddress);
                                if (printerDevice != null)
                                {
                                    printerDevice.PnpXAddrs = GetIPAddresses(entry.IPAddress);
                                    printerDevices.Add(printerDevice);
                                }
                            };

                            // Tasks are created unstarted so the whole batch exists before any
                            // runs. If the shared token is already cancelled, Start throws, and
                            // the outer catch ends the scan while keeping the devices found so
                            // far.
                            printerDiscoverTasks.Add(new Task(action, CommonUtils.CancellationToken));
                        }

                        printerDiscoverTasks.ForEach(task => { task.Start(); });
                        // Batches run one after another; WaitAll rethrows a faulted task's
                        // exception, which likewise ends the scan in the outer catch.
                        Task.WaitAll(printerDiscoverTasks.ToArray());

                        startIndex += bunchSize;

                        // Shrinks the last batch to the remainder. Trace for 120 entries: start
                        // 100 gives 150 > 120, so the size becomes 20; start 120 gives a size of
                        // 0, and the empty range ends the loop.
                        if (startIndex + bunchSize > IPInfoList.Count)
                            bunchSize = IPInfoList.Count - startIndex;

                        try
                        {
                            BunchOfIPInfo = null;
                            // If GetRange rejects the range, the empty catch leaves the batch
                            // null, which also stops the loop.
                            BunchOfIPInfo = IPInfoList.GetRange(startIndex, bunchSize);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterDeviceIPAddressFromARP(): " + Ex.Message);
                }
            }

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("Trying to get the IP Addresses using ARP - Ending");
                DebugLog.LogDebugMessage(string.Empty);
            }

            // Null here means the bag was never created, either because there were no entries or
            // because GetIPs threw.
            return printerDevices != null ? printerDevices.ToArray() : new PrinterDevice[0];
        }
        #endregion

        #region Functions to Validate the IP Address
        /// <summary>
        /// True when the device container named by the UUID lists a value name containing the port
        /// name. An empty argument or a missing key gives false.
        /// </summary>
        public bool MatchPrinterPortAndUUID(string printerPortName, string printerUUID)
        {
            bool printerUUIDMatch = false;
            try
            {
                if (!string.IsNullOrEmpty(printerUUID) && !string.IsNullOrEmpty(printerPortName))
                {
                    // Callers pass the UUID without braces, the form GetPrinterUUID returns, and
                    // the container key names are braced.
                    printerUUID = "{" + printerUUID + "}";
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(DeviceContainersKey + printerUUID + @"\BaseContainers\" + printerUUID))
                    {
                        // A missing key makes regKey null, so this throws, and the catch returns
                        // false.
                        var names = regKey.GetValueNames();
                        foreach (var name in names)
                        {
                            // A case-sensitive substring test, so a port name that is part of a
                            // longer value name also counts as a match.
                            if (name.Contains(printerPortName))
                            {
                                printerUUIDMatch = true;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MatchPrinterPortAndUUID() => " + Ex.Message);
                }
           }

            return printerUUIDMatch;
        }

        /// <summary>
        /// True only when the queue's registry "Port" value equals the given port name exactly,
        /// including case.
        /// </summary>
        internal bool MatchPrinterPortNameAndPrinterQueueName(string printerPortName, string printerQueueName)
        {
            bool printerPortNameMatch = false;
            try
            {
                if (!string.IsNullOrEmpty(printerQueueName) && !string.IsNullOrEmpty(printerPortName))
                {
                    string PrinterNameKeyName = _printerNameKey.Replace("%PRINTER_NAME%", printerQueueName);
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(PrinterNameKeyName))
                    {
                        // A missing queue key or a missing Port value throws here, and the catch
                        // below turns it into false.
                        var printerPortNameValue = regKey.GetValue("Port", null).ToString();
                        if (printerPortNameValue != null && printerPortNameValue == printerPortName)
                        {
                            printerPortNameMatch = true;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MatchPrinterPortNameAndPrinterQueueName() => " + Ex.Message);
                }
            }

            return printerPortNameMatch;
        }
        #endregion

        #region Private Methods
        #region To get the IP Address from Registry
        /// <summary>
        /// The out value is set even on failure, as null or empty, and the next attempt in the
        /// caller's chain overwrites it.
        /// </summary>
        bool GetIPFromPortConnection(string regKeyName, string regKeyProperty, out string ipAddress)
        {
            ipAddress = GetRegkeyValue(regKeyName, regKeyProperty);

            if (DebugLog.IsDebug)
                DebugLog.LogDebugMessage("Trying registry path ->" + regKeyName + " | property -> " + regKeyProperty + " | result = " + ipAddress);

            return !string.IsNullOrEmpty(ipAddress);
        }


        /// <summary>
        /// The UUID comes from the WSD port's "Printer UUID" value, or failing that from a
        /// device-container scan. The address is then read from the provider's LocationInformation
        /// value.
        /// </summary>
        bool MatchDeviceByDAFWSDProvider(string printerPortName, out string ipAddress)
        {
            ipAddress = null;
            try
            {
                var printerUUID = GetRegkeyValue(printerUUIDRegkey + printerPortName, "Printer UUID");

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Trying getting printer UUID from -> " + @"System\CurrentControlSet\Control\Print\Monitors\WSD Port\Ports\" + printerPortName + " | result = " + printerUUID);

                // If both sources fail, the UUID stays null and the lookup below reads under the
                // bare prefix key.
                if (string.IsNullOrEmpty(printerUUID))
                {
                    printerUUID = GetPrinterUUID(printerPortName);
                }

                ipAddress = GetRegkeyValue(locationInformationRegkey + printerUUID, "LocationInformation");

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Trying getting IP address from -> " + @"System\CurrentControlSet\Enum\SWD\DAFWSDProvider\urn:UUID:" + printerUUID + " | property -> LocationInformation | result = " + ipAddress);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MatchDeviceByDAFWSDProvider(): " + Ex.Message);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Like MatchDeviceByDAFWSDProvider, but always finds the UUID by scanning device
        /// containers, and reads LocationInfo under the setup-migration copy of the provider key.
        /// </summary>
        bool MatchDeviceByAlternativeDAFWSDProvider(string printerPortName, out string ipAddress)
        {
            ipAddress = null;
            try
            {
                var printerUUID = GetPrinterUUID(printerPortName);
                ipAddress = GetRegkeyValue(DAFWSDProvider + printerUUID, "LocationInfo");

                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Trying getting IP address from -> " + @"SYSTEM\Setup\Upgrade\Pnp\CurrentControlSet\Control\DeviceMigration\Devices\SWD\DAFWSDProvider\urn:uuid:" + printerUUID + " | property -> LocationInfo | result = " + ipAddress);
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MatchDeviceByAlternativeDAFWSDProvider(): " + Ex.Message);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Scans every PRINTENUM device for a ContainerID containing the port's UUID and takes the
        /// first non-empty LocationInformation it finds.
        /// </summary>
        bool MatchDeviceByPrintEnum(string printerPortName, out string ipAddress)
        {
            ipAddress = null;
            try
            {
                // If no UUID is found, Contains(null) below throws ArgumentNullException, which is
                // caught, and the method returns false.
                var printerUUID = GetPrinterUUID(printerPortName);
                using (RegistryKey printEnumRegKey = Registry.LocalMachine.OpenSubKey(PRINTENUM))
                {
                    var printEnumSubKeyNames = printEnumRegKey.GetSubKeyNames();
                    foreach (var printEnumSubKey in printEnumSubKeyNames)
                    {
                        using (RegistryKey printerRegKey = Registry.LocalMachine.OpenSubKey(PRINTENUM + printEnumSubKey))
                        {
                            if (printerRegKey != null)
                            {
                                var containerId = printerRegKey.GetValue("ContainerID")?.ToString();
                                // A substring test, so the ContainerID value only needs to contain
                                // the UUID text.
                                if (containerId != null && containerId.Contains(printerUUID))
                                {
                                    var locationInformation = printerRegKey.GetValue("LocationInformation")?.ToString();

                                    if (DebugLog.IsDebug)
                                        DebugLog.LogDebugMessage(@"Trying getting IP address from  -> " + @"SYSTEM\CurrentControlSet\Enum\SWD\PRINTENUM\" + printEnumSubKey + " | property -> LocationInformation | result = " + locationInformation);

                                    // A matching device with empty location text is skipped, and
                                    // the scan goes on to the next subkey.
                                    if (!string.IsNullOrEmpty(locationInformation))
                                    {
                                        ipAddress = locationInformation;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in MatchDeviceByPrintEnum(): " + Ex.Message);
                }
            }

            return !string.IsNullOrEmpty(ipAddress);
        }

        /// <summary>
        /// Returns the trimmed value, or null when the key or the value is missing or reading them
        /// throws.
        /// </summary>
        string GetRegkeyValue(string regKeyName, string regKeyProperty)
        {
            string ipAddress = null;
            try
            {
                using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(regKeyName))
                {
                    // Any value type is turned into text with ToString, so a non-string value
                    // still yields a result.
                    ipAddress = regKey?.GetValue(regKeyProperty, null)?.ToString();
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetRegkeyValue(): " + Ex.Message);
                }
            }

            return ipAddress?.Trim();
        }

        /// <summary>
        /// Replaces the argument with an IPv4 address resolved through DNS; on failure, or when no
        /// IPv4 address is returned, the argument is left unchanged.
        /// </summary>
        internal void ConvertoToIPv4(ref string printerIPAddress)
        {
            try
            {
                IPHostEntry HostEntry = Dns.GetHostEntry(printerIPAddress);
                if (HostEntry != null && HostEntry.AddressList?.Length > 0)
                {
                    foreach (IPAddress IP in HostEntry.AddressList)
                    {
                        // There is no break, so when several IPv4 addresses come back, the last
                        // one in the list is kept.
                        if (IP.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        {
                            printerIPAddress = IP.ToString();
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ConvertoToIPv4() => " + Ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns every address DNS gives for the host name or address string, in list order, or
        /// null on failure or an empty list.
        /// </summary>
        internal string[] GetIPAddresses(string hostName)
        {
            string[] IPAddresses = null;
            try
            {
                IPHostEntry HostEntry = Dns.GetHostEntry(hostName);
                if (HostEntry != null && HostEntry.AddressList?.Length > 0)
                {
                    IPAddresses = new string[HostEntry.AddressList.Length];
                    int index = 0;
                    foreach (IPAddress IP in HostEntry.AddressList)
                    {
                        IPAddresses[index++] = IP.ToString();
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetIPAddresses() => " + Ex.Message);
                }
            }

            return IPAddresses;
        }

        /// <summary>
        /// Walks every device container and returns the first name whose base-container value names
        /// contain the port name, with its braces removed; null when none matches or the argument
        /// is empty.
        /// </summary>
        string GetPrinterUUID(string printerPortName)
        {
            string printerUUID = null;
            try
            {
                if (!string.IsNullOrEmpty(printerPortName))
                {
                    using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey(DeviceContainersKey))
                    {
                        var subKeyNames = regKey.GetSubKeyNames();
                        foreach (var subKeyName in subKeyNames)
                        {
                            using (RegistryKey regSubKey = Registry.LocalMachine.OpenSubKey(DeviceContainersKey + subKeyName + @"\BaseContainers\" + subKeyName))
                            {
                                // A container without its base-container key has no names to match.
                                var names = regSubKey?.GetValueNames() ?? new string[0];
                                foreach (var name in names)
                                {
                                    if (name.Contains(printerPortName))
                                    {
                                        // Example: subkey "{A1B2}" gives "A1B2", the form that
                                        // MatchPrinterPortAndUUID and the provider paths expect.
                                        printerUUID = subKeyName.Replace("{", "").Replace("}", "");
                                        break;
                                    }
                                }
                            }

                            // Stops the outer scan once the inner loop has found a match.
                            if (!string.IsNullOrEmpty(printerUUID))
                                break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterUUID() => " + Ex.Message);
                }
            }

            return printerUUID;
        }
        #endregion

        #region Common to validate the IP Address
        internal void ClearIPAddress(ref string ipAddress)
        {
            try
            {
                if (!string.IsNullOrEmpty(ipAddress))
                {
                    ipAddress = ipAddress.Trim();
                    ipAddress = ipAddress.Replace("http://", "");
                    int index = ipAddress.LastIndexOf(':');
                    if (index >= 0)
                    {
                        ipAddress = ipAddress.Remove(index);
                    }
                    else
                    {
                        index = ipAddress.LastIndexOf(',');
                        if (index >= 0)
                        {
                            ipAddress = ipAddress.Remove(index);
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ClearPortConnectionString(): " + Ex.Message);
                }
            }
        }
        #endregion

        #region To get the IP Address from ARP results
        /// <summary>
        /// Turns each usable arp output line into an IPInfo entry. Any line with a token count
        /// other than two or three is skipped, as is any line whose first token fails CheckIP.
        /// </summary>
        List<IPInfo> GetIPs()
        {
            try
            {
                List<IPInfo> ipInfoList = new List<IPInfo>();

                string arpResults = GetARPResult();
                // Splitting on both characters leaves empty strings between each "\r\n" pair, and
                // those are skipped below.
                string[] arpResultList = arpResults.Split(new char[] { '\n', '\r' });
                foreach (string result in arpResultList)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        // Runs of spaces and tabs produce empty tokens, which are filtered out so
                        // only real fields are counted.
                        string[] entryBits = result.Split(new char[] { ' ', '\t' }).Where((entry) => { return !string.IsNullOrEmpty(entry); }).ToArray();
                        if (entryBits.Length == 3 && CheckIP(entryBits[0]))
                        {
                            // Token order is address, physical address, type, while the
                            // constructor takes the MAC first.
                            ipInfoList.Add(new IPInfo(entryBits[1], entryBits[0], entryBits[2]));
                        }
                        else if (entryBits.Length == 2 && CheckIP(entryBits[0]))
                        {
                            // With two tokens, the second is taken as the type and the MAC is left
                            // empty.
                            ipInfoList.Add(new IPInfo("", entryBits[0], entryBits[1]));
                        }
                    }
                }
                return ipInfoList;
            }
            catch (Exception Ex)
            {
                // Wraps the failure so the caller's catch logs a single message.
                throw new Exception("IPInfo: Error Parsing 'arp -a' results", Ex);
            }
        }

        bool CheckIP(string entry)
        {
            return !entry.StartsWith("224.") &&
                    !entry.StartsWith("232.") &&
                    !entry.StartsWith("233.") &&
                    !entry.StartsWith("234.") &&
                    !entry.StartsWith("239.") &&
                    !entry.StartsWith("255.") &&
                    !entry.StartsWith("0.");
        }

        /// <summary>
        /// Runs "arp -a" with no window and returns its entire standard output; a failure to start
        /// or read is rethrown wrapped.
        /// </summary>
        string GetARPResult()
        {
            Process p = null;
            string output = string.Empty;

            try
            {
                p = Process.Start(new ProcessStartInfo("arp", "-a")
                {
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });

                // ReadToEnd blocks until the process closes its output, so the text is complete
                // before Close.
                output = p.StandardOutput.ReadToEnd();

                p.Close();
            }
            catch (Exception Ex)
            {
                throw new Exception("IPInfo: Error Retrieving 'arp -a' Results", Ex);
            }
            finally
            {
                if (p != null)
                {
                    p.Close();
                }
            }

            return output;
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// One parsed ARP entry; an unrecognised type string maps to AddressType.Unknown.
    /// </summary>
    public class IPInfo
    {
        public IPInfo(string macAddress, string ipAddress, string addressType)
        {
            MacAddress = macAddress;
            IPAddress = ipAddress;
            // Field initializers run before the constructor body, so addressTypes is already
            // filled here. The lookup is case-insensitive because of ToLower, so "Dynamic" maps to
            // AddressType.Dynamic.
            Type = addressTypes.ContainsKey(addressType.ToLower()) ? addressTypes[addressType.ToLower()] : addressTypes["unknown"];
        }

        public string MacAddress { get; private set; }
        public string IPAddress { get; private set; }
        public AddressType Type { get; private set; }

        /// <summary>
        /// Each instance builds its own copy of this lookup table.
        /// </summary>
        Dictionary<string, AddressType> addressTypes = new Dictionary<string, AddressType>(4) { { "dynamic", AddressType.Dynamic }, { "invalid", AddressType.Invalid }, { "static", AddressType.Static }, { "unknown", AddressType.Unknown } };
    }
}
