/*
 * Sets the page's flow direction through the shared helper once it has loaded, and logs any
 * failure to the debug log only when debug logging is on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for InstallingPrinterPage.xaml
    /// </summary>
    public partial class InstallingPrinterPage : UserControl
    {
        #region Construction
        /// <summary>
        /// constructor to initialize InstallingPrinterPage control
        /// </summary>
        public InstallingPrinterPage()
        {
            InitializeComponent();
            // Loaded can fire each time the page re-enters the visual tree, and the flow direction
            // is applied on every such load.
            this.Loaded += InstallingPrinterPage_Loaded;
        }
        #endregion
        #region eventHandlers
        private void InstallingPrinterPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // Any exception is swallowed, leaving the default flow direction; its message is
                // logged only in debug mode.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InstallingPrinterPage_Loaded(): " + ex.Message);
            }
        }
        #endregion
    }
}
