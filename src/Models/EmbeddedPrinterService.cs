/*
 * Talks to a printer's embedded web service over HTTP and HTTPS to check firmware update state,
 * read and change the automatic firmware update setting, and build a PrinterDevice from its
 * product configuration. Each request helper joins a scheme, the printer location and a fixed path
 * into a URL. It strips namespace prefixes from the XML reply so elements can be found by local
 * name, and turns any failure into a null or error result. The read methods run both schemes in
 * parallel on tasks and reconcile the answers. Changing the setting tries HTTP first and HTTPS
 * only as a fallback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml.Linq;
using Utilities = IXVEVO.SupportFramework.Common.Utilities;

namespace ObvoFen.Models
{
    internal static class EmbeddedPrinterService
    {
        /// <summary>
        /// Returns true when the firmware state's Status is "idle" in any letter case. It returns
        /// false when a 200 reply has any other or missing Status, and null when the request fails
        /// or the reply is not 200. The caller uses null, not false, as the signal to retry over
        /// the other scheme.
        /// </summary>
        private static bool? IsPrinterIdle(string protocol, string portConnection)
        {
            string url = protocol + portConnection + "/FirmwareUpdate/WebFWUpdate/State";
            bool? result = null;
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Proxy = WebRequest.DefaultWebProxy;

                request.ContentType = "text/xml";
                request.KeepAlive = true;
                request.Method = "GET";
                // A 10 s timeout; when it expires GetResponse throws, and the method yields null.
                request.Timeout = 10000;

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string results = "";
                        using (Stream respStr = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStr);
                            results = sr.ReadToEnd();
                            sr.Close();
                            respStr.Close();
                        }

                        // Removing the prefix lets Element find the nodes by plain name. The
                        // xmlns:fwudyn declaration has no colon after the prefix, so it stays
                        // untouched.
                        var printerFWStatus = XDocument.Parse(results.Replace("fwudyn:", ""));
                        result = printerFWStatus?.Element("FirmwareUpdateState")?.Element("Status")?.Value?.ToLower()?.Equals("idle") == true;
                    }
                    response.Close();
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in IsPrinterIdle(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }
        /// <summary>
        /// Returns NotIdle unless the printer reports idle. The idle probe uses HTTP and repeats
        /// over HTTPS only when HTTP gave no answer; a false from HTTP is final. Once the printer
        /// is idle, the setting is written over HTTP and, if that does not return Changed, over
        /// HTTPS. The HTTPS outcome then replaces the first one, so an HTTP Timeout followed by an
        /// HTTPS Error returns Error.
        /// </summary>
        internal static EAutoFirmwareStatusChangedResult EnableAutomaticFirmwareUpdates(PrinterDevice printerDevice, bool enableAutomaticFirmware)
        {
            EAutoFirmwareStatusChangedResult result = EAutoFirmwareStatusChangedResult.NotIdle;

            // A test switch can force the returned status before any network traffic.
            if (TestHelper.Testing.Test.TestEnabled && TestHelper.Testing.Test.ForceAutoFirmwareUpdateError != null)
            {
                result = TestHelper.Testing.Test.ForceAutoFirmwareUpdateError.Value;
                return result;
            }

            const string httpUrl = "http://";
            const string httpsUrl = "https://";
            // Location is placed directly after the scheme, so it has to be a host with an
            // optional port and no scheme of its own.
            string portConnection = printerDevice.Location;

            bool? isIdle = IsPrinterIdle(httpUrl, portConnection);
            if (isIdle == null)
            {
                isIdle = IsPrinterIdle(httpsUrl, portConnection);
            }

            if (isIdle == true)
            {
                result = _EnableAutomaticFirmwareUpdates(httpUrl, portConnection, enableAutomaticFirmware);

                if (result != EAutoFirmwareStatusChangedResult.Changed)
                {
                    result = _EnableAutomaticFirmwareUpdates(httpsUrl, portConnection, enableAutomaticFirmware);
                }
            }
            return result;
        }


        /// <summary>
        /// Sends a PUT whose config document sets both AutomaticCheck and AutomaticUpdate to the
        /// same enabled or disabled value. Changed means only that the body was sent and a response
        /// was read without an exception; the reply content is discarded. A WebException with
        /// Timeout status gives Timeout, and every other failure leaves Error.
        /// </summary>
        internal static EAutoFirmwareStatusChangedResult _EnableAutomaticFirmwareUpdates(string protocol, string portConnection, bool enableAutomaticFirmware)
        {
            string url = protocol + portConnection + "/FirmwareUpdate/WebFWUpdate/Config";
            EAutoFirmwareStatusChangedResult result = EAutoFirmwareStatusChangedResult.Error;
            try
            {
                string strEnabledOrDisabled = enableAutomaticFirmware ? "enabled" : "disabled";

                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Proxy = WebRequest.DefaultWebProxy;

                request.ContentType = "text/xml";
                request.KeepAlive = true;
                request.Method = "PUT";
                request.Timeout = 15000;

                var data = new System.Text.StringBuilder();
                data.Append("<?xml version=\"1.0\" encoding=\"UTF - 8\"?>");
                data.Append("<fwudyn:FirmwareUpdateConfig xsi:schemaLocation=\"http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12 FirmwareUpdateDyn.xsd\" ");
                data.Append("xmlns:fwudyn=\"http://www.hp.com/schemas/imaging/con/ledm/firmwareupdatedyn/2010/12/12\" ");
                data.Append("xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">");
                data.Append(String.Format("<fwudyn:AutomaticCheck>{0}</fwudyn:AutomaticCheck>", strEnabledOrDisabled));
                data.Append(String.Format("<fwudyn:AutomaticUpdate>{0}</fwudyn:AutomaticUpdate>", strEnabledOrDisabled));
                data.Append("</fwudyn:FirmwareUpdateConfig>");

                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data.ToString());

                // ContentLength has to be set before GetRequestStream is called, because
                // HttpWebRequest rejects changes once the stream is open.
                request.ContentLength = buffer.Length;
                using (Stream PostData = request.GetRequestStream())
                {
                    PostData.Write(buffer, 0, buffer.Length);
                    PostData.Close();

                    // GetResponse throws WebException for error status codes, so those replies end
                    // in the catch and never reach Changed.
                    using (var response = request.GetResponse() as HttpWebResponse)
                    {
                        using (Stream respStr = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStr);
                            sr.ReadToEnd();
                            sr.Close();
                            respStr.Close();
                        }
                        response.Close();
                    }
                }

                result = EAutoFirmwareStatusChangedResult.Changed;
            }
            catch (WebException we)
            {
                if (we.Status == WebExceptionStatus.Timeout)
                {
                    result = EAutoFirmwareStatusChangedResult.Timeout;
                }
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdates(): " + we.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in EnableAutomaticFirmwareUpdates(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the AutomaticUpdate value over both schemes at once and waits for both. A single
        /// answer is used as it is; two answers count only when they are equal. For example, HTTP
        /// "enabled" with HTTPS failing gives Enabled, while HTTP "enabled" and HTTPS "disabled"
        /// disagree and give NotDetected.
        /// </summary>
        public static EAutoFirmwareUpdateStatus GetPrinterAutomaticFirmwareUpdateStatus(PrinterDevice printerDevice)
        {
            const string httpUrl = "http://";
            const string httpsUrl = "https://";
            string portConnection = printerDevice.Location;

            string firmwareUpdateStatusHTTP = null;
            string firmwareUpdateStatusHTTPS = null;
            // The tasks are created cold and started together so both requests overlap. Each
            // writes only its own local, and WaitAll makes those writes visible before they are
            // read.
            var tasks = new List<Task>
            {
                new Task(() => { firmwareUpdateStatusHTTP = _GetPrinterAutomaticFirmwareUpdateStatus(httpUrl, portConnection); }, CommonUtils.CancellationToken),
                new Task(() => { firmwareUpdateStatusHTTPS = _GetPrinterAutomaticFirmwareUpdateStatus(httpsUrl, portConnection); }, CommonUtils.CancellationToken)
            };

            tasks.ForEach(task => task.Start());
            Task.WaitAll(tasks.ToArray());

            EAutoFirmwareUpdateStatus result = EAutoFirmwareUpdateStatus.NotDetected;

            string firmwareUpdateStatus = null;

            // for NULL values
            if (firmwareUpdateStatusHTTP == null)
            {
                firmwareUpdateStatus = firmwareUpdateStatusHTTPS;
            }
            else if (firmwareUpdateStatusHTTPS == null)
            {
                firmwareUpdateStatus = firmwareUpdateStatusHTTP;
            }
            // for None NULL values
            else if (firmwareUpdateStatusHTTP == firmwareUpdateStatusHTTPS)
            {
                firmwareUpdateStatus = firmwareUpdateStatusHTTP;
            }
            
            // The comparison is exact and case-sensitive, unlike the idle check, so "Enabled"
            // would give NotDetected.
            if (firmwareUpdateStatus == "disabled")
            {
                result = EAutoFirmwareUpdateStatus.Disabled;
            }
            else if (firmwareUpdateStatus == "enabled")
            {
                result = EAutoFirmwareUpdateStatus.Enabled;
            }

            return result;
        }


        
        /// <summary>
        /// Returns the raw AutomaticUpdate text from a 200 reply. It returns null when the request
        /// fails or either element is missing, because the null Element result throws and is
        /// caught.
        /// </summary>
        private static string _GetPrinterAutomaticFirmwareUpdateStatus(string protocol, string portConnection)
        {
            string url = protocol + portConnection + "/FirmwareUpdate/WebFWUpdate/Config";
            string result = null;

            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Proxy = WebRequest.DefaultWebProxy;

                request.ContentType = "text/xml";
                request.KeepAlive = true;
                request.Method = "GET";
                request.Timeout = 15000;

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string results = "";
                        using (Stream respStr = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStr);
                            results = sr.ReadToEnd();
                            sr.Close();
                            respStr.Close();
                        }

                        var printerFWConfig = XDocument.Parse(results.Replace("fwudyn:", ""));
                        result = printerFWConfig.Element("FirmwareUpdateConfig").Element("AutomaticUpdate").Value;
                    }

                    response.Close();
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in GetPrinterAutomaticFirmwareUpdateStatus(): " + e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }

        /// <summary>
        /// Queries both schemes in parallel and prefers the HTTP result, falling back to HTTPS only
        /// when HTTP produced no device. Both requests run to completion either way.
        /// </summary>
        internal static PrinterDevice GetPrinterDeviceFromPrinterLEDMService(string portConnection)
        {
            const string httpUrl = "http://";
            const string httpsUrl = "https://";

            PrinterDevice printerDeviceFromHTTP = null;
            PrinterDevice printerDeviceFromHTTPS = null;
            var tasks = new List<Task>
            {
                new Task(() => { printerDeviceFromHTTP = _GetPrinterDeviceFromPrinterLEDMService(httpUrl, portConnection); }, CommonUtils.CancellationToken),
                new Task(() => { printerDeviceFromHTTPS = _GetPrinterDeviceFromPrinterLEDMService(httpsUrl, portConnection); }, CommonUtils.CancellationToken)
            };

            tasks.ForEach(task => task.Start());
            Task.WaitAll(tasks.ToArray());

            return printerDeviceFromHTTP == null ? printerDeviceFromHTTPS : printerDeviceFromHTTP;
        }


        /// <summary>
        /// Builds a PrinterDevice from the product information block: model, serial, product number
        /// and UUID. A missing element throws inside the try, so the method returns null rather
        /// than a partial device.
        /// </summary>
        private static PrinterDevice _GetPrinterDeviceFromPrinterLEDMService(string protocol, string portConnection)
        {
            string url = protocol + portConnection + "/DevMgmt/ProductConfigDyn.xml";
            PrinterDevice result = null;
            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Proxy = WebRequest.DefaultWebProxy;

                request.ContentType = "text/xml";
                request.KeepAlive = true;
                request.Method = "GET";
                request.Timeout = 15000;

                using (var response = request.GetResponse() as HttpWebResponse)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string results = "";
                        string model = "", serialNumber = "", productNumber = "", uuid = "";

                        using (Stream respStr = response.GetResponseStream())
                        {
                            StreamReader sr = new StreamReader(respStr);
                            results = sr.ReadToEnd();
                            sr.Close();
                            respStr.Close();
                        }
                        response.Close();

                        // Three prefixes are stripped so the root and its children resolve by
                        // local name whichever of these prefixes the printer uses.
                        var printerInformation = XDocument.Parse(results.Replace("prdcfgdyn2:", "").Replace("prdcfgdyn:", "").Replace("dd:", "")).Element("ProductConfigDyn").Element("ProductInformation");

                        model = printerInformation.Element("MakeAndModel").Value;
                        serialNumber = printerInformation.Element("SerialNumber").Value;
                        productNumber = printerInformation.Element("ProductNumber").Value;
                        uuid = printerInformation.Element("UUID").Value;

                        // portConnection is passed by reference, so Location stores whatever form
                        // this call leaves in it, which may differ from the string used in the
                        // URL.
                        CommonUtils.PrinterDeviceHandler.ConvertoToIPv4(ref portConnection);
                        
                        result = new PrinterDevice
                        {
                            FullSerialNumber = serialNumber,
                            Name = model,
                            ProductNumber = productNumber,
                            Location = portConnection,
                            UUID = uuid
                        };

                        // Fills in any pending data the registry holds for this device before the
                        // additional-data lookup.
                        result.TryReadingPendingPrinterDataFromRegistry();

                        // When the additional-data lookup returns false or Manufacturer is still
                        // blank, the product image lookup runs. It receives result by reference.
                        if ((result != null && !result.TryReadingAdditionalDataFromDORDALIO()) || String.IsNullOrEmpty(result.Manufacturer?.Trim()))
                        {
                            ProductWebService.GetProductImageFileFromPIDS(ref result);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                if (Utilities.DebugLog.IsDebug)
                {
                    Utilities.DebugLog.LogDebugMessage("Exception in GetPrinterDeviceFromPrinterLEDMService(" + protocol + portConnection + "): "+ e.Message, Utilities.DebugLog.IndentType.None);
                }
            }
            return result;
        }
    }
}
