using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// The engine keeps its configuration in static fields (Moteur), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CALRITRA.Compagnons.TAI.Tests
{
    /// <summary>
    /// Jobs written as the print monitor leaves them in a folder: an .inf header and a spool file.
    /// </summary>
    public static class Travaux
    {
        public static string NouveauDossier()
        {
            string dossier = Path.Combine(Path.GetTempPath(), "tai-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dossier);
            return dossier;
        }

        public static void EcrireInf(string dossier, string numero, string nom = "Facture 42", string signature = "SIG", string utilisateur = "jdupont",
            short copies = 2, int pagesDe = 1, int pagesA = 3, params string[] procedures)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dossier, numero + ".inf"))))
            {
                writer.Write((ushort)0x8003);
                foreach (short valeur in new short[] { 1, 9, 2100, 2970, 100, 600, 600 })
                    writer.Write(valeur);
                writer.Write(copies);
                writer.Write(pagesDe);
                writer.Write(pagesA);
                byte[] noms = Encoding.Unicode.GetBytes(string.Concat(Array.ConvertAll(procedures, p => p + "\0")));
                writer.Write(noms.Length);
                writer.Write(noms);
                writer.Write(Encoding.Unicode.GetBytes(nom + "\0" + signature + "\0" + utilisateur + "\0"));
            }
        }

        /// <summary>Spool file with its header and no page.</summary>
        public static void EcrireSpool(string dossier, string numero)
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(Path.Combine(dossier, numero + ".emf"))))
            {
                writer.Write(0x00010000);
                writer.Write(8);
            }
        }

        /// <summary>Page of the job holding the given printed texts (x, y, text).</summary>
        public static TravauxImpression.Page Page(TravailImpression travail, int numero, params TravauxImpression.SortieTexte[] textes)
        {
            return new TravauxImpression.Page(numero, null, new List<TravauxImpression.SortieTexte>(textes), travail, travail.Parametres);
        }

        /// <summary>The folder written with backslashes, as the engine's paths are (MONO_IOMAP maps them).</summary>
        public static string Windows(string chemin)
        {
            return chemin.Replace('/', '\\');
        }

        public const string ChaineODBC = "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Database=tai;Uid=tai;Pwd=tai;";

        public static TravailImpression Ouvrir(string dossier, string numero, params string[] procedures)
        {
            EcrireInf(dossier, numero, procedures: procedures);
            EcrireSpool(dossier, numero);
            return new TravailImpression(dossier, numero);
        }
    }
}
