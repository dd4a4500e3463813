using System;
using System.Linq;
using MSScriptControl;
using System.Runtime.InteropServices;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
	/// <summary>
	/// Procédure de recherche d'une variable
	/// </summary>
	public class VariableProgramme : Variable
	{
		#region Constructeurs

		/// <summary>
		/// Constructeur par défaut
		/// </summary>
		public VariableProgramme()
		{
			nature = NatureVariable.Programme;
		}
		#endregion

		#region Colonnes

		/// <summary>
		/// Colonne stockant le programme (code VBS)
		/// </summary>
		const string colonneProgramme = "programme";

		#endregion

		#region Programme

		/// <summary>
		/// Programme (code VBS)
		/// </summary>
		private String programme = "";

		/// <summary>
		/// Programme (code VBS)
		/// </summary>
		public String Programme
		{
			get { return programme; }
			set { programme = value; }
		}

		/// <summary>
		/// Valeur calculée de la variable
		/// </summary>
		private Object valeur;

		/// <summary>
		/// <see cref="Variable.Valeur"/>.
		/// </summary>
		public override Object Valeur
		{
			get { return valeur; }
		}

		/// <summary>
		/// Valeur calculée de la variable
		/// </summary>
		private Object valeurCalculee;

		/// <summary>
		/// <see cref="Variable.ValeurCalculee"/>.
		/// </summary>
		public override Object ValeurCalculee
		{
			get { return valeurCalculee; }
		}

		#endregion

		#region Implémentation de "Variable"

		/// <summary>
		/// Implémente <see cref="Variable.UseVariable"/>.
		/// </summary>
		public override bool UseVariable(Variable variable)
		{
			// Plain case-sensitive substring test for "{Nom}", so a mention inside a VBScript
			// comment or string still counts.
			return programme.Contains("{" + variable.Nom + "}");
		}

		/// <summary>
		/// Implémente <see cref="Variable.Calculer(TravauxImpression.Page)"/>.
		/// </summary>
		public override void Calculer(TravauxImpression.Page page)
		{
			// Cleared first, so a script that fails or returns nothing leaves null, and
			// ValiderCalcul then keeps the previous value.
			valeurCalculee = null;

			ScriptControl scriptWin = null;

			try
			{
				scriptWin = new ScriptControl();
				scriptWin.Language = "VBScript";
				// Keeps the script from showing UI such as MsgBox.
				scriptWin.AllowUI = false;
				// Placeholders are replaced before the code is compiled. The flag is true only for
				// page-time variables.
				scriptWin.AddCode(
					// replace balise ...
					procedureTraitement.RemplacerVariables(programme, TimeOfAssessment == TimeOfAssessmentVariable.Page)
					);

				object[] oParams = new object[0];
				// The script must define Principale with no arguments. Its return value becomes
				// the computed value.
				valeurCalculee = scriptWin.Run("Principale", ref oParams);
			}
			finally
			{
				// The COM object is released even when the script throws, and the exception still
				// reaches the caller.
				if (scriptWin != null)
				{
					Marshal.ReleaseComObject(scriptWin);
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
			// Only valeur is cleared; valeurCalculee keeps its last result.
			valeur = null;
		}

		#endregion

		#region Implémentation de "ISerializable"

		/// <summary>
		/// Implémente <see cref="Variable.SauverDefinition"/>.
		/// </summary>
		public override void SauverDefinition(System.Data.DataRow destination)
		{
			base.SauverDefinition(destination);
			destination[colonneProgramme] = programme;
		}

		/// <summary>
		/// Implémente <see cref="Variable.ChargerDefinition"/>.
		/// </summary>
		public override void ChargerDefinition(System.Data.DataRow source)
		{
			base.ChargerDefinition(source);
			// A DBNull column loads as an empty program.
			programme = source[colonneProgramme].ToString();
		}
		#endregion

		#region Implémentation de "ICloneable"

		/// <summary>
		/// Clone
		/// </summary>
		/// <returns>Clone</returns>
		public override Object Clone()
		{
			VariableProgramme clone = (VariableProgramme) base.Clone();
			clone.programme = programme;
			return clone;
		}
		#endregion
	}
}
