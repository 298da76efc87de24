using System.Collections;
using System.Reflection;
using ObvoFen.Models;
using ObvoFen.TestHelper;
using Xunit;

namespace ObvoFen.Tests
{
    public class DiagnosisTests
    {
        /// <summary>
        /// Registry, WMI and COM are not here, so each check reports that it could not detect its state, and
        /// the usage report records that.
        /// </summary>
        [Fact]
        public void DiagnosisReportsWhatItDetected()
        {
            Testing.LoadTestProperties();
            CommonUtils.ReportingAgent = new DataReporting();
            CommonUtils.CurrentPrinterDevice = new PrinterDevice
            {
                FullSerialNumber = FakeLedmPrinter.SerialNumber,
                ProductNumber = FakeLedmPrinter.ProductNumber,
                QueueName = FakeLedmPrinter.Model,
                Location = FakeLedmPrinter.Location
            };
            var diagnosis = new PrinterOfflineDiag();

            diagnosis.RunScan();

            Assert.Equal(EPrinterStatus.NotDetected, diagnosis.PrinterStatus);
            Assert.Equal(EPrinterStatus.NotDetected, CommonUtils.CurrentPrinterDevice.Status);
            Assert.Equal(EAutoFirmwareUpdateStatus.NotDetected, diagnosis.AutomaticFirmwareUpdateStatus);
            Assert.Equal(EPrinterDriverStatus.NotDetected, diagnosis.PrinterDriverStatus);
            Assert.Equal(EWindowsUpdateStatus.NotDetected, diagnosis.WindowsUpdateStatus);
            Assert.Equal(FakeLedmPrinter.ProductNumber, Tracked(DataReportPropertyTrackIndex.DiagnosedPrinterProductNumberValue));
            Assert.Equal("NotDetected", Tracked(DataReportPropertyTrackIndex.FirstDetectedPrinterStatusValue));
            Assert.Equal("1", Tracked(DataReportPropertyTrackIndex.PrinterStatusNotDetectedCount));
            Assert.Equal("1", Tracked(DataReportPropertyTrackIndex.AutomaticFirmwareUpdateStatusNotDetectedCount));
            Assert.Equal("1", Tracked(DataReportPropertyTrackIndex.PrinterDriverStatusNotDetectedCount));
            Assert.Equal("1", Tracked(DataReportPropertyTrackIndex.WindowsUpdateStatusNotDetectedCount));
        }

        /// <summary>
        /// The driver check, the product lookup and the profile reach the host's assemblies by name: a class
        /// is built, its properties set and read, static members and methods called, by simple name or by
        /// path; a member that is not there gives nothing.
        /// </summary>
        [Fact]
        public void HostMembersAreReachedByName()
        {
            object printerInfo = CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "");
            CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "ProductNumber", FakeLedmPrinter.ProductNumber, printerInfo);

            Assert.Equal(FakeLedmPrinter.ProductNumber, CommonUtils.InvokeHPFrameworkCommon<string>("Devices.PrinterInfo", "ProductNumber", null, printerInfo));
            Assert.Equal(ProgramStage.Folder, CommonUtils.InvokeHPFrameworkCommon<string>("AppProperties.SupportAssistantCommon", "MainAppPath"));
            Assert.False(CommonUtils.InvokeHPFrameworkCommon<bool?>("Security.Validation", "VerifyHPSignature", "/no/such/program"));
            Assert.Equal("My printer", CommonUtils.InvokeDORDALIOEngine<string>("ProfileCommon", "SetDefaultDeviceName", new object[] { "1" }));
            Assert.Null(CommonUtils.InvokeHPFrameworkCommon<object>("Devices.PrinterInfo", "SerialNumbers", null, printerInfo));
        }

        private static string Tracked(DataReportPropertyTrackIndex index)
        {
            var properties = (IDictionary)typeof(DataReporting).GetField("p_Property", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(CommonUtils.ReportingAgent);
            object property = properties[(int)index];
            return (string)property?.GetType().GetProperty("Value").GetValue(property);
        }
    }
}
