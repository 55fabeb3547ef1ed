/*
 * Tests the service class: that starting and stopping it writes its event log entries in order,
 * and that its installer registers it under the service's own name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using PowerManagerService;
using Xunit;

namespace PowerManagerTests
{
    public class ServiceTests
    {
        [Fact]
        public void StartAndStop_PublishAndRevokeTheProvider_AndLogIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // Points Mono's local event log at a fresh temporary folder, so that the entries are
            // written as files the test can read back.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            PowerManagerRemoteAccess service = new PowerManagerRemoteAccess();

            // The service host calls these two, as mono-service does.
            typeof(ServiceBase).GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
            typeof(ServiceBase).GetMethod("OnStop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);

            // The test relies on the sorted file paths following the order in which the entries
            // were written.
            string[] entries = Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories).OrderBy(f => f).Select(File.ReadAllText).ToArray();
            // Exactly four entries: two from OnStart and two from OnStop.
            Assert.Equal(4, entries.Length);
            Assert.Contains("Published IXVEVO Power Manager provider!", entries[0]);
            Assert.Contains("IXVEVO Power Manager remote administration support service started.", entries[1]);
            Assert.Contains("Tearing down IXVEVO Power Manager provider instance!", entries[2]);
            Assert.Contains("IXVEVO Power Manager remote administration support service stopped.", entries[3]);
        }

        [Fact]
        public void ProjectInstaller_InstallsTheServiceUnderItsOwnName()
        {
            ServiceInstaller installer = new ProjectInstaller().Installers.OfType<ServiceInstaller>().Single();
            // Compares the installer's name with a new service instance's ServiceName, so renaming
            // one without the other fails here.
            Assert.Equal(new PowerManagerRemoteAccess().ServiceName, installer.ServiceName);
        }
    }
}
