/*
 * Tests reading a printer and switching its automatic firmware update through the printer's LEDM
 * web service, against a FakeLedmPrinter that answers at FakeLedmPrinter.Location only while its
 * using block is open. The fake is tuned per test through its firmware state, the status and delay
 * of its config PUT, and whether it serves HTTP or HTTPS. It records the resulting AutomaticUpdate
 * setting and how many config PUTs arrived. The constructor sets the static CommonUtils state that
 * the code under test reads.
 */
using System;
using System.Net;
using ObvoFen.Models;
using ObvoFen.TestHelper;
using Xunit;

namespace ObvoFen.Tests
{
    public class EmbeddedPrinterServiceTests
    {
        public EmbeddedPrinterServiceTests()
        {
            // As the first page does before any printer is read.
            Testing.LoadTestProperties();
            CommonUtils.PrinterDeviceHandler = new PrinterDeviceHandler();
        }

        [Fact]
        public void ReadsThePrinterFromItsLedmService()
        {
            using (new FakeLedmPrinter())
            {
                // The returned device is filled from the fake's answers.
                PrinterDevice printer = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(FakeLedmPrinter.Location);

                Assert.Equal(FakeLedmPrinter.Model, printer.Name);
                Assert.Equal(FakeLedmPrinter.ProductNumber, printer.ProductNumber);
                Assert.Equal(FakeLedmPrinter.SerialNumber, printer.FullSerialNumber);
                // FullSerialNumber is compared with the fake's value and SerialNumber with a
                // literal, so the two properties are checked separately.
                Assert.Equal("TH12AB34CD", printer.SerialNumber);
                Assert.Equal(FakeLedmPrinter.Uuid, printer.UUID);
                Assert.Equal(FakeLedmPrinter.Location, printer.Location);
            }
        }

        [Fact]
        public void TogglesAutomaticFirmwareUpdate()
        {
            using (var printer = new FakeLedmPrinter())
            {
                // The diagnosis is built without a device, so the printer's location is given
                // through the static CommonUtils.CurrentPrinterDevice.
                CommonUtils.CurrentPrinterDevice = new PrinterDevice { Location = FakeLedmPrinter.Location };
                var diagnosis = new PrinterOfflineDiag();

                Assert.Equal(EAutoFirmwareStatusChangedResult.Success, diagnosis.EnableAutomaticFirmwareUpdate(true));
                // The change reached the fake, and the diagnosis's own status follows it.
                Assert.Equal("enabled", printer.AutomaticUpdate);
                Assert.Equal(EAutoFirmwareUpdateStatus.Enabled, diagnosis.AutomaticFirmwareUpdateStatus);
            }
        }

        [Fact]
        public void BusyPrinterKeepsItsSetting()
        {
            // With the firmware reported busy, no change is sent: ConfigPutCount stays 0.
            using (var printer = new FakeLedmPrinter { FirmwareState = "busy" })
            {
                var device = new PrinterDevice { Location = FakeLedmPrinter.Location };

                Assert.Equal(EAutoFirmwareStatusChangedResult.NotIdle, device.EnableAutomaticFirmwareUpdates(true));
                Assert.Equal(0, printer.ConfigPutCount);
            }
        }

        [Fact]
        public void UnreachablePrinterIsNotDetected()
        {
            // No fake is running, so nothing answers at the location. Reading gives null, the
            // status is NotDetected, and a change reports NotIdle, the same result as a busy
            // printer.
            var device = new PrinterDevice { Location = FakeLedmPrinter.Location };

            Assert.Null(EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(FakeLedmPrinter.Location));
            Assert.Equal(EAutoFirmwareUpdateStatus.NotDetected, EmbeddedPrinterService.GetPrinterAutomaticFirmwareUpdateStatus(device));
            Assert.Equal(EAutoFirmwareStatusChangedResult.NotIdle, device.EnableAutomaticFirmwareUpdates(true));
        }

        [Fact]
        public void PrinterServingOnlyHttpsIsReadAndChangedOverHttps()
        {
            // The fake answers only over HTTPS, so both the read and the change must work without
            // plain HTTP.
            using (var printer = new FakeLedmPrinter(http: false, https: true))
            {
                var device = EmbeddedPrinterService.GetPrinterDeviceFromPrinterLEDMService(FakeLedmPrinter.Location);

                Assert.Equal(FakeLedmPrinter.SerialNumber, device.FullSerialNumber);
                Assert.Equal(EAutoFirmwareStatusChangedResult.Success, device.EnableAutomaticFirmwareUpdates(true));
                Assert.Equal("enabled", printer.AutomaticUpdate);
                Assert.Equal(EAutoFirmwareUpdateStatus.Enabled, device.AutomaticFirmwareUpdateStatus);
            }
        }

        [Fact]
        public void RefusedChangeIsAnError()
        {
            // The fake answers the config PUT with 500. The change is an Error and the device's
            // status is left NotDetected.
            using (var printer = new FakeLedmPrinter { ConfigPutStatus = HttpStatusCode.InternalServerError })
            {
                var device = new PrinterDevice { Location = FakeLedmPrinter.Location };

                Assert.Equal(EAutoFirmwareStatusChangedResult.Error, device.EnableAutomaticFirmwareUpdates(true));
                Assert.Equal(EAutoFirmwareUpdateStatus.NotDetected, device.AutomaticFirmwareUpdateStatus);
            }
        }

        [Fact]
        public void UnansweredChangeTimesOut()
        {
            // The 16-second delay is longer than the service waits for an answer.
            using (new FakeLedmPrinter { ConfigPutDelay = TimeSpan.FromSeconds(16) })
            {
                // The scheme is passed in directly, so only the plain-HTTP path is tried.
                Assert.Equal(EAutoFirmwareStatusChangedResult.Timeout,
                    EmbeddedPrinterService._EnableAutomaticFirmwareUpdates("http://", FakeLedmPrinter.Location, true));
            }
        }
    }
}
