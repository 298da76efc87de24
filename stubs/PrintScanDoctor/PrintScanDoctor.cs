// Stand-in for the printer diagnosis engine (PrintScanDoctor.dll). It runs the one test the program asks
// for, "printer offline", on the Windows print queue through WMI (Win32_Printer): the queue is offline when
// it is set to work offline or reports the offline state. A fix request sets the queue back online and
// reports that one action; a fix request for a queue that is not found reports one failed action.
// Installing installs the inbox driver, then adds a Standard TCP/IP port and a print queue for the address.
using System;
using System.Collections.Generic;
using System.Management;
using Hp.PrintScanDoctor.Enums;

namespace Hp.PrintScanDoctor.Enums
{
    public enum TestId { PrinterOffline }

    public enum RequestType { None, Event }

    public enum DiagnoseResult { OnlinePrinter, OfflinePrinter }

    public enum FixActionStatus { Success, Fail }

    public enum PsdrInstallResult { Success, Warning, Fail }

    public enum PsdrUpdateDriverResult { Fail }
}

namespace Hp.PrintScanDoctor
{
    public class PsdrTestRequest
    {
        public TestId Id { get; set; }

        /// <summary>Event only checks; None also tries to fix what the check finds.</summary>
        public RequestType Type { get; set; }

        public string SerialNumber { get; set; }

        public string PrintQueueName { get; set; }
    }

    public class DiagnoseInfo
    {
        public DiagnoseResult Result { get; set; } = DiagnoseResult.OfflinePrinter;
    }

    public class FixAction
    {
        public string Name { get; set; }

        public FixActionStatus Status { get; set; }
    }

    public class FixInfo
    {
        public List<FixAction> AttemptedFixActionList { get; } = new List<FixAction>();
    }

    public class PsdrTestResponse
    {
        public DiagnoseInfo DiagnoseInfo { get; } = new DiagnoseInfo();

        public FixInfo FixInfo { get; } = new FixInfo();
    }

    public class PsdrInstallRequest
    {
        public string IpAddress { get; set; }

        public string UUId { get; set; }

        /// <summary>Reports a driver update after an install; this engine installs with an inbox driver and updates none.</summary>
        public event Action<PsdrUpdateDriverResponse> UpdateDriverResponse;
    }

    public class PsdrUpdateDriverResponse
    {
        public PsdrUpdateDriverResult Result { get; set; }

        public string Message { get; set; }
    }

    public class PsdrInstallPrinterResponse
    {
        public PsdrInstallResult Result { get; set; }

        public string Message { get; set; }
    }

    public class PrintScanDoctor
    {
        private const string InboxDriver = "Microsoft PCL6 Class Driver";

        /// <summary>A queue that cannot be found is reported offline, and a fix for it fails.</summary>
        public PsdrTestResponse RunSingleTest(PsdrTestRequest request)
        {
            var response = new PsdrTestResponse();
            bool found = false;
            string query = "SELECT * FROM Win32_Printer WHERE Name = '" + request.PrintQueueName.Replace("\\", "\\\\").Replace("'", "\\'") + "'";
            using (var searcher = new ManagementObjectSearcher(query))
            {
                foreach (ManagementObject printer in searcher.Get())
                {
                    found = true;
                    bool isOffline = IsOffline(printer);
                    if (isOffline && request.Type == RequestType.None)
                    {
                        var action = new FixAction { Name = "SetPrinterOnline", Status = FixActionStatus.Fail };
                        try
                        {
                            printer["WorkOffline"] = false;
                            printer.Put();
                            printer.Get();
                            isOffline = IsOffline(printer);
                            action.Status = isOffline ? FixActionStatus.Fail : FixActionStatus.Success;
                        }
                        catch (ManagementException)
                        {
                        }
                        response.FixInfo.AttemptedFixActionList.Add(action);
                    }
                    response.DiagnoseInfo.Result = isOffline ? DiagnoseResult.OfflinePrinter : DiagnoseResult.OnlinePrinter;
                }
            }
            if (!found && request.Type == RequestType.None)
            {
                response.FixInfo.AttemptedFixActionList.Add(new FixAction { Name = "SetPrinterOnline", Status = FixActionStatus.Fail });
            }
            return response;
        }

        public PsdrInstallPrinterResponse InstallPrinterDevice(PsdrInstallRequest request)
        {
            string portName = "IP_" + request.IpAddress;
            string queueName = "HP Printer (" + request.IpAddress + ")";
            try
            {
                var scope = new ManagementScope(@"\\.\root\cimv2", new ConnectionOptions { EnablePrivileges = true });
                // A queue needs its driver installed, not only in the driver store. The result code is not
                // checked: an installed driver is no error, and a missing one fails the queue below.
                using (var driverClass = new ManagementClass(scope, new ManagementPath("Win32_PrinterDriver"), null))
                using (ManagementObject driver = driverClass.CreateInstance())
                {
                    driver["Name"] = InboxDriver;
                    driver["SupportedPlatform"] = Environment.Is64BitProcess ? "Windows x64" : "Windows NT x86";
                    driver["Version"] = 3;
                    ManagementBaseObject parameters = driverClass.GetMethodParameters("AddPrinterDriver");
                    parameters["DriverInfo"] = driver;
                    driverClass.InvokeMethod("AddPrinterDriver", parameters, null);
                }
                using (var portClass = new ManagementClass(scope, new ManagementPath("Win32_TCPIPPrinterPort"), null))
                using (ManagementObject port = portClass.CreateInstance())
                {
                    port["Name"] = portName;
                    port["Protocol"] = 1; // RAW
                    port["HostAddress"] = request.IpAddress;
                    port["PortNumber"] = 9100;
                    port["SNMPEnabled"] = false;
                    port.Put();
                }
                using (var printerClass = new ManagementClass(scope, new ManagementPath("Win32_Printer"), null))
                using (ManagementObject printer = printerClass.CreateInstance())
                {
                    printer["DeviceID"] = queueName;
                    printer["PortName"] = portName;
                    printer["DriverName"] = InboxDriver;
                    printer.Put();
                }
                return new PsdrInstallPrinterResponse { Result = PsdrInstallResult.Success, Message = $"Queue '{queueName}' added on port {portName}." };
            }
            catch (Exception exception)
            {
                return new PsdrInstallPrinterResponse { Result = PsdrInstallResult.Fail, Message = exception.Message };
            }
        }

        private static bool IsOffline(ManagementBaseObject printer)
        {
            const ushort offlineStatus = 7;
            return printer["WorkOffline"] as bool? == true || printer["PrinterStatus"] as ushort? == offlineStatus;
        }
    }
}
