// Stand-in for Jotunn, a library the plug-in uses; no part of the plug-in.
namespace Jotunn
{
    public class Main { public const string ModGuid = "com.jotunn.jotunn"; }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { Minor }
    public enum AdminOnlyStrictness { Always }
    public class NetworkCompatibilityAttribute(CompatibilityLevel level, VersionStrictness strictness) : Attribute;
    public class SynchronizationModeAttribute(AdminOnlyStrictness strictness) : Attribute;
}

public class ConfigurationManagerAttributes // global, as in Jotunn
{
    public bool? IsAdminOnly;
}
