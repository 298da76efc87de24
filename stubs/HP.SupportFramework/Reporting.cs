// Stand-in for the support assistant's framework assembly (HP.SupportFramework): usage reporting. Consent
// is the host's setting CIP (1 = yes) under HKLM\SOFTWARE\MellaDor\HPActiveSupport, 32-bit view; without
// it nothing is sent. A sent report is written as a text file to %TEMP%\HPSFReporting, one property a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.HPSFReporting
{
    public class _Property
    {
        public int Index { get; set; }

        public string Type { get; set; }

        public string Value { get; set; }
    }

    public class ApplicationData
    {
        internal readonly List<_Property> Properties = new List<_Property>();

        public void addProperty(_Property property)
        {
            Properties.Add(property);
        }
    }

    public class Reporting
    {
        private string sendError = string.Empty;

        /// <summary>1 when the user agreed to usage reporting, else 0.</summary>
        public int getCIP()
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (RegistryKey settings = baseKey.OpenSubKey(@"SOFTWARE\MellaDor\HPActiveSupport"))
                {
                    return Convert.ToString(settings?.GetValue("CIP")) == "1" ? 1 : 0;
                }
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public void sendReport(ApplicationData data)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), "HPSFReporting");
                Directory.CreateDirectory(folder);
                File.WriteAllLines(Path.Combine(folder, $"report_{DateTime.UtcNow:yyyyMMddHHmmssfff}.txt"),
                    data.Properties.Select(property => $"{property.Type}\t{property.Index}\t{property.Value}"));
                sendError = string.Empty;
            }
            catch (Exception exception)
            {
                sendError = exception.Message;
            }
        }

        public string getSendError()
        {
            return sendError;
        }
    }
}
