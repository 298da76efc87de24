/*
 * Loads four fixed DLLs from a probing folder named in the application's config file, and hands
 * them to the runtime when it later fails to bind an assembly by name. Load sets the current
 * directory and asks GetmPSDRAssembliesPath for the folder. It then loads each DLL into a
 * dictionary keyed by simple assembly name and registers an AssemblyResolve handler that looks
 * requested names up in that dictionary. Load must run before any code that needs these assemblies
 * is first bound, because the handler only covers binds that happen after it is registered.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using IXVEVO.SupportFramework.Common.Utilities;
using ObvoFen;
using static ObvoFen.TestHelper.Testing;
using IXVEVO.SupportFramework.UI.ViewModel;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Management;

namespace ObvoFen.Models
{
    public static class PSDRAssemblyLoader
    {
        public static void Load()
        {
            try
            {
                List<string> mPSDRAssemblyNames = new List<string>() { 
                    "Logging.dll", 
                    "Newtonsoft.Json.dll", 
                    "PrintScanDoctor.dll", 
                    "RpcClient.dll" };

                IDictionary<string, Assembly> psdrAssemblies = new Dictionary<string, Assembly>();
                // This is done before loading because when the config gives no probing folder the
                // path is empty, and LoadFrom then resolves the bare file name against the current
                // directory, which is by then the application folder.
                Directory.SetCurrentDirectory(CommonUtils.AppPath);

                var mPSDRAssembliesPath = GetmPSDRAssembliesPath();
                foreach (var mPSDRAssemblyName in mPSDRAssemblyNames)
                {
                    // An assembly that is missing or fails to load is logged and skipped; the
                    // others are still served.
                    try
                    {
                        var psdrAssembly = Assembly.LoadFrom(Path.Combine(mPSDRAssembliesPath, mPSDRAssemblyName));
                        // Keeps the text before the first comma of the full name, so "Logging,
                        // Version=..., Culture=..." gives the key "Logging"; the resolve handler
                        // matches on that same simple name and ignores version.
                        var psdrAssemblyName = psdrAssembly.FullName.Substring(0, psdrAssembly.FullName.IndexOf(","));

                        // On a duplicate simple name the first loaded assembly is kept.
                        if (!psdrAssemblies.ContainsKey(psdrAssemblyName))
                        {
                            psdrAssemblies.Add(psdrAssemblyName, psdrAssembly);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in PSDRAssemblyLoader.Load(" + mPSDRAssemblyName + "): " + ex.Message);
                    }
                }

                // The handler captures the dictionary. For a name not in it, TryGetValue leaves
                // the out value null, and returning null tells the runtime this handler cannot
                // supply the assembly.
                AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs resolveEventArgs)
                {
                    var assemblyName = new AssemblyName(resolveEventArgs.Name);
                    psdrAssemblies.TryGetValue(assemblyName.Name, out var mPSDRAssembly);
                    return mPSDRAssembly;
                };
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in PSDRAssemblyLoader.Load(): " + ex.Message);
            }
        }

        /// <summary>
        /// Returns the value of the first attribute of the first probing element under
        /// runtime/assemblyBinding in the config file, ending in a single backslash. It returns an
        /// empty string when the config file or element is absent or reading fails.
        /// </summary>
        private static string GetmPSDRAssembliesPath()
        {
            string result = string.Empty;
            try
            {
                var configPath = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
                if (!string.IsNullOrEmpty(configPath) && File.Exists(configPath))
                {
                    XElement xmlAppConfigFile = XElement.Load(configPath);
                    if (xmlAppConfigFile != null)
                    {
                        var assemblyBinding = xmlAppConfigFile.Descendants("runtime").Descendants("{urn:schemas-microsoft-com:asm.v1}assemblyBinding");

                        var hintPath = assemblyBinding.Descendants("{urn:schemas-microsoft-com:asm.v1}probing");

                        if (hintPath != null && hintPath.Count() > 0)
                        {
                            result = hintPath.FirstOrDefault()?.FirstAttribute.Value;
                            // Normalises the ending, e.g. both lib and lib\ become lib\, so file
                            // names can be appended directly.
                            result = result.TrimEnd('\\') + "\\";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in GetmPSDRAssembliesPath(): " + ex.Message);
            }

            return result;
        }
    }
}
