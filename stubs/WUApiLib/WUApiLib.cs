// Stand-in for the interop assembly of the Windows Update Agent type library (wuapi.dll): the interfaces
// the program uses, declared as COM dispatch interfaces with their interface ids from the Windows SDK's
// wuapi.h. The runtime calls each member by its type-library name through IDispatch, so only the members
// the program calls are declared.
using System.Collections;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    /// <summary>IUpdateSession.</summary>
    [ComImport, Guid("816858A4-260D-4260-933A-2585F1ABC76B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface UpdateSession
    {
        IUpdateSearcher CreateUpdateSearcher();
    }

    [ComImport, Guid("8F45ABF1-F9AE-4B95-A933-F0F66E5056EA"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdateSearcher
    {
        ISearchResult Search(string criteria);
    }

    [ComImport, Guid("D40CFF62-E08C-4498-941A-01E25F0FD33C"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISearchResult
    {
        UpdateCollection Updates { get; }
    }

    /// <summary>IUpdateCollection.</summary>
    [ComImport, Guid("07F7438C-7709-4CA5-B518-91279288134E"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface UpdateCollection : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();

        int Count { get; }
    }

    [ComImport, Guid("6A92B07A-D821-4682-B423-5C805022CC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IUpdate
    {
        string Title { get; }

        UpdateType Type { get; }

        string MsrcSeverity { get; }

        bool IsMandatory { get; }
    }

    public enum UpdateType
    {
        utSoftware = 1,
        utDriver = 2
    }
}
