using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CALRITRA.Compagnons.TAI.Interfaces;
using CALRITRA.Compagnons.TAI.Models;
using CALRITRA.Compagnons.TAI.Views;
using Xunit;

namespace CALRITRA.Compagnons.TAI.Tests
{
    public class ClientTests
    {
        [Fact]
        public void LeJournalEnregistreUnMessageEtLaFenetreDuJournalLeRelit()
        {
            // Mono keeps the event log in files of this folder.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Travaux.NouveauDossier());
            PrintProcessingMessageContext contexte = new PrintProcessingMessageContext(@"C:\Impressions\JOB7.inf") { PrintingName = "Facture 42", ProcedureName = "Factures", PageFrom = 1, PageTo = 2 };
            contexte.Variables.Add(new PrintProcessingVariable("Client", "ACME"));
            LoggingService journal = new LoggingService();
            journal.SetServiceParameters(7);

            journal.Log("DOM\\jdupont", new PrintProcessingExceptionMessage(contexte, new InvalidOperationException("Imprimante absente")));

            EventLogEntry entree = ApplicationLogViewModel.ReadEntries(Global.ApplicationName, 7).First();
            Assert.Equal(EventLogEntryType.Error, entree.EntryType);
            Assert.Contains("Imprimante absente", entree.Message);
            DataEventLog donnees = DataEventLog.GetDataEventLog(entree.Data);
            Assert.Equal(new object[] { "Factures", "JOB7", "Facture 42", "Imprimante absente", 1, 2 },
                new object[] { donnees.Procedure, donnees.PrintJobNumber, donnees.PrintJobName, donnees.Error, donnees.PageFrom, donnees.PageTo });
            Assert.Equal("ACME", donnees.Variables.Single(v => v.Name == "Client").Value);
        }
    }
}
