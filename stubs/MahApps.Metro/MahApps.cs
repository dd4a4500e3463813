// Stand-in for MahApps.Metro 1.x, which is not available here: MetroWindow is a plain Window,
// the themes are listed by name and the progress dialogs show nothing.
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class ThemeManager
    {
        public static IEnumerable<AppTheme> AppThemes { get; } = new[] { new AppTheme("BaseLight"), new AppTheme("BaseDark") };
    }
}

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class Flyout : ContentControl
    {
    }
}

namespace MahApps.Metro.Controls.Dialogs
{
    public class MetroDialogSettings
    {
        public bool AnimateShow { get; set; }
        public bool AnimateHide { get; set; }
    }

    public class ProgressDialogController
    {
        internal ProgressDialogController(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }
        public string Message { get; private set; }
        public bool IsOpen { get; private set; } = true;

        public void SetMessage(string message)
        {
            Message = message;
        }

        public Task CloseAsync()
        {
            IsOpen = false;
            return Task.FromResult(0);
        }
    }

    public static class DialogManager
    {
        /// <summary>
        /// This shows nothing and completes at once with an open controller; MahApps'
        /// ShowProgressAsync places a progress dialog over the window and completes once it is
        /// shown.
        /// </summary>
        public static Task<ProgressDialogController> ShowProgressAsync(this MetroWindow window, string title, string message, bool isCancelable = false, MetroDialogSettings settings = null)
        {
            return Task.FromResult(new ProgressDialogController(title, message));
        }
    }
}
