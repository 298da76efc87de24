using IXVEVO.SupportFramework.Common.Utilities;
using IXVEVO.SupportFramework.HPSFReporting;
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Threading;

namespace ObvoFen.Models
{
    /// <summary>
    /// Collects per-session counters and flags and sends them after six header properties in one
    /// report.
    /// </summary>
    internal class DataReporting
    {
        // To store track count.
        private ConcurrentDictionary<int, _Property> p_Property;

        /// <summary>
        /// One counter per enum name, keyed 0 to N-1. An enum value outside that range throws on
        /// lookup and is logged.
        /// </summary>
        private static readonly int propertyKeysCount = Enum.GetNames(typeof(DataReportPropertyTrackIndex)).Length;

        /// <summary>
        /// Session duration is measured from construction.
        /// </summary>
        private DateTime sessionStartTime = DateTime.Now;

        // For storing boolean values.
        private int bPropertyCount = -1;


        public Reporting SessionReporting;

        private ApplicationData sessionReportingData;


        /// <summary>
        /// Exceptions are logged and swallowed, leaving fields null. SendReportData then returns
        /// "sessionReportingData Is Nothing".
        /// </summary>
        public DataReporting()
        {
            try
            {
                p_Property = new ConcurrentDictionary<int, _Property>();
                for (int i = 0; i < propertyKeysCount; i++)
                {
                    // Counters start at "0", so the first increment yields "1".
                    p_Property[i] = new _Property() { Index = i, Type = "p", Value = "0" };
                }
                SessionReporting = new Reporting();
                sessionReportingData = new ApplicationData();

            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in DataReporting(): " + e.Message);
            }
        }

        /// <summary>
        /// To add bool values(true).
        /// </summary>
        /// <param name="uiIndex"></param>
        private void Add_B_Property(int uiIndex)
        {

            // Each call adds a new "b" entry, so the same index called twice is recorded twice.
            // The counter starts at -1, so the first entry gets index 0. Interlocked keeps indexes
            // unique across threads.
            if (sessionReportingData != null)
            {
                _Property _Property = new _Property();
                _Property.Value = (uiIndex).ToString();
                _Property.Index = Interlocked.Increment(ref bPropertyCount);
                _Property.Type = "b";
                sessionReportingData.addProperty(_Property);
            }

        }

        /// <summary>
        /// To update track count value.
        /// </summary>
        /// <param name="TrackIndex"></param>
        /// <param name="Track_B_Property"></param>
        public void AddTrackingCount(DataReportPropertyTrackIndex TrackIndex, bool Track_B_Property = false)
        {
            _AddTracking(TrackIndex, null, Track_B_Property);
        }

        /// <summary>
        /// To update track values.
        /// </summary>
        /// <param name="TrackIndex"></param>
        /// <param name="PropertyValue"></param>
        public void AddTrackingValue(DataReportPropertyTrackIndex TrackIndex, string PropertyValue)
        {
            // Blank values become "unknown", so this path always overwrites and never counts.
            PropertyValue = (string.IsNullOrEmpty(PropertyValue) || string.IsNullOrWhiteSpace(PropertyValue)) ? "unknown" : PropertyValue;

            _AddTracking(TrackIndex, PropertyValue, false);
        }


        /// <summary>
        /// To update track values.
        /// </summary>
        /// <param name="TrackIndex"></param>
        /// <param name="PropertyValue"></param>
        private void _AddTracking(DataReportPropertyTrackIndex TrackIndex, string PropertyValue, bool Track_B_Property)
        {
            try
            {
                int index = (int)TrackIndex;
                // The flag is recorded in addition to the counter update below.
                if (Track_B_Property)
                    Add_B_Property(index);

                // ConcurrentDictionary alone does not make the read, parse and write atomic. The
                // lock keeps concurrent increments from being lost.
                lock (p_Property)
                {
                    var data = p_Property[index];
                    // A null or empty value increments the stored count, e.g. "4" becomes "5". A
                    // non-numeric stored value throws and is logged.
                    data.Value = string.IsNullOrEmpty(PropertyValue) ? ((int.Parse(data.Value) + 1).ToString()) : PropertyValue;
                    p_Property[index] = data;
                }
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in AddTracking(): " + e.Message);
            }
        }

        /// <summary>
        /// To send data to Telemetry platform.
        /// </summary>
        /// <param name="appName"></param>
        /// <param name="resultString"></param>
        /// <returns></returns>
        public string SendReportData(string appName, string resultString = "0")
        {

            string SendError = "";
            try
            {
                if (sessionReportingData == null) return "sessionReportingData Is Nothing";
                // Unless getCIP returns 1, nothing is sent and an empty string is returned, the
                // same as a send with no error.
                if (SessionReporting.getCIP() != 1/*true*/) return "";

                _Property _appName = new _Property();
                _appName.Value = appName;
                _appName.Index = 0;
                _appName.Type = "a";

                _Property _appVersion = new _Property();
                _appVersion.Value = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                _appVersion.Index = 1;
                _appVersion.Type = "a";

                _Property _AuditCount = new _Property();
                _AuditCount.Value = "0";
                _AuditCount.Index = 2;
                _AuditCount.Type = "a";

                _Property _launchPoint = new _Property();
                _launchPoint.Value = CommandLineParser.LaunchPoint;
                _launchPoint.Index = 3;
                _launchPoint.Type = "a";

                var t = DateTime.Now - sessionStartTime;
                var SessionDuration = $"{t.Days:00}.{t.Hours:00}.{t.Minutes:00}.{t.Seconds:00}";
                _Property _SessionDuration = new _Property();
                _SessionDuration.Value = SessionDuration;
                _SessionDuration.Index = 4;
                _SessionDuration.Type = "a";

                _Property _resultString = new _Property();
                _resultString.Value = resultString;
                _resultString.Index = 5;
                _resultString.Type = "a";

                if (sessionReportingData != null)
                {
                    sessionReportingData.addProperty(_appName);
                    sessionReportingData.addProperty(_appVersion);
                    sessionReportingData.addProperty(_AuditCount);
                    sessionReportingData.addProperty(_launchPoint);
                    sessionReportingData.addProperty(_SessionDuration);
                    sessionReportingData.addProperty(_resultString);

                    // Tracking entries follow the header entries at indexes 0 to 5.
                    foreach (var data in p_Property.Values)
                    {
                        sessionReportingData.addProperty(data);
                    }
                }

                SessionReporting.sendReport(sessionReportingData);
                SendError = SessionReporting.getSendError();
            }
            catch (Exception e)
            {
                if (DebugLog.IsDebug)
                    DebugLog.LogDebugMessage("Exception in SendReportData(): " + e.Message);

                // The exception message is returned in place of the send error.
                SendError = e.Message;
            }
            return SendError;
        }
    }
}
