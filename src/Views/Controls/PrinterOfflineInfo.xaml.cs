/*
 * Applies the shared flow-direction setting to this control when it loads, and logs any failure to
 * the debug log only when debug logging is on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for PrinterOfflineInfo.xaml
    /// </summary>
    public partial class PrinterOfflineInfo : UserControl
    {
        #region Construction
        /// <summary>
        /// constructor to initialized PrinterOfflineInfo control
        /// </summary>
        public PrinterOfflineInfo()
        {
            InitializeComponent();
            // Loaded can be raised again each time the control re-enters the visual tree, and the
            // direction is reapplied on every such load.
            this.Loaded += PrinterOfflineInfo_Loaded;
        }
        #endregion

        #region eventhandlers
        private void PrinterOfflineInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // The exception is swallowed so the control still shows; its message is logged
                // only in debug mode.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in PrinterOfflineInfo_Loaded(): " + ex.Message);
            }
        }
        #endregion
    }
}
