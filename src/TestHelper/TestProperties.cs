/*
 * Holds boolean switches and optional enum results that code in the same assembly can set and any
 * caller can read. The flags start false and the nullable results start null, which means no value
 * has been assigned.
 */
namespace ObvoFen.TestHelper
{
    using System.Windows;
    using ObvoFen.Models;

    internal class TestProperties
    {
        public bool TestEnabled { get; internal set; }
        public bool ForceFunctionDiscoveryToFail { get; internal set; }
        public bool ForceReverseMatchToFail { get; internal set; }
        public bool ForcePrinterEnumeratorToBeEmpty { get; internal set; }
        public bool ForcePrinterDiscoverToBeEmpty { get; internal set; }
        public bool ForceDiscoveredPrinterMatchToFail { get; internal set; }
        public bool ForcePrinterInstallationToFail { get; internal set; }
        public bool ForcePrinterStatusToBeOffline { get; internal set; }
        public EAutoFirmwareStatusChangedResult? ForceAutoFirmwareUpdateError { get; internal set; }
        public EPrinterDriverStatus? ForcePrinterDriverResult { get; internal set; }
        public EWindowsUpdateStatus? ForceWindowsUpdateResult { get; internal set; }

    }
}
