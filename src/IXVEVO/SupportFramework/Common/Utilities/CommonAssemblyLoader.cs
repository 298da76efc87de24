using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Loads the host's assemblies from the host's folder and serves them when the runtime asks for them
    /// by name, as PSDRAssemblyLoader does for the diagnosis engine.
    /// </summary>
    public static class CommonAssemblyLoader
    {
        private static readonly Dictionary<string, Assembly> hostAssemblies = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads each named file found in the host's folder; a missing file is logged and skipped.
        /// </summary>
        public static void Initialize(List<string> assemblyNames)
        {
            foreach (string assemblyName in assemblyNames)
            {
                try
                {
                    string path = Path.Combine(DORDALIOCommon.ParentPath, assemblyName);
                    if (!File.Exists(path))
                    {
                        if (DebugLog.IsDebug) DebugLog.LogDebugMessage("CommonAssemblyLoader: " + path + " not found.");
                        continue;
                    }

                    Assembly assembly = Assembly.LoadFrom(path);
                    hostAssemblies[assembly.GetName().Name] = assembly;
                }
                catch (Exception ex)
                {
                    if (DebugLog.IsDebug) DebugLog.LogDebugMessage("Exception in CommonAssemblyLoader.Initialize(" + assemblyName + "): " + ex.Message);
                }
            }

            AppDomain.CurrentDomain.AssemblyResolve += delegate (object sender, ResolveEventArgs resolveEventArgs)
            {
                hostAssemblies.TryGetValue(new AssemblyName(resolveEventArgs.Name).Name, out Assembly hostAssembly);
                return hostAssembly;
            };
        }
    }
}
