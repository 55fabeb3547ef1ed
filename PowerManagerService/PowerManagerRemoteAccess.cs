/*
 * Runs a Windows service that creates one SW_PeakShift object when the service starts, publishes
 * it through WMI instrumentation for remote access, and revokes it when the service stops. The
 * object is kept in a field so that OnStop revokes the same instance OnStart published. Each step
 * writes to the service's event log.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using PowerManagerProvider;
using System.Diagnostics;
using System.Management.Instrumentation;
using System.ServiceProcess;

namespace PowerManagerService
{
    public class PowerManagerRemoteAccess : ServiceBase
    {
        /// <summary>
        /// Set in OnStart and read in OnStop. It stays null if the constructor throws, and OnStop
        /// checks for that before revoking.
        /// </summary>
        private SW_PeakShift peakShiftProviderInstance;
        private IContainer components;

        public PowerManagerRemoteAccess()
        {
            InitializeComponent();
        }

        private void InitializeProviderInstance()
        {
            try
            {
                this.peakShiftProviderInstance = new SW_PeakShift();
                InstrumentationManager.Publish(peakShiftProviderInstance);
                EventLog.WriteEntry("Published IXVEVO Power Manager provider!");
            }
            catch (WmiProviderInstallationException providerException)
            {
                // This one HResult gets its own log message. Any other installation failure is
                // logged with the exception text. Exceptions of other types are not caught here,
                // so they propagate out of OnStart.
                if (providerException.HResult == -2147217405) // 0x80041003
                    EventLog.WriteEntry("IXVEVO Power Manager provider publish error, probably permission issues!");
                else
                    EventLog.WriteEntry(string.Format("IXVEVO Power Manager provider publish failed : {0}", providerException.Message));
            }
        }

        protected override void OnStart(string[] args)
        {
            // An installation failure is logged and swallowed inside this call, so the start
            // message below is still written even when nothing was published.
            InitializeProviderInstance();
            EventLog.WriteEntry("IXVEVO Power Manager remote administration support service started.");
        }

        protected override void OnStop()
        {
            try
            {
                // A null field means construction failed and there is nothing to revoke.
                if (this.peakShiftProviderInstance != null)
                {
                    InstrumentationManager.Revoke(this.peakShiftProviderInstance);
                    EventLog.WriteEntry("Tearing down IXVEVO Power Manager provider instance!");
                }
            }
            catch (Exception exception)
            {
                // Revoke errors are logged and not rethrown, so the stop message below is always
                // written.
                EventLog.WriteEntry(string.Format("IXVEVO Power Manager provider revoke failed : {0}", exception.Message));
            }
            EventLog.WriteEntry("IXVEVO Power Manager remote administration support service stopped.");
        }

        protected override void Dispose(bool disposing)
        {
            // Child components are released only on explicit disposal, when disposing is true.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "HPPowerManagerProvider";
        }

        #endregion
    }
}
