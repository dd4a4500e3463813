using System;
using System.Drawing.Printing;
using System.Collections.Generic;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    /// <summary>
    /// Classe à dériver pour les lecteurs des différents formats possibles de travaux d'impression.
    /// </summary>
    /// <remarks>
    /// Les classes dérivant de celle-ci gèrent la lecture des formats d'impression suivants :
    /// <list type="bullet">
    /// 	<item>Texte brut</item>
    /// 	<item>LaserJet (PCL4)</item>
    /// 	<item>TIFF</item>
    /// 	<item>PDF</item>
    /// </list>
    /// </remarks>
    internal interface ILecteur : IDisposable
    {
        #region Méthodes
        /// <summary>
        /// indique que la lecture doit repartir à la première page.
        /// </summary>
        void AllerAuDebut();

        /// <summary>
        /// Lecture de la page.
        /// </summary>
        /// <returns>instance de class Page.</returns>
        Page LirePage();

        /// <summary>
        /// This overload takes the index of the glyph to treat as a space.
        /// </summary>
        Page LirePage(int indiceGlyphEspace);

        // V_23_10_09_02
        /// <summary>
        /// Lecture de la page pour pouvoir éventuellement effectuer le split du texte output
        /// </summary>
        /// <returns>Page lue</returns>
        Page LirePage(bool splitTextOut);

        /// <summary>
        /// Enregistrement des pages
        /// </summary>
        /// <param name="nomFichier">Nom du fichier</param>
        /// <param name="pageDe">Page de début</param>
        /// <param name="pageA">Page de fin</param>
        void EnregistrerPages(string nomFichier, int pageDe, int pageA);
        #endregion

        /// <summary>
        /// This holds the paths of the files for fonts embedded in the job.
        /// </summary>
        List<string> FilesEmbeddedFonts { get; }
    }
}
