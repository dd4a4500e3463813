/*
 * Allows only one copy per user session at startup: if another process with the same name runs in
 * this session, the application shuts down; otherwise the Prism bootstrapper starts it.
 */
namespace CALRITRA.Compagnons.TAI
{
    using System.Diagnostics;
    using System.Linq;
    using System.Windows;
    using Microsoft.Practices.Prism;

    /// <summary>
    /// The Application for this module.
    /// </summary>
    public partial class App : Application
    {
        /// <inheritdoc/>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var currentProcess = Process.GetCurrentProcess();
            // Processes in other sessions don't count, and the current process is excluded by its
            // id.
            var otherProcess = Process.GetProcesses()
                .Where(process => process.Id != currentProcess.Id && process.SessionId == currentProcess.SessionId && process.ProcessName.Equals(currentProcess.ProcessName))
                .FirstOrDefault();

            // Duplicate, detected!
            if (otherProcess != null)
            {
                Application.Current.Shutdown();

                // Returning here keeps the bootstrapper and its shell from starting.
                return;
            }

            var bootstrapper = new Bootstrapper();
            bootstrapper.Run();
        }
    }
}
