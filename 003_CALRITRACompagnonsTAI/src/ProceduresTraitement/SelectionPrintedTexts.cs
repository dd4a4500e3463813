/*
 * Describes one rectangular selection of printed texts on a page and turns it into a string.
 * IsIncluded tests each text against the bounding rectangle by the chosen inclusion mode. Capture
 * groups the included texts of a page into rows, orders each row by X and joins them with
 * horizontal and vertical links. Transform then cuts, splits, recases, trims and wraps that
 * string, and Compare tests the result against a list of values. SauverDefinition and
 * ChargerDefinition map every setting to columns of a DataRow, and CopyTo and Clone duplicate
 * them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Drawing;
using CALRITRA.Compagnons.TAI.TravauxImpression;

namespace CALRITRA.Compagnons.TAI.ProceduresTraitement
{
  public class SelectionPrintedTexts : ICloneable
  {
        /// <summary>
        /// Chooses which part of a printed text must fall inside the bounding rectangle: the whole
        /// text, one corner point, or a zero-width left or right edge spanning its height.
        /// SauverDefinition stores the numeric value of the mode.
        /// </summary>
        public enum InclusionModes { Rectangle, TopLeftCorner, LeftSide, TopRightCorner, RightSide };
        /// <summary>
        /// DataRow column names read and written by SauverDefinition and ChargerDefinition; the
        /// row's table must have columns with these names.
        /// </summary>
        private const string colonneX = "x";
        private const string colonneY = "y";
        private const string colonneWidth = "width";
        private const string colonneHeight = "height";
        private const string colonneInclusionMode = "inclusionMode";
        private const string colonneHorizontalLink = "horizontalLink";
        private const string colonneProportionalHorizontalLink = "proportionalHorizontalLink";
        private const string colonneVerticalLink = "verticalLink";
        private const string colonneProportionalVerticalLink = "proportionalVerticalLink";
        private const string colonneSubstringStart = "substringStart";
        private const string colonneSubstringLength = "substringLength";
        private const string colonneSplitSeparator = "splitSeparator";
        private const string colonneSplitIndex = "splitIndex";
        private const string colonneCharacterCasing = "characterCasing";
        private const string colonneTrim = "trim";
        private const string colonneComparisonOperator = "comparisonOperator";
        private const string colonneComparisonValues = "comparisonValues";
        private const string colonneValueToAddAtBegining = "valueToAddAtBegining";
        private const string colonneValueToAddAtEnd = "valueToAddAtEnd";

    /// <summary>
    /// Area of the page, in the same units as the printed texts' coordinates, that IsIncluded tests
    /// against; Capture also stops scanning at its bottom.
    /// </summary>
    private Rectangle boundingRectangle = Rectangle.Empty;
    private SelectionPrintedTexts.InclusionModes inclusionMode;
    /// <summary>
    /// Text put between two texts of one row. When proportionalHorizontalLink is true it is
    /// repeated once per average character width of the gap, otherwise once.
    /// </summary>
    private string horizontalLink = " ";
    private bool proportionalHorizontalLink = true;
    /// <summary>
    /// Text put between two rows. When proportionnalVerticalLink is true it is repeated once per
    /// text height between the rows, otherwise once.
    /// </summary>
    private string verticalLink = Environment.NewLine;
    private bool proportionnalVerticalLink;
    /// <summary>
    /// 1-based start position for Transform; 0 or less skips the substring step. A substringLength
    /// of 0 means up to the end of the text.
    /// </summary>
    private short substringStart;
    private short substringLength;
    /// <summary>
    /// Separator and 1-based segment index for Transform's split step; an empty separator or an
    /// index of 0 skips it.
    /// </summary>
    private string splitSeparator = "";
    private short splitIndex;
    /// <summary>
    /// Codes read by Transform: casing 1 is upper and 2 is lower; trim 1 is start, 2 is end and 3
    /// is both. Any other value leaves the text as it is.
    /// </summary>
    private short characterCasing;
    private short trim;
    /// <summary>
    /// Code read by Compare: 0 accepts everything, 1 is equals, 2 starts with, 3 ends with and 4
    /// contains. Any other value rejects every text.
    /// </summary>
    private short comparisonOperator;
    private List<string> comparisonValues = new List<string>();
    private string valueToAddAtBegining = "";
    private string valueToAddAtEnd = "";

    public Rectangle BoundingRectangle
    {
      get
      {
        return boundingRectangle;
      }
      set
      {
        boundingRectangle = value;
      }
    }

    public SelectionPrintedTexts.InclusionModes InclusionMode
    {
      get
      {
        return inclusionMode;
      }
      set
      {
        inclusionMode = value;
      }
    }

    public string HorizontalLink
    {
      get
      {
        return horizontalLink;
      }
      set
      {
        horizontalLink = value;
      }
    }

    public bool ProportionalHorizontalLink
    {
      get
      {
        return proportionalHorizontalLink;
      }
      set
      {
        proportionalHorizontalLink = value;
      }
    }

    public string VerticalLink
    {
      get
      {
        return verticalLink;
      }
      set
      {
        verticalLink = value;
      }
    }

    public bool ProportionalVerticalLink
    {
      get
      {
        return proportionnalVerticalLink;
      }
      set
      {
        proportionnalVerticalLink = value;
      }
    }

    public short SubstringStart
    {
      get
      {
        return substringStart;
      }
      set
      {
        substringStart = value;
      }
    }

    public short SubstringLength
    {
      get
      {
        return substringLength;
      }
      set
      {
        substringLength = value;
      }
    }

    public string SplitSeparator
    {
      get
      {
        return splitSeparator;
      }
      set
      {
        splitSeparator = value;
      }
    }

    public short SplitIndex
    {
      get
      {
        return splitIndex;
      }
      set
      {
        splitIndex = value;
      }
    }

    public short CharacterCasing
    {
      get
      {
        return characterCasing;
      }
      set
      {
        characterCasing = value;
      }
    }

    public short Trim
    {
      get
      {
        return trim;
      }
      set
      {
        trim = value;
      }
    }

    public short ComparisonOperator
    {
      get
      {
        return comparisonOperator;
      }
      set
      {
        comparisonOperator = value;
      }
    }

    /// <summary>
    /// Read-only reference, so callers fill the list in place. CopyTo and ChargerDefinition clear
    /// and refill it rather than replacing it, so a reference held elsewhere stays in step.
    /// </summary>
    public List<string> ComparisonValues
    {
      get
      {
        return comparisonValues;
      }
    }

    public string ValueToAddAtBegining
    {
      get
      {
        return valueToAddAtBegining;
      }
      set
      {
        valueToAddAtBegining = value;
      }
    }

    public string ValueToAddAtEnd
    {
      get
      {
        return valueToAddAtEnd;
      }
      set
      {
        valueToAddAtEnd = value;
      }
    }

    /// <summary>
    /// Returns false for a mode outside the enum. System.Drawing's point test includes the left and
    /// top edges but excludes the right and bottom ones. Its rectangle test accepts a rectangle
    /// that ends exactly on the right or bottom edge.
    /// </summary>
    public bool IsIncluded(PrintedText item)
    {
      switch (inclusionMode)
      {
        case InclusionModes.Rectangle:
          {
            return boundingRectangle.Contains(item.BoundingRectangle);
          }
        case InclusionModes.TopLeftCorner:
          {
            return boundingRectangle.Contains(item.X, item.Y);
          }
        case InclusionModes.LeftSide:
          {
            return boundingRectangle.Contains(new Rectangle(item.X, item.Y, 0, item.Height));
          }
        case InclusionModes.TopRightCorner:
          {
            // For a selection at X 0 with width 100, a text at X 60 with width 40 gives the point
            // 100, which the exclusive right edge rejects. RightSide accepts the same text when
            // its height fits vertically.
            return boundingRectangle.Contains(item.X + item.Width, item.Y);
          }
        case InclusionModes.RightSide:
          {
            return boundingRectangle.Contains(new Rectangle(item.X + item.Width, item.Y, 0, item.Height));
          }
        default:
          {
            return false;
          }
      }

    }

    /// <summary>
    /// Builds the text of the selection on the page in two passes: it first groups the included
    /// texts into rows, then joins them. Texts are visited in the order of page.PrintedTexts, and
    /// an empty string comes back when nothing is included.
    /// </summary>
    public string Capture(Page page)
    {
      // on regroupe les champs sélectionnés sur une même ligne d'impression
      // sous la forme d'une liste de liste d'objets imprimés
      List<List<PrintedText>> rows = new List<List<PrintedText>>();
      int currentRow = -1, currentColumn = 0, rowBottom = 0;
      foreach (PrintedText printedText in page.PrintedTexts )
      {
        // The scan ends at the first text whose top is below the rectangle's bottom. Any text
        // listed after it in page.PrintedTexts is not examined, even if it lies inside the
        // rectangle.
        if (printedText.Y > boundingRectangle.Bottom)
        {
          break;
        }
        if (IsIncluded(printedText))
        {
          if (currentRow == -1)
          {
            rows.Add(new List<PrintedText>() { printedText });
            currentRow = 0;
            // The row's lower limit is set once, from its first text: its top plus one and a half
            // heights. A first text at Y 100 with height 20 gives 130. A later text at Y 105 with
            // height 20 ends at 125 and joins; one at Y 120 ends at 140 and starts a new row.
            rowBottom = printedText.Y + printedText.Height + (printedText.Height / 2);
          }
          else
          {
            // Texts can join only the current row. A text that does not fit opens a new row, and
            // earlier rows are never revisited.
            if (printedText.Y + printedText.Height <= rowBottom)
            {
              rows[currentRow].Add(printedText);
              currentColumn++;
              // Re-sorting after each addition keeps the row in ascending X, so the joining pass
              // can measure each gap from the previous text's right edge. List.Sort is not stable,
              // so texts with equal X may end up in either order.
              rows[currentRow].Sort(delegate(PrintedText x, PrintedText y)
              {
                if (x.X == y.X)
                {
                  return 0;
                }
                else
                {
                  if (x.X < y.X)
                  {
                    return -1;
                  }
                  else
                  {
                    return 1;
                  }
                }
              });
            }
            else
            {
              rows.Add(new List<PrintedText>() { printedText });
              currentRow++;
              currentColumn = 0;
              rowBottom = printedText.Y + printedText.Height + (printedText.Height / 2);
            }
          }
        }
      }

      // on reconstitue le texte capturé en tenant compte
      // des lignes, des colonnes, des liaisons
      // horizontales et verticales et de la proportion des espaces
      string capturedText = "";
      for (currentRow = 0; currentRow < rows.Count; currentRow++)
      {
        if (currentRow > 0)
        {
          int verticalInterspacing = 1;
          if (proportionnalVerticalLink)
          {
            // Rows are spaced by the vertical distance between their first (leftmost) texts,
            // divided by the current text's height with integer division. Y 100 and Y 150 with
            // height 20 give 2 links. A distance smaller than the height gives 0, and the rows are
            // run together.
            verticalInterspacing = (rows[currentRow][0].Y - rows[currentRow - 1][0].Y) / rows[currentRow][0].Height;
          }
          while (verticalInterspacing > 0)
          {
            capturedText += verticalLink;
            verticalInterspacing--;
          }
        }
        for (currentColumn = 0; currentColumn < rows[currentRow].Count; currentColumn++)
        {
          if (currentColumn > 0)
          {
            // An empty text gets no link before it. A text that overlaps the previous one gives a
            // gap of 0 or less, so it gets no link either.
            if ( rows[currentRow][currentColumn].Text.Length > 0 )
            {
              int horizontalInterspacing = 1;
              if (proportionalHorizontalLink && rows[currentRow][currentColumn].Width >= rows[currentRow][currentColumn].Text.Length && rows[currentRow][currentColumn].Text.Length > 0 )
              {
                // The gap is divided by the average character width: a 30-unit gap before a
                // 50-wide, 5-character text gives 3 links; a width under the length keeps a
                // single link.
                horizontalInterspacing = (rows[currentRow][currentColumn].X - (rows[currentRow][currentColumn - 1].X + rows[currentRow][currentColumn - 1].Width)) / (rows[currentRow][currentColumn].Width / rows[currentRow][currentColumn].Text.Length);
              }
              while (horizontalInterspacing > 0)
              {
                capturedText += horizontalLink;
                horizontalInterspacing--;
              }
            }
          }
          capturedText += rows[currentRow][currentColumn].Text;
        }
      }
      return capturedText;
    }

    /// <summary>
    /// Applies its steps in a fixed order: substring, split, casing, trim, then the leading and
    /// trailing values. The added values are therefore never cut, recased or trimmed.
    /// </summary>
    public string Transform(string capturedText)
    {
      // substring
      if (substringStart > 0)
      {
        if (substringStart > capturedText.Length)
        {
          capturedText = "";
        }
        else
        {
          // Positions are 1-based. On "ABCDEFG", start 3 and length 2 give "CD". Start 3 and
          // length 10 run past the end and give "CDEFG". Start 8 is past the end and gives an
          // empty string.
          if (substringLength == 0 || substringStart + substringLength - 1 > capturedText.Length)
          {
            capturedText = capturedText.Substring(substringStart - 1);
          }
          else
          {
            capturedText = capturedText.Substring(substringStart - 1, substringLength);
          }
        }
      }
      // split
      if (splitSeparator != "" & splitIndex != 0)
      {
        string[] segment = capturedText.Split(new string[] { splitSeparator }, StringSplitOptions.None);
        if (segment.Length >= splitIndex)
        {
          capturedText = segment[splitIndex - 1];
        }
        else
        {
          capturedText = "";
        }
      }
      // upcase, lowcase
      switch (characterCasing)
      {
        case 1: // upcase
          {
            capturedText = capturedText.ToUpper();
            break;
          }
        case 2: // lowcase
          {
            capturedText = capturedText.ToLower();
            break;
          }
      }
      // trim
      switch (trim)
      {
        case 1: // ltrim
          {
            capturedText = capturedText.TrimStart();
            break;
          }
        case 2: // rtrim
          {
            capturedText = capturedText.TrimEnd();
            break;
          }
        case 3: // trim
          {
            capturedText = capturedText.Trim();
            break;
          }
      }
      // preceding and concluding characters
      capturedText = ValueToAddAtBegining + capturedText + valueToAddAtEnd;
      // result
      return capturedText;
    }

    /// <summary>
    /// Operator 0 accepts any text, even with no values listed. The other operators return true as
    /// soon as one value matches, so an empty value list makes them fail.
    /// </summary>
    public bool Compare(string capturedText)
    {
      if (comparisonOperator == 0)
      {
        return true;
      }
      bool result = false;
      switch (comparisonOperator)
      {
        case 1: // equals
          {
            foreach (string valuesToCompare in comparisonValues)
            {
              if (capturedText == valuesToCompare)
              {
                result = true;
                break;
              }
            }
            break;
          }
        case 2: // starts with
          {
            foreach (string valuesToCompare in comparisonValues)
            {
              // StartsWith and EndsWith with a single string argument compare using the current
              // culture, whereas == and Contains compare ordinally.
              if (capturedText.StartsWith(valuesToCompare))
              {
                result = true;
                break;
              }
            }
            break;
          }
        case 3: // ends with
          {
            foreach (string valuesToCompare in comparisonValues)
            {
              if (capturedText.EndsWith(valuesToCompare))
              {
                result = true;
                break;
              }
            }
            break;
          }
        case 4: // includes substring
          {
            foreach (string valuesToCompare in comparisonValues)
            {
              if (capturedText.Contains(valuesToCompare))
              {
                result = true;
                break;
              }
            }
            break;
          }
      }
      return result;
    }

    /// <summary>
    /// Writes every setting into an existing row; adding the row to its table is left to the
    /// caller. The rectangle is stored as four int columns.
    /// </summary>
    public void SauverDefinition(DataRow destination)
    {
      destination[colonneX] = boundingRectangle.X;
      destination[colonneY] = boundingRectangle.Y;
      destination[colonneWidth] = boundingRectangle.Width;
      destination[colonneHeight] = boundingRectangle.Height;
      // Format "d" gives the enum's number as text, which is stored as a short.
      destination[colonneInclusionMode] = short.Parse(inclusionMode.ToString("d"));
      destination[colonneHorizontalLink] = horizontalLink;
      destination[colonneProportionalHorizontalLink] = proportionalHorizontalLink;
      destination[colonneVerticalLink] = verticalLink;
      destination[colonneProportionalVerticalLink] = proportionnalVerticalLink;
      destination[colonneSubstringStart] = substringStart;
      destination[colonneSubstringLength] = substringLength;
      destination[colonneSplitSeparator] = splitSeparator;
      destination[colonneSplitIndex] = splitIndex;
      destination[colonneCharacterCasing] = characterCasing;
      destination[colonneTrim] = trim;
      destination[colonneComparisonOperator] = comparisonOperator;
      string comparaisonValuesString = "";
      foreach (string comparisonValue in comparisonValues)
      {
        // Values are joined with a null character between them. ChargerDefinition splits on it and
        // drops empty entries, so an empty comparison value does not survive a save and load, and
        // a value containing a null character comes back split.
        comparaisonValuesString += (comparaisonValuesString == "" ? "" : "\0") + comparisonValue;
      }
      destination[colonneComparisonValues] = comparaisonValuesString;
      destination[colonneValueToAddAtBegining] = valueToAddAtBegining;
      destination[colonneValueToAddAtEnd] = valueToAddAtEnd;
    }

    public void ChargerDefinition(DataRow source)
    {
      // Each cast unboxes, so the columns must hold exactly the int, bool and short values that
      // SauverDefinition writes. Text columns go through ToString, which turns a DBNull into an
      // empty string.
      boundingRectangle.X = (int)source[colonneX];
      boundingRectangle.Y = (int)source[colonneY];
      boundingRectangle.Width = (int)source[colonneWidth];
      boundingRectangle.Height = (int)source[colonneHeight];
      inclusionMode = (SelectionPrintedTexts.InclusionModes)Enum.ToObject(typeof(SelectionPrintedTexts.InclusionModes), source[colonneInclusionMode]);
      horizontalLink = source[colonneHorizontalLink].ToString();
      proportionalHorizontalLink = (bool)source[colonneProportionalHorizontalLink];
      verticalLink = source[colonneVerticalLink].ToString();
      proportionnalVerticalLink = (bool)source[colonneProportionalVerticalLink];
      substringStart = (short)source[colonneSubstringStart];
      substringLength = (short)source[colonneSubstringLength];
      splitSeparator = source[colonneSplitSeparator].ToString();
      // A null split index leaves the current value, which is 0 on a new instance and so turns
      // splitting off.
      if (!source.IsNull(colonneSplitIndex))
      {
        splitIndex = (short)source[colonneSplitIndex];
      }
      characterCasing = (short)source[colonneCharacterCasing];
      trim = (short)source[colonneTrim];
      comparisonOperator = (short)source[colonneComparisonOperator];
      string comparaisonValuesString = source[colonneComparisonValues].ToString();
      comparisonValues.Clear();
      foreach (string comparisonValue in comparaisonValuesString.Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
      {
        comparisonValues.Add(comparisonValue);
      }
      valueToAddAtBegining = source[colonneValueToAddAtBegining].ToString();
      valueToAddAtEnd = source[colonneValueToAddAtEnd].ToString();
    }

    /// <summary>
    /// Overwrites every setting of an existing target. The target keeps its own comparison value
    /// list, refilled with the same strings.
    /// </summary>
    public void CopyTo(SelectionPrintedTexts targetSelection)
    {
      targetSelection.boundingRectangle = this.boundingRectangle;
      targetSelection.inclusionMode = this.inclusionMode;
      targetSelection.horizontalLink = this.horizontalLink;
      targetSelection.proportionalHorizontalLink = this.proportionalHorizontalLink;
      targetSelection.verticalLink = this.verticalLink;
      targetSelection.proportionnalVerticalLink = this.proportionnalVerticalLink;
      targetSelection.substringStart = this.substringStart;
      targetSelection.substringLength = this.substringLength;
      targetSelection.splitSeparator = this.splitSeparator;
      targetSelection.splitIndex = this.splitIndex;
      targetSelection.characterCasing = this.characterCasing;
      targetSelection.trim = this.trim;
      targetSelection.comparisonOperator = this.comparisonOperator;
      targetSelection.comparisonValues.Clear();
      foreach (string comparisonValueToClone in this.comparisonValues)
      {
        targetSelection.comparisonValues.Add(comparisonValueToClone);
      }
      targetSelection.valueToAddAtBegining = this.valueToAddAtBegining;
      targetSelection.valueToAddAtEnd = this.valueToAddAtEnd;
    }

    /// <summary>
    /// Returns a new instance with the same settings; the comparison values go into the clone's own
    /// list.
    /// </summary>
    public virtual object Clone()
    {
      SelectionPrintedTexts clone = new SelectionPrintedTexts();
      clone.boundingRectangle = new Rectangle(this.boundingRectangle.X, this.boundingRectangle.Y, this.boundingRectangle.Width, this.boundingRectangle.Height);
      clone.inclusionMode = this.inclusionMode;
      clone.horizontalLink = this.horizontalLink;
      clone.proportionalHorizontalLink = this.proportionalHorizontalLink;
      clone.verticalLink = this.verticalLink;
      clone.proportionnalVerticalLink = this.proportionnalVerticalLink;
      clone.substringStart = this.substringStart;
      clone.substringLength = this.substringLength;
      clone.splitSeparator = this.splitSeparator;
      clone.splitIndex = this.splitIndex;
      clone.characterCasing = this.characterCasing;
      clone.trim = this.trim;
      clone.comparisonOperator = this.comparisonOperator;
      clone.comparisonValues.AddRange(this.comparisonValues);
      clone.valueToAddAtBegining = this.valueToAddAtBegining;
      clone.valueToAddAtEnd = this.valueToAddAtEnd;
      return clone;
    }
  }
}
