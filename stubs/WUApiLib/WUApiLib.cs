// Stand-in for the interop assembly of the Windows Update Agent type library (wuapi.dll): the interfaces
// the program uses, as plain .NET interfaces. They are not COM interop declarations, so on Windows the
// update session does not cast to them and the update status reads as not detected; a COM reference to
// the type library replaces this assembly there.
using System.Collections;

namespace WUApiLib
{
    public interface UpdateSession
    {
        IUpdateSearcher CreateUpdateSearcher();
    }

    public interface IUpdateSearcher
    {
        ISearchResult Search(string criteria);
    }

    public interface ISearchResult
    {
        UpdateCollection Updates { get; }
    }

    public interface UpdateCollection : IEnumerable
    {
        int Count { get; }
    }

    public interface IUpdate
    {
        string Title { get; }

        UpdateType Type { get; }

        string MsrcSeverity { get; }

        bool IsMandatory { get; }
    }

    public enum UpdateType
    {
    }
}
