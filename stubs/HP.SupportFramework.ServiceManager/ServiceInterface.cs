// Stand-in for the support assistant's service manager (HP.SupportFramework.ServiceManager). Device
// records live where the host keeps them, HKLM\SOFTWARE\MellaDor\HPActiveSupport\Devices\<serial>
// (32-bit view), and product data is answered from them. The host's web services (update lists, product
// data refresh, ad keys) are not here: the update list has no answer, the refresh does nothing and no ad
// key is known.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HP.SupportFramework.Common.Devices;
using Microsoft.Win32;

namespace HP.SupportFramework.ServiceManager.Interfaces
{
    public class ServiceInterface
    {
        private const string DevicesKey = @"SOFTWARE\MellaDor\HPActiveSupport\Devices";

        public static ServiceInterface Instance { get; } = new ServiceInterface();

        public bool AddOrModifyDeviceProperty(string serialNumber, string name, string value, RegistryValueKind kind)
        {
            return WriteDevice(serialNumber, device => device.SetValue(name, value, kind));
        }

        public bool AddDeviceToProfile(string serialNumber, string nickName)
        {
            return WriteDevice(serialNumber, device =>
            {
                device.SetValue("NickName", nickName, RegistryValueKind.String);
                device.SetValue("IsRemoved", "false", RegistryValueKind.String);
            });
        }

        /// <summary>One result for each product number, null where no device record has that product.</summary>
        public object[] GetDevicesInfoFromPID(string appName, List<string> busyFor, object options, List<string> productNumbers)
        {
            if (productNumbers == null)
            {
                return null;
            }
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey devices = baseKey.OpenSubKey(DevicesKey))
            {
                return productNumbers.Select(productNumber => FindProduct(devices, productNumber)).ToArray();
            }
        }

        public IList GetDeviceUpdateList(IList devices, string md5ServiceUrl)
        {
            return null;
        }

        public void UpdatePIDInfoForAllDevices()
        {
        }

        public Dictionary<string, string> GetHostAndKey()
        {
            return new Dictionary<string, string>();
        }

        private static bool WriteDevice(string serialNumber, Action<RegistryKey> write)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey device = baseKey.CreateSubKey(DevicesKey + "\\" + serialNumber))
                {
                    write(device);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static ProductIDServiceResult FindProduct(RegistryKey devices, string productNumber)
        {
            foreach (string serialNumber in devices?.GetSubKeyNames() ?? new string[0])
            {
                using (RegistryKey device = devices.OpenSubKey(serialNumber))
                {
                    string deviceProduct = device?.GetValue("ProductNumber")?.ToString();
                    if (!string.IsNullOrEmpty(productNumber) && deviceProduct != null && deviceProduct.StartsWith(productNumber, StringComparison.OrdinalIgnoreCase))
                    {
                        return new ProductIDServiceResult
                        {
                            ProductNumber = deviceProduct,
                            LgImgUri = device.GetValue("LgImgUri")?.ToString(),
                            ProductLineCode = device.GetValue("ProductLineCode")?.ToString(),
                            ProductName = device.GetValue("ProductName")?.ToString()
                        };
                    }
                }
            }
            return null;
        }
    }
}
