// Stand-in for the support assistant's common assembly (HP.SupportFramework.Common): the device records
// exchanged with the host's services.
namespace HP.SupportFramework.Common.Devices
{
    public class PrinterInfo
    {
        public string ProductNumber { get; set; }

        public string SerialNumber { get; set; }

        public string SamsungSerial { get; set; }

        public string ProductLineCode { get; set; }

        public string ProductName { get; set; }

        public string IpAddress { get; set; }

        public string DeviceType { get; set; }

        public string VidPid { get; set; }
    }

    public class DeviceActionItem
    {
        public string Symptom { get; set; }

        public string Status { get; set; }

        public string SPType { get; set; }

        public string UrlResult { get; set; }
    }

    public class ProductIDServiceResult
    {
        public string ProductNumber { get; set; }

        public string LgImgUri { get; set; }

        public string ProductLineCode { get; set; }

        public string ProductName { get; set; }
    }
}
