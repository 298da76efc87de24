/*
 * Parses the process arguments into static properties that the rest of the program reads, such as
 * LaunchPoint, SessionId, PrinterSerialNumber and the Register and Unregister flags.
 * ParseCommandLine accepts three shapes: a protocol URL that starts with the lowercased
 * AppProtocolPrefix plus "://" and carries name=value pairs after "?"; a lone program path or
 * name; or switches such as /register, /unregister, /p and /serialnumber. The properties are
 * static and are never reset here, so values from an earlier call stay in place and count in later
 * checks. The boolean result tells callers whether the command line was usable.
 */
using IXVEVO.SupportFramework.Common.Utilities;
using System;


namespace ObvoFen.Models
{
    /// <summary>
    /// Keeps every parse result in static state, so any class can read it once ParseCommandLine has
    /// run.
    /// </summary>
    internal class CommandLineParser
    {
        /// <summary>
        /// gets or sets the Register from command line parser.
        /// </summary>
        public static bool Register { get; set; }

        /// <summary>
        /// gets or sets the Unregister from command line parser.
        /// </summary>
        public static bool Unregister { get; set; }

        /// <summary>
        /// gets or sets the launchPoint from command line parser.
        /// </summary>
        public static string LaunchPoint { get; set; }

        /// <summary>
        /// gets or sets the SessionId from command line parser.
        /// </summary>
        public static string SessionId { get; set; }

        /// <summary>
        /// gets or sets the IsSilentMode from command line parser.
        /// </summary>
        public static bool IsSilentMode { get; set; }

        /// <summary>
        /// gets or sets the IsStateDataEnabled from command line parser.
        /// </summary>
        public static bool IsStateDataEnabled { get; set; }

        /// <summary>
        /// gets or sets the IsVerboseMode from command line parser.
        /// </summary>
        public static bool IsVerboseMode { get; set; }

        /// <summary>
        /// gets or sets the Context from command line parser.
        /// </summary>
        public static string Context { get; set; }

        /// <summary>
        /// gets or sets the Source from command line parser.
        /// </summary>
        public static string Source { get; set; }

        /// <summary>
        /// gets or sets the printer Serial Number from command line parser.
        /// </summary>
        public static string PrinterSerialNumber { get; set; }

        /// <summary>
        /// gets or sets the All arguments from command line parser.
        /// </summary>
        public static string AllArgs = string.Empty;

        /// <summary>
        /// This field is public and writable, but launcherprotocol below copies it when the type
        /// initializes, so changing it later does not change which URLs are recognised.
        /// </summary>
        public static string AppProtocolPrefix = "ObvoFen";

        private static string launcherprotocol = AppProtocolPrefix.ToLower() + "://";

        /// <summary>
        /// Parse entire command line and parse the input parameters
        /// </summary>
        /// <param name="args">command line argument groups</param>
        /// <returns>Indicates whether the parsing was successful or failed.</returns>
        public static bool ParseCommandLine(string[] args)
        {
            char[] delimitersAmpersand = { '&' };
            char[] delimitersEqualsSign = { '=' };
            string parameterName = string.Empty;
            string parameterValue = string.Empty;
            string inputArgs = string.Empty;
            string commandLineArgs = string.Empty;
            var allArgsArePresent = false;

            if (DebugLog.IsDebug)
            {
                DebugLog.LogDebugMessage("args.length=" + args.Length +  "\r\nargs: " + string.Join(" ", args));
            }

            // Test if all args are not null or empty
            allArgsArePresent = true;
            // Any null or empty element makes the whole parse return false at the end. An empty
            // array passes this check but also ends as false, because it matches no branch below.
            for (var i = 0; i < args.Length; i++)
            {
                if (string.IsNullOrEmpty(args[i]))
                {
                    allArgsArePresent = false;
                }
            }

            // Parse arguments
            if (allArgsArePresent)
            {
                // With more than one argument the first is skipped as the program path, and the
                // rest are joined with spaces. A single argument is kept so that a lone protocol
                // URL or program path can still be recognised.
                var startIndex = args.Length > 1 ? 1 : 0;
                for (var i = startIndex; i < args.Length; i++)
                {
                    commandLineArgs = commandLineArgs + args[i] + " ";
                }

                commandLineArgs = commandLineArgs.Trim();
                if (commandLineArgs.EndsWith("/"))
                {
                    commandLineArgs = commandLineArgs.Substring(0, commandLineArgs.Length - 1);
                }

                if (DebugLog.IsDebug)
                {
                    DebugLog.LogDebugMessage("InputParameters = " + commandLineArgs.Trim());
                }

                // Only the prefix test is case-insensitive; names and values are later cut from
                // the original-case string.
                var lowerCaseCommandLineArgs = commandLineArgs.ToLower();

                // A bare protocol with nothing after it means a plain launch with LaunchPoint "0".
                if (lowerCaseCommandLineArgs.Equals(launcherprotocol))
                {
                    LaunchPoint = "0"; //Normal running
                    return true;
                }
                else if (lowerCaseCommandLineArgs.StartsWith(launcherprotocol))
                {
                    var argsLen = lowerCaseCommandLineArgs.Length;
                    var checkLen = launcherprotocol.Length;
                    if (argsLen > checkLen)
                    {
                        inputArgs = commandLineArgs.Substring(checkLen, argsLen - checkLen);
                        if (DebugLog.IsDebug)
                        {
                            DebugLog.LogDebugMessage("Input = " + inputArgs);
                        }
                    }
                    var delimiter = inputArgs.IndexOf("?");
                    // A URL with no "?" has no query and is rejected.
                    if (delimiter < 0)
                    {
                        return false;
                    }

                    inputArgs = inputArgs.Substring(delimiter + 1);
                    if (string.IsNullOrEmpty(inputArgs))
                    {
                        return true;
                    }
                    else
                    {
                        string[] parameters = inputArgs.Split(delimitersAmpersand);
                        foreach (var parameter in parameters)
                        {
                            // Splitting into at most two parts keeps any further "=" in the value,
                            // so "context=a=b" gives name "context" and value "a=b". A pair with
                            // no "=" gets an empty value.
                            var nameAndValue = parameter.Split(delimitersEqualsSign, 2);
                            parameterName = nameAndValue[0];
                            parameterValue = nameAndValue.Length == 1 ? "" : nameAndValue[1];
                            // Names match case-insensitively. A repeated name overwrites the
                            // earlier value, and unknown names are only logged.
                            switch (parameterName.ToLower())
                            {
                                case "launchpoint":
                                    // A non-integer value moves on to the next pair (continue
                                    // applies to the foreach) and leaves LaunchPoint unchanged. An
                                    // accepted value is stored as the original string, e.g. "07"
                                    // stays "07".
                                    if (!int.TryParse(parameterValue, out int launchPoint))
                                        continue;

                                    LaunchPoint = parameterValue;
                                    break;
                                case "sessionid":
                                    SessionId = parameterValue;
                                    break;
                                case "silentmode":
                                    // Only the text "true", in any case, turns the flag on; any
                                    // other value, including an empty one, turns it off.
                                    IsSilentMode = (parameterValue.ToLower() == "true");
                                    break;
                                case "verbosemode":
                                    IsVerboseMode = (parameterValue.ToLower() == "true");
                                    break;
                                case "enablestatedata":
                                    IsStateDataEnabled = (parameterValue.ToLower() == "true");
                                    break;
                                case "context":
                                    Context = parameterValue;
                                    break;
                                case "source":
                                    Source = parameterValue;
                                    break;
                                case "serialnumber":
                                    // Serial numbers from a URL are stored uppercased, while those
                                    // from the /serialnumber switch below are stored as typed.
                                    PrinterSerialNumber = parameterValue.ToUpper();
                                    break;
                                default:
                                    if (DebugLog.IsDebug)
                                    {
                                        DebugLog.LogDebugMessage("Unsupported parameter: " + parameterName);
                                    }
                                    break;
                            }
                        }

                        // All is well if the launch point and state data details are passed.
                        bool retVal = true;

                        // Trace: "launchpoint=3&enablestatedata=true&sessionid=s" sets LaunchPoint
                        // and SessionId but leaves Source and Context empty unless an earlier call
                        // set them, so the result is false. Without enablestatedata=true the same
                        // query succeeds.
                        if (string.IsNullOrEmpty(LaunchPoint) || ((IsStateDataEnabled) && ((string.IsNullOrEmpty(SessionId)) || (string.IsNullOrEmpty(Source)) || (string.IsNullOrEmpty(Context)))))
                        {
                            retVal = false;
                        }
                        return retVal;
                    }
                }
                else
                {
                    // The user clicked on the exe program file (/p /serialnumber)/(/register) (/unregister)
                    // setting parameters here if clicked on file in explorer
                    if (args.Length == 1)
                    {
                        if (args[0].ToLower() == System.Reflection.Assembly.GetExecutingAssembly().Location.ToLower()
                            || args[0].ToLower() == System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.ToLower()
                            || args[0].ToLower() == System.Reflection.Assembly.GetExecutingAssembly().GetName().Name.ToLower() + ".exe")
                        {
                            LaunchPoint = "0"; //Normal running
                            return true;
                        }
                    }

                    if (args.Length > 1)
                    {
                        // Switches are read from the live process command line rather than from
                        // args, so index 0 here is the program path and the loop below starts at
                        // 1.
                        var listArgs = new System.Collections.Generic.List<string>(Environment.GetCommandLineArgs());
                        Register = listArgs.Exists(arg => arg.ToLower() == "/register");
                        Unregister = listArgs.Exists(arg => arg.ToLower() == "/unregister");
                        // Using both switches together is rejected. With either one alone the
                        // method returns before any /p or /serialnumber is read.
                        if (Register && Unregister)
                        {
                            if (DebugLog.IsDebug)
                            {
                                DebugLog.LogDebugMessage("Parameters /Register and /Unregister cannot be used together.");
                            }
                            return false;
                        }
                        else if (Register || Unregister)
                        {
                            return true;
                        }
                        else
                        {
                            // Launchpoint parameter
                            LaunchPoint = "0";
                            // Parse all command line from index 1
                            for (int i = 1; i < listArgs.Count; i++)
                            {
                                bool err = true;
                                switch (listArgs[i].ToLower())
                                {
                                    // The token after /p must parse as an integer: "/p 12" sets
                                    // "12", while "/p x" or a trailing "/p" leaves "0". The index
                                    // is not advanced past the value, so the value token is itself
                                    // checked by the switch and ignored unless it is a switch
                                    // name.
                                    case "/p":
                                        // Process launch point (/p)
                                        LaunchPoint = "0";
                                        if (listArgs.Count > i + 1)
                                        {
                                            int nValue = 0;
                                            string sValue = listArgs[i + 1];
                                            if (int.TryParse(sValue, out nValue))
                                            {
                                                LaunchPoint = sValue;
                                                err = false;
                                            }
                                        }
                                        if (err)
                                        {
                                            if (DebugLog.IsDebug)
                                            {
                                                DebugLog.LogDebugMessage("Missed or invalid LaunchPoint (/p) value. Using 0 as default.");
                                            }
                                        }
                                        break;
                                    case "/serialnumber":
                                        // Process serial number (/serialnumber)
                                        PrinterSerialNumber = null;
                                        // The next token is taken as the serial unless it starts
                                        // with "/", so "/serialnumber /p 3" leaves
                                        // PrinterSerialNumber null and still processes /p.
                                        if (listArgs.Count > i + 1 && !listArgs[i + 1].StartsWith("/"))
                                        {
                                            // Serial number value present in command line. ex. /serialnumber xyz123
                                            PrinterSerialNumber = listArgs[i + 1];
                                            err = false;
                                        }
                                        if (err)
                                        {
                                            if (DebugLog.IsDebug)
                                            {
                                                DebugLog.LogDebugMessage("Missed or invalid SerialNumber value. Parameter is ignored.");
                                            }
                                        }
                                        break;
                                }
                            }
                            // Tokens that match no case are ignored, and this path always
                            // succeeds.
                            return true;
                        }
                    }
                }

            }
            // No arguments or invalid arguments found.
            return false;
        }
    }
}
