/*
 * When loaded, this page applies the shared flow-direction setting to itself, and it logs any
 * exception only when debug logging is enabled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;

namespace ObvoFen.Views.Controls
{
    /// <summary>
    /// Interaction logic for MatchSerialNumberPage.xaml
    /// </summary>
    public partial class MatchSerialNumberPage : UserControl
    {
        #region Construction
        /// <summary>
        /// constructor to initialize MatchSerialNumberPage control
        /// </summary>
        public MatchSerialNumberPage()
        {
            InitializeComponent();
            // The flow direction is set on every Loaded event, which WPF raises again whenever the
            // page is re-added to the tree.
            this.Loaded += MatchSerialNumberPage_Loaded;
        }
        #endregion
        #region event handlers
        private void MatchSerialNumberPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // Swallowing the exception keeps the page visible with its default direction; the
                // message is logged only in debug mode.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in MatchSerialNumberPage_Loaded(): " + ex.Message);
            }
        }
        #endregion
    }
}
