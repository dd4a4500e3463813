/*
 * A system variable holding the user of the print job. Calculer reads the user from the page's
 * job, ValiderCalcul makes it current and Reinitialiser clears it. It is assessed at batch level.
 */
using System.Data.Common;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
  public class VariableUtilisateurImpression : Variable
  {
    private string valeur = "";
    private string valeurCalculee = "";

    /// <summary>
    /// Order number 0, below the 1 and 2 given to the printed-text and constant variables.
    /// </summary>
    public VariableUtilisateurImpression()
    {
      nom = "Utilisateur de l'impression";
      nature = NatureVariable.Systeme;
      type = TypeVariable.Texte;
      numeroOrdre = 0;
    }

    public override object Valeur
    {
      get
      {
        return valeur;
      }
    }

    public override object ValeurCalculee
    {
      get
      {
        return valeurCalculee;
      }
    }

    public override TimeOfAssessmentVariable TimeOfAssessment
    {
      get
      {
        return TimeOfAssessmentVariable.Batch;
      }
    }

    public override void Calculer(Page page)
    {
      valeurCalculee = page.TravailImpression.Utilisateur; 
    }

    public override void ValiderCalcul()
    {
      valeur = valeurCalculee;
    }

    public override void Reinitialiser()
    {
      valeur = "";
    }
  }
}
