/*
 * A variable whose value is the fixed text held in constante, returned as is by Valeur and
 * ValeurCalculee whatever the type. Page processing leaves it unchanged, and it is assessed per
 * page. Its definition adds one column to the base row, and Clone carries the text over.
 */
using System.Data;
using System.Data.Common;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
  public class VariableConstante : Variable
  {
    private const string colonneConstante = "constante";

    private string constante = "";

    /// <summary>
    /// Text type and order number 2, unless ChargerDefinition reads another order number.
    /// </summary>
    public VariableConstante()
    {
      nature = NatureVariable.Constante;
      type = TypeVariable.Texte;
      numeroOrdre = 2;
    }

    public string Constante
    {
      get
      {
        return constante;
      }
      set
      {
        constante = value;
      }
    }

    public override object Valeur
    {
      get
      {
        return constante;
      }
    }

    public override object ValeurCalculee
    {
      get
      {
        return constante;
      }
    }

    public override TimeOfAssessmentVariable TimeOfAssessment
    {
      get
      {
        return TimeOfAssessmentVariable.Page;
      }
    }

    /// <summary>
    /// Nothing to compute, commit or clear, since the value is the constant itself.
    /// </summary>
    public override void Calculer(Page page)
    {
    }

    public override void ValiderCalcul()
    {
    }

    public override void Reinitialiser()
    {
    }

    public override void SauverDefinition(DataRow destination)
    {
      base.SauverDefinition(destination);
      destination[colonneConstante] = constante;
    }

    public override void ChargerDefinition(DataRow source)
    {
      base.ChargerDefinition(source);
      constante = source[colonneConstante].ToString();
    }

    public override object Clone()
    {
      VariableConstante clone = (VariableConstante)base.Clone();
      clone.constante = this.constante;
      return clone;
    }
  }
}
