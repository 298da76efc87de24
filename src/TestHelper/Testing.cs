/*
 * Builds test-only fault-injection settings from a registry key under HKEY_LOCAL_MACHINE and
 * publishes them in the static Test field for other code to read. LoadTestProperties must run
 * before Test is read, because Test is null until then. That method reads boolean flags directly
 * and passes three string values to private parsers, each of which maps a starred segment to a
 * nullable status enum. Any failure is swallowed and written to the debug log only when debugging
 * is enabled.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen.Models;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Linq;

namespace ObvoFen.TestHelper
{
	/// <summary>
	/// This class provides some helper functions for testing using registry keys.
	/// </summary>
	static class Testing
	{
		// Reads registry key settings (keyPath) and populates the Test property.
		#region public static TestProperties Test; // Test data.
		public static TestProperties Test;
		#endregion public static TestProperties Test;

		public static void LoadTestProperties()
		{
			// Resetting first means a missing key or an exception leaves Test as a default
			// TestProperties instead of null or an earlier load.
			Test = new TestProperties();
			
			bool testEnabled = false;
			bool forceFunctionDiscoveryFail = false;
			bool forceReverseMatchFail = false;
			bool forcePrinterEnumeratorEmpty = false;
			bool forcePrinterDiscoverToBeEmpty = false;
			bool forceDiscPrinterFail = false;
			bool forcePrinterInstallFail = false;
			bool forcePrinterStatusOffline = false;
			EAutoFirmwareStatusChangedResult? forceFirmwareUpdateStatus = null; 
			EPrinterDriverStatus? forcePrinterDriverStatus = null;
			EWindowsUpdateStatus? forceWindowsUpdateStatus = null;
			
			try
			{
				// The path is built from the 64-bit path segment and vendor path helpers, so the
				// values are read from the registry view those helpers select.
				string keyPath = @"SOFTWARE\" + DORDALIOCommon.Set64BitPath() + CommonUtils.GetHPPath() + @"\DORDALIOTest\ObvoFen";
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyPath))
				{
					// OpenSubKey returns null when the key is absent, and every setting then stays
					// at its default.
					if (key != null)
					{
						// A flag is set only if the value's text equals "true" ignoring case; the
						// false default becomes "false", so an absent value reads as not set.
						testEnabled = key.GetValue("TestEnabled", false).ToString().ToLower() == "true";
						forceFunctionDiscoveryFail = key.GetValue("ForceFunctionDiscoveryToFail", false).ToString().ToLower() == "true";
						forceReverseMatchFail = key.GetValue("ForceReverseMatchToFail", false).ToString().ToLower() == "true";
						forcePrinterEnumeratorEmpty = key.GetValue("ForcePrinterEnumeratorToBeEmpty", false).ToString().ToLower() == "true";
						forcePrinterDiscoverToBeEmpty = key.GetValue("ForcePrinterDiscoverToBeEmpty", false).ToString().ToLower() == "true";
						forceDiscPrinterFail = key.GetValue("ForceDiscoveredPrinterMatchToFail", false).ToString().ToLower() == "true";
						forcePrinterInstallFail = key.GetValue("ForcePrinterInstallationToFail", false).ToString().ToLower() == "true";
						forcePrinterStatusOffline = key.GetValue("ForcePrinterStatusToBeOffline", false).ToString().ToLower() == "true";
						// The parsers receive lower-case text, matching the lower-case keys in
						// their tables; an absent value becomes "" and yields null.
						forceFirmwareUpdateStatus = GetFirmwareUpdateErrorKeyValue(key.GetValue("ForceAutoFirmwareUpdateError", "").ToString().ToLower());
						forcePrinterDriverStatus = GetPrinterDriverUpdateKeyValue(key.GetValue("ForcePrinterDriverResult", "").ToString().ToLower());
						forceWindowsUpdateStatus = GetWindowsUpdateKeyValue(key.GetValue("ForceWindowsUpdateResult", "").ToString().ToLower());

						// Test is replaced only after every value has been read, so an exception
						// partway through keeps the defaults from the reset above.
						Test = new TestProperties
						{
							TestEnabled = testEnabled,
							ForceFunctionDiscoveryToFail = forceFunctionDiscoveryFail,
							ForceReverseMatchToFail = forceReverseMatchFail,
							ForcePrinterEnumeratorToBeEmpty = forcePrinterEnumeratorEmpty,
							ForcePrinterDiscoverToBeEmpty = forcePrinterDiscoverToBeEmpty,
							ForceDiscoveredPrinterMatchToFail = forceDiscPrinterFail,
							ForcePrinterInstallationToFail = forcePrinterInstallFail,
							ForcePrinterStatusToBeOffline = forcePrinterStatusOffline,
							ForceAutoFirmwareUpdateError = forceFirmwareUpdateStatus,
							ForcePrinterDriverResult = forcePrinterDriverStatus,
							ForceWindowsUpdateResult = forceWindowsUpdateStatus
						};
					}
				}
			}
			catch (Exception ex)
			{
				// Exceptions are never rethrown; without debug logging they pass silently.
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception in static LoadTestProperties(): " + ex.Message, DebugLog.IndentType.None);
				}
			}
		}

		/// <summary>
		/// Splits the value on '-' and uses the segment that holds '*', with the star removed, as
		/// the table key; for "error-*timeout" the result is Timeout. Unstarred segments are
		/// ignored.
		/// </summary>
		private static EAutoFirmwareStatusChangedResult? GetFirmwareUpdateErrorKeyValue(string keyValue)
		{
			EAutoFirmwareStatusChangedResult? firmwareUpdateStatus = null;
			try
			{
				Hashtable firmwareUpdateStatuses = new Hashtable()
				{
					{ "error", EAutoFirmwareStatusChangedResult.Error },
					{ "notidle", EAutoFirmwareStatusChangedResult.NotIdle },
					{ "timeout", EAutoFirmwareStatusChangedResult.Timeout }
				};

				if (!string.IsNullOrEmpty(keyValue))
				{
					foreach (string item in keyValue.Split('-'))
					{
						// When several segments are starred, the last one wins.
						if (item.Contains("*"))
						{
							// A name missing from the table gives a null lookup, and unboxing it
							// throws; the catch then returns whatever an earlier starred segment
							// had set, or null.
							firmwareUpdateStatus = (EAutoFirmwareStatusChangedResult)firmwareUpdateStatuses[item.Replace("*", "")];
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception in static GetFirmwareUpdateErrorKeyValue(): " + ex.Message, DebugLog.IndentType.None);
				}
			}
			return firmwareUpdateStatus;
		}

		/// <summary>
		/// Uses the same starred-segment scheme as the firmware parser, with updated, notupdated
		/// and notdetected as the accepted names.
		/// </summary>
		private static EPrinterDriverStatus? GetPrinterDriverUpdateKeyValue(string keyValue)
		{
			EPrinterDriverStatus? printerDriverStatus = null;
			try
			{
				Hashtable printerDriverStatuses = new Hashtable()
				{
					{ "updated", EPrinterDriverStatus.Updated },
					{ "notupdated", EPrinterDriverStatus.NotUpdated },
					{ "notdetected", EPrinterDriverStatus.NotDetected }
				};

				if (!string.IsNullOrEmpty(keyValue))
				{
					foreach (string item in keyValue.Split('-'))
					{
						if (item.Contains("*"))
						{
							printerDriverStatus = (EPrinterDriverStatus)printerDriverStatuses[item.Replace("*", "")];
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception in static GetFirmwareUpdateErrorKeyValue(): " + ex.Message, DebugLog.IndentType.None);
				}
			}
			return printerDriverStatus;
		}

		/// <summary>
		/// Uses the same starred-segment scheme and names as the driver parser, mapped onto the
		/// Windows update enum.
		/// </summary>
		private static EWindowsUpdateStatus? GetWindowsUpdateKeyValue(string keyValue)
		{
			EWindowsUpdateStatus? windowsUpdateStatus = null;
			try
			{
				Hashtable windowsUpdateStatuses = new Hashtable()
				{
					{ "updated", EWindowsUpdateStatus.Updated },
					{ "notupdated", EWindowsUpdateStatus.NotUpdated },
					{ "notdetected", EWindowsUpdateStatus.NotDetected }
				};

				if (!string.IsNullOrEmpty(keyValue))
				{
					foreach (string item in keyValue.Split('-'))
					{
						if (item.Contains("*"))
						{
							windowsUpdateStatus = (EWindowsUpdateStatus)windowsUpdateStatuses[item.Replace("*", "")];
						}
					}
				}
			}
			catch (Exception ex)
			{
				if (DebugLog.IsDebug)
				{
					DebugLog.LogDebugMessage("Exception in static GetWindowsUpdateKeyValue(): " + ex.Message, DebugLog.IndentType.None);
				}
			}
			// Null means no starred segment was found, or none was found before an unknown name.
			return windowsUpdateStatus;
		}
	}
}
