using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using Xunit;

// The program keeps its state in static members, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObvoFen.Tests
{
    /// <summary>
    /// The program takes its folder as the text before the last backslash of its own path. So that it starts
    /// as on Windows, its build output (with the stand-ins) is copied into a folder whose name holds a
    /// backslash, and the program's assemblies are loaded from there.
    /// </summary>
    internal static class ProgramStage
    {
        internal static readonly string Folder = Path.Combine(Path.GetTempPath(), "ObvoFen.Tests", "Program Files\\ObvoFen");

        [ModuleInitializer]
        internal static void Stage()
        {
            string buildFolder = typeof(ProgramStage).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .Single(attribute => attribute.Key == "ProgramBuildFolder").Value;
            foreach (string source in Directory.GetFiles(buildFolder, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(Folder, Path.GetRelativePath(buildFolder, source));
                // A copy that is already there may be loaded by another test process: leave it alone.
                if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) != File.GetLastWriteTimeUtc(source))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(source, target, true);
                    File.SetLastWriteTimeUtc(target, File.GetLastWriteTimeUtc(source));
                }
            }

            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string path = new[] { ".dll", ".exe" }
                    .SelectMany(extension => Directory.GetFiles(Folder, name.Name + extension, SearchOption.AllDirectories))
                    .FirstOrDefault();
                return path == null ? null : context.LoadFromAssemblyPath(path);
            };
        }
    }
}
