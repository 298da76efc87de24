/*
 * Hooks the select-printer page's Loaded event so that CommonUtils.SetFlowDirection is applied
 * once WPF has built and loaded the control; no element is given focus here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ObvoFen.Models;
using IXVEVO.SupportFramework.Common;
using IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for SelectPrinterPage.xaml
    /// </summary>
    public partial class SelectPrinterPage : UserControl
    {
        #region Member Variables

        #endregion

        #region Constructor(s)

        public SelectPrinterPage()
        {
            InitializeComponent();
            this.Loaded += SelectPrinterPage_Loaded;
        }

        #endregion

        #region Private Methods

        private void SelectPrinterPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception ex)
            {
                // An exception from SetFlowDirection leaves the page loaded as it is; the message
                // is written only when DebugLog.IsDebug is true and is otherwise dropped.
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in SelectPrinterPage_Loaded(): " + ex.Message);
            }
        }

        #endregion

    }
}
