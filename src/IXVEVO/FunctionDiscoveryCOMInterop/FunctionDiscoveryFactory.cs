using System;
using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    internal static class FunctionDiscoveryFactory
    {
        private  static readonly Guid FunctionDiscoveryID = new Guid("C72BE2EC-8E90-452c-B29A-AB8FF1C071FC");
        /// <summary>
        /// Throws if the CLSID is not registered or the object lacks IFunctionDiscovery; it never
        /// returns null.
        /// </summary>
        public static IFunctionDiscovery CreateInstance()
        {
            Type t = Type.GetTypeFromCLSID(FunctionDiscoveryID);
            return (IFunctionDiscovery)Activator.CreateInstance(t);
        } // CreateInstance()
    } // class FunctionDiscoveryFactory
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
