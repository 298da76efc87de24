using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace IXVEVO.SupportFramework.Common.Utilities {
	/// <summary>
	/// Writing under the classes root and local machine hives needs administrator rights. Failures
	/// are logged, not thrown.
	/// </summary>
	public class CustomProtocol
	{
		/// <summary>
		/// Null until the first entry is logged, and again after DebugLog is read.
		/// </summary>
		static string debugLog;

		private static void LogInternal(string msg)
		{
				if (debugLog == null)
				{
					debugLog = "---CustomProtocol logging begin---\r\n";
				}
				debugLog += DateTime.Now.ToString() + ": \t" + msg + "\r\n";
		}

		/// <summary>
		/// Returns everything logged since the last read plus an end marker, then clears it. The
		/// next entry starts with a fresh begin marker. With nothing logged, the result is only the
		/// end line.
		/// </summary>
		public static string DebugLog
		{
			get
			{
				string LOG = debugLog + DateTime.Now.ToString() + ": ---CustomProtocol logging end---";
				debugLog = null;
				return LOG;
			}
		}

        /// <summary>
        /// Creates the key if it is missing. Errors are only logged, so RegisterUrlProtocol still
        /// reports success.
        /// </summary>
        private static void disableOpenWarning(string regPath)
        {
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(regPath, true);//32
                if (key == null)
                {
                    key = Registry.LocalMachine.CreateSubKey(regPath);
                }
                key.SetValue("WarnOnOpen", 0, RegistryValueKind.DWord);
                key.Close();
            }
            catch (Exception e)
            {
                LogInternal(String.Format("exception in method disableOpenWarning: {0}", e.Message));
            }
        }

        /// <summary>
        /// Entries are matched by file name alone, whatever their AppPath holds. A path without a
        /// backslash throws in Substring, and a missing regPath key throws on keyMain; both are
        /// logged.
        /// </summary>
        private static void AddOrRemoveSecurityWarningKey(string regPath, string exePath, bool addKey)
        {
            try
            {
                // Example: "C:\Apps\tool.exe" gives appName "tool.exe" and appPath "C:\Apps".
                string appName = exePath.Substring(exePath.LastIndexOf("\\") + 1);
                string appPath = exePath.Substring(0, exePath.LastIndexOf("\\"));

                using (var keyMain = Registry.LocalMachine.OpenSubKey(regPath, true)) //wow6432node 32
                {
                    string subKeyName = null;
                    RegistryKey key = null;

                    bool elevationKeyFound = false;
                    foreach (string name in keyMain.GetSubKeyNames())
                    {
                        subKeyName = name;
                        // Subkeys are opened read-only while searching. The matching one stays
                        // open when the loop breaks.
                        key = Registry.LocalMachine.OpenSubKey(regPath + @"\" + subKeyName);//32
                        if (key != null && key.GetValue("AppName", string.Empty).ToString() == appName)
                        {
                            LogInternal("Elevation key exists at " + regPath + @"\" + subKeyName);
                            elevationKeyFound = true;
                            break;
                        }
                        key?.Close();
                        key = null;
                    }

                    if (elevationKeyFound)
                    {
                        if (addKey)
                        {
                            // Reopens the match with write access, since the search handle cannot
                            // be written.
                            key.Close();
                            key = Registry.LocalMachine.OpenSubKey(regPath + @"\" + subKeyName, true);//32
                        }
                    }
                    else if (addKey)
                    {
                        LogInternal("Elevation key didnt exist, so creating new one");
                        // A fresh braced GUID name cannot clash with existing subkeys.
                        subKeyName = "{" + Guid.NewGuid().ToString() + "}";
                        key = Registry.LocalMachine.CreateSubKey(regPath + @"\" + subKeyName);//32
                    }

                    // key is null only when removing and no entry matched; nothing changes then.
                    if (key != null)
                    {
                        if (addKey)
                        {
                            LogInternal("Setting app settings at " + regPath + @"\" + subKeyName);
                            key.SetValue("AppName", appName);
                            key.SetValue("AppPath", appPath);
                            key.SetValue("Policy", 3, RegistryValueKind.DWord);
                            key.Close();
                        }
                        else
                        {
                            LogInternal("Deleting elevation key from " + regPath + @"\" + subKeyName);
                            key.Close();
                            // The handle is closed before the tree containing it is deleted.
                            keyMain.DeleteSubKeyTree(subKeyName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogInternal(String.Format("exception in method AddOrRemoveSecurityWarningKey: {0}", e.Message));
            }
        }

        /// <summary>
        /// Returns true once the classes root keys are written. The warning and elevation steps
        /// swallow their own errors, so true says nothing about them.
        /// </summary>
        public static bool RegisterUrlProtocol(string UrlProtocol, string exePath)
        {
            try
            {
                RegistryKey urlRegistrationKey = Registry.ClassesRoot.OpenSubKey(UrlProtocol, true);
                if (urlRegistrationKey == null)
                {
                    urlRegistrationKey = Registry.ClassesRoot.CreateSubKey(UrlProtocol);
                }
                // The default value plus an empty "URL Protocol" value mark the key as a URL
                // scheme.
                urlRegistrationKey.SetValue("", "URL: " + UrlProtocol + " Protocol");
                urlRegistrationKey.SetValue("URL Protocol", "");

                urlRegistrationKey.Close();
                urlRegistrationKey = Registry.ClassesRoot.CreateSubKey(UrlProtocol + @"\shell\open\command");
                // Quoting keeps paths with spaces whole, and %1 receives the full URL.
                urlRegistrationKey.SetValue("", "\"" + exePath + "\" %1");
                if (urlRegistrationKey != null) urlRegistrationKey.Close();

                disableOpenWarning(@"Software\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol);
                // The Wow6432Node copies are written only when Is64Bit is true.
                if (Is64Bit()) disableOpenWarning(@"Software\Wow6432Node\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol);

                AddOrRemoveSecurityWarningKey(@"Software\Microsoft\Internet Explorer\Low Rights\ElevationPolicy", exePath, true);
                if(Is64Bit()) AddOrRemoveSecurityWarningKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\Low Rights\ElevationPolicy", exePath, true);

                return true;
            }
            catch (Exception e)
            {
                LogInternal("RegisterUrlProtocol error: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Deletions pass false, so missing keys are not errors. An exception in any step skips the
        /// rest, including the handlers.json cleanup.
        /// </summary>
        public static void UnregisterUrlProtocol(string UrlProtocol, string exePath)
        {
            try
            {
                Registry.ClassesRoot.DeleteSubKeyTree(UrlProtocol, false);

                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol, false);
                if (Is64Bit()) Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node\Microsoft\Internet Explorer\ProtocolExecute\" + UrlProtocol, false);

                AddOrRemoveSecurityWarningKey(@"Software\Microsoft\Internet Explorer\Low Rights\ElevationPolicy", exePath, false);
                if (Is64Bit()) AddOrRemoveSecurityWarningKey(@"Software\Wow6432Node\Microsoft\Internet Explorer\Low Rights\ElevationPolicy", exePath, false);

                // The quotes make the match a whole JSON key, so "myproto" does not also hit
                // "myprotocol".
                ClearFirefox("\"" + UrlProtocol + "\"");
            }
            catch (Exception e)
            {
                LogInternal("UnregisterUrlProtocol error: " + e.Message);
            }
        }

        /// <summary>
        /// The syswow64 folder exists only on 64-bit Windows.
        /// </summary>
        public static bool Is64Bit()
        {
            return File.Exists(Path.GetPathRoot(Environment.SystemDirectory) + @"windows\syswow64\notepad.exe");
        }

        /// <summary>
        /// Removes the entry by text search, not JSON parsing. Nothing happens when no handlers
        /// file is found or the key is absent.
        /// </summary>
        private static void ClearFirefox(string customProtocol)
        {
            try
            {
                string handlersPath = GetHandlersPath();

                if (!File.Exists(handlersPath))
                {
                    return;
                }

                string json = File.ReadAllText(handlersPath);
                if (string.IsNullOrEmpty(json))
                {
                    return;
                }

                int handlerStartIndex = json.IndexOf(customProtocol.ToLowerInvariant());

                // Requiring an index above 0 also keeps json[handlerStartIndex - 1] in range.
                if (handlerStartIndex > 0)
                {
                    // the entry ends at the brace that closes its own object, past any nested ones
                    int handlerEndIndex = -1;
                    // Example: for "\"p\":{\"a\":{}}" the depth goes 1, 2, 1, 0 and stops at the
                    // last brace.
                    for (int i = json.IndexOf("{", handlerStartIndex), depth = 0; i >= 0 && i < json.Length; i++)
                    {
                        depth += json[i] == '{' ? 1 : json[i] == '}' ? -1 : 0;
                        if (depth == 0)
                        {
                            handlerEndIndex = i;
                            break;
                        }
                    }

                    if (handlerEndIndex > handlerStartIndex)
                    {
                        // Takes one adjoining comma, the one before if present, else the one
                        // after, so the remaining entries stay separated by single commas.
                        if (json[handlerStartIndex - 1] == ',')
                        {
                            handlerStartIndex--;
                        }
                        else if (handlerEndIndex + 1 < json.Length && json[handlerEndIndex + 1] == ',')
                        {
                            handlerEndIndex++;
                        }

                        string subString = json.Substring(handlerStartIndex, handlerEndIndex - handlerStartIndex + 1);
                        // Replace removes every occurrence of the matched text, not only this one.
                        json = json.Replace(subString, "");
                        File.WriteAllText(handlersPath, json);
                    }
                }
            }
            catch (Exception e)
            {
                LogInternal("Program - ClearFirefox() - Exception: " + e.Message);
            }
        }

        /// <summary>
        /// Returns handlers.json from the first listed profile that has one, or an empty string
        /// when any step finds nothing.
        /// </summary>
        public static string GetHandlersPath()
        {
            string defaultPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Mozilla");

            if (!Directory.Exists(defaultPath))
            {
                return string.Empty;
            }

            string firefoxPath = Path.Combine(defaultPath, "firefox");

            if (!Directory.Exists(firefoxPath))
            {
                return string.Empty;
            }

            string profileIni = Path.Combine(firefoxPath, "profiles.ini");

            if (!File.Exists(profileIni))
            {
                return string.Empty;
            }

            string[] iniLines = File.ReadAllLines(profileIni);

            if (iniLines == null || iniLines.Length == 0)
            {
                return string.Empty;
            }

            for (int i = 0; i < iniLines.Length; i++)
            {
                string str = iniLines[i];

                if (!string.IsNullOrEmpty(str) && str.Contains("Path="))
                {
                    // A relative value such as "Profiles/x.default" is joined to the browser
                    // folder. An absolute one replaces it in Path.Combine.
                    string profilePath = str.Split(new string[] { "=" }, StringSplitOptions.None)[1];
                    string handlerPath = Path.Combine(Path.Combine(firefoxPath, profilePath), "handlers.json");

                    if (File.Exists(handlerPath))
                    {
                        return handlerPath;
                    }
                }
            }

            return string.Empty;
        }		
	}
}
