/*
 * Drives the main window: which page fills the content area, which overlay sits above it, and
 * which footer buttons show. The constructor reads the welcome setting to decide whether the
 * overlay starts visible, builds the commands, subscribes to Navigator events and stores itself in
 * CommonUtils.MainVMInstance. Navigator events flow back into AppContent, OverlayContent and
 * IsOverlayVisible. The footer visibilities compare the current page with page instances held in
 * CommonUtils, so they refresh only when AppContent raises its notifications. Each button command
 * first adds a click count to CommonUtils.ReportingAgent, then navigates or starts an external
 * process.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using IXVEVO.SupportFramework;
using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.Localization;
using IXVEVO.SupportFramework.UI.Controls;
using IXVEVO.SupportFramework.UI.Navigation;
using IXVEVO.SupportFramework.UI.Utilities;
using IXVEVO.SupportFramework.UI.ViewModel;
using Microsoft.Win32;
using ObvoFen.Models;
using ObvoFen.Views.Overlays;
using MessageBox = IXVEVO.SupportFramework.UI.Utilities.MessageBox;

namespace ObvoFen.ViewModels
{
    /// <summary>
    /// This is main window's view model.
    /// </summary>
    public class MainWindowVM : ViewModelBase
    {
        /// <summary>
        /// Default Visibility of dockpanel. This will be changed based on child controls visibility.
        /// </summary>
        private Visibility _dockPanelVisibility = Visibility.Collapsed;

        /// <summary>
        /// Use to show/hide the overlay.
        /// </summary>
        private Visibility _overlayvisible;

        /// <summary>
        /// This property holds the current user control visible in mainwindow.
        /// </summary>
        private UserControl _currentusercontrol;

        /// <summary>
        /// This property holds the current overlay view shown when navigating.
        /// </summary>
        private UserControl _currentoverlaycontrol;

        /// <summary>
        /// Height in em units, paired with the read-only AdsServiceBrowserWidth property; as a
        /// plain field it raises no change notification.
        /// </summary>
        public string AdsServiceBrowserHeight = "5.313em";

        /// <summary>
        /// Indicator to control visibility of WebBrowser Overlay either for Wait state or PrinterError state.
        /// </summary>
        private Visibility _webBrowserVisibility = Visibility.Collapsed;

        /// <summary>
        /// Default Constructor to create MainWindowVM instance.
        /// </summary>
        public MainWindowVM()
        {
            // A throw in any step skips every later step, so commands, event handlers or the
            // reporting agent may stay unset while the exception is only logged in debug mode.
            try
            {
                // IsHideWelcome is true only when the stored "welcome" value is false; a collapsed
                // overlay here also lets the AppContent getter start the first navigation.
                bool isHideWelcome = new WelcomeVM().IsHideWelcome;
                _overlayvisible = isHideWelcome ? Visibility.Collapsed : Visibility.Visible;
                // Initialize Common Commands for App
                CloseApp = new RelayCommand(HandleAppExit);
                DispAboutCommand = new RelayCommand(HandleAboutCommand);
                FeedbackCommand = new RelayCommand(HandleFeedbackCommand);
                RecheckCommand = new RelayCommand(HandleRecheckCommand);
                ContactHPLauncherCommand = new RelayCommand(HandleContactHPLauncherCommand);
                PrinterNotListedCommand = new RelayCommand(HandlePrinterNotListedCommand);
                RetryCommand = new RelayCommand(HandleRetryCommand);

                // The handlers take the new page, the overlay flag or the overlay content from the
                // event's sender, not from the event args.
                Navigator.NavigationUpdated += new EventHandler(this.HandleNavigationEvent);
                Navigator.OverlayVisibilityChanged += new EventHandler(this.HandleOverlayVisibilityChanged);
                Navigator.OverlayContentChanged += new EventHandler(this.HandleOverlayContentChanged);

                // Publishes this instance so other code can reach the main view model through
                // CommonUtils.
                CommonUtils.MainVMInstance = this;

                // RegisterLastRun writes under this key when the program exits.
                CreateRegistryEntry();

                // Starts a fresh set of click counts; HandleRecheckCommand sends these and
                // replaces the agent again.
                CommonUtils.ReportingAgent = new DataReporting();
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in MainWindowVM(): " + ex.Message);
            }
        }

        /// <summary>
        /// Gets the current user control displayed in the left main window container.
        /// </summary>
        public UserControl AppContent
        {
            get
            {
                // Navigation runs only while no page has been set yet. Navigator reports the new
                // page through NavigationUpdated, which HandleNavigationEvent writes back through
                // the setter. The getter returns whatever the field holds afterwards, which stays
                // null when neither branch navigates.
                if (_currentusercontrol == null)
                {
                    try
                    {
                        // Dispatcher.CurrentDispatcher belongs to the calling thread, so on the UI
                        // thread this Invoke runs the lambda inline before returning.
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                        {
                            // In the designer the printer offline page is shown as a preview. At
                            // runtime navigation starts here only when the welcome overlay is
                            // collapsed and the start is not silent; otherwise HandleSave or
                            // RunSilentMode starts it.
                            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
                            {
                                Navigator.NavigateToUserControl(CommonUtils.GetPrinterOfflineInfoPage());
                            }
                            else if (_overlayvisible == Visibility.Collapsed && !CommandLineParser.IsSilentMode)
                            {
                                Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Unlike the other handlers in this class, which log only in debug mode, a
                        // failure here is shown to the user with its stack trace.
                        System.Windows.MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace);
                    }
                }

                return _currentusercontrol;
            }
            set
            {
                // DockPanelVisibility and WebBrowserOverlayVisibility are computed from this
                // field, so their notifications must follow every page change or their bindings
                // keep stale values.
                _currentusercontrol = value;
                OnPropertyChanged("AppContent");
                OnPropertyChanged("DockPanelVisibility");
                OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }

        /// <summary>
        /// Overlay Content to be placed over background in the main window.
        /// </summary>
        public UserControl OverlayContent
        {
            get
            {
                // With no overlay set yet, the welcome overlay is the default; whether it is seen
                // depends separately on IsOverlayVisible.
                if (_currentoverlaycontrol == null)
                {
                    _currentoverlaycontrol = new WelcomeOverlay();
                }

                return _currentoverlaycontrol;
            }
            set
            {
                _currentoverlaycontrol = value;
                // Setting any overlay content also makes the overlay visible, so
                // ShowMessageOverlay and HandleOverlayContentChanged need no separate visibility
                // call.
                this.IsOverlayVisible = Visibility.Visible;
                this.OnPropertyChanged("OverlayContent");
            }
        }

        /// <summary>
        /// Name of this app used for resource strings, registry keys, etc.
        /// </summary>
        public string ApplicationName
        {
            get
            {
                return CommonUtils.AppName;
            }
        }

        public string Language
        {
            get
            {
                return CommonUtils.CurrentLocale;
            }
        }

        public string Country
        {
           // Read through CommonUtils.InvokeHPFrameworkCommon by type and member name on every
           // access; nothing is cached.
           get { return CommonUtils.InvokeHPFrameworkCommon<string>(@"AppProperties.SupportAssistantCommon", "HPSFCountry");}
        }

        public string CurrentDeviceSerialNumber
        {
            get
            {
                // Null when no current printer device is set.
                return CommonUtils.CurrentPrinterDevice?.SerialNumber;
            }
        }

        public string AdsServiceBrowserWidth
        {
            get
            {
                const string browserWidth = "41.438em"; //Set width as required by ADS service.
                return browserWidth;
            }
        }

        public Visibility WebBrowserOverlayVisibility
        {
            get
            {
                // Both the stored flag and the current page must agree. For example, a flag of
                // Visible while SelectPrinterPage is shown yields Collapsed. The null checks keep
                // an unset CommonUtils page from matching a null current control.
                if (this._webBrowserVisibility == Visibility.Visible &&
                    ((CommonUtils.PrinterOfflineInfoPage != null && this._currentusercontrol == CommonUtils.PrinterOfflineInfoPage) ||
                     (CommonUtils.DiagnosticRunningPage != null && this._currentusercontrol == CommonUtils.DiagnosticRunningPage) ||
                     (CommonUtils.InstallingPrinterPage != null && this._currentusercontrol == CommonUtils.InstallingPrinterPage)))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set
            {
                // Stores only the request; the getter can still report Collapsed until one of the
                // three pages is current.
                this._webBrowserVisibility = value;
                this.OnPropertyChanged("WebBrowserOverlayVisibility");
            }
        }

        /// <summary>
        /// All command properties are assigned in the constructor; they stay null if it fails
        /// before reaching them.
        /// </summary>
        public ICommand RecheckCommand { get; set; }

        public ICommand ContactHPLauncherCommand { get; set; }

        public ICommand PrinterNotListedCommand { get; set; }

        public ICommand RetryCommand { get; set; }

        public ICommand CloseApp { get; set; }

        public ICommand DispAboutCommand { get; set; }

        public ICommand FeedbackCommand { get; set; }

        /// <summary>
        /// This and the next two public properties raise their notifications only from the
        /// DockPanelVisibility getter.
        /// </summary>
        public Visibility ContactHPButtonVisibility
        {
            get
            {
                return this.GetContactHPButtonVisibility;
            }
        }

        public Visibility PrinterNotListedVisibility
        {
            get
            {
                return this.GetPrinterNotListedVisibility;
            }
        }

        public Visibility RetryVisibility
        {
            get
            {
                return this.GetRetryVisibility;
            }
        }

        private Visibility GetContactHPButtonVisibility
        {
            get
            {
                // The Contact button shows on the discover-printer error page and on the
                // install-failed page.
                if (((CommonUtils.DiscoverPrinterErrorPage != null && this._currentusercontrol == CommonUtils.DiscoverPrinterErrorPage) ||
                    ((CommonUtils.InstallPrinterFailed != null && this._currentusercontrol == CommonUtils.InstallPrinterFailed))))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private Visibility GetPrinterNotListedVisibility
        {
            get
            {
                // Shown only while the printer selection page is current.
                if (CommonUtils.SelectPrinterPage != null && this._currentusercontrol == CommonUtils.SelectPrinterPage)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private Visibility GetRetryVisibility
        {
            get
            {
                // Shown only on the install-failed page, so on that page both Retry and Contact
                // are visible.
                if (CommonUtils.InstallPrinterFailed != null && this._currentusercontrol == CommonUtils.InstallPrinterFailed)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public Visibility DockPanelVisibility
        {
            get
            {
                // The panel is visible when any of the three buttons is, or on the printer offline
                // page, where none of them show. For example, on InstallPrinterFailed both Contact
                // and Retry are Visible, so the panel is Visible.
                _dockPanelVisibility = GetContactHPButtonVisibility == Visibility.Visible ||
                                                     GetPrinterNotListedVisibility == Visibility.Visible ||
                                                     GetRetryVisibility == Visibility.Visible ||
                                                     (CommonUtils.PrinterOfflineInfoPage != null && _currentusercontrol == CommonUtils.PrinterOfflineInfoPage)
                                                     ? Visibility.Visible : Visibility.Collapsed;

                // Each button's visibility is re-announced only when the panel becomes visible.
                // While it is collapsed these notifications are skipped, so the button bindings
                // keep their earlier values until the panel is next visible.
                if (this._dockPanelVisibility == Visibility.Visible)
                {
                    OnPropertyChanged("ContactHPButtonVisibility");
                    OnPropertyChanged("PrinterNotListedVisibility");
                    OnPropertyChanged("RetryVisibility");
                }

                return this._dockPanelVisibility;
            }
        }

        public Visibility IsOverlayVisible
        {
            get
            {
                return this._overlayvisible;
            }
            set
            {
                // Raised on every set, even when the value has not changed.
                this._overlayvisible = value;
                this.OnPropertyChanged("IsOverlayVisible");
            }
        }

        /// <summary>
        /// Invoked whenever page navigated from one stage to another.
        /// </summary>
        /// <param name="sender">Contains User control</param>
        /// <param name="args">Event Args</param>
        public void HandleNavigationEvent(object sender, EventArgs args)
        {
            // Navigator passes the new page as sender; a sender that is not a UserControl or null
            // makes this cast throw.
            this.AppContent = (UserControl)sender;
        }

        private void CreateRegistryEntry()
        {
            try
            {
                // The key lives under HKEY_LOCAL_MACHINE. Opening it for writing checks both that
                // it exists and that it can be written; a missing key returns null and is created,
                // while access errors go to the catch.
                string keyPath = "SOFTWARE\\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + "\\HPActiveSupport\\Resources\\ObvoFen";
                if (Registry.LocalMachine.OpenSubKey(keyPath, true) == null)
                {
                    Registry.LocalMachine.CreateSubKey(keyPath);
                }
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in CreateRegistryEntry(): " + ex.Message);
            }
        }

        /// <summary>
        /// Starts the same first navigation that the AppContent getter skips when
        /// CommandLineParser.IsSilentMode is set.
        /// </summary>
        internal void RunSilentMode()
        {
            try
            {
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
                });
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in RunSilentMode(): " + ex.Message);
            }
        }

        /// <summary>
        /// Show error messages when trying to switch to another mode until current mode location exit.
        /// </summary>
        public void ShowMessageOverlay(UserControl innerContent, string headerText, string errorMessage1, string errorMessage2)
        {
            try
            {
                // The overlay's content is expected to be an OverlayWindow whose DataContext is a
                // MessageOverlayVM. If either is missing, dataContext is null, the next line
                // throws, and the exception is only logged while the current overlay stays
                // unchanged.
                var messageOverlay = new MessageOverlay();
                var messageOverlayWindow = messageOverlay.Content as OverlayWindow;
                var dataContext = (messageOverlayWindow?.DataContext as MessageOverlayVM);
                dataContext.OverlayHeaderText = headerText;
                dataContext.OverlayFirstErrorMessageText = errorMessage1;
                dataContext.OverlaySecondErrorMessageText = errorMessage2;

                // The caller's control goes inside the message overlay frame, below the header and
                // the two message texts.
                messageOverlayWindow.OverlayContent = innerContent;
                // Assigning through the property also sets IsOverlayVisible to Visible.
                OverlayContent = messageOverlay;
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in ShowMessageOverlay(): " + ex.Message);
            }
        }

        private void HandleOverlayContentChanged(object sender, EventArgs args)
        {
            // Senders of any other type are ignored and leave the overlay unchanged.
            if (sender is UserControl)
            {
                this.OverlayContent = (UserControl)sender;
            }
        }

        private void HandleOverlayVisibilityChanged(object sender, EventArgs args)
        {
            // The flag arrives boxed in sender; non-bool senders leave the visibility unchanged.
            if (sender is bool)
            {
                if (Convert.ToBoolean(sender))
                {
                    IsOverlayVisible = Visibility.Visible;
                }
                else
                {
                    IsOverlayVisible = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Invoked whenever user Performs Contact HP Button click
        /// </summary>
        /// <param name="sender">Default Param</param>
        private void HandleContactHPLauncherCommand(object sender)
        {
            try
            {
                // The click is counted before launching, so it is recorded even if LaunchContactHP
                // throws.
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.ContactHPButtonClickCount, true);
                CommonUtils.LaunchContactHP();
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandleContactHPLauncherCommand(): " + ex.Message);
            }
        }

        private void HandlePrinterNotListedCommand(object sender)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.PrinterNotListedButtonClickCount, true);
                // Moves from the printer list to the discovery page.
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    Navigator.NavigateToUserControl(CommonUtils.GetDiscoveringPrintersPage());
                });
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandlePrinterNotListedCommand(): " + ex.Message);
            }
        }

        private void HandleRetryCommand(object obj)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.RetryButtonClickCount, true);
                Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    // Retry re-enters the installing page, which runs installation again from the
                    // start.
                    Navigator.NavigateToUserControl(CommonUtils.GetInstallingPrinterPage());
                });
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandleRetryCommand(): " + ex.Message);
            }
        }

        /// <summary>
        /// About button operation.
        /// </summary>
        /// <param name="sender"> Default Param</param>
        public void HandleAboutCommand(object sender)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AboutButtonClickCount, true);
                // Illustration with made-up values: AppPath C:\App and locale en give the argument
                // ObvoFen_FAQ "C:\App\Resources\HTML\en" ResourceName=<AppName>
                // version=<AppVersion>. The folder is quoted so spaces in AppPath stay inside one
                // argument.
                var xmlViewerPath = DORDALIOCommon.HPSFViewerPath;
                string locale = CommonUtils.CurrentLocale;
                string arg = "ObvoFen_FAQ \"" + CommonUtils.AppPath + "\\Resources\\HTML\\" + locale + "\" ResourceName=" 
                                              + CommonUtils.AppName + " version=" + CommonUtils.AppVersion;
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Launching xml viewer: " + xmlViewerPath + " " + arg);
                Process.Start(xmlViewerPath, arg);
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception when click About :" + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// Feedback command invoked once user clicks on feedback button and then launches feedback page.
        /// </summary>
        /// <param name="sender"> Default Param</param>
        public void HandleFeedbackCommand(object sender)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.FeedbackButtonClickCount, true);
                // An empty path means no feedback executable was found; nothing is launched, but
                // the click has already been counted.
                string customerFeedbackPath = RetrieveCustomerFeedbackPath();
                if (!string.IsNullOrEmpty(customerFeedbackPath))
                {
                    string resourceName = Assembly.GetEntryAssembly().GetName().Name + "_"
                                          + Assembly.GetEntryAssembly().GetName().Version;

                    if (!string.IsNullOrEmpty(resourceName))
                    {
                        // FeedbackContext is appended as its integer value, 0 unless it has been
                        // set.
                        string arg = "HPTCE 2 HPSF SysConfig " + resourceName + " " + FeedbackContext;
                        LaunchCustomerFeedbackExecutable(customerFeedbackPath, arg);
                    }
                }
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception when click Feedback :" + Environment.NewLine + ex);
            }
        }

        private void LaunchCustomerFeedbackExecutable(string path, string arguments)
        {
            // Anything other than a result of exactly true, including null, stops the launch
            // before any process is started.
            if (CommonUtils.InvokeHPFrameworkCommon<bool?>("Security.Validation", "VerifyHPSignature", path) != true)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("LaunchCustomerFeedbackExecutable(): Couldn't verify HPSignature");
                return;
            }
            try
            {
                ProcessStartInfo info = new ProcessStartInfo
                {
                    FileName = path,
                    Arguments = arguments
                };

                Process.Start(info);
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LaunchCustomerFeedbackExecutable(): " + ex.Message);
            }
        }

        private string RetrieveCustomerFeedbackPath()
        {
            // Search order is the newer Support Framework location under Program Files (x86), then
            // under Program Files, then the older Customer Feedback location in the same two
            // folders. The first existing file wins.
            string pFPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            string pFPathX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string hpRoot = @"\" + CommonUtils.GetHPPath();
            string relativeFeedback = hpRoot + @"\HP Customer Feedback\HPCF.exe";
            string newRelativeFeedback = hpRoot + @"\HP Support Framework\Resources\HPCF.exe";
            if (File.Exists(pFPathX86 + newRelativeFeedback))
            {
                return pFPathX86 + newRelativeFeedback;
            }
            if (File.Exists(pFPath + newRelativeFeedback))
            {
                return pFPath + newRelativeFeedback;
            }
            if (File.Exists(pFPathX86 + relativeFeedback))
            {
                return pFPathX86 + relativeFeedback;
            }
            if (File.Exists(pFPath + relativeFeedback))
            {
                return pFPath + relativeFeedback;
            }
            // An empty result tells HandleFeedbackCommand to skip the launch.
            return string.Empty;
        }

        /// <summary>
        /// Passed both to the feedback command line and to CustomerFeedback.LaunchCustomerFeedback
        /// on exit.
        /// </summary>
        public int FeedbackContext
        {
            get
            {
                return m_FeedbackContext;
            }
            set
            {
                m_FeedbackContext = value;
                this.OnPropertyChanged("FeedbackContext");
            }
        }

        private int m_FeedbackContext = 0;

        /// <summary>
        /// Invoked when user performs Exit command.
        /// </summary>
        /// <param name="sender">Default Param</param>
        private void HandleAppExit(object sender)
        {
            try
            {
                // The prompt is shown only when this is the first exit attempt, ShowFeedbackPrompt
                // returns true, a page is shown, and that page is not the serial-number matching
                // page. Otherwise the flow falls through to Shutdown at once.
                if (!this.feedbackGiven)
                {
                    CustomerFeedback customerFeedback = new CustomerFeedback();
                    if (customerFeedback.ShowFeedbackPrompt(CommonUtils.AppName) &&
                        _currentusercontrol != null &&
                        _currentusercontrol != CommonUtils.MatchSerialNumberPage)
                    {
                        // Set before the message box so that the HandleAppExit callback re-enters
                        // with the flag already true and goes straight to Shutdown instead of
                        // prompting again.
                        feedbackGiven = true;
                        MessageBox.Show(Translations.Instance.GetTranslationFromKey("GLB_FeedbackPrompt"),
                                        Translations.Instance.GetTranslationFromKey("POC_AppTitle"), MessageBoxButton.OKCancel, MessageBoxImage.Asterisk,
                                        sender1 => LaunchCustomerFeedback(), null, null, senderOut => HandleAppExit(senderOut),
                                        Translations.Instance.GetTranslationFromKey("GLB_FeedbackProvideFeedback"),  "", "",
                                        Translations.Instance.GetTranslationFromKey("GLB_FeedbackNoThanks"));
                        // Each of the prompt's answers shuts down through its callback.
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandleAppExit(): " + ex.Message);
            }
            // Reached when no prompt is needed, after an exception, or on re-entry from the
            // prompt's callback.
            Application.Current.Shutdown();

        }

        private void LaunchCustomerFeedback()
        {
            try
            {
                CustomerFeedback customerFeedback = new CustomerFeedback();
                customerFeedback.LaunchCustomerFeedback(FeedbackContext);
            }
            catch (Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in LaunchCustomerFeedback(): " + ex.Message);
            }
            // Runs even if launching feedback fails, so choosing to give feedback always ends the
            // application.
            Application.Current.Shutdown();

        }

        // Prevent multiple feedback messages from being shown.
        // Ex. Navigate back to offline printer page > Click X.
        private bool feedbackGiven = false;

        /// <summary>
        /// Invoked when recheck button is clicked.
        /// </summary>
        /// <param name="sender">Default Param</param>
        private void HandleRecheckCommand(object sender)
        {
            try
            {
                // Unloading the banner runs on a worker thread and is not awaited, so it overlaps
                // the steps below.
                Task.Run(() =>
                {
                    CommonUtils.WindowsFormsHostOverlay.UnloadAdsBanner();
                });

                // when the Printer is Offline and it still in Windows Update page.
                // then cancal the BackgroundWindowsUpdateStatusTask on clicking on Recheck button. 
                CommonUtils.BackgroundWindowsUpdateStatusCancellationTokenSource?.Cancel();

                // Order matters: the recheck click is counted and printer data added to the
                // current agent, the report is sent, and only then is the agent replaced.
                // Replacing it first would drop these counts, and the new agent starts the next
                // check from zero.
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.RecheckButtonClickCount, true);
                CommonUtils.TrackPrinterData();
                CommonUtils.SendReportData();
                CommonUtils.ReportingAgent = new DataReporting();
                // Clearing the stored offline check result makes the next pass start without the
                // previous one.
                CommonUtils.PrinterOfflineCheckObj = null;
                // Recheck restarts from the same first page used at startup.
                System.Windows.Threading.Dispatcher.CurrentDispatcher.Invoke(() =>
                {
                    Navigator.NavigateToUserControl(CommonUtils.GetMatchSerialNumberPage());
                });
            }
            catch(Exception ex)
            {
                if(DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in HandleRecheckButton(): " + ex.Message);
            }
        }
    }
}
