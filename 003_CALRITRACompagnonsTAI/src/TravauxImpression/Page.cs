using System;
using System.Collections.Generic;

namespace CALRITRA.Compagnons.TAI.TravauxImpression
{
    /// <summary>
    /// Représente une page dans un travail d'impression.
    /// </summary>
    public class Page
    {
        /// <summary>
        /// Numéro de page dans le travail d'impression.
        /// </summary>
        private int numero;
        /// <summary>
        /// Fichier PDF associé à la page.
        /// </summary>
        private byte[] donnees;
        /// <summary>
        /// Liste des sorties textes faites sur la page, nécessaire pour l'extraction des codes à barres PDF.
        /// </summary>
        private List<SortieTexte> sortiesTextes;
        /// <summary>
        /// Travail d'impression auquel la page appartient.
        /// </summary>
        private TravailImpression travailImpression;
        /// <summary>
        /// Paramètres utilisés pour l'impression de la page.
        /// </summary>
        private ParametresImpression parametres;
        /// <summary>
        /// Set once by sortPrintedTexts and never reset, so texts added to the list or coordinates
        /// changed afterwards are not re-sorted.
        /// </summary>
        private bool sorted = false;

        /// <summary>
        /// Constructeur pour l'initialisation de cet objet.
        /// </summary>
        /// <param name="numero">Numéro de page dans le travail d'impression.</param>
        /// <param name="donnees">Fichier PDF associé à la page.</param>
        /// <param name="sortiesTextes">Liste des sorties textes faites sur la page, nécessaire pour l'extraction des codes à barres PDF.</param>
        /// <param name="travailImpression">Travail d'impression auquel la page appartient.</param>
        /// <param name="parametres">Paramètres utilisés pour l'impression de la page.</param>
        public Page(int numero, byte[] donnees, List<SortieTexte> sortiesTextes, TravailImpression travailImpression, ParametresImpression parametres)
        {
            this.numero = numero;
            this.donnees = donnees;
            // The caller's list is kept by reference and is sorted in place on first read, so the
            // caller sees its own list reordered.
            this.sortiesTextes = sortiesTextes;
            this.travailImpression = travailImpression;
            this.parametres = parametres;
        }

        /// <summary>
        /// Numéro de page dans le travail d'impression.
        /// </summary>
        public int Numero => numero;

        /// <summary>
        /// Fichier PDF associé à la page.
        /// </summary>
        public byte[] Donnees => donnees;

        /// <summary>
        /// Liste des sorties textes faites sur la page, nécessaire pour l'extraction des codes à barres PDF.
        /// </summary>
        [Obsolete]
        public List<SortieTexte> SortiesTextes
        {
            get
            {
                if (!this.sorted)
                {
                    // Sorting happens lazily on first access with a zero tolerance, so only texts
                    // with exactly equal Y share a line.
                    this.sortPrintedTexts(0);
                }

                return this.sortiesTextes;
            }
        }

        /// <summary>
        /// Liste des sorties textes faites sur la page, nécessaire pour l'extraction des codes à barres PDF.
        /// </summary>
        public List<SortieTexte> PrintedTexts
        {
            get
            {
                if (!this.sorted)
                {
                    this.sortPrintedTexts(0);
                }

                return this.sortiesTextes;
            }
        }

        /// <summary>
        /// Travail d'impression auquel la page appartient.
        /// </summary>
        public TravailImpression TravailImpression => travailImpression;

        /// <summary>
        /// Paramètres utilisés pour l'impression de la page.
        /// </summary>
        public ParametresImpression Parametres => parametres;

        /// <summary>
        /// Recherche la première sortie texte dont le texte contient la valeur recherchée.
        /// </summary>
        /// <param name="texte">Texte recherché.</param>
        /// <returns>Objet sortie texte correspondant ou null si la sortie texte est introuvable.</returns>
        public SortieTexte ChercherSortieTexte(string texte)
        {
            if (!this.sorted)
            {
                this.sortPrintedTexts(0);
            }

            // Returns the first match in sorted order, top to bottom then left to right; Contains
            // is ordinal and case-sensitive.
            foreach (SortieTexte sortieTexte in sortiesTextes)
            {
                if (sortieTexte.Texte.Contains(texte))
                {
                    return sortieTexte;
                }
            }

            return null;
        }

        /// <summary>
        /// Recherche une sortie texte à partir de la position indiquée (ligne, position), la première position est (1,1).
        /// </summary>
        /// <param name="ligne">Numéro de ligne.</param>
        /// <param name="position">Numéro de sortie texte dans la ligne.</param>
        /// <returns>Objet sortie texte correspondant ou null si la sortie texte est introuvable.</returns>
        public SortieTexte ChercherSortieTexte(short ligne, short position)
        {
            if (!this.sorted)
            {
                this.sortPrintedTexts(0);
            }

            // Lines and positions are counted from 1; a new line starts whenever Y differs from
            // the previous text's Y. Example: Y values 10, 10, 25 give (1,1), (1,2), (2,1).
            short derniereLigne = 0;
            short dernierePosition = 0;
            // -1 forces the first text to open line 1, assuming no text has Y equal to -1.
            int dernierY = -1;
            foreach (SortieTexte sortieTexte in sortiesTextes)
            {
                if (sortieTexte.Y != dernierY)
                {
                    derniereLigne++;
                    dernierePosition = 0;
                }
                dernierePosition++;

                if (derniereLigne == ligne && dernierePosition == position)
                {
                    return sortieTexte;
                }

                dernierY = sortieTexte.Y;
            }

            // Also reached when ligne or position is zero or negative, or beyond the last text.
            return null;
        }

        /// <summary>
        /// Recherche une sortie texte relativement à la précédente (ligne, position), la première position est (1,1).
        /// </summary>
        /// <param name="sortieTexteReference">Objet de référence (celui-ci sera exclu de la recherche</param>
        /// <param name="ligne">Numéro de ligne.</param>
        /// <param name="position">Numéro de sortie texte dans la ligne.</param>
        /// <returns>Objet sortie texte correspondant ou null si la sortie texte est introuvable.</returns>
        public SortieTexte ChercherSortieTexte(SortieTexte sortieTexteReference, short ligne, short position)
        {
            if (!this.sorted)
            {
                this.sortPrintedTexts(0);
            }

            short derniereLigne = 0;
            short dernierePosition = 0;
            int dernierY = -1;
            bool trouve = false;

            foreach (SortieTexte sortieTexte in this.sortiesTextes)
            {
                if (sortieTexte.Y != dernierY)
                {
                    derniereLigne++;
                    dernierePosition = 0;
                }
                dernierePosition++;

                // Equals is reference equality unless SortieTexte overrides it, so the reference
                // must be an instance from this page's list.
                if (sortieTexte.Equals(sortieTexteReference))
                {
                    trouve = true;
                    break;
                }

                dernierY = sortieTexte.Y;
            }

            if (!trouve)
            {
                return null;
            }

            // With ligne 0 the position is relative to the reference within its own line;
            // otherwise position stays absolute in the target line. Example: reference at (3,2),
            // offsets (0,1) give (3,3), offsets (1,1) give (4,1).
            if (ligne == 0)
            {
                // A position offset of 0 with ligne 0 returns the reference itself, despite the
                // summary saying it is excluded.
                position += dernierePosition;
            }

            // Negative offsets move upwards; a result below 1 makes the absolute search return
            // null.
            ligne += derniereLigne;

            return this.ChercherSortieTexte(ligne, position);
        }

        /// <summary>
        /// Trie les sorties texte
        /// </summary>
        private void sortPrintedTexts(int verticalTolerance)
        {
            sortiesTextes.Sort(new PrintedTextsComparer());

            if (verticalTolerance != 0)
            {
                for (var i = 0; i < sortiesTextes.Count; i++)
                {
                    // Snapping each Y to the previous one cascades, so a run of texts each within
                    // the tolerance of the next all end up on the first one's line.
                    if (i > 0 && sortiesTextes[i - 1].Y + verticalTolerance >= sortiesTextes[i].Y)
                    {
                        // This overwrites the Y of the SortieTexte objects themselves, which
                        // changes their coordinates for every holder.
                        sortiesTextes[i].Y = sortiesTextes[i - 1].Y;
                    }
                }

                // A second sort is needed because the X order inside newly merged lines is not yet
                // correct.
                sortiesTextes.Sort(new PrintedTextsComparer());
            }

            this.sorted = true;
        }
    }

    /// <summary>
    /// Orders by Y ascending, then X ascending: reading order top to bottom, left to right. Equal
    /// positions compare as 0 and List.Sort is not stable, so their relative order may change.
    /// </summary>
    class PrintedTextsComparer : IComparer<SortieTexte>
    {
        public int Compare(SortieTexte x, SortieTexte y)
        {
            if (x.Y == y.Y)
            {
                if (x.X == y.X)
                {
                    return 0;
                }

                if (x.X < y.X)
                {
                    return -1;
                }

                return 1;
            }

            if (x.Y < y.Y)
            {
                return -1;
            }

            return 1;
        }
    }
}
