// Stand-in for the support assistant's common assembly (HP.SupportFramework.Common): its configuration.
// The address of the update analysis service is the host setting Md5ServiceURL (none when it is missing).
using HP.SupportFramework.Common.AppProperties;

namespace HP.SupportFramework.Common.Config
{
    public class Configuration
    {
        public static Configuration Instance { get; } = new Configuration();

        public MaintainConfigSection MaintainConfig { get; } = new MaintainConfigSection();
    }

    public class MaintainConfigSection
    {
        public AnalysisConfigSection AnalysisSection { get; } = new AnalysisConfigSection();
    }

    public class AnalysisConfigSection
    {
        public string Md5ServiceURL => SupportAssistantCommon.HostSetting("Md5ServiceURL");
    }
}
