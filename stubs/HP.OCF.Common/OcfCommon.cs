// Stand-in for the support assistant's OCF common library (HP.OCF.Common). The ad service is a remote
// service that is not here: it knows no device attributes. The library keeps no log of its own.
using System.Collections.Generic;
using HP.OCF.Common.AdsService;

namespace HP.OCF.Common.Utils
{
    public static class Log
    {
        public static void Init()
        {
        }
    }
}

namespace HP.OCF.Common.AdsService
{
    public interface IDeviceAttributes
    {
        string BOD { get; }
        string CED { get; }
        string Dynamic { get; }
        string EOSDate { get; }
        string DORDALIOVersion { get; }
        string InkLevels { get; }
        string MASL { get; }
        string PCount { get; }
        string PrimaryDevice { get; }
        string ProductAudience { get; }
        string ProductBigSeriesOid { get; }
        string ProductLineCode { get; }
        string ProductLineGroup { get; }
        string ProductNameOid { get; }
        string ProductNumber { get; }
        string ProductSeriesOid { get; }
        string ProductType { get; }
        string SysID { get; }
        string WED { get; }
        string WinVersion { get; }
        string WSD { get; }
    }

    public interface IAdsService
    {
        /// <summary>Device attributes by serial number.</summary>
        Dictionary<string, IDeviceAttributes> GetAttributes();
    }
}

namespace HP.OCF.Common.Factory
{
    public static class AdsServiceFactory
    {
        public static IAdsService GetInstance()
        {
            return new UnreachableAdsService();
        }

        private class UnreachableAdsService : IAdsService
        {
            public Dictionary<string, IDeviceAttributes> GetAttributes()
            {
                return new Dictionary<string, IDeviceAttributes>();
            }
        }
    }
}
