// Stand-in for the CALRITRA.Compagnons.Framework library, which is not in this repository:
// the members that the client calls, working. Impersonator is a plain stand-in (no Windows logon here).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media;
using Microsoft.Practices.Prism.Logging;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRITRA.Compagnons.Framework
{
    /// <summary>Logger writing to the trace listeners.</summary>
    public class TraceLogger : ILoggerFacade
    {
        public void Log(string message, Category category, Priority priority)
        {
            Trace.WriteLine(string.Format("{0:s} {1} ({2}) {3}", DateTime.Now, category, priority, message));
        }
    }

    /// <summary>View model base with data annotations validation and errors set by the model.</summary>
    public abstract class ClientModel : NotificationObject, IDataErrorInfo
    {
        private readonly Dictionary<string, string> errors = new Dictionary<string, string>();

        protected void SetPropertyError<T>(Expression<Func<T>> propertyExpression, string error)
        {
            string name = ((MemberExpression)propertyExpression.Body).Member.Name;
            if (string.IsNullOrEmpty(error))
                errors.Remove(name);
            else
                errors[name] = error;
            RaisePropertyChanged(name);
        }

        public string Error
        {
            get { return string.Join(Environment.NewLine, errors.Values); }
        }

        public string this[string propertyName]
        {
            get
            {
                string error;
                if (errors.TryGetValue(propertyName, out error))
                    return error;
                var results = new List<ValidationResult>();
                var property = GetType().GetProperty(propertyName);
                if (property == null || Validator.TryValidateProperty(property.GetValue(this), new ValidationContext(this) { MemberName = propertyName }, results))
                    return string.Empty;
                return results[0].ErrorMessage;
            }
        }
    }
}

namespace CALRITRA.Compagnons.Framework.Behaviours
{
    /// <summary>Where windows load and save their layout, by key.</summary>
    public static class UIPersistenceBehavior
    {
        public static Func<string, string> LoadPersistenceData { get; set; }
        public static Action<string, string> SavePersistenceData { get; set; }
    }
}

namespace CALRITRA.Compagnons.Framework.Security
{
    /// <summary>Plain stand-in: Windows logon is not available here, so the identity is only kept.</summary>
    public class Impersonator : IDisposable
    {
        private readonly string user;
        private readonly string domain;
        private readonly string password;

        public Impersonator(string user, string domain, string password)
        {
            if (string.IsNullOrEmpty(user))
                throw new ArgumentException("user");
            this.user = user;
            this.domain = domain;
            this.password = password;
        }

        public bool IsEqual(string user, string domain, string password)
        {
            return string.Equals(this.user, user, StringComparison.OrdinalIgnoreCase) && string.Equals(this.domain, domain, StringComparison.OrdinalIgnoreCase) && this.password == password;
        }

        public void Dispose()
        {
        }
    }
}

namespace CALRITRA.Compagnons.Framework.UI
{
    public static class MahAppsHelper
    {
        /// <summary>Puts the theme name and its accent colour in the application resources.</summary>
        public static void SetThemeColor(string themeName, Color color)
        {
            if (Application.Current == null)
                return;
            Application.Current.Resources["ThemeName"] = themeName;
            Application.Current.Resources["AccentColor"] = color;
            Application.Current.Resources["AccentColorBrush"] = new SolidColorBrush(color);
        }
    }
}
