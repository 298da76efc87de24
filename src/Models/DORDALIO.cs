/*
 * Reads and writes a per-serial-number registry subtree under HKEY_LOCAL_MACHINE and drives an
 * external support application through a custom protocol, its process list and a profile file.
 * IsDeviceManaged reads a device's subkey and packs what it finds into ManagedResult bit flags.
 * AddDeviceToProfile gets a nickname from GetDefaultNickname and hands off to AddDevice, which
 * writes device data through a framework service whose members are called by name. The Launch*
 * wrappers all funnel into Launch, and Refresh uses the process count to decide whether to send
 * them. Each public path catches its own exceptions, logs them only when debug logging is on, and
 * returns a default.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Utilities = IXVEVO.SupportFramework.Common.Utilities;
using Microsoft.Win32;

namespace ObvoFen.Models
{
    internal static class DORDALIO
    {
        /// <summary>
        /// Built once, when the type is first used, from two helper path segments. The trailing
        /// backslash lets callers append a trimmed serial number directly to get that device's
        /// subkey.
        /// </summary>
        private static readonly string devicesKeyPath = String.Concat("SOFTWARE\\", Utilities.DORDALIOCommon.Set64BitPath(), CommonUtils.GetHPPath(), "\\HPActiveSupport\\Devices\\");

        /// <summary>
        /// Reports a device as managed only when its subkey exists, has a non-empty NickName and is
        /// not marked removed. ManagedResult carries the flags gathered on the way. For example,
        /// key plus nickname gives 1|2 = 3 and IsManaged true, while key plus nickname plus
        /// IsRemoved "true" gives 1|2|4 = 7 and IsManaged false. A blank serial gives -1; any
        /// exception, including a null serial whose Trim throws, gives -2 and replaces flags
        /// already set.
        /// </summary>
        internal static ManagedDevice IsDeviceManaged(string serialNumber)
        {
            // The defaults describe a device with no subkey: not managed, result 0, which is also
            // what comes back when the key is absent.
            var managedDevice = new ManagedDevice { IsManaged = false, ManagedResult = (int)ManagedResult.Empty };
            int managedResult = (int)ManagedResult.Empty;
            try
            {
                if (!String.IsNullOrEmpty(serialNumber.Trim()))
                {
                    // Opened read-only; a missing subkey comes back as null rather than an
                    // exception, which leaves the result at 0.
                    using (RegistryKey printerKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath + serialNumber.Trim()))
                    {
                        if (printerKey != null)
                        {
                            managedResult |= (int)ManagedResult.HasPrinterKey;

                            bool isRemoved;
                            // A missing value defaults to "false", and a value Boolean.TryParse
                            // cannot read also leaves isRemoved false, so only a parseable true
                            // marks the device removed.
                            Boolean.TryParse(printerKey.GetValue("IsRemoved", "false").ToString(), out isRemoved);
                            string nickName = printerKey.GetValue("NickName", String.Empty).ToString();

                            managedResult |= isRemoved ? (int)ManagedResult.IsRemoved : 0;
                            managedResult |= String.IsNullOrEmpty(nickName) ? 0 : (int)ManagedResult.HasNickname;

                            // The decision is taken from the accumulated flags rather than the
                            // locals, so IsManaged always agrees with what ManagedResult reports.
                            if ((managedResult & (int)ManagedResult.HasNickname) != 0 && (managedResult & (int)ManagedResult.IsRemoved) == 0)
                            {
                                managedDevice.IsManaged = true;
                            }
                        }
                    }
                }
                else
                {
                    // Error codes are assigned rather than OR'd in. They are negative, so they
                    // never mix with the positive flags.
                    managedResult = (int)ManagedResult.NoSerialNumberProvided;
                }
            }
            catch (Exception e)
            {
                managedResult = (int)ManagedResult.ExceptionThrown;
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in IsDeviceManaged(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }

            // Debug logging is checked before each message is built, so no string work happens
            // when it is off.
            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage("Printer managed by DORDALIO => " + managedDevice.IsManaged.ToString(), Utilities.DebugLog.IndentType.None);
            }

            // This is set after the try/catch so the no-serial and exception codes also reach the
            // caller.
            managedDevice.ManagedResult = managedResult;
            return managedDevice;
        }

        /// <summary>
        /// Returns true only when the device has a non-blank serial number and AddDevice completes.
        /// Otherwise it returns false, including on any exception, and nothing is written here.
        /// </summary>
        internal static bool AddDeviceToProfile(PrinterDevice printerDevice)
        {
            bool result = false;
            try
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage(String.Format("AddDeviceToProfile({0})", printerDevice.ToString()), Utilities.DebugLog.IndentType.None);
                }

                if (printerDevice != null && !String.IsNullOrEmpty(printerDevice.SerialNumber.Trim()))
                {
                    // GetDefaultNickname falls back to a fixed English name, so the profile is
                    // given some nickname even when localization fails.
                    string defaultNickname = GetDefaultNickname();
                    if (!String.IsNullOrEmpty(defaultNickname))
                    {
                        result = AddDevice(defaultNickname, printerDevice);
                    }
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in AddDeviceToProfile(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the device properties through the framework service and adds the device to the
        /// profile. When this does not finish, the serial number's subkey is deleted in finally if
        /// this call created it.
        /// </summary>
        private static bool AddDevice(string defaultNickname, PrinterDevice printerDevice)
        {
            bool result = false;
            RegistryKey devicesKey = null;
            RegistryKey printerKey = null;
            bool printerKeyCreated = false;
            string serialNumber = printerDevice.SerialNumber.Trim();
            object serviceInstance = null;
            try
            {
                // A product number and a full serial number are required as well as the serial. If
                // either is blank, all registry work is skipped and false is returned.
                if (printerDevice != null && !String.IsNullOrEmpty(printerDevice.ProductNumber.Trim()) && !String.IsNullOrEmpty(printerDevice.FullSerialNumber.Trim()))
                {
                    // Opened writable because the child key may need to be created here and later
                    // deleted through this handle in finally.
                    devicesKey = Registry.LocalMachine.OpenSubKey(devicesKeyPath, true);
                    if (devicesKey != null)
                    {
                        // An existing subkey is reused and left in place on failure; only a subkey
                        // created by this call is flagged for rollback.
                        printerKey = devicesKey.OpenSubKey(serialNumber, true);
                        if (printerKey == null)
                        {
                            printerKey = devicesKey.CreateSubKey(serialNumber, RegistryKeyPermissionCheck.ReadWriteSubTree);
                            printerKeyCreated = true;
                        }

                        if (printerKey != null)
                        {
                            // Clearing NickName and IsRemoved first undoes any earlier removal.
                            // Until the profile call supplies a nickname, IsDeviceManaged reports
                            // the device as unmanaged. The false argument means a missing value is
                            // not an error.
                            printerKey.DeleteValue("NickName", false);
                            printerKey.DeleteValue("IsRemoved", false);

                            // The service object is fetched once by member name and reused as the
                            // target of every later call, so all property writes and the profile
                            // add go to the same instance.
                            serviceInstance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance", null, null);

                            // Each property call passes serial, value name, value and registry
                            // kind. Their bool results are not inspected, so only an exception
                            // stops the sequence.
                            object[] parameters = new object[] { serialNumber, "ProductNumber", printerDevice.ProductNumber, RegistryValueKind.String };
                            CommonUtils.InvokeHPFrameworkServiceInterface<bool>("AddOrModifyDeviceProperty", parameters, serviceInstance);

                            parameters = new object[] { serialNumber, "FullSerialNumber", printerDevice.FullSerialNumber, RegistryValueKind.String };
                            CommonUtils.InvokeHPFrameworkServiceInterface<bool>("AddOrModifyDeviceProperty", parameters, serviceInstance);

                            parameters = new object[] { serialNumber, "DetectMethod", "PSDr", RegistryValueKind.String };
                            CommonUtils.InvokeHPFrameworkServiceInterface<bool>("AddOrModifyDeviceProperty", parameters, serviceInstance);

                            parameters = new object[] { serialNumber, "ProductType", "1", RegistryValueKind.String };
                            CommonUtils.InvokeHPFrameworkServiceInterface<bool>("AddOrModifyDeviceProperty", parameters, serviceInstance);

                            // The profile add comes after all properties are written. Refreshing
                            // device info for all devices is the last step.
                            parameters = new object[] { serialNumber, defaultNickname };
                            CommonUtils.InvokeHPFrameworkServiceInterface<object>("AddDeviceToProfile", parameters, serviceInstance);

                            CommonUtils.InvokeHPFrameworkServiceInterface<object>("UpdatePIDInfoForAllDevices", null, serviceInstance);

                            // Reached only when every call above returned without throwing. Any
                            // exception leaves result false, which triggers the rollback in
                            // finally.
                            result = true;

                            if (Utilities.DebugLog.IsDebug)
                            {
                                Utilities.DebugLog.LogDebugMessage(String.Format("AddDevice({0}, {1});", defaultNickname, printerDevice.ToString()), Utilities.DebugLog.IndentType.None);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in AddDevice(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            finally
            {
                printerKey?.Close();
                // The printer key is closed before the delete, which takes its child keys too.
                if (!result && printerKeyCreated)
                {
                    // With false as the second argument, DeleteSubKeyTree does not throw if the
                    // subkey is already gone.
                    devicesKey.DeleteSubKeyTree(serialNumber, false);
                }
                devicesKey?.Close();
            }
            return result;
        }

        /// <summary>
        /// Asks the engine for a localized default device name. It keeps the English default when
        /// the engine returns null or empty or throws, so the result is never empty.
        /// </summary>
        private static string GetDefaultNickname()
        {
            string defaultNickname = "My printer";
            try
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Getting localized default Nickname.", Utilities.DebugLog.IndentType.None);
                }

                string localizedNickname = CommonUtils.InvokeDORDALIOEngine<string>("ProfileCommon", "SetDefaultDeviceName", new object[] { "1" }, null);

                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage(!String.IsNullOrEmpty(localizedNickname) ? "Localized NickName: " + localizedNickname : "Issue in getting Localized Nickname. Using English Nickname: " + defaultNickname, Utilities.DebugLog.IndentType.None);
                }

                if (!String.IsNullOrEmpty(localizedNickname))
                {
                    defaultNickname = localizedNickname;
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("An exception occurred while checking defaultNickname." + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }

            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("GetDefaultNickName() => {0}", defaultNickname), Utilities.DebugLog.IndentType.None);
            }
            return defaultNickname;
        }

        /// <summary>
        /// Each Launch wrapper only logs, then forwards a command name and a fixed launch point
        /// value to Launch.
        /// </summary>
        internal static void LaunchUpdates(string serialNumber, int waitMSeconds = 0)
        {
            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("LaunchUpdates({0},{1})", serialNumber, waitMSeconds), Utilities.DebugLog.IndentType.None);
            }
            Launch(serialNumber, "Updates", "70", waitMSeconds);
        }

        internal static void LaunchAnalyze(string serialNumber, int waitMSeconds = 0)
        {
            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("LaunchAnalyze({0},{1})", serialNumber, waitMSeconds), Utilities.DebugLog.IndentType.None);
            }
            Launch(serialNumber, "Analyze", "72", waitMSeconds);
        }

        internal static void LaunchGetAssist(string serialNumber, int waitMSeconds = 0)
        {
            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("LaunchGetAssist({0},{1})", serialNumber, waitMSeconds), Utilities.DebugLog.IndentType.None);
            }
            Launch(serialNumber, "GetAssist", "71", waitMSeconds);
        }

        /// <summary>
        /// Null serial and launch point leave the request with only the command pair.
        /// </summary>
        internal static void LaunchDiags(int waitMSeconds = 0)
        {
            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("LaunchDiags({0})", waitMSeconds), Utilities.DebugLog.IndentType.None);
            }
            Launch(null, "diags", null, waitMSeconds);
        }

        /// <summary>
        /// Builds the argument pairs in a fixed order: the command pair first, then Device and
        /// LaunchPoint only when they are non-empty. It passes them to the custom protocol
        /// launcher. For example, LaunchAnalyze("ABC", 0) sends command Analyze, Device ABC and
        /// LaunchPoint 72, then returns at once.
        /// </summary>
        private static void Launch(string serialNumber, string dordalioCommand, string launchPoint = null, int waitMSeconds = 0)
        {
            try
            {
                var arguments = new List<Tuple<string, string>>();
                arguments.Add(new Tuple<string, string>("HPSupportAssistant", dordalioCommand));

                if (!String.IsNullOrEmpty(serialNumber))
                {
                    arguments.Add(new Tuple<string, string>("Device", serialNumber));
                }

                if (!String.IsNullOrEmpty(launchPoint))
                {
                    arguments.Add(new Tuple<string, string>("LaunchPoint", launchPoint));
                }

                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage(String.Format("Launch({0},{1},{2})", serialNumber, dordalioCommand, waitMSeconds), Utilities.DebugLog.IndentType.None);
                }

                CommonUtils.LaunchCustomProtocol(arguments.ToArray());
                // Blocks the calling thread for the requested wait after the launch. A wait of 0
                // only yields, -1 blocks indefinitely, and any other negative value makes
                // Thread.Sleep throw, which the catch logs.
                Thread.Sleep(waitMSeconds);
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in Launch(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Acts only when at least one process of the external application is found. It sends
        /// diags, then GetAssist for CommonUtils.CurrentPrinterDevice, sleeping after each, so a
        /// wait of 500 blocks for about 1000 ms in total. When no process is found it only logs.
        /// </summary>
        internal static void Refresh(int waitMSeconds = 0)
        {
            try
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage(String.Format("Try to refresh DORDALIO - Call Refresh({0})", waitMSeconds), Utilities.DebugLog.IndentType.None);
                }

                if (IsDORDALIORunning())
                {
                    LaunchDiags(waitMSeconds);
                    LaunchGetAssist(CommonUtils.CurrentPrinterDevice.SerialNumber, waitMSeconds);
                }
                else if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("DORDALIO is not running, so no refresh executed. It will be launched instead.", Utilities.DebugLog.IndentType.None);
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in Refresh(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
        }

        /// <summary>
        /// Any failure while counting yields false, so callers treat an error as not running.
        /// </summary>
        public static bool IsDORDALIORunning()
        {
            bool result = false;
            try
            {
                result = DORDALIOInstancesCount() > 0;
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in IsDORDALIORunning() => " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }

        public static int DORDALIOInstancesCount()
        {
            int result = 0;
            try
            {
                // Counts all local processes with the given executable name, without extension; no
                // match gives 0.
                result = Process.GetProcessesByName("HPSF").Count();
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in DORDALIOInstancesCount() => " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }

        /// <summary>
        /// Treats the profile as logged in when a fixed profile file exists under the user's local
        /// application data folder. Its content is not read, and an error while building or
        /// checking the path yields false.
        /// </summary>
        internal static bool IsProfileLoggedIn()
        {
            bool result = false;
            try
            {
                result = File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MellaDor\\HP Support Framework\\Profile\\profile.json"));
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in IsProfileLoggedIn : " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }

            if (Utilities.DebugLog.IsDebug)
            {
                Utilities.DebugLog.LogDebugMessage(String.Format("IsProfileLoggedIn() => {0}", result), Utilities.DebugLog.IndentType.None);
            }
            return result;
        }

        /// <summary>
        /// The result of IsDeviceManaged: the yes/no answer plus the ManagedResult value behind it,
        /// stored as an int.
        /// </summary>
        internal class ManagedDevice
        {
            public bool IsManaged { get; set; }

            public int ManagedResult { get; set; }
        }

        /// <summary>
        /// Positive members are bit flags combined with |, so values such as 3 or 7 are valid
        /// results that match no single name. Negative members are whole error codes.
        /// </summary>
        public enum ManagedResult
        {
            ExceptionThrown = -2,
            NoSerialNumberProvided = -1,
            Empty = 0,
            HasPrinterKey = 1,
            HasNickname = 2,
            IsRemoved = 4,
            HasProfileNickname = 8,
            IsRemovedProfile = 16
        }
    }
}
