/*
 * Shows a printer-discovery error whose text holds two placeholders. When the text block loads,
 * they are replaced with bold translated labels for the recheck and contact actions. The control
 * also sets its flow direction through a shared helper on load.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;
using ObvoFen.ViewModels;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for DiscoverPrinterError.xaml
    /// </summary>
    public partial class DiscoverPrinterError : UserControl
    {
        public DiscoverPrinterError()
        {
            InitializeComponent();
            this.Loaded += DetectPrinterError_Loaded;
        }

        private void DetectPrinterError_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CommonUtils.SetFlowDirection(this);
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in DetectPrinterError_Loaded(): " + exception.Message);
                }
            }
        }

        // Check for recheck and contact placeholders and add their labels
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;

                string recheckPlaceholder = "%RECHECK_BUTTON_PLACEHOLDER%";
                string contactHPPlaceholder = "%CONTACT_HP_PLACEHOLDER%";

                // Both placeholders must be present, recheck first; a missing one gives -1, and
                // the Substring calls below then throw into the catch.
                int iRecheckPlacholder = textBlock.Text.IndexOf(recheckPlaceholder);
                int iContactHPPlacholder = textBlock.Text.IndexOf(contactHPPlaceholder);

                Run topHalfText = new Run() { Text = textBlock.Text.Substring(0, iRecheckPlacholder) };
                Run recheckText = new Run() { Text = CommonUtils.GetTranslationFor("POC_CheckAgain"), FontWeight = System.Windows.FontWeights.Medium };
                // Takes the text between the two placeholders. For "A %RECHECK_BUTTON_PLACEHOLDER%
                // B %CONTACT_HP_PLACEHOLDER% C", recheck is at 2 and 28 long and contact is at 33,
                // so this is Substring(30, 3), giving " B ".
                Run endText = new Run() { Text = textBlock.Text.Substring(iRecheckPlacholder + recheckPlaceholder.Length, iContactHPPlacholder - (iRecheckPlacholder + recheckPlaceholder.Length)) };
                Run contactHPText = new Run() { Text = CommonUtils.GetTranslationFor("POC_ContactHP"), FontWeight = System.Windows.FontWeights.Medium };
                Run lastHalfText = new Run() { Text = textBlock.Text.Substring(iContactHPPlacholder+contactHPPlaceholder.Length) };

                // All runs are built before the text is cleared, so a failure above leaves the
                // original text in place.
                textBlock.Text = "";
                textBlock.Inlines.Add(topHalfText);
                textBlock.Inlines.Add(recheckText);
                textBlock.Inlines.Add(endText);  
                textBlock.Inlines.Add(contactHPText);
                textBlock.Inlines.Add(lastHalfText);

           
            }
            catch (Exception exception)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("Exception in TextBlock_Loaded(): " + exception.Message);
                }
            }
        }
    }
}
