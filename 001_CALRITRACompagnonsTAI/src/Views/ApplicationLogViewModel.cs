using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using Microsoft.Practices.Prism.ViewModel;

namespace CALRITRA.Compagnons.TAI.Views
{
    /// <summary>
    /// Journal de l'application : les entrées du journal des événements écrites sous le nom de
    /// l'application pendant les derniers jours (ApplicationLogMaxDays de la configuration).
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class ApplicationLogViewModel : NotificationObject
    {
        public ApplicationLogViewModel()
        {
            int maxDays = Global.Configuration == null ? 0 : Global.Configuration.ApplicationLogMaxDays;
            Entries = ReadEntries(Global.ApplicationName, maxDays);
        }

        public List<EventLogEntry> Entries { get; private set; }

        /// <summary>
        /// Entrées de la source depuis le début du jour, il y a maxDays jours, les plus récentes d'abord.
        /// </summary>
        public static List<EventLogEntry> ReadEntries(string source, int maxDays)
        {
            DateTime since = DateTime.Today.AddDays(-maxDays);
            using (EventLog log = new EventLog("Application"))
                return log.Entries.Cast<EventLogEntry>()
                    .Where(e => e.Source == source && e.TimeGenerated >= since)
                    .OrderByDescending(e => e.TimeGenerated)
                    .ToList();
        }
    }
}
