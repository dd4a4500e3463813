// Stand-in for the AppLife update controller, which is not available here. No update server is
// reached: a check completes at once and finds no update.
using System;
using System.ComponentModel;

namespace Kjs.AppLife.Update.Controller
{
    public enum UpdateElevationType { None, Self, Service }

    public class CheckForUpdateCompletedEventArgs : AsyncCompletedEventArgs
    {
        public CheckForUpdateCompletedEventArgs(Exception error) : base(error, false, null)
        {
        }

        public bool UpdateAvailable
        {
            get { return false; }
        }
    }

    public class UpdateController
    {
        public Guid ApplicationId { get; set; }
        public string PublicKeyToken { get; set; }
        public string UpdateLocation { get; set; }
        public string UpdateLocationUserName { get; set; }
        public string UpdateLocationPassword { get; set; }
        public bool EnableAutoChaining { get; set; }
        public bool UseHostAssemblyVersion { get; set; }
        public UpdateElevationType ElevationType { get; set; }
        public bool AutoDetectProxy { get; set; }
        public bool BypassProxyOnLocal { get; set; }
        public Uri ProxyAddress { get; set; }
        public string ProxyUserName { get; set; }
        public string ProxyDomain { get; set; }
        public string ProxyPassword { get; set; }

        public event EventHandler<CheckForUpdateCompletedEventArgs> CheckForUpdateCompleted;

        public void CheckForUpdateAsync()
        {
            // Handlers run on the calling thread before this method returns; the AppLife
            // controller checks the update location in the background and raises the event when
            // that check ends.
            CheckForUpdateCompleted?.Invoke(this, new CheckForUpdateCompletedEventArgs(null));
        }
    }

    public class UpdateNotifyIconDisplay
    {
        public bool AutoStart { get; set; }
        public bool Visible { get; set; }
        public UpdateController UpdateController { get; set; }
        public string ApplicationName { get; set; }
    }
}
