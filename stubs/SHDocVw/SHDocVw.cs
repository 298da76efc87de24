// Stand-in for the interop assembly of the WebBrowser ActiveX control (Microsoft Internet Controls,
// SHDocVw): the NewWindow3 event, as a plain .NET interface. It is not a COM interop declaration, so on
// Windows the browser's ActiveX object does not cast to it and its new-window requests are not handled;
// a COM reference to Microsoft Internet Controls replaces this assembly there.
namespace SHDocVw
{
    public delegate void DWebBrowserEvents2_NewWindow3EventHandler(ref object ppDisp, ref bool Cancel, uint dwFlags, string bstrUrlContext, string bstrUrl);

    public interface WebBrowser
    {
        event DWebBrowserEvents2_NewWindow3EventHandler NewWindow3;
    }
}
