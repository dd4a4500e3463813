/*
 * Keeps window layout text per key, one file per key under the user's local application data
 * folder. Load returns null when nothing has been saved for the key.
 */
using System;
using System.IO;

namespace CALRITRA.Compagnons.TAI.Models
{
    /// <summary>
    /// Disposition des fenêtres, enregistrée par clé dans le profil de l'utilisateur.
    /// </summary>
    public static class UIPersistence
    {
        private static string fileName(string key)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CALRITRA", "Compagnon TAI", "UI");
            // Creating a folder that already exists does nothing, so both load and save can call
            // this freely.
            Directory.CreateDirectory(folder);
            // The key becomes the file name as it is, so "MainWindow" maps to "MainWindow.xml".
            return Path.Combine(folder, key + ".xml");
        }

        public static string LoadUIPersistenceData(string key)
        {
            string file = fileName(key);
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        public static void SaveUIPersistenceData(string key, string data)
        {
            File.WriteAllText(fileName(key), data);
        }
    }
}
