using System;
using MSScriptControl;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
	/// <summary>
	/// Variable de type texte imprimé
	/// </summary>
	public class VariableSortieTexte : Variable
	{
		#region Constructeurs

		/// <summary>
		/// Constructeur par défaut
		/// </summary>
		public VariableSortieTexte()
		{
			nature = NatureVariable.SortieTexte;
			numeroOrdre = 1;
		}
		#endregion

		#region Colonnes

		/// <summary>
		/// Colonne stockant le critère de recherche de la sortie imprimée
		/// </summary>
		const string colonneCritereTexte = "critereTexte";

		/// <summary>
		/// Colonne stockant le critère de numéro de ligne de la sortie imprimée
		/// </summary>
		const string colonneCritereLigne = "critereLigne";

		/// <summary>
		/// Colonne stockant le critère de position de la sortie imprimée
		/// </summary>
		const string colonneCriterePosition = "criterePosition";

		/// <summary>
		/// Colonne stockant le critère d'ignorer le numéro de ligne (pour saut de page!)
		/// </summary>
		const string colonneCritereIgnorerLigne = "critereIgnorerLigne";

		/// <summary>
		/// Colonne stockant la variation de ligne recherchée
		/// </summary>
		const string colonneValeurLigne = "valeurLigne";

		/// <summary>
		/// Colonne stockant la variation de position recherchée
		/// </summary>
		const string colonneValeurPosition = "valeurPosition";

		/// <summary>
		/// Colonne stockant la position de début de caractère à prendre en compte
		/// </summary>
		const string colonneValeurCaractere = "valeurCaractere";

		/// <summary>
		/// Colonne stockant la longueur de caractères à prendre en compte
		/// </summary>
		const string colonneValeurLongueur = "valeurLongueur";

		#endregion

		#region Critère(s)

		/// <summary>
		/// Critère de recherche de la sortie imprimée
		/// </summary>
		private string critereTexte = "";

		/// <summary>
		/// Critère de recherche de la sortie imprimée
		/// </summary>
		public string CritereTexte
		{
			get { return critereTexte; }
			set { critereTexte = value; }
		}

		/// <summary>
		/// Critère du numéro de ligne de la sortie imprimée
		/// </summary>
		private Int16 critereLigne;

		/// <summary>
		/// Critère du numéro de ligne de la sortie imprimée
		/// </summary>
		public Int16 CritereLigne
		{
			get { return critereLigne; }
			set { critereLigne = value; }
		}

		/// <summary>
		/// Critère de position de la sortie imprimée
		/// </summary>
		private Int16 criterePosition;

		/// <summary>
		/// Critère de position de la sortie imprimée
		/// </summary>
		public Int16 CriterePosition
		{
			get { return criterePosition; }
			set { criterePosition = value; }
		}

		/// <summary>
		/// Critère d'ignorance du numéro de ligne
		/// </summary>
		private bool critereIgnorerLigne;

		/// <summary>
		/// Critère d'ignorance du numéro de ligne
		/// </summary>
		public bool CritereIgnorerLigne
		{
			get { return critereIgnorerLigne; }
			set { critereIgnorerLigne = value; }
		}

		#endregion

		#region Valeur(s)

		/// <summary>
		/// Variation de la ligne de la sortie imprimée
		/// </summary>
		private Int16 valeurLigne;

		/// <summary>
		/// Variation de la ligne de la sortie imprimée
		/// </summary>
		public Int16 ValeurLigne
		{
			get { return valeurLigne; }
			set { valeurLigne = value; }
		}

		/// <summary>
		/// Variation de la position de la sortie imprimée
		/// </summary>
		private Int16 valeurPosition;

		/// <summary>
		/// Variation de la position de la sortie imprimée
		/// </summary>
		public Int16 ValeurPosition
		{
			get { return valeurPosition; }
			set { valeurPosition = value; }
		}

		/// <summary>
		/// Position du caractère à prendre en compte
		/// </summary>
		private Int16 valeurCaractere = 1;

		/// <summary>
		/// Position du caractère à prendre en compte
		/// </summary>
		public Int16 ValeurCaractere
		{
			get { return valeurCaractere; }
			set { valeurCaractere = value; }
		}

		/// <summary>
		/// Nombre de caractères à prendre en compte
		/// </summary>
		private Int16 valeurLongueur = -1;

		/// <summary>
		/// Nombre de caractères à prendre en compte
		/// </summary>
		public Int16 ValeurLongueur
		{
			get { return valeurLongueur; }
			set { valeurLongueur = value; }
		}

		/// <summary>
		/// Valeur calculée de la variable
		/// </summary>
		private String valeur = "";

		/// <summary>
		/// <see cref="Variable.Valeur"/>.
		/// </summary>
		public override Object Valeur
		{
			// Converts the stored text on every read. After Reinitialiser it converts an empty
			// string.
			get { return ValeurTypee(valeur); }
		}

		/// <summary>
		/// Valeur calculée de la variable
		/// </summary>
		private String valeurCalculee;

		/// <summary>
		/// <see cref="Variable.ValeurCalculee"/>.
		/// </summary>
		public override Object ValeurCalculee
		{
			// Null stays null instead of going through ValeurTypee, so callers can tell that
			// nothing was found.
			get { return valeurCalculee == null ? null : ValeurTypee(valeurCalculee); }
		}
		#endregion

		/// <summary>
		/// <see cref="Variable.TimeOfAssessment"/>.
		/// </summary>
		public override TimeOfAssessmentVariable TimeOfAssessment
		{
			get
			{
				// Always evaluated per page, whatever the base class would say.
				return TimeOfAssessmentVariable.Page;
			}
		}

		#region Traitement interne

		/// <summary>
		/// Cherche la variable dans la page peu importe la ligne et la position
		/// </summary>
		/// <param name="page">Recherche dans la page</param>
		/// <returns>Valeur</returns>
		private CALRITRA.Compagnons.TAI.TravauxImpression.SortieTexte chercherVariable(CALRITRA.Compagnons.TAI.TravauxImpression.Page page)
		{
			TravauxImpression.SortieTexte st = null;
			TravauxImpression.SortieTexte st2 = null;
			if (critereTexte != "")
			{
				st = page.ChercherSortieTexte(critereTexte);
			}
			if (critereLigne == 0 || critereIgnorerLigne == true)
			{
				return st;
			}
			st2 = page.ChercherSortieTexte(critereLigne, criterePosition);
			if (critereTexte == "")
			{
				return st2;
			}
			// A text found anywhere other than at the given line and position gives no value.
			if (st != null && st.Equals(st2))
			{
				return st;
			}
			return null;
		}

		#endregion

		#region Implémentation de "Variable"

		/// <summary>
		/// Implémente <see cref="Variable.Calculer(TravauxImpression.Page)"/>.
		/// </summary>
		public override void Calculer(TravauxImpression.Page page)
		{
			// Réinit
			valeurCalculee = null;
			// Récup variable
			TravauxImpression.SortieTexte st = chercherVariable(page);
			// Test
			if (st == null)
			{
				// No match leaves valeurCalculee null, so ValiderCalcul keeps the previous value.
				return;
			}
			// Recherche dans les autres pages
			if (valeurLigne != 0 || valeurPosition != 0)
			{
				// Offsets are applied from the found output. When both are zero, that output
				// itself is kept.
				st = page.ChercherSortieTexte(st, valeurLigne, valeurPosition);
				if (st == null)
				{
					return;
				}
			}
			// Récup valeur
			if (valeurCaractere >= 1 && valeurCaractere <= st.Texte.Length)
			{
				// ValeurCaractere is 1-based: Texte "ABCDEFG" with ValeurCaractere 3 gives
				// "CDEFG", and ValeurLongueur 2 then gives "CD". A start outside 1..Length leaves
				// no value.
				valeurCalculee = st.Texte.Substring(valeurCaractere - 1);
				// -1 means up to the end. A length beyond what remains also keeps the whole rest
				// instead of failing. Values below -1 make Substring throw.
				if (valeurLongueur != -1 && valeurLongueur <= valeurCalculee.Length)
				{
					valeurCalculee = valeurCalculee.Substring(0, valeurLongueur);
				}
			}
		}

		/// <summary>
		/// Implémente <see cref="Variable.ValiderCalcul"/>.
		/// </summary>
		public override void ValiderCalcul()
		{
			if (valeurCalculee != null)
			{
				valeur = valeurCalculee;
			}
		}

		/// <summary>
		/// Implémente <see cref="Variable.Reinitialiser"/>.
		/// </summary>
		public override void Reinitialiser()
		{
			// Reset to empty text, not null, so Valeur still goes through ValeurTypee.
			valeur = "";
		}

		#endregion

		#region Implémentation de "ISerializable"

		/// <summary>
		/// Implémente <see cref="Variable.SauverDefinition"/>.
		/// </summary>
		public override void SauverDefinition(System.Data.DataRow destination)
		{
			base.SauverDefinition(destination);
			destination[colonneCritereTexte] = critereTexte;
			// Written as Int16, matching the unboxing casts in ChargerDefinition.
			destination[colonneCritereLigne] = critereLigne;
			destination[colonneCriterePosition] = criterePosition;
			destination[colonneCritereIgnorerLigne] = critereIgnorerLigne;
			destination[colonneValeurLigne] = valeurLigne;
			destination[colonneValeurPosition] = valeurPosition;
			destination[colonneValeurCaractere] = valeurCaractere;
			destination[colonneValeurLongueur] = valeurLongueur;
		}

		/// <summary>
		/// Implémente <see cref="Variable.ChargerDefinition"/>.
		/// </summary>
		public override void ChargerDefinition(System.Data.DataRow source)
		{
			base.ChargerDefinition(source);
			// DBNull gives an empty criterion, which turns off the text search.
			critereTexte = source[colonneCritereTexte].ToString();
			// Unboxing needs the column to hold exactly Int16. DBNull or another integer type
			// throws InvalidCastException.
			critereLigne = (Int16)source[colonneCritereLigne];
			criterePosition = (Int16)source[colonneCriterePosition];
			// Only this column tolerates DBNull. In that case the current value, false by default,
			// is kept.
			if (source[colonneCritereIgnorerLigne] != System.DBNull.Value)
			{
				critereIgnorerLigne = (bool)source[colonneCritereIgnorerLigne];
			}
			valeurLigne = (Int16)source[colonneValeurLigne];
			valeurPosition = (Int16)source[colonneValeurPosition];
			valeurCaractere = (Int16)source[colonneValeurCaractere];
			valeurLongueur = (Int16)source[colonneValeurLongueur];
		}
		#endregion

		#region Implémentation de "ICloneable"

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Clone</returns>
		public override Object Clone()
		{
			// Copies every criterion and extraction setting; valeur and valeurCalculee are not
			// copied here.
			VariableSortieTexte clone = (VariableSortieTexte)base.Clone();
			clone.critereTexte = critereTexte;
			clone.critereLigne = critereLigne;
			clone.criterePosition = criterePosition;
			clone.critereIgnorerLigne = critereIgnorerLigne;
			clone.valeurLigne = valeurLigne;
			clone.valeurPosition = valeurPosition;
			clone.valeurCaractere = valeurCaractere;
			clone.valeurLongueur = valeurLongueur;
			return clone;
		}
		#endregion
	}
}
