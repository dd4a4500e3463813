/*
 * Describes one merge field for XML serialization: its page, font, position, orientation,
 * alignment and content. Each int or float member left at 0 is dropped from the output through its
 * paired Specified property, so 0 means "not given" and cannot itself be written.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class MergeField
    {
        [XmlElement]
        public int PageNumber { get; set; }
        /// <summary>
        /// XmlSerializer checks a property named after the member plus Specified; returning false
        /// here omits PageNumber, so page 0 never appears in the XML.
        /// </summary>
        public bool PageNumberSpecified { get { return PageNumber != 0; } }

        [XmlElement]
        public string FontName { get; set; }

        [XmlElement]
        public int FontSize { get; set; }
        public bool FontSizeSpecified { get { return FontSize != 0; } }

        [XmlElement]
        public string FontColor { get; set; }

        [XmlElement]
        public int FontBold { get; set; }
        public bool FontBoldSpecified { get { return FontBold != 0; } }

        [XmlElement]
        public int FontItalic { get; set; }
        public bool FontItalicSpecified { get { return FontItalic != 0; } }

        [XmlElement]
        public int FontUnderline { get; set; }
        public bool FontUnderlineSpecified { get { return FontUnderline != 0; } }
        
        /// <summary>
        /// PosUnit has no attribute but is public and read/write, so it is still written as an
        /// element; a null unit is omitted.
        /// </summary>
        public string PosUnit { get; set; }

        [XmlElement]
        public float PosX { get; set; }
        public bool PosXSpecified { get { return !(PosX == 0); } }

        [XmlElement]
        public float PosY { get; set; }
        public bool PosYSpecified { get { return !(PosY == 0); } }

        public MergeFieldContent Content { get; set; }

        [XmlElement]
        public int Orientation { get; set; }
        public bool OrientationSpecified { get { return Orientation != 0; } }

        [XmlElement]
        public string Halign { get; set; }

        public MergeField()
        {
            // Content starts as an empty object, so a new field still writes a Content element
            // even when no value is set.
            Content = new MergeFieldContent();
        }
    }
}
