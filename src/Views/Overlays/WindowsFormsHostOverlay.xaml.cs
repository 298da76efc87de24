/*
 * Hosts a Windows Forms web browser in an overlay window owned by the target element's window and
 * shows an ads banner in it. The constructor gathers its inputs once: connectivity, the script URL
 * from the registry, whether that URL answers a HEAD request, an API key and device attributes.
 * ShowAdsBanner writes a generated HTML page into the browser and attaches handlers that keep the
 * overlay sized and placed at the bottom centre of the owner, hiding it when the target hides or
 * the owner is too small. UnloadAdsBanner detaches those handlers and clears the page, and shown
 * state goes through the main view model's WebBrowserOverlayVisibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Threading;
using HP.OCF.Common.AdsService;
using HP.OCF.Common.Factory;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;
using DataReportPropertyTrackIndex = ObvoFen.Models.DataReportPropertyTrackIndex;
using Image = System.Windows.Controls.Image;

namespace ObvoFen.Views.Overlays
{
    /// <summary>
    /// Interaction logic for WindowsFormsHostOverlay.xaml
    /// </summary>
    public partial class WindowsFormsHostOverlay
    {

        #region local members
        /// <summary>
        /// Element the overlay tracks: its visibility and size drive the overlay's, and its window
        /// becomes Owner.
        /// </summary>
        private FrameworkElement _frameworkElement;
        /// <summary>
        /// The hosted child cast to WebBrowser; it is null when the child is some other control
        /// type.
        /// </summary>
        private WebBrowser _webBrowser;
        private ViewModels.MainWindowVM mainWindowVM;
        private string _apiKey;
        private bool _isInternetConnected;
        private bool _isUrlValid;
        /// <summary>
        /// Default script URL; the constructor replaces it with the registry value, and when that
        /// value is absent it is seeded from this default.
        /// </summary>
        private string _adsUrl = "https://ads-resources.example/AdService/JS/AdsService.js";
        private IAdsService _adsService;
        /// <summary>
        /// Device attributes keyed by serial number and looked up with the current device's serial
        /// in GetJsonParameters; null when the factory returns no ads service.
        /// </summary>
        private Dictionary<string, IDeviceAttributes> _deviceAttributes;
        #endregion
        #region construction
        /// <summary>
        /// Order matters: _adsUrl must be read from the registry before IsAdsUrlValid checks it.
        /// Connectivity and URL validity, which involves a network request, are measured only here,
        /// and ShowAdsBanner reuses those results without rechecking.
        /// </summary>
        public WindowsFormsHostOverlay(FrameworkElement target, Control child)
        {
            InitializeComponent();
            _frameworkElement = target;
            _WindowsFormHost.Child = child;
            _webBrowser = child as WebBrowser;
            // Owner ties the overlay to the target's window; the handlers later subscribe to
            // Owner's location and size changes.
            this.Owner = Window.GetWindow(_frameworkElement);
            mainWindowVM = CommonUtils.MainVMInstance;
            _isInternetConnected = IsInternetConnected();
            _adsUrl = GetJavaScriptURL();
            _isUrlValid = IsAdsUrlValid(_adsUrl);
            _apiKey = GetAPIKey();
            _adsService = AdsServiceFactory.GetInstance();
            _deviceAttributes = _adsService?.GetAttributes();
        }
        #endregion
        #region Exposed Methods
        /// <summary>
        /// Method to Unload ADS Banner and set ADS Web Browser visibility to Hidden.
        /// </summary>
        public void UnloadAdsBanner()
        {
            // Runs synchronously on the UI thread, so the browser and handlers are touched from
            // the thread that owns them, and a caller returns only after the banner is gone.
            Dispatcher.Invoke(() =>
            {
                RemoveHandlers();
                _webBrowser.DocumentText = String.Empty;
                mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Method to show ADS banner if the following requirements are satisfied
        /// 1) Internet is connected
        /// 2) Url parameter is valid
        /// </summary>
        public void ShowAdsBanner()
        {
            // Task.Run returns to the caller at once; the worker then marshals all the work back
            // to the UI thread with Dispatcher.Invoke, because the WinForms browser control
            // belongs to that thread.
            System.Threading.Tasks.Task.Run(() =>
            {
                Dispatcher.Invoke(() =>
                {
                    // check for internet access and if _adsUrl is valid and then shows the ads content in to web browser control
                    if (!_isInternetConnected || !_isUrlValid) return;
                    // Page first, then handlers, then visibility: SetHandlers reads the browser's
                    // ActiveX instance to hook new-window requests.
                    LoadAdsServiceHtml();
                    SetHandlers();
                    mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible;
                });
            });
        }

        #endregion

        #region event handlers
        /// <summary>
        /// Three cases: a hidden target hides the overlay window; a shown target whose page has no
        /// images collapses the overlay and sets it visible again after 50 ms; otherwise the window
        /// is shown.
        /// </summary>
        private void _frameworkElement_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // the target element is not visible
            if (!_frameworkElement.IsVisible)
            {
                Hide();
            }
            else if (_webBrowser.Document.Images.Count <= 0) // No Image present
            {
                mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
                System.Threading.Tasks.Task.Run(() =>
                {
                    // The short wait runs on a pool thread so the UI thread is not blocked; the
                    // visible state is then set back through the dispatcher.
                    System.Threading.Thread.Sleep(50);
                    Dispatcher.Invoke(() => mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible);
                });
            }
            else
            {
                Show();
            }
            // Keyboard focus returns to the owner window after every visibility change of the
            // target.
            Owner.Focus();
        }
        #endregion

        #region private methods
        /// <summary>
        /// Builds the whole banner page as one string from view-model values and the fields read at
        /// construction, then loads it into the browser.
        /// </summary>
        private void LoadAdsServiceHtml()
        {
            string appName = mainWindowVM.ApplicationName;
            // Language is lowercased and country uppercased, so "EN" and "us" become "en" and
            // "US".
            string language = mainWindowVM.Language.ToLower();
            string country = mainWindowVM.Country.ToUpper();
            string width = mainWindowVM.AdsServiceBrowserWidth;
            string height = mainWindowVM.AdsServiceBrowserHeight;
            string serialNumber = mainWindowVM.CurrentDeviceSerialNumber;

            string str = "<!DOCTYPE HTML>";
            str += "<html>\n";
            str += "<head>\n";
            str += "<meta http-equiv=" + '"' + "X-UA-Compatible" + '"' + " content=" + '"' + "IE=edge" + '"' + ">\n";
            str += "<title>Extend Your Support Coverage</title>\n";
            // The ads script is a plain script tag in the head, so it is loaded before the body
            // script calls getAds.
            str += "<script src=" + '"' + _adsUrl + '"' + " type=" + '"' + "text/javascript" + '"' + "></script>\n";
            str += "<style> @media screen and (-ms-high-contrast:active) { body { background-color:white; }} </style>\n";
            str += "</head>\n";
            str += "<body style=" + '"' + "width: 100%; margin-left: 0; margin-top: 0; overflow: hidden;" + '"' + ">\n";
            // The ads1 container starts hidden; the body script sets its size and then displays
            // it.
            str += "<div id='ads1' style=" + '"' + "float:left;width:" + width + " !important; display:none;Zoom:100%" + '"' + ">\n";
            str += "<script type='text/javascript'>\n";
            str += "var data1 = { };\n";
            str += "data1.TPName = " + '"' + appName + '"' + ";\n";
            str += "data1.AdsType = " + '"' + "largeleaderboard" + '"' + ";\n";
            str += "data1.Lang = " + '"' + language + '"' + ";\n";
            str += "data1.Country = " + '"' + country + '"' + ";\n";
            str += "data1.TPSectionName = " + '"' + appName + '"' + ";\n";
            str += "data1.XApiKey = " + '"' + _apiKey + '"' + ";\n";
            // A null serial number becomes an empty string literal.
            str += "data1.SerialNumber = " + '"' + (string.IsNullOrEmpty(serialNumber) ? string.Empty : serialNumber) + '"' + ";\n";
            // The device list is inserted as a JSON array literal, "[]" when no entries could be
            // built.
            str += "data1.Devices = " + GetJsonParameters() + ";\n";
            str += "getAds('ads1', data1);\n";
            str += "var imgListads1;\n";
            str += "var Imaxads1 = 0;\n";
            str += "var Iads1 = 0;\n";
            str += "ads1.style.height = " + '"' + height + '"' + ";\n";
            str += "ads1.style.width = " + '"' + width + '"' + ";\n";
            str += "ads1.style.display = " + '"' + "block" + '"' + ";\n";
            // NextImgads1 hides the current image, advances Iads1 and wraps to 0 once it has
            // reached Imaxads1, then sizes and shows the next image and reschedules itself. The
            // delay comes from the hidden ads1Array input: with value "a:5000,b:8000" and Iads1
            // now 1, the next call comes after 8000 ms.
            str += "function NextImgads1() {\n";
            str += "var ads1ArrayRotTime = document.getElementById('ads1Array').value.split(',');\n";
            str += "imgListads1[Iads1].style.display = " + '"' + "none" + '"' + ";\n";
            str += "if (Iads1 < Imaxads1) \n";
            str += "Iads1++;\n";
            str += "else \n";
            str += "Iads1 = 0;\n";
            str += "ads1.style.height = " + '"' + height + '"' + ";\n";
            str += "ads1.style.width = " + '"' + width + '"' + ";\n";
            str += "imgListads1[Iads1].style.height = " + '"' + height + '"' + ";\n";
            str += "imgListads1[Iads1].style.width = " + '"' + width + '"' + ";\n";
            str += "imgListads1[Iads1].style.display = " + '"' + "block" + '"' + ";\n";
            str += "setTimeout(NextImgads1, ads1ArrayRotTime[Iads1].split(':')[1]);\n";
            str += "}\n";
            str += "</script>\n";
            str += "<input type = " + '"' + "hidden" + '"' + " id = " + '"' + "ads1Array" + '"' + " value = " + '"' + '"' + "/>\n";
            str += "</div> </body> </html>\n";
            // Script errors are suppressed before the document is assigned, so errors raised while
            // the page loads show no dialog boxes.
            _webBrowser.ScriptErrorsSuppressed = true;
            _webBrowser.DocumentText = str;
        }

        /// <summary>
        /// Builds a JSON array of at most two device objects by hand: first the first device whose
        /// PrimaryDevice is "true" in any letter case, then the device keyed by the current serial
        /// number. With primary A and current B the result is [{A},{B}]; if the current device is
        /// also the primary one, it appears twice. Every value except PrimaryDevice is
        /// Base64-encoded UTF-8.
        /// </summary>
        private string GetJsonParameters()
        {
            string result = "[";
            try
            {
                var currentDeviceSerialNumber = mainWindowVM.CurrentDeviceSerialNumber;
                List<IDeviceAttributes> deviceAttributesList = new List<IDeviceAttributes>();

                // Takes only the first primary device in dictionary enumeration order. A null
                // dictionary or a null PrimaryDevice throws here, and the catch then leaves the
                // result as "[]".
                foreach (string key in _deviceAttributes?.Keys)
                {
                    if (_deviceAttributes[key].PrimaryDevice.ToLower().Equals("true"))
                    {
                        deviceAttributesList.Add(_deviceAttributes[key]);
                        break;
                    }
                }
                // Added even when this is the same entry as the primary device.
                if (!string.IsNullOrEmpty(currentDeviceSerialNumber) && _deviceAttributes.ContainsKey(currentDeviceSerialNumber))
                {
                    deviceAttributesList.Add(_deviceAttributes[currentDeviceSerialNumber]);
                }
                for (int i = 0; i < deviceAttributesList.Count; i++)
                {
                    // A comma goes before every object except the first.
                    result += (i > 0 ? "," : string.Empty);
                    result += "{";
                    result += "\"BOD\":\"" + ToBase64(deviceAttributesList[i].BOD) + "\",";
                    result += "\"CED\":\"" + ToBase64(deviceAttributesList[i].CED) + "\",";
                    result += "\"Dynamic\":\"" + ToBase64(deviceAttributesList[i].Dynamic) + "\",";
                    result += "\"EOSDate\":\"" + ToBase64(deviceAttributesList[i].EOSDate) + "\",";
                    result += "\"DORDALIOVersion\":\"" + ToBase64(deviceAttributesList[i].DORDALIOVersion) + "\",";
                    result += "\"InkLevels\":\"" + ToBase64(deviceAttributesList[i].InkLevels) + "\",";
                    result += "\"MASL\":\"" + ToBase64(deviceAttributesList[i].MASL) + "\",";
                    result += "\"PCount\":\"" + ToBase64(deviceAttributesList[i].PCount) + "\",";
                    // PrimaryDevice is written as stored, without Base64 encoding.
                    result += "\"PrimaryDevice\":\"" + deviceAttributesList[i].PrimaryDevice + "\",";
                    result += "\"ProductAudience\":\"" + ToBase64(deviceAttributesList[i].ProductAudience) + "\",";
                    result += "\"ProductBigSeriesOid\":\"" + ToBase64(deviceAttributesList[i].ProductBigSeriesOid) + "\",";
                    result += "\"ProductLineCode\":\"" + ToBase64(deviceAttributesList[i].ProductLineCode) + "\",";
                    result += "\"ProductLineGroup\":\"" + ToBase64(deviceAttributesList[i].ProductLineGroup) + "\",";
                    result += "\"ProductNameOid\":\"" + ToBase64(deviceAttributesList[i].ProductNameOid) + "\",";
                    result += "\"ProductNumber\":\"" + ToBase64(deviceAttributesList[i].ProductNumber) + "\",";
                    result += "\"ProductSeriesOid\":\"" + ToBase64(deviceAttributesList[i].ProductSeriesOid) + "\",";
                    result += "\"ProductType\":\"" + ToBase64(deviceAttributesList[i].ProductType) + "\",";
                    result += "\"SysID\":\"" + ToBase64(deviceAttributesList[i].SysID) + "\",";
                    result += "\"WED\":\"" + ToBase64(deviceAttributesList[i].WED) + "\",";
                    result += "\"WinVersion\":\"" + ToBase64(deviceAttributesList[i].WinVersion) + "\",";
                    result += "\"WSD\":\"" + ToBase64(deviceAttributesList[i].WSD) + "\"";
                    result += "}";
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetJsonParameters(): " + ex.Message);
            }
            // Runs after the catch as well, so the returned text ends with the closing bracket.
            result += "]";
            return result;
        }
        /// <summary>
        /// Null or empty gives an empty string; anything else gives its UTF-8 bytes in Base64, e.g.
        /// "ab" becomes "YWI=".
        /// </summary>
        internal string ToBase64(string value) =>
        (!string.IsNullOrEmpty(value)) ? System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value)) : "";
        /// <summary>
        /// Reads the script URL from the "Url" value of a key under HKEY_LOCAL_MACHINE\SOFTWARE
        /// that is opened for writing and created if missing. When the value is absent, the current
        /// default is written there and returned; on any exception the default is returned
        /// unchanged.
        /// </summary>
        private string GetJavaScriptURL()
        {
            string url = _adsUrl;
            Microsoft.Win32.RegistryKey key = null;
            try
            {
                // The key path is assembled from two helper calls and a fixed suffix.
                string keyName = @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\HPActiveSupport\Resources\AdsWebService";
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyName, true);
                if (key == null)
                    key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(keyName, Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key != null)
                {
                    object obj = key.GetValue("Url", null);
                    if (obj != null)
                        url = obj.ToString();
                    else
                        key.SetValue("Url", url, Microsoft.Win32.RegistryValueKind.String);
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetJavaScriptURL(): " + ex.Message);
            }
            finally
            {
                // The key is closed in every case, including after a failed read or write.
                if (key != null)
                    key.Close();
            }
            return url;
        }
        /// <summary>
        /// Makes the overlay follow its target: its visibility, the target's size and the owner's position
        /// and size, and handles the banner's new-window requests. Detaches first, so that a second banner
        /// load does not attach the handlers twice.
        /// </summary>
        private void SetHandlers()
        {
            RemoveHandlers();
            _frameworkElement.IsVisibleChanged += _frameworkElement_IsVisibleChanged;
            _frameworkElement.SizeChanged += PositionAndResize;
            Owner.LocationChanged += PositionAndResize;
            Owner.SizeChanged += PositionAndResize;
            // New-window requests are hooked only when the underlying ActiveX object is the shell
            // browser type.
            if (_webBrowser.ActiveXInstance is SHDocVw.WebBrowser browser)
            {
                browser.NewWindow3 += WindowsFormsHostOverlay_NewWindow3;
            }
        }
        /// <summary>
        /// Unsubscribing a handler that is not attached has no effect, so this can run before
        /// SetHandlers and more than once.
        /// </summary>
        private void RemoveHandlers()
        {
            _frameworkElement.IsVisibleChanged -= _frameworkElement_IsVisibleChanged;
            _frameworkElement.SizeChanged -= PositionAndResize;
            Owner.LocationChanged -= PositionAndResize;
            Owner.SizeChanged -= PositionAndResize;
            if (_webBrowser.ActiveXInstance is SHDocVw.WebBrowser browser)
            {
                browser.NewWindow3 -= WindowsFormsHostOverlay_NewWindow3;
            }
        }
        /// <summary>
        /// Detaches every handler when the window closes so the target and owner stop calling into
        /// it.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            _frameworkElement.IsVisibleChanged -= _frameworkElement_IsVisibleChanged;
            RemoveHandlers();
        }
        /// <summary>
        /// While the overlay is visible, it takes the target's size and the computed position, then
        /// collapses if the owner is narrower than the overlay plus 20 or shorter than 550. While
        /// it is hidden, it becomes visible again once both limits are met; an overlay 728 wide
        /// needs an owner at least 748 wide and 550 high.
        /// </summary>
        private void PositionAndResize(object sender, EventArgs e)
        {
            if (mainWindowVM.WebBrowserOverlayVisibility == Visibility.Visible)
            {
                Width = _frameworkElement.ActualWidth;
                Height = _frameworkElement.ActualHeight;
                var pos = GetRelativePosition();
                Left = pos.X;
                Top = pos.Y;
                if (Owner.Width < Width + 20 || Owner.Height < 550)
                {
                    mainWindowVM.WebBrowserOverlayVisibility = Visibility.Collapsed;
                }
            }
            else if (Owner.Width >= Width + 20 && Owner.Height >= 550)
            {
                mainWindowVM.WebBrowserOverlayVisibility = Visibility.Visible;
            }
        }
        private Point GetRelativePosition()
        {
            Point position = new Point();

            if (Owner.WindowState == WindowState.Maximized)
            {
                // A maximized WPF window's Left and Top report its restored position, so the
                // actual position is read by reflection from the private Window fields with these
                // names.
                FieldInfo actualX = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
                position.X = (double)actualX.GetValue(Owner);
                FieldInfo actualY = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);
                position.Y = (double)actualY.GetValue(Owner) + Owner.Height - 133;
            }
            else
            {
                position.X = Owner.Left;
                // Bottom placement from the owner's frame: Top 50 and Height 700 give Y = 50 + 700
                // - 141 = 609.
                position.Y = Owner.Top + Owner.Height - 141;
            }

            // Centres horizontally: an owner at Left 100 with Width 900 and an overlay 728 wide
            // gives X = 100 + 86 = 186.
            position.X += (Owner.Width - Width) / 2;
            return position;
        }
        /// <summary>
        /// Handles the banner's requests for a new window: counts the click, opens absolute http or
        /// https URLs with the shell's default handler, and logs any other URL in debug mode.
        /// </summary>
        private void WindowsFormsHostOverlay_NewWindow3(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl)
        {
            try
            {
                CommonUtils.ReportingAgent.AddTrackingCount(DataReportPropertyTrackIndex.AdsBannerClickCount, true);
                if (Uri.TryCreate(bstrUrl, UriKind.Absolute, out Uri uri) &&
                    (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo() { FileName = uri.AbsoluteUri, UseShellExecute = true });
                }
                else if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("WindowsFormsHostOverlay_NewWindow3(): ignored url " + bstrUrl);
                }

            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in WindowsFormsHostOverlay_NewWindow3(): " + ex.Message);
            }
            finally
            {
                // Set in finally so the embedded browser never opens its own window, even when
                // counting or launching throws.
                Cancel = true;
            }
        }
        /// <summary>
        /// Gets the key through the framework service interface: it fetches the service instance,
        /// asks for a host-to-key map and takes the first value enumerated. An empty map, a null
        /// map or any exception leaves the key empty.
        /// </summary>
        private string GetAPIKey()
        {
            string apiKey = "";
            object serviceInstance = null;
            try
            {
                serviceInstance = CommonUtils.InvokeHPFrameworkServiceInterface<object>("Instance", null, null);
                var hostandKey = CommonUtils.InvokeHPFrameworkServiceInterface<Dictionary<string, string>>("GetHostAndKey", null, serviceInstance);
                if (hostandKey.Count > 0)
                {
                    var keyEnumerator = hostandKey.Values.GetEnumerator();
                    if (keyEnumerator.MoveNext())
                        apiKey = keyEnumerator.Current.ToString();
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in GetApiKey(): " + ex.Message);
            }
            return apiKey;
        }
        /// <summary>
        /// Sends a HEAD request and treats only status 200 as valid; network failures and error
        /// statuses, which HttpWebRequest raises as exceptions, leave the result false.
        /// </summary>
        private bool IsAdsUrlValid(string url)
        {
            bool isValid = false;
            try
            {
                var request = System.Net.WebRequest.Create(url) as System.Net.HttpWebRequest;
                request.Method = "HEAD";
                using (var response = request.GetResponse() as System.Net.HttpWebResponse)
                {
                    response.Close();
                    isValid = response.StatusCode == System.Net.HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in IsAdsUrlValid(" + url + "): " + ex.Message);
            }
            return isValid;
        }
        /// <summary>
        /// Calls the wininet connected-state check; the connection-type flags are discarded, and a
        /// failed call counts as offline.
        /// </summary>
        private bool IsInternetConnected()
        {
            bool isInternetConnected = false;
            try
            {
                isInternetConnected = InternetGetConnectedState(out int Desc, 0);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in InternetGetConnectedState(): " + ex.Message);
            }
            return isInternetConnected;
        }
        /// <summary>
        /// Native import; it returns true when the system reports an internet connection and fills
        /// Description with connection flags.
        /// </summary>
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
        #endregion
    }
}
