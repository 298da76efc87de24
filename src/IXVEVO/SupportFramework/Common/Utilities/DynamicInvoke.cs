using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IXVEVO.SupportFramework.Common.Utilities
{
    /// <summary>
    /// Reaches the host's assemblies by name, so that the program needs none of them to build or start.
    /// </summary>
    public static class DynamicInvoke
    {
        /// <summary>
        /// Calls a member of a class by name and returns its result, or null when the call fails.
        /// The assembly is a simple name, a file name "X.dll" or a path without extension; it is taken from
        /// the loaded assemblies or loaded by name, else from its file (relative to the current directory).
        /// An empty member name constructs the class. A property is read when arguments is null and set to
        /// arguments otherwise. A method gets an object[] as its arguments, or any other value as its one
        /// argument. The member is static when classObject is null.
        /// </summary>
        public static object Invoke(string assemblyName, string className, string methodName, object arguments, object classObject)
        {
            try
            {
                Type type = FindAssembly(assemblyName).GetType(className, true);
                if (methodName == string.Empty)
                {
                    return Activator.CreateInstance(type);
                }

                BindingFlags flags = BindingFlags.Public | (classObject == null ? BindingFlags.Static : BindingFlags.Instance);
                PropertyInfo property = type.GetProperty(methodName, flags);
                if (property != null)
                {
                    if (arguments == null)
                    {
                        return property.GetValue(classObject, null);
                    }
                    property.SetValue(classObject, arguments, null);
                    return null;
                }

                object[] parameters = arguments as object[] ?? (arguments == null ? new object[0] : new[] { arguments });
                MethodInfo method = type.GetMethods(flags).FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == parameters.Length)
                    ?? throw new MissingMemberException(className, methodName);
                return method.Invoke(classObject, parameters);
            }
            catch (Exception ex)
            {
                if (DebugLog.IsDebug) DebugLog.LogDebugMessage($"Exception in DynamicInvoke.Invoke({assemblyName}, {className}, {methodName}): {ex.GetBaseException().Message}");
                return null;
            }
        }

        private static Assembly FindAssembly(string assemblyName)
        {
            string fileName = Path.GetFileName(assemblyName);
            bool hasExtension = fileName.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
            string simpleName = hasExtension ? fileName.Substring(0, fileName.Length - ".dll".Length) : fileName;

            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(loaded => loaded.GetName().Name == simpleName);
            if (assembly != null)
            {
                return assembly;
            }

            try
            {
                return Assembly.Load(simpleName);
            }
            catch (IOException)
            {
                // Not beside the program nor served by a resolver: load it from its file.
                return Assembly.LoadFrom(Path.GetFullPath(hasExtension ? assemblyName : assemblyName + ".dll"));
            }
        }
    }
}
