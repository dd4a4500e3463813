using System;
using System.IO;
using System.Threading;

namespace CALRITRA.Compagnons.TAI.Serveur
{
    /// <summary>
    /// Mode serveur du moteur : traite les travaux d'impression déposés dans le dossier de réception.
    /// </summary>
    public static class Program
    {
        private static readonly object verrou = new object();

        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage : CompagnonTAI-CS <fichier de configuration>");
                return 1;
            }
            Moteur.Initialiser(args[0]);
            Console.WriteLine("Dossier de réception : " + Moteur.DossierReception);

            // Les chemins du moteur sont écrits avec des barres obliques inverses.
            string dossierReception = Moteur.DossierReception.Replace('\\', Path.DirectorySeparatorChar);
            using (FileSystemWatcher surveillant = new FileSystemWatcher(dossierReception, "*.inf"))
            {
                surveillant.Created += (sender, e) => Traiter(Path.GetFileNameWithoutExtension(e.Name));
                surveillant.EnableRaisingEvents = true;
                foreach (string fichier in Directory.GetFiles(dossierReception, "*.inf"))
                    Traiter(Path.GetFileNameWithoutExtension(fichier));

                ManualResetEvent arret = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; arret.Set(); };
                arret.WaitOne();
            }
            return 0;
        }

        /// <summary>
        /// Traite un travail ; son échec est affiché et le traitement continue.
        /// </summary>
        public static void Traiter(string numero)
        {
            lock (verrou)
            {
                try
                {
                    Moteur.TraiterTravailImpression(Moteur.DossierReception, numero);
                    Console.WriteLine(numero + " : traité.");
                }
                catch (Exception erreur)
                {
                    Console.Error.WriteLine(numero + " : " + erreur.Message);
                }
            }
        }
    }
}
