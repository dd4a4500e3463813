/*
 * Base for the named variables of a processing procedure, holding a name, nature, type, input
 * format and culture, and an order number. Subclasses compute a pending value from a page in
 * Calculer, commit it in ValiderCalcul and clear it in Reinitialiser. ValeurTypee converts stored
 * text into a decimal or a DateTime according to the type. TimeOfAssessment derives the level at
 * which the variable is assessed from the procedure's conditions and from the variables that use
 * it. The definition round-trips through a DataRow, and Clone creates the copy through the owning
 * procedure.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Globalization;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
  public abstract class Variable : ICloneable
  {
    /// <summary>
    /// DataRow column names shared by the SauverDefinition and ChargerDefinition of every subclass.
    /// </summary>
    private const string colonneNature = "nature";
    private const string colonneNom = "nom";
    private const string colonneCritere = "critere";
    private const string colonneType = "type";
    private const string colonneInputFormat = "inputFormat";
    private const string colonneCultureInputFormat = "cultureInputFormat";
    private const string colonneNumeroOrdre = "numeroOrdre";

    /// <summary>
    /// Owning procedure. TimeOfAssessment and Clone dereference it, so it must be set before either
    /// is used.
    /// </summary>
    protected ProcedureTraitement procedureTraitement;
    protected string nom = "";
    protected bool critere;
    protected NatureVariable nature;
    protected TypeVariable type;
    protected string inputFormat = "";
    /// <summary>
    /// Culture used to parse numbers and dates. It defaults to the current culture, and Clone
    /// shares the same instance.
    /// </summary>
    protected CultureInfo cultureInputFormat = CultureInfo.CurrentCulture;
    /// <summary>
    /// Position among the procedure's variables, where -1 means unset. Subclass constructors set
    /// their own value, and ChargerDefinition keeps it when the stored value is null or -1.
    /// </summary>
    protected short numeroOrdre = -1;

    public ProcedureTraitement ProcedureTraitement
    {
      get
      {
        return this.procedureTraitement;
      }
      set
      {
        this.procedureTraitement = value;
      }
    }

    public string Nom
    {
      get
      {
        return nom;
      }
      set
      {
        nom = value;
      }
    }

    public NatureVariable Nature
    {
      get
      {
        return nature;
      }
      set
      {
        nature = value;
      }
    }

    public TypeVariable Type
    {
      get
      {
        return type;
      }
      set
      {
        type = value;
      }
    }

    public string InputFormat
    {
      get
      {
        return inputFormat;
      }
      set
      {
        inputFormat = value;
      }
    }

    public CultureInfo CultureInputFormat
    {
      get
      {
        return cultureInputFormat;
      }
      set
      {
        cultureInputFormat = value;
      }
    }

    public bool Critere
    {
      get
      {
        return critere;
      }
      set
      {
        critere = value;
      }
    }

    public short NumeroOrdre
    {
      get
      {
        return numeroOrdre;
      }
      set
      {
        numeroOrdre = value;
      }
    }

    public virtual object Valeur
    {
      get
      {
        switch (type)
        {
          case TypeVariable.Texte:
            {
              try
              {
                return Valeur.ToString();
              }
              catch
              {
                return "";
              }
            }
          case TypeVariable.Numerique:
            {
              try
              {
                return decimal.Parse(Valeur.ToString(), cultureInputFormat);
              }
              catch
              {
                return new decimal(0);
              }
            }
          case TypeVariable.DateHeure:
            {
              try
              {
                if (inputFormat.Trim() == "")
                {
                  return DateTime.Parse(Valeur.ToString(), cultureInputFormat);
                }
                else
                {
                  return DateTime.ParseExact(Valeur.ToString(), inputFormat, cultureInputFormat);
                }
              }
              catch
              {
                return new DateTime(1900, 1, 1, 0, 0, 0, 0);
              }
            }
          default:
            {
              return null;
            }
        }
      }
    }

    public virtual object ValeurCalculee
    {
      get
      {
        if (ValeurCalculee == null)
        {
          return null;
        }
        switch (type)
        {
          case TypeVariable.Texte:
            {
              try
              {
                return ValeurCalculee.ToString();
              }
              catch
              {
                return "";
              }
            }
          case TypeVariable.Numerique:
            {
              try
              {
                return decimal.Parse(ValeurCalculee.ToString(), cultureInputFormat);
              }
              catch
              {
                return new decimal(0);
              }
            }
          case TypeVariable.DateHeure:
            {
              try
              {
                if (inputFormat.Trim() == "")
                {
                  return DateTime.Parse(ValeurCalculee.ToString(), cultureInputFormat);
                }
                else
                {
                  return DateTime.ParseExact(ValeurCalculee.ToString(), inputFormat, cultureInputFormat);
                }
              }
              catch
              {
                return new DateTime(1900, 1, 1, 0, 0, 0, 0);
              }
            }
          default:
            {
              return null;
            }
        }

      }
    }

    /// <summary>
    /// Text read as the variable's type, in its input culture and format. A number that does not
    /// parse gives 0 and a date 1 January 1900 at midnight, instead of an exception; a blank format
    /// lets the culture's usual patterns decide.
    /// </summary>
    protected object ValeurTypee(string texte)
    {
      try
      {
        if (type == TypeVariable.Numerique)
          return decimal.Parse(texte, cultureInputFormat);
        if (type == TypeVariable.DateHeure)
          return inputFormat.Trim() == "" ? DateTime.Parse(texte, cultureInputFormat) : DateTime.ParseExact(texte, inputFormat, cultureInputFormat);
      }
      catch
      {
        return type == TypeVariable.Numerique ? (object)new decimal(0) : new DateTime(1900, 1, 1, 0, 0, 0, 0);
      }
      // Texte, and any type other than Numerique or DateHeure, returns the text unchanged.
      return texte;
    }

    public virtual bool UseVariable(Variable variable)
    {
      return false;
    }

    /// <summary>
    /// A variable is assessed per page when a condition uses it as its left operand, or when a
    /// variable with a higher order number uses it and is itself assessed per document; otherwise
    /// it is assessed per document. Each recursive call moves to a strictly higher order number, so
    /// the chain ends. The setter ignores any value.
    /// </summary>
    public virtual TimeOfAssessmentVariable TimeOfAssessment 
    {
      get
      {
        foreach (Condition condition in this.procedureTraitement.Conditions)
        {
          if ( condition.OperandeGauche == nom )
          {
            return TimeOfAssessmentVariable.Page;
          }
        }
        foreach (Variable variable in this.procedureTraitement.VariablesOrdonnees)
        {
          if (variable.NumeroOrdre > numeroOrdre && variable.UseVariable(this) && variable.TimeOfAssessment == TimeOfAssessmentVariable.Document)
          {
            return TimeOfAssessmentVariable.Page;
          }
        }
        return TimeOfAssessmentVariable.Document;
      }
      set { }
    }

    public abstract void Calculer(Page page);
    public abstract void ValiderCalcul();
    public abstract void Reinitialiser();

    /// <summary>
    /// Writes the common columns; subclasses call it first and then add their own. The nature is
    /// stored as its name, the type as its number, and a null culture as an empty string.
    /// </summary>
    public virtual void SauverDefinition(DataRow destination)
    {
      destination[colonneNom] = nom;
      destination[colonneNature] = nature.ToString();
      destination[colonneType] = short.Parse(type.ToString("d"));
      destination[colonneInputFormat] = inputFormat;
      destination[colonneCultureInputFormat] = (cultureInputFormat == null ? "" : cultureInputFormat.Name);
      destination[colonneNumeroOrdre] = numeroOrdre;
    }

    public virtual void ChargerDefinition(DataRow source)
    {
      nom = (string)source[colonneNom];
      // A null or -1 type leaves the type set by the subclass constructor.
      if (!source.IsNull(colonneType) && ((short)source[colonneType] != -1))
      {
        type = (TypeVariable)Enum.ToObject(typeof(TypeVariable), source[colonneType]);
      }
      InputFormat = source[colonneInputFormat].ToString();
      // An empty or unknown culture name falls back to the current culture. GetCultureInfo throws
      // for an unknown name, and the catch absorbs that.
      if (source[colonneCultureInputFormat].ToString() == "")
      {
        cultureInputFormat = CultureInfo.CurrentCulture;
      }
      else
      {
        try
        {
          cultureInputFormat = CultureInfo.GetCultureInfo(source[colonneCultureInputFormat].ToString());
        }
        catch
        {
          cultureInputFormat = CultureInfo.CurrentCulture;
        }
      }
      if (source[colonneNumeroOrdre] != DBNull.Value && (short)source[colonneNumeroOrdre] != -1)
      {
        numeroOrdre = (short)source[colonneNumeroOrdre];
      }
      critere = (bool)source[colonneCritere];
    }

    /// <summary>
    /// The copy comes from the procedure's CreerVariable for this nature, with its name prefixed by
    /// "Copie de ". Only type, input format, culture and critere are copied here, and subclasses
    /// copy their own fields. The order number is whatever the factory gives.
    /// </summary>
    public virtual object Clone()
    {
      Variable clone = procedureTraitement.CreerVariable(nature, "Copie de " + nom);
      clone.type = this.type;
      clone.inputFormat = this.inputFormat;
      clone.cultureInputFormat = this.cultureInputFormat;
      clone.critere = this.critere;
      return clone;
    }
  }
}
