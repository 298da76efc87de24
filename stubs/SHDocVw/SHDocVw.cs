// Stand-in for the interop assembly of the WebBrowser ActiveX control (Microsoft Internet Controls,
// SHDocVw): the browser's NewWindow3 event, declared as a COM interop interface (IWebBrowser2, exdisp.h)
// whose event is sourced from the DWebBrowserEvents2 connection point. The runtime hands the event's add
// and remove to the event provider below, which connects the handler to that dispatch interface.
using System.Runtime.InteropServices;

namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    [ComImport, Guid("D30C1661-CDAF-11D0-8A3E-00C04FC9E26E")]
    [ComEventInterface(typeof(DWebBrowserEvents2), typeof(DWebBrowserEvents2_EventProvider))]
    public interface WebBrowser
    {
        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }

    /// <summary>The browser's event interface; its members are reached by DISPID only.</summary>
    [ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface DWebBrowserEvents2
    {
    }

    internal sealed class DWebBrowserEvents2_EventProvider : WebBrowser
    {
        private const int DispIdNewWindow3 = 273;

        private readonly object _browser;

        public DWebBrowserEvents2_EventProvider(object browser)
        {
            _browser = browser;
        }

        public event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3
        {
            add { ComEventsHelper.Combine(_browser, typeof(DWebBrowserEvents2).GUID, DispIdNewWindow3, value); }
            remove { ComEventsHelper.Remove(_browser, typeof(DWebBrowserEvents2).GUID, DispIdNewWindow3, value); }
        }
    }
}
