/*
 * Holds two per-user settings, the theme name and its accent colour, read and written through the
 * ApplicationSettingsBase indexer by key; Default is one synchronized instance shared by callers.
 */
using System.Configuration;
using System.Drawing;

namespace CALRITRA.Compagnons.TAI.Properties
{
    /// <summary>
    /// Paramètres utilisateur (section userSettings de App.config).
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("BaseLight")]
        public string ThemeName
        {
            get { return (string)this["ThemeName"]; }
            set { this["ThemeName"] = value; }
        }

        /// <summary>
        /// The default string is turned into a Color as its red, green and blue components.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("162, 24, 24")]
        public Color ThemeColor
        {
            get { return (Color)this["ThemeColor"]; }
            set { this["ThemeColor"] = value; }
        }
    }
}
