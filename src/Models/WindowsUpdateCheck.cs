/*
 * Reports whether Windows Update has pending updates and maps the answer to EWindowsUpdateStatus.
 * The update search runs through WUApiLib COM interop on a background task, with a wait of up to
 * 90 seconds. GetWindowsUpdateStatus is the entry point, and a test hook can force its result
 * without any search. Failures, a timeout, or a token already cancelled when the task is scheduled
 * all end as NotDetected.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using static ObvoFen.TestHelper.Testing;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ObvoFen.Models
{
    internal static class WindowsUpdateCheck
    {
        private static bool? HasPendingUpdates(object cancellationToken)
        {
            bool? bResult;
            // A null argument falls back to CommonUtils.CancellationToken. Any other argument must
            // be a boxed CancellationToken, or the cast throws and the caller catches it.
            var _token = cancellationToken == null ? CommonUtils.CancellationToken : (System.Threading.CancellationToken)cancellationToken;

            bResult = null;
            // The token only stops the task from starting: if it is already cancelled, Wait throws
            // and GetWindowsUpdateStatus returns NotDetected. A search that is already running is
            // not interrupted.
            System.Threading.Tasks.Task.Run(() =>
            {
                try
                {
                    // Creates the update session from its COM class ID and runs the search; any
                    // exception here leaves bResult null.
                    WUApiLib.ISearchResult uResult = ((WUApiLib.UpdateSession)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("4CB43D7F-7EEE-4906-8698-60DA1C38F2FE")))).CreateUpdateSearcher().Search(string.Empty);
                    bResult = uResult.Updates.Count > 0;
                    if (DebugLog.IsDebug)
                    {
                        StringBuilder sb = new StringBuilder();
                        sb.Append($"\n---------------------Windows Update details - Start ---------------\n");
                        if (uResult.Updates.Count <= 0)
                        {
                            sb.Append($"No pending Windows Update detected.\n");
                        }
                        else
                        {
                            sb.Append($"Pending Windows Update detected. Count = {uResult.Updates.Count}\n");
                            int i = 1;
                            foreach (WUApiLib.IUpdate update in uResult.Updates)
                            {
                                sb.Append($"{i++}-\tTitle = {update.Title}\n\tType = {update.Type} | Severity = {update.MsrcSeverity} | Mandatory = {update.IsMandatory}\n");
                            }
                        }
                        sb.Append($"---------------------Windows Update details - End ---------------\n");
                        DebugLog.LogDebugMessage(sb.ToString());
                    }
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug)
                    {
                        DebugLog.LogDebugMessage($"Exception HasPendingUpdates() => {ex.Message}");
                    }
                }
            }, _token).Wait(TimeSpan.FromSeconds(90));

            // bResult is still null if the search threw or had not finished within the 90-second
            // wait.
            return bResult;
        }

        public static EWindowsUpdateStatus GetWindowsUpdateStatus(object cancellationToken = null)
        {
            var windowsUpdateStatus = EWindowsUpdateStatus.NotDetected;
            try
            {
                // When testing is enabled and a forced result is set, it is cast straight to the
                // enum and no search runs.
                if (Test.TestEnabled && Test.ForceWindowsUpdateResult != null)
                {
                    windowsUpdateStatus = (EWindowsUpdateStatus)Test.ForceWindowsUpdateResult;
                }
                else
                {
                    // null maps to NotDetected, true (one or more pending updates) maps to
                    // NotUpdated, and false maps to Updated.
                    var bPendingUpdate = HasPendingUpdates(cancellationToken);
                    if (bPendingUpdate == null)
                    {
                        windowsUpdateStatus = EWindowsUpdateStatus.NotDetected; // Default
                    }
                    else if (bPendingUpdate == true)
                    {
                        windowsUpdateStatus = EWindowsUpdateStatus.NotUpdated;
                    }
                    else
                    {
                        windowsUpdateStatus = EWindowsUpdateStatus.Updated;
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage($"Exception GetWindowsUpdateStatus() => {ex.Message}");
                }
            }

            return windowsUpdateStatus;
        }
    }
}
