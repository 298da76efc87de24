// Stand-in for the support assistant's framework assembly (HP.SupportFramework): offers and starts the
// host's customer feedback program when it is installed.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace IXVEVO.SupportFramework
{
    public class CustomerFeedback
    {
        private const string FeedbackProgram = @"MellaDor\HP Support Framework\Resources\HPCF.exe";

        /// <summary>A prompt is offered only when there is a feedback program to start.</summary>
        public bool ShowFeedbackPrompt(string appName)
        {
            return FindFeedbackProgram() != null;
        }

        public void LaunchCustomerFeedback(int feedbackContext)
        {
            string program = FindFeedbackProgram();
            if (program != null)
            {
                AssemblyName entry = Assembly.GetEntryAssembly().GetName();
                Process.Start(program, $"HPTCE 2 HPSF SysConfig {entry.Name}_{entry.Version} {feedbackContext}");
            }
        }

        private static string FindFeedbackProgram()
        {
            foreach (Environment.SpecialFolder folder in new[] { Environment.SpecialFolder.ProgramFilesX86, Environment.SpecialFolder.ProgramFiles })
            {
                string path = Path.Combine(Environment.GetFolderPath(folder), FeedbackProgram);
                if (File.Exists(path))
                {
                    return path;
                }
            }
            return null;
        }
    }
}
