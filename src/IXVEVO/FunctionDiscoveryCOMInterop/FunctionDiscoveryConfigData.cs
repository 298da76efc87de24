using System;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    /// <summary>
    /// Each PropertyKey is a format GUID plus a property id. Many keys share a GUID and differ only
    /// in the id, so matching must compare both.
    /// </summary>
    internal static class FunctionDiscoveryConfigData
    {
        /// <summary>
        /// Category passed to CreateInstanceCollectionQuery; the caller also asks for its
        /// subcategories.
        /// </summary>
        public const string FCTN_CATEGORY_PNP = "Provider\\Microsoft.Base.PnP";
        /// <summary>
        /// Value paired with the device category key in the query constraint.
        /// </summary>
        public const string PNPX_DEVICECATEGORY_PRINTER = "Printers";

        //http://msdn.microsoft.com/en-us/library/ms758530.aspx
        //http://msdn.microsoft.com/en-us/library/windows/desktop/ff521728.aspx
        public static PropertyKey PKEY_PNPX_DeviceCategory = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 12292);

        // -- PNPX Device Properties --
        public static PropertyKey PKEY_Device_FriendlyName = new PropertyKey(new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0), 14);
        public static PropertyKey PKEY_Device_LocationInfo = new PropertyKey(new Guid(0xa45c254e, 0xdf1c, 0x4efd, 0x80, 0x20, 0x67, 0xd1, 0x46, 0xa8, 0x50, 0xe0), 15);

        public static PropertyKey PKEY_DeviceDisplay_Manufacturer = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 8192);
        public static PropertyKey PKEY_DeviceDisplay_ModelNumber = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 8195);
        public static PropertyKey PKEY_PNPX_PresentationUrl = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 8198);
        public static PropertyKey PKEY_DeviceDisplay_FriendlyName = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 12288);
        public static PropertyKey PKEY_PNPX_SerialNumber = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 12290);
        public static PropertyKey PKEY_PNPX_GlobalIdentity = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 4096);
        public static PropertyKey PKEY_PNPX_IpAddress = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 12297);
        public static PropertyKey PKEY_PNPX_XAddrs = new PropertyKey(new Guid(0x656A3BB3, 0xECC0, 0x43FD, 0x84, 0x77, 0x4A, 0xE0, 0x40, 0x4A, 0x96, 0xCD), 4099);
    } // class FunctionDiscoveryConfigData
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
