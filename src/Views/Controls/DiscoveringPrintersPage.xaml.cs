/*
 * Applies the shared flow-direction setting to this page when it loads, and writes any exception
 * to the debug log only when debug logging is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for DiscoveringPrintersPage.xaml
    /// </summary>
    public partial class DiscoveringPrintersPage : UserControl
    {
        #region Construction
        /// <summary>
        /// constructor to initialize DiscoveringPrintersPage control
        /// </summary>
        public DiscoveringPrintersPage()
        {
            InitializeComponent();
            // Subscribed once in the constructor; WPF raises Loaded again whenever the page is
            // re-added to the tree, so the direction is reapplied each time.
            this.Loaded += DiscoveringPrintersPage_Loaded;
        }
        #endregion

        #region eventHandlers
        private void DiscoveringPrintersPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // The exception is swallowed so the page still displays; it is logged only in
                // debug mode.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in DiscoveringPrintersPage_Loaded(): " + ex.Message);
            }
        }
        #endregion
    }
}
