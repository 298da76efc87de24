/*
 * Builds a model of one printer and a handler that discovers printers from the Windows print
 * queue, WSD multicast discovery and ARP, and keeps those passing IsHPDevice in one thread-safe
 * dictionary keyed by full serial number. Each discovery path creates PrinterDevice objects, fills
 * them from registry device keys, the Windows Print\Printers PnPData keys and WMI Win32_Printer
 * rows, then adds them if no entry with that serial exists. PrinterDevice matches its UUID against
 * a queue's binary DeviceContainerID to find its QueueName, and that queue name then drives the
 * WMI lookup for default, offline and installed state. Lookups by partial serial and on-demand
 * discovery of a single serial number read from and add to the same dictionary.
 */
using Hp.WsdDiscovery.Interfaces;
using IXVEVO.FunctionDiscovery;
using IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;

namespace ObvoFen.Models
{
    /// <summary>
    /// Holds what is known about one printer. Discovery code fills it partly through initializers
    /// and partly through the TryReading* methods, which overwrite fields from registry values.
    /// </summary>
    public class PrinterDevice
    {
        /// <summary>
        /// Registry path under HKLM, built once when the type is first used; each subkey below it
        /// describes one device, and ReadRegistryData appends the subkey name to this path.
        /// </summary>
        private static readonly string devicesKeyPath = "SOFTWARE\\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Devices\\";
        /// <summary>
        /// Same kind of device list, but read from HKCU by the profile methods, so it is per user.
        /// </summary>
        private static readonly string dordalioProfileDevicesKeyPath = "SOFTWARE\\" + CommonUtils.GetHPPath() + "\\HPSF\\Devices\\";

        /// <summary>
        /// Setting it through FullSerialNumber also derives SerialNumber.
        /// </summary>
        private string _fullSerialNumber;
        private string _location;
        /// <summary>
        /// HKLM key whose subkeys are the Windows print queue names; each may carry a PnPData
        /// subkey with the device container ID.
        /// </summary>
        const string PRINTERS = @"SYSTEM\CurrentControlSet\Control\Print\Printers\";

        /// <summary>
        /// Stays NotDetected until EnableAutomaticFirmwareUpdates succeeds and re-reads the status
        /// from the printer.
        /// </summary>
        public EAutoFirmwareUpdateStatus AutomaticFirmwareUpdateStatus { get; internal set; } = EAutoFirmwareUpdateStatus.NotDetected;

        public EPrinterStatus Status { get; internal set; } = EPrinterStatus.NotDetected;

        public PrinterDevice()
        {
        }

        public bool IsDefault { get; set; }

        public bool IsInstalled { get; set; }

        public string ImageFile { get; set; }

        public string ImageUri { get; set; }

        public string Manufacturer { get; set; }

        public string Name { get; set; }

        public string[] PnpXAddrs { get; set; }

        public string PortName { get; set; }

        public string ProductFeature { get; set; }

        public string ProductLineCode { get; set; }

        public string ProductNumber { get; set; }

        public string QueueName { get; set; }

        public string SamsungSerial { get; set; }

        public string SerialNumber { get; set; }

        public bool? WorkOffline { get; set; }

        public string UUID { get; set; }

        /// <summary>
        /// Picks the first available picture: a local ImageFile wins over ImageUri, and the shared
        /// no-printer image is used only when both are null or empty.
        /// </summary>
        public string ProductImage
        {
            get
            {
                if (string.IsNullOrEmpty(ImageFile))
                {
                    if (string.IsNullOrEmpty(ImageUri))
                    {
                        return CommonUtils.NoPrinterImage;
                    }
                    else
                    {
                        return ImageUri;
                    }
                }
                else
                {
                    return ImageFile;
                }
            }
        }

        /// <summary>
        /// The Serial Number (with more than 10 characters)
        /// </summary>
        public string FullSerialNumber
        {
            // Returns the value exactly as set, while SerialNumber holds the shortened form.
            get
            {
                return _fullSerialNumber;
            }
            // Keeps SerialNumber as at most the first 10 characters; e.g. "ABCDEFGHIJKL" (12
            // chars) gives "ABCDEFGHIJ", while a 9-char value is copied unchanged. The setter
            // reads value.Length, so a null value throws here.
            set
            {
                _fullSerialNumber = value;
                SerialNumber = (_fullSerialNumber.Length <= 10) ? _fullSerialNumber : _fullSerialNumber.Substring(0, 10);
            }
        }

        /// <summary>
        /// Printer LocationIPv4 (with 4 octets)
        /// </summary>
        public string Location
        {
            get
            {
                if (!string.IsNullOrEmpty(_location?.Trim()) && _location.Split(new[] { '.' }).Length != 4)
                {
                    CommonUtils.PrinterDeviceHandler?.ConvertoToIPv4(ref _location);
                }

                return _location;
            }
            set
            {
                _location = value;
            }
        }

        /// <summary>
        /// Changes the setting through EmbeddedPrinterService and, only on Success, asks the
        /// printer for its actual status instead of assuming the requested one; on any other result
        /// AutomaticFirmwareUpdateStatus keeps its previous value.
        /// </summary>
        public EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdates(bool enableAutomaticFirmware)
        {
            var result = EmbeddedPrinterService.EnableAutomaticFirmwareUpdates(this, enableAutomaticFirmware);
            if (result == EAutoFirmwareStatusChangedResult.Success)
            {
                AutomaticFirmwareUpdateStatus = EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(this);
            }

            return result;
        }

        /// <summary>
        /// Looks for a subkey under the HKLM device list whose FullSerialNumber value contains this
        /// object's FullSerialNumber and copies that device's data into this object. It returns
        /// true at the first match; a missing device list or any exception is logged and gives
        /// false.
        /// </summary>
        internal bool TryReadingPrinterDataFromDORDALIOBySerialNumber()
        {
            var isSuccessful = false;
            try
            {
                // OpenSubKey returns null when the path does not exist; the following
                // GetSubKeyNames call then throws and the catch returns false.
                using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath))
                {
                    foreach (var eachDeviceKey in devicesKey.GetSubKeyNames())
                    {
                        // The first subkey that matches wins and stops the scan, so later subkeys
                        // with the same serial are never read.
                        if (ReadRegistryData(eachDeviceKey, @"FullSerialNumber", FullSerialNumber))
                        {
                            isSuccessful = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TryReadingPrinterDataFromDORDALIOBySerialNumber(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Opens one device subkey and, only when the value named keyNameParam contains
        /// keyValueParam, overwrites the name, product, image and serial fields with that key's
        /// values. Values absent from the key become null, except ProductFeature, which is always
        /// reset to an empty string.
        /// </summary>
        private bool ReadRegistryData(string serialNumberKey, string keyNameParam, string keyValueParam)
        {
            var isSuccessful = false;
            try
            {
                using (RegistryKey specificDeviceKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath + serialNumberKey))
                {
                    if (specificDeviceKey != null)
                    {
                        // Substring test, not equality: a stored "XYZ123456789" matches a search
                        // value of "123456". A missing value yields null, and the comparison with
                        // true fails.
                        if (specificDeviceKey.GetValue(keyNameParam)?.ToString().Contains(keyValueParam) == true)
                        {
                            Name = specificDeviceKey.GetValue("ProductName")?.ToString();
                            ProductNumber = specificDeviceKey.GetValue("ProductNumber")?.ToString();
                            // Feeds the stored serial back through the FullSerialNumber setter, so
                            // SerialNumber is recomputed from it; if the value is absent, the
                            // setter throws, the fields already copied stay and false is returned.
                            FullSerialNumber = specificDeviceKey.GetValue("FullSerialNumber")?.ToString();
                            ImageFile = specificDeviceKey.GetValue("ProductImageFile")?.ToString();
                            ImageUri = specificDeviceKey.GetValue("LgImgUri")?.ToString();
                            ProductLineCode = specificDeviceKey.GetValue("ProductLineCode")?.ToString();
                            ProductFeature = "";
                            SamsungSerial = specificDeviceKey.GetValue("SamsungSerial")?.ToString();
                            isSuccessful = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ReadRegistryData(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Same search as the HKLM variant, but over the current user's device list and through
        /// ReadDORDALIOProfileRegistryData, which takes its image link from different value names.
        /// </summary>
        internal bool TryReadingPrinterDataFromDORDALIOProfileBySerialNumber()
        {
            var isSuccessful = false;
            try
            {
                // Reads HKCU, so the result depends on which user runs the code.
                using (RegistryKey devicesKey = Registry.CurrentUser.OpenSubKey(dordalioProfileDevicesKeyPath))
                {
                    foreach (var eachDeviceKey in devicesKey.GetSubKeyNames())
                    {
                        if (ReadDORDALIOProfileRegistryData(eachDeviceKey, @"FullSerialNumber", FullSerialNumber))
                        {
                            isSuccessful = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TryReadingPrinterDataFromDORDALIOProfileBySerialNumber(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Copies the matched HKCU device data. Unlike the HKLM reader, it leaves ImageFile
        /// untouched and picks ImageUri from up to three values, keeping the first one whose text
        /// ends in a known picture extension.
        /// </summary>
        private bool ReadDORDALIOProfileRegistryData(string serialNumberKey, string keyNameParam, string keyValueParam)
        {
            var isSuccessful = false;
            try
            {
                using (RegistryKey specificDeviceKey = Registry.CurrentUser.OpenSubKey(dordalioProfileDevicesKeyPath + serialNumberKey))
                {
                    if (specificDeviceKey != null)
                    {
                        if (specificDeviceKey.GetValue(keyNameParam)?.ToString().Contains(keyValueParam) == true)
                        {
                            Name = specificDeviceKey.GetValue("ProductName")?.ToString();
                            ProductNumber = specificDeviceKey.GetValue("ProductNumber")?.ToString();
                            FullSerialNumber = specificDeviceKey.GetValue("FullSerialNumber")?.ToString();
                            ImageUri = specificDeviceKey.GetValue("ImageLink")?.ToString();
                            // Case-insensitive extension check: "…/front.PNG" is kept, while
                            // "…/front.svg" or a link with no extension moves on to ImageLinkHR1.
                            // An empty ImageLink skips the fallback and stays empty.
                            if (!string.IsNullOrEmpty(ImageUri) && !(ImageUri.ToLower().EndsWith(".png") ||
                                ImageUri.ToLower().EndsWith(".jpg") || ImageUri.ToLower().EndsWith(".jpeg") ||
                                ImageUri.ToLower().EndsWith(".bmp")))
                            {
                                ImageUri = specificDeviceKey.GetValue("ImageLinkHR1")?.ToString();
                            }

                            // Second fallback: if ImageLinkHR1 also lacks a picture extension,
                            // ImageLinkHR2 is used whatever it ends with. If HR1 was absent,
                            // ImageUri is null and this step is skipped.
                            if (!string.IsNullOrEmpty(ImageUri) && !(ImageUri.ToLower().EndsWith(".png") ||
                                ImageUri.ToLower().EndsWith(".jpg") || ImageUri.ToLower().EndsWith(".jpeg") ||
                                ImageUri.ToLower().EndsWith(".bmp")))
                            {
                                ImageUri = specificDeviceKey.GetValue("ImageLinkHR2")?.ToString();
                            }

                            ProductLineCode = specificDeviceKey.GetValue("ProductLineCode")?.ToString();
                            ProductFeature = "";
                            SamsungSerial = specificDeviceKey.GetValue("SamsungSerial")?.ToString();
                            isSuccessful = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ReadDORDALIOProfileRegistryData(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Fills image and product-line data from every HKLM device subkey whose name appears
        /// inside FullSerialNumber. The scan does not stop at a match, so the last matching subkey
        /// decides both the data and the return value.
        /// </summary>
        internal bool TryReadingAdditionalDataFromDORDALIO()
        {
            var isSuccessful = false;
            try
            {
                using (RegistryKey devicesKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath))
                {
                    foreach (var eachDeviceKey in devicesKey.GetSubKeyNames())
                    {
                        // Reverse of the search above: here the subkey name is the shorter part,
                        // e.g. subkey "CN1234" matches FullSerialNumber "CN1234XYZ". A null
                        // FullSerialNumber throws and lands in the catch.
                        if (FullSerialNumber.Contains(eachDeviceKey))
                        {
                            isSuccessful = ReadRegistryData(eachDeviceKey);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TryReadingAdditionalDataFromDORDALIO(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Unconditional copy from one device subkey: it does not check any value first and touches
        /// only the image, product line and alternate serial fields, leaving name and product
        /// number as they are.
        /// </summary>
        private bool ReadRegistryData(string printerSerialNumber)
        {
            var isSuccessful = false;
            try
            {
                using (RegistryKey specificDeviceKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath + printerSerialNumber))
                {
                    if (specificDeviceKey != null)
                    {
                        ImageFile = specificDeviceKey.GetValue("ProductImageFile")?.ToString();
                        ImageUri = specificDeviceKey.GetValue("LgImgUri")?.ToString();
                        ProductLineCode = specificDeviceKey.GetValue("ProductLineCode")?.ToString();
                        ProductFeature = "";
                        SamsungSerial = specificDeviceKey.GetValue("SamsungSerial")?.ToString();
                        isSuccessful = true;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in ReadRegistryData(): " + ex.Message);
                }
            }
            return isSuccessful;
        }

        /// <summary>
        /// Case-insensitive test of Manufacturer against a fixed set of forms: an exact match, a
        /// prefix followed by a space, or one of the listed substrings. A null Manufacturer gives
        /// false, and a value such as "hpx" fails because it only begins with the letters without
        /// the space.
        /// </summary>
        public bool IsHPDevice
        {
            get
            {
                string lowerCaseManufacturer = Manufacturer?.ToLower();
                return lowerCaseManufacturer != null && (lowerCaseManufacturer.Equals("hp") || lowerCaseManufacturer.Contains("hp inc.") ||
                    lowerCaseManufacturer.StartsWith("hp ") ||
                    lowerCaseManufacturer.Contains("%hp%") || lowerCaseManufacturer.Contains("hewlett-packard"));
            }
        }

        /// <summary>
        /// Finds the print queue that belongs to this device by comparing each queue's PnPData
        /// DeviceContainerID with UUID. On the first match it sets QueueName to the queue's key
        /// name and fills Manufacturer only if it is still empty; with no match QueueName keeps its
        /// previous value.
        /// </summary>
        internal void TryReadingPendingPrinterDataFromRegistry()
        {
            try
            {
                using (RegistryKey printmanKey = Registry.LocalMachine.OpenSubKey(PRINTERS))
                {
                    foreach (var eachPrinterKey in printmanKey.GetSubKeyNames())
                    {
                        // The PnPData subkey exists only for some queues, so a null key is skipped
                        // rather than treated as an error.
                        using (RegistryKey printmanSpecificKey = Registry.LocalMachine.OpenSubKey(PRINTERS
                            + eachPrinterKey + "\\PnPData"))
                        {
                            if (printmanSpecificKey != null)
                            {
                                object pnpDataValue = printmanSpecificKey.GetValue("DeviceContainerID");
                                if (pnpDataValue != null)
                                {
                                    // With UUID null no queue can match, so QueueName is set only
                                    // when discovery supplied an ID.
                                    if (UUID != null && MatchContainerID(pnpDataValue, UUID))
                                    {
                                        if (string.IsNullOrEmpty(Manufacturer))
                                        {
                                            Manufacturer = printmanSpecificKey.GetValue("Manufacturer")?.ToString();
                                        }

                                        // The registry key name is the queue name; the handler
                                        // later passes it to GetPrintersFromWMI as the
                                        // Win32_Printer DeviceID.
                                        QueueName = eachPrinterKey;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TryReadingPendingDataFromRegistry(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Turns the 16-byte binary container ID into GUID text and compares it with UUID without
        /// regard to case.
        /// </summary>
        private bool MatchContainerID(object deviceContainerIDKey, string UUID)
        {
            var bytes = (byte[])deviceContainerIDKey;
            // Follows the standard GUID byte layout: the first three groups are stored
            // little-endian and are reversed, the last two are taken in order. Bytes 00,01,…,0f
            // give "03020100-0504-0706-0809-0a0b0c0d0e0f".
            var deviceContainerID = $"{bytes[3]:x2}{bytes[2]:x2}{bytes[1]:x2}{bytes[0]:x2}-" + $"{bytes[5]:x2}{bytes[4]:x2}-" + $"{bytes[7]:x2}{bytes[6]:x2}-" + $"{bytes[8]:x2}{bytes[9]:x2}-" + $"{bytes[10]:x2}{bytes[11]:x2}{bytes[12]:x2}{bytes[13]:x2}{bytes[14]:x2}{bytes[15]:x2}";
            // Both sides are lowered, so an upper-case UUID from discovery still matches the
            // lower-case hex built above.
            return deviceContainerID.ToLower() == UUID.ToLower();
        }
    }


    /// <summary>
    /// Owns the shared set of discovered printers and the discovery paths that fill it. Each public
    /// Get* method adds only devices passing IsHPDevice whose full serial is not yet a key, so the
    /// first path to report a serial keeps its object.
    /// </summary>
    public class PrinterDeviceHandler
    {
        /// <summary>
        /// Keyed by FullSerialNumber. It is concurrent because discovery tasks add entries from
        /// several threads at once.
        /// </summary>
        private ConcurrentDictionary<string, PrinterDevice> _PrinterDevices;
        /// <summary>
        /// Filled by WsdDiscoveryServer_Received during the listening window and keyed by the
        /// serial number each device reports.
        /// </summary>
        private ConcurrentDictionary<string, IWsdDiscoveredDevice> _wsdDiscoveredDevices;
        private IPSearcher _ipSearcher;

        public PrinterDeviceHandler()
        {
            _PrinterDevices = new ConcurrentDictionary<string, PrinterDevice>();
            _ipSearcher = new IPSearcher();
            _wsdDiscoveredDevices = new ConcurrentDictionary<string, IWsdDiscoveredDevice>();
        }

        /// <summary>
        /// Call this method to remove a specific printer from the list of HP Printers found
        /// </summary>
        /// <param name="fullSerialNumber">The full serial number for the printer you want to remove from the list</param>
        public void RemovePrinterDevice(string fullSerialNumber)
        {
            // A serial that is not present is ignored; a null serial throws inside ContainsKey and
            // is only logged.
            try
            {
                if (_PrinterDevices.ContainsKey(fullSerialNumber))
                {
                    _PrinterDevices.TryRemove(fullSerialNumber, out PrinterDevice printerDevice);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in RemovePrinterDevice(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// This is a public method which uses various private methods to discover HP Printers possibly connected to the computer
        /// </summary>
        public void GetHPPrintersFromWindowsQueue()
        {
            // Lists every Win32_Printer queue, then asks IPSearcher for registry-based device data
            // for each non-virtual queue in parallel, and blocks until all lookups end. Only
            // results with a non-empty FullSerialNumber that pass IsHPDevice are added.
            try
            {
                // May be null if the WMI query failed; the Count access then throws and the catch
                // ends the whole method.
                ManagementObjectCollection allPrinterCollection = GetPrintersFromWMI();
                var tasks = new List<Task>(allPrinterCollection.Count);
                foreach (var printer in allPrinterCollection)
                {
                    if (!IsVirtualPrinter(printer))
                    {
                        // The task is created unstarted so that the full list exists before any
                        // task runs; it captures the loop's printer, which C# gives a fresh
                        // variable on each foreach iteration.
                        var task = new Task(() =>
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("");
                                DebugLog.LogDebugMessage("Trying to get the IP Address from Registry for printer (" + printer?.ToString() + ") - Starting");
                            }
                            PrinterDevice printerDeviceFromRegistry = _ipSearcher?.GetPrinterDeviceFromRegistry(printer);
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Trying to get the IP Address from Registry for printer (" + printer?.ToString() + ") - Ending");
                                DebugLog.LogDebugMessage("");
                            }
                            if (printerDeviceFromRegistry != null && !string.IsNullOrEmpty(printerDeviceFromRegistry.FullSerialNumber))
                            {
                                if (DebugLog.IsDebug)
                                {
                                    DebugLog.LogDebugMessage("IP Address " + printerDeviceFromRegistry.Location + " found by Registry Keys to printer " + printer?.ToString());
                                }
                                if (printerDeviceFromRegistry.IsHPDevice)
                                {
                                    // ContainsKey followed by TryAdd: if two tasks race for the
                                    // same serial, TryAdd simply returns false for the second, so
                                    // the first object stays.
                                    if (!_PrinterDevices.ContainsKey(printerDeviceFromRegistry.FullSerialNumber))
                                    {
                                        _PrinterDevices.TryAdd(printerDeviceFromRegistry.FullSerialNumber, printerDeviceFromRegistry);
                                    }
                                }
                            }
                        }, CommonUtils.CancellationToken);
                        tasks.Add(task);
                    }
                }
                // All tasks are started together and then waited on, so the call returns only
                // after every queue has been examined. A cancelled or faulted task makes WaitAll
                // throw, which lands in the catch.
                tasks.ForEach((task) => 
                {
                    task.Start();
                });
                Task.WaitAll(tasks.ToArray());
                allPrinterCollection.Dispose();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in DiscoverHPPrintersFromRegistry(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Call this method to fetch the printers from WSD Discovery
        /// </summary>
        public async Task GetHPPrintersFromWSDDiscovery()
        {
            // Runs in two phases: it listens for WSD announcements for 60 s, collecting devices by
            // serial number, then builds and enriches a PrinterDevice for each collected device in
            // parallel tasks and adds those that pass IsHPDevice.
            try
            {
                IWsdApiHelper wsdApiHelper = new Hp.WsdDiscovery.Facades.WsdApiHelper();
                IWsdDiscoveryServer wsdDiscoveryServer = new Hp.WsdDiscovery.Facades.WsdDiscoveryServer(wsdApiHelper);
                // Received runs on whatever thread the discovery server raises it, which is why
                // the collection it writes to is concurrent.
                wsdDiscoveryServer.Received += WsdDiscoveryServer_Received;
                // Cleared before starting so that results from an earlier run are not processed
                // again.
                _wsdDiscoveredDevices.Clear();
                // Start is awaited with a 60 s duration and then the calling thread is blocked for
                // another 60000 ms with Thread.Sleep, so the whole method takes at least a minute
                // while events fill the collection.
                await wsdDiscoveryServer.Start(new TimeSpan(0, 0, 60));

                System.Threading.Thread.Sleep(60000);

                wsdDiscoveryServer.Stop();

                var tasks = new List<Task>(_wsdDiscoveredDevices.Count);
                foreach (IWsdDiscoveredDevice wsdDevice in _wsdDiscoveredDevices.Values)
                {
                    // Each task depends only on its own wsdDevice plus the shared concurrent
                    // dictionaries, so the tasks can run in any order.
                    var task = new Task(() =>
                    {
                        // The device ID is expected in URN form: "urn:uuid:1234-abcd" splits into
                        // three parts and part 2, "1234-abcd", becomes UUID; if that part is empty
                        // the whole ID is used. An ID with fewer than three parts throws inside
                        // the task.
                        var urnID = wsdDevice.Id.Split(new[] { ':' });
                        var location = wsdDevice.Ipv4Address;
                        _ipSearcher.ConvertoToIPv4(ref location);
                        var printerDeviceFromWSD = new PrinterDevice()
                        {
                            FullSerialNumber = wsdDevice.SerialNumber,
                            Location = location,
                            UUID = string.IsNullOrEmpty(urnID[2]) ? wsdDevice.Id : urnID[2],
                            Manufacturer = wsdDevice.Manufacturer,
                            IsDefault = false,
                            WorkOffline = false,
                            IsInstalled = false,
                            PnpXAddrs = _ipSearcher.GetIPAddresses(location)
                        };

                        // Registry enrichment runs before the queue lookup; it can replace Name,
                        // ProductNumber and even FullSerialNumber with stored values.
                        printerDeviceFromWSD.TryReadingPrinterDataFromDORDALIOBySerialNumber();

                        // Needs UUID, set in the initializer above, to find the queue whose
                        // container ID matches.
                        printerDeviceFromWSD.TryReadingPendingPrinterDataFromRegistry();

                        // Only devices still lacking a product number after the registry step are
                        // queried over the network, using the raw WSD IPv4 address rather than the
                        // converted location.
                        if (printerDeviceFromWSD.IsHPDevice && string.IsNullOrEmpty(printerDeviceFromWSD.ProductNumber))
                        {
                            // Only the product data is taken from the printer; the queue, addresses
                            // and manufacturer found above stay.
                            var printerDeviceFromLEDM = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(
                            wsdDevice.Ipv4Address);
                            if (printerDeviceFromLEDM != null)
                            {
                                printerDeviceFromWSD.Name = printerDeviceFromLEDM.Name;
                                printerDeviceFromWSD.ProductNumber = printerDeviceFromLEDM.ProductNumber;
                                printerDeviceFromWSD.ImageFile = printerDeviceFromLEDM.ImageFile;
                                printerDeviceFromWSD.ImageUri = printerDeviceFromLEDM.ImageUri;
                                printerDeviceFromWSD.ProductLineCode = printerDeviceFromLEDM.ProductLineCode;
                            }
                        }
                

                        // QueueName is set only when a print queue matched the device, so this
                        // block is what marks WSD devices as installed.
                        if (!string.IsNullOrEmpty(printerDeviceFromWSD.QueueName) && !string.IsNullOrWhiteSpace(printerDeviceFromWSD.QueueName))
                        {
                            ManagementObjectCollection printerCollectionFromWMI
                                = GetPrintersFromWMI(printerDeviceFromWSD.QueueName);
                            // State is copied only when exactly one Win32_Printer row matches the
                            // queue name; zero rows leave IsInstalled false.
                            if (printerCollectionFromWMI.Count == 1)
                            {
                                foreach (var printer in printerCollectionFromWMI)
                                {
                                    if (!IsVirtualPrinter(printer))
                                    {
                                        printerDeviceFromWSD.IsDefault = (bool)printer["Default"];
                                        printerDeviceFromWSD.WorkOffline = (bool?)printer["WorkOffline"];
                                        printerDeviceFromWSD.IsInstalled = true;
                                    }
                                }
                            }
                            printerCollectionFromWMI.Dispose();
                        }

                        // Added only after all enrichment, so a device whose Manufacturer came
                        // only from the queue's PnPData can still qualify.
                        if (printerDeviceFromWSD.IsHPDevice)
                        {
                            if (!_PrinterDevices.ContainsKey(printerDeviceFromWSD.FullSerialNumber))
                            {
                                _PrinterDevices.TryAdd(printerDeviceFromWSD.FullSerialNumber, printerDeviceFromWSD);
                            }
                        }

                    }, CommonUtils.CancellationToken);
                    tasks.Add(task);
                }

                tasks.ForEach((task) =>
                {
                    task.Start();
                });
                Task.WaitAll(tasks.ToArray());
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetHPPrintersFromWSDDiscovery(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Stores each announced device with a non-empty serial number the first time that serial
        /// is seen; later announcements of the same serial and devices without a serial are
        /// dropped.
        /// </summary>
        private void WsdDiscoveryServer_Received(object sender, IWsdDiscoveryReceivedEventArgs e)
        {
            try
            {
                if (e != null && e.Device != null)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("WSDDiscovery has discovered device => Device name = "
                            + e.Device.Name + " | IP = " + e.Device.Ipv4Address);
                    }

                    // Serial is required because it is the key here and later becomes the key in
                    // _PrinterDevices.
                    if (!string.IsNullOrEmpty(e.Device.SerialNumber))
                    {
                        if (!_wsdDiscoveredDevices.ContainsKey(e.Device.SerialNumber))
                        {
                            _wsdDiscoveredDevices.TryAdd(e.Device.SerialNumber, e.Device);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in WsdDiscoveryServer_Received(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Call this method to fetch the printers from Address Resolution Protocol
        /// </summary>
        public void GetHPPrintersFromARP()
        {
            // Takes the devices IPSearcher found through ARP and, for each, looks for a
            // non-virtual Win32_Printer queue whose port matches the device's UUID or queue name,
            // marking it installed with that queue's default and offline state. All devices
            // passing IsHPDevice are added afterwards, installed or not; the work runs
            // sequentially.
            try
            {
                // If _ipSearcher were null, null would reach the ConcurrentBag constructor, which
                // throws, and the catch ends the method.
                var printerDevices = 
                    new ConcurrentBag<PrinterDevice>(_ipSearcher?.GetPrinterDeviceFromARP());
                if (printerDevices != null && printerDevices.Count > 0)
                {
                    ManagementObjectCollection allPrinterCollection = GetPrintersFromWMI();

                    foreach (var printerDevice in printerDevices)
                    {
                        // The same WMI collection is enumerated again for every ARP device; the
                        // first matching queue wins and ends the inner loop.
                        foreach (var printer in allPrinterCollection)
                        {
                            if (!IsVirtualPrinter(printer))
                            {
                                var portName = printer["PortName"]?.ToString();
                                var isDefault = (bool?)printer["Default"];
                                var workOffline = (bool?)printer["WorkOffline"];
                                // A queue counts as this device's only if either IPSearcher
                                // comparison returns true; a null result from either call is
                                // treated as no match.
                                if (_ipSearcher?.MatchPrinterPortAndUUID(portName, printerDevice.UUID) != true &&
                                   _ipSearcher?.MatchPrinterPortNameAndPrinterQueueName(portName, printerDevice.QueueName) != true)
                                {
                                    continue;
                                }
                                printerDevice.IsDefault = isDefault ?? false;
                                printerDevice.WorkOffline = workOffline;
                                printerDevice.IsInstalled = true;
                                break;
                            }
                        }

                        // Checked whether or not a queue matched, so uninstalled ARP devices are
                        // still recorded with IsInstalled false.
                        if (printerDevice.IsHPDevice)
                        {
                            if (!_PrinterDevices.ContainsKey(printerDevice.FullSerialNumber))
                            {
                                _PrinterDevices.TryAdd(printerDevice.FullSerialNumber, printerDevice);
                            }
                        }
                    }
                    allPrinterCollection.Dispose();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in DiscoverHPPrintersFromARP(): " + ex.Message);
                }
            }
        }

        /// <summary>
        /// To determine whether a specific entry in Windows Win32_Printer class is a Virtual PDF Printer
        /// </summary>
        /// <param name="printer">An entry in the Win32_Printer class</param>
        /// <returns>TRUE if the printer is a Virtual PDF Printer</returns>
        private bool IsVirtualPrinter(ManagementBaseObject printer)
        {
            // Becomes true when DeviceID contains any listed name as a case-sensitive substring,
            // e.g. a queue whose DeviceID includes "Fax" anywhere. If DeviceID is missing, the
            // exception is logged and the printer is treated as not virtual.
            var IsVirtualPrinter = false;
            try
            {
                var virtualPrinters = new string[] { "Microsoft Print to PDF",
                        "Adobe PDF",
                        "Print as a PDF",
                        "Microsoft XPS Document Writer",
                        "Send To OneNote",
                        "Microsoft Office Live Meeting",
                        "Fax",
                        "Journal Note Writer",
                        "OneNote",
                        "HPSECUREPRINT"
                    };

                string deviceID = printer["DeviceID"].ToString();
                (virtualPrinters.ToList()).ForEach((device) =>
                {
                    // Return only leaves the lambda for this entry; the captured flag carries the
                    // result, and the remaining names are still checked.
                    if (deviceID.Contains(device))
                    {
                        IsVirtualPrinter = true;
                        return;
                    }
                });
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in IsVirtualPrinter(): " + ex.Message);
                }
            }
            return IsVirtualPrinter;
        }

        /// <summary>
        /// Get printers from WMI (Windows Management Instrumentation)
        /// </summary>
        /// <returns>A ManagementObjectCollection containing a collection from the Win32_Printer class</returns>
        private ManagementObjectCollection GetPrintersFromWMI(string deviceID = null)
        {
            // Returns null on any WMI failure; callers own the returned collection and dispose it.
            ManagementObjectCollection printerCollection = null;
            try
            {
                string selectStatement = @"select DeviceID, Name, Default, PortName, WorkOffline from Win32_Printer";
                if (!string.IsNullOrEmpty(deviceID) && !string.IsNullOrWhiteSpace(deviceID))
                {
                    // Escapes for the WQL string literal: each backslash is doubled and each
                    // single quote gets a backslash, so a queue named \\srv\Bob's becomes
                    // \\\\srv\\Bob\'s before it is placed in quotes.
                    string escapedDeviceID = deviceID.Replace(@"\", @"\\").Replace("'", @"\'");
                    selectStatement += @" Where DeviceID = '" + escapedDeviceID + @"'";
                }
                // Only the searcher is disposed here; the collection it returned stays usable.
                using (var searcher = new ManagementObjectSearcher(selectStatement))
                {
                    printerCollection = searcher.Get();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrintersFromWMI() => " + ex.Message);
                }
            }
            return printerCollection;
        }

        /// <summary>
        /// Returns whether any HP printer has been detected or not
        /// </summary>
        public bool HPPrinterDetected { get => _PrinterDevices?.Count > 0; }

        /// <summary>
        /// Maps a partial serial to a stored full key by substring search. Only inputs of 10 to 14
        /// characters are searched, e.g. the 10-char SerialNumber "ABCDEFGHIJ" finds key
        /// "ABCDEFGHIJKL"; shorter or longer inputs give null.
        /// </summary>
        private string GetFullSerialNumberFromPartialKey(string partialSerialNumber)
        {
            string fullSerialNumber = null;
            try
            {
                // A null partial serial throws on Length and is logged, giving null.
                if (_PrinterDevices != null && partialSerialNumber.Length >= 10 && partialSerialNumber.Length < 15)
                {
                    // Every key is checked and the return only leaves the lambda, so when several
                    // keys contain the input, the one visited last is kept.
                    _PrinterDevices.Keys.ToList().ForEach((key) =>
                    {
                        if (key.Contains(partialSerialNumber))
                        {
                            fullSerialNumber = key;
                            return;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetFullSerialNumberFromPartialKey() => " + ex.Message);
                }
            }
            return fullSerialNumber;
        }

        /// <summary>
        /// Returns a snapshot copy of the stored devices, so later discovery does not change the
        /// array; no ordering is applied, and null is returned only if copying failed.
        /// </summary>
        public PrinterDevice[] GetPrinterDevices()
        {
            PrinterDevice[] allPrintersSorted = null;
            try
            {
                allPrintersSorted = _PrinterDevices.Values.ToArray();
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterDevices() => " + ex.Message);
                }
            }
            return allPrintersSorted;
        }

        /// <summary>
        /// Finds only devices already in the dictionary, and only through
        /// GetFullSerialNumberFromPartialKey, so the input must be 10 to 14 characters long; a full
        /// serial of 15 or more characters returns null even if it is a key.
        /// </summary>
        public PrinterDevice GetPrinterDevice(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber) || string.IsNullOrWhiteSpace(serialNumber))
            {
                return null;
            }
            PrinterDevice printerById = null;
            try
            {
                string fullSerialNumber = GetFullSerialNumberFromPartialKey(serialNumber);
                if (!string.IsNullOrEmpty(fullSerialNumber) && _PrinterDevices.ContainsKey(fullSerialNumber))
                {
                    printerById = _PrinterDevices[fullSerialNumber];
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterDevice() => " + ex.Message);
                }
            }
            return printerById;
        }

        /// <summary>
        /// Discovers one printer on demand through FunctionDiscovery, builds a PrinterDevice from
        /// the answer, enriches it from the registry and, if a print queue matches, from WMI. It
        /// returns the built device whether or not it was stored; it is added to the dictionary
        /// only when a queue was found and IsHPDevice holds.
        /// </summary>
        public PrinterDevice MatchPrinterDevice(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber) || string.IsNullOrWhiteSpace(serialNumber))
            {
                return null;
            }

            PrinterDevice printerSearched = null;
            try
            {
                // If the input resolves to a stored full key, discovery searches by that key;
                // otherwise the input is passed through unchanged.
                string fullSerialNumber = GetFullSerialNumberFromPartialKey(serialNumber);
                DiscoveredPrinterData discoveredPrinterData = null;
                using (FunctionDiscovery functionDiscovery = new FunctionDiscovery())
                {
                    if (!string.IsNullOrEmpty(fullSerialNumber) && !string.IsNullOrWhiteSpace(fullSerialNumber))
                    {
                        discoveredPrinterData = functionDiscovery.Discover(fullSerialNumber);
                    }
                    else
                    {
                        discoveredPrinterData = functionDiscovery.Discover(serialNumber);
                    }
                }
                if (discoveredPrinterData != null)
                {
                    string locationIP = null;
                    // Takes the first address made of four dot-separated parts; if none has that
                    // shape, the presentation URL is used instead.
                    foreach (var eachIP in discoveredPrinterData.IpAddress)
                    {
                        if (eachIP.Split(new[] { '.' }).Length == 4)
                        {
                            locationIP = eachIP;
                            break;
                        }
                    }

                    if (locationIP == null)
                    {
                        locationIP = discoveredPrinterData.PresentationUrl;
                        locationIP = locationIP.Trim().Replace(@"http://", "");
                        _ipSearcher.ConvertoToIPv4(ref locationIP);
                    }

                    // Same URN handling as for WSD devices: part 2 of a colon-split UUID is used,
                    // or the whole text when that part is empty.
                    var urnID = discoveredPrinterData.Uuid.Split(new[] { ':' });

                    printerSearched = new PrinterDevice()
                    {
                        FullSerialNumber = discoveredPrinterData.SerialNumber,
                        IsInstalled = false,
                        Location = locationIP,
                        ProductNumber = discoveredPrinterData.ModelNumber,
                        UUID = string.IsNullOrEmpty(urnID[2]) ? discoveredPrinterData.Uuid : urnID[2],
                        Manufacturer = discoveredPrinterData.Manufacturer,
                        PnpXAddrs = _ipSearcher.GetIPAddresses(locationIP)
                    };

                    // The registry step runs before the queue lookup and may overwrite fields set
                    // in the initializer above, such as ProductNumber.
                    printerSearched.TryReadingPrinterDataFromDORDALIOBySerialNumber();

                    printerSearched.TryReadingPendingPrinterDataFromRegistry();

                    // Without a matching queue the device is neither marked installed nor stored,
                    // and only a debug message is written.
                    if (!string.IsNullOrEmpty(printerSearched.QueueName))
                    {
                        ManagementObjectCollection printerCollectionFromWIM
                            = GetPrintersFromWMI(printerSearched.QueueName);
                        foreach (var printer in printerCollectionFromWIM)
                        {
                            if (!IsVirtualPrinter(printer))
                            {
                                printerSearched.IsDefault = (bool)printer["Default"];
                                printerSearched.WorkOffline = (bool?)printer["WorkOffline"];
                                printerSearched.PortName = (string)printer["PortName"];
                                printerSearched.IsInstalled = true;
                            }
                        }
                        printerCollectionFromWIM.Dispose();
                        // The IsHPDevice check sits inside the queue branch, so only devices with
                        // a queue can enter the shared dictionary here.
                        if (printerSearched.IsHPDevice)
                        {
                            if (!_PrinterDevices.ContainsKey(printerSearched.FullSerialNumber))
                            {
                                _PrinterDevices.TryAdd(printerSearched.FullSerialNumber, printerSearched);
                            }
                        }
                    }
                    else if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage("Could not match Printer Queue Name againt Printer Device => "
                            + printerSearched.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in GetPrinterDevice() => " + ex.Message);
                }
            }
            return printerSearched;
        }

        /// <summary>
        /// Passes the conversion to IPSearcher, which rewrites the string in place; a caller with
        /// only a handler can use it without holding an IPSearcher.
        /// </summary>
        internal void ConvertoToIPv4(ref string printerIPAddress)
        {
            _ipSearcher.ConvertoToIPv4(ref printerIPAddress);
        }
    }
}
