/*
 * Builds a variable's value from the printed texts of a page through an ordered list of
 * selections. Calculer runs each selection's Capture, Transform and Compare in turn. Selections
 * with comparison operator 0 append their text to the pending value, the others act only as
 * filters, and any failed comparison leaves no pending value for that page. ValiderCalcul makes a
 * pending value current, and Valeur and ValeurCalculee convert the stored text by the variable's
 * type. The selections are saved as child rows of their own table, keyed by procedure and variable
 * and numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
  public class VariablePrintedTexts : Variable
  {
    private const string tableSelectionPrintedTexts = "selectionPrintedTexts";
    private const string colonneIdProcedure = "idProcedure";
    private const string colonneIdVariable = "idVariable";
    private const string colonneIndex = "index";

    private string value = "";
    /// <summary>
    /// Pending value from the last Calculer. It is null when no selection contributed or a
    /// comparison failed.
    /// </summary>
    private string calculateValue;
    private List<SelectionPrintedTexts> selections = new List<SelectionPrintedTexts>();

    public VariablePrintedTexts()
    {
      nature = NatureVariable.PrintedTexts;
      numeroOrdre = 1;
    }

    public List<SelectionPrintedTexts> Selections
    {
      get
      {
        return selections;
      }
    }

    public override object Valeur
    {
      get
      {
        // After Reinitialiser the text is empty, which reads as 0 for a numeric variable and as 1
        // January 1900 for a date.
        return ValeurTypee(value);
      }
    }

    public override object ValeurCalculee
    {
      get
      {
        return calculateValue == null ? null : ValeurTypee(calculateValue);
      }
    }

    /// <summary>
    /// A page with no pending value keeps the previous value.
    /// </summary>
    public override void ValiderCalcul()
    {
      if (calculateValue != null)
      {
        value = calculateValue;
      }
    }

    public override void Reinitialiser()
    {
      value = "";
    }

    public override TimeOfAssessmentVariable TimeOfAssessment
    {
      get
      {
        return TimeOfAssessmentVariable.Page;
      }
    }

    public override void Calculer(Page page)
    {
      calculateValue = null;
      foreach (SelectionPrintedTexts selection in selections)
      {
        string selectedText = selection.Transform(selection.Capture(page));
        // on transforme le texte capturé avant le test comparaison
        // c'est nécessaire pour par exemple tester une valeur numérique
        // qui est en fait tronqué dans le texte imprimé
        if (!selection.Compare(selectedText))
        {
          calculateValue = null;
          return;
        }
        else
        {
          // Take selection A with operator 0 giving "AB", B with operator 1 that matches, and C
          // with operator 0 giving "CD": the pending value is "ABCD". Had B failed, it would be
          // null.
          if (selection.ComparisonOperator == 0)
          {
            if (calculateValue == null)
            {
              calculateValue = selectedText;
            }
            else
            {
              calculateValue = calculateValue + selectedText;
            }
          }
        }
      }
    }

    public override void SauverDefinition(DataRow destination)
    {
      base.SauverDefinition(destination);
      // Child rows need a table named selectionPrintedTexts in the same DataSet, plus the
      // destination row's idProcedure and idVariable values. The index starts at 1 and follows the
      // list order.
      short ordre = 1;
      foreach (SelectionPrintedTexts selection in selections)
      {
        DataRow destinationSelection = destination.Table.DataSet.Tables[VariablePrintedTexts.tableSelectionPrintedTexts].NewRow();
        destinationSelection[colonneIdProcedure] = destination[colonneIdProcedure];
        destinationSelection[colonneIdVariable] = destination[colonneIdVariable];
        destinationSelection[colonneIndex] = ordre++;
        selection.SauverDefinition(destinationSelection);
        destination.Table.DataSet.Tables[VariablePrintedTexts.tableSelectionPrintedTexts].Rows.Add(destinationSelection);
      }
    }

    public override void ChargerDefinition(DataRow source)
    {
      base.ChargerDefinition(source);
      // Rows are sorted by index, so the selections come back in their saved order; they are
      // appended to the current list.
      DataRow[] selectionsRows = source.Table.DataSet.Tables[tableSelectionPrintedTexts].Select("idProcedure = " + source[colonneIdProcedure] + " and idVariable = " + source[colonneIdVariable], colonneIndex);
      foreach (DataRow selectionRow in selectionsRows)
      {
        SelectionPrintedTexts selection = new SelectionPrintedTexts();
        selection.ChargerDefinition(selectionRow);
        selections.Add(selection);
      }
      selections.TrimExcess();
    }

    public override object Clone()
    {
      VariablePrintedTexts clone = (VariablePrintedTexts)base.Clone();
      foreach (SelectionPrintedTexts selection in this.selections)
      {
        clone.selections.Add((SelectionPrintedTexts)selection.Clone());
      }
      return clone;
    }
  }
}
