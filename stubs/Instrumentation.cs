// Stand-in for the WMI provider hosting of the framework's System.Management.Instrumentation.dll,
// which Mono lacks. There is no WMI here: publishing only marks the provider of this process.
using System.Configuration.Install;

namespace System.Management.Instrumentation
{
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ManagementQualifierAttribute : Attribute
    {
        public ManagementQualifierAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public object Value { get; set; }
    }

    public static class InstrumentationManager
    {
        private static object published;

        public static void Publish(object value)
        {
            published = value;
        }

        public static void Revoke(object value)
        {
            if (published == value)
                published = null;
        }
    }

    public class WmiProviderInstallationException : Exception
    {
    }

    /// <summary>
    /// Registers nothing: there is no WMI repository to write the provider's schema to.
    /// </summary>
    public class DefaultManagementInstaller : Installer
    {
    }
}
