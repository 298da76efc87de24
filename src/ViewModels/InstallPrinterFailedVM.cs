/*
 * View model for the installation-failed page; its only work is to add to that page's tracking
 * count each time an instance is built.
 */
using IXVEVO.SupportFramework.UI.ViewModel;
using ObvoFen.Models;
using static ObvoFen.Models.CommonUtils;

namespace ObvoFen.ViewModels
{
    /// <summary>
    /// Page 9: Printer installation failed
    /// </summary>
    class InstallPrinterFailedVM : ViewModelBase
    {
        public InstallPrinterFailedVM()
        {
            ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterInstallationErrorPageShowCount, true);
        }
    }
}
