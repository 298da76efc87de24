/*
 * Shows an install-failure message whose text holds three placeholders, in the order retry,
 * recheck, contact. When the text block loads, the text is cut around them and rebuilt as seven
 * runs, with a bold translated label in place of each placeholder.
 */
using System;
using System.Windows.Controls;
using System.Windows.Documents;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;
using System.Windows;

namespace ObvoFen.Views.UserControls
{
    /// <summary>
    /// Interaction logic for InstallPrinterFailed.xaml
    /// </summary>
    public partial class InstallPrinterFailed : UserControl
    {
        public InstallPrinterFailed()
        {
            InitializeComponent();
        }

        // Check for retry button location placeholder and add retry button
        private void TextBlock_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBlock textBlock = sender as TextBlock;
              
                string retryPlaceholder = "%RETRY_BUTTON_PLACEHOLDER%";
                string recheckPlaceholder = "%RECHECK_BUTTON_PLACEHOLDER%";
                string contactHPPlaceholder = "%CONTACT_HP_PLACEHOLDER%";

                // All three must be present in that order; a -1 index or a reversed pair makes a
                // Substring throw, and the catch only logs, leaving the text as it was.
                int iRetryPlacholder = textBlock.Text.IndexOf(retryPlaceholder);
                int iRecheckPlacholder = textBlock.Text.IndexOf(recheckPlaceholder);
                int iContactHPPlacholder = textBlock.Text.IndexOf(contactHPPlaceholder);

                Run topHalfText = new Run() { Text = textBlock.Text.Substring(0, iRetryPlacholder) };
                Run retryText = new Run() { Text = CommonUtils.GetTranslationFor("POC_Retry"), FontWeight = System.Windows.FontWeights.Medium };
                // Text between retry and recheck. For "A %RETRY_BUTTON_PLACEHOLDER% B
                // %RECHECK_BUTTON_PLACEHOLDER% ...", retry is at 2 and 26 long and recheck is at
                // 31, so this is Substring(28, 3), giving " B ".
                Run midHalfText = new Run() { Text = textBlock.Text.Substring(iRetryPlacholder + retryPlaceholder.Length, iRecheckPlacholder - (iRetryPlacholder + retryPlaceholder.Length)) };
                Run recheckText = new Run() { Text = CommonUtils.GetTranslationFor("POC_CheckAgain"), FontWeight = System.Windows.FontWeights.Medium };
                Run endText = new Run() { Text = textBlock.Text.Substring(iRecheckPlacholder + recheckPlaceholder.Length, iContactHPPlacholder - (iRecheckPlacholder + recheckPlaceholder.Length)) };
                Run contactHPText = new Run() { Text = CommonUtils.GetTranslationFor("POC_ContactHP"), FontWeight = System.Windows.FontWeights.Medium };
                Run lastHalfText = new Run() { Text = textBlock.Text.Substring(iContactHPPlacholder + contactHPPlaceholder.Length) };

                // Only after every run is built is the original text cleared and the runs appended
                // in reading order.
                textBlock.Text = "";
                textBlock.Inlines.Add(topHalfText);
                textBlock.Inlines.Add(retryText);
                textBlock.Inlines.Add(midHalfText);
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
