/*
 * Describes one document placed in a fold: its id, an optional page range, an optional page list,
 * an option reference and stapling details. Page bounds of 0 stay out of the XML through the
 * Specified properties.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DocInFold
    {
        public DocInFold()
        {
        }

        [XmlAttribute]
        public string DocumentId { get; set; }


        [XmlAttribute]
        public int FirstPage { get; set; }

        public bool FirstPageSpecified => FirstPage != 0;


        [XmlAttribute]
        public int LastPage { get; set; }

        public bool LastPageSpecified => LastPage != 0;


        /// <summary>
        /// Written as a Pages wrapper holding one Page element per entry; a null list writes no
        /// wrapper.
        /// </summary>
        [XmlArray]
        [XmlArrayItem("Page")]
        public List<PageInDoc> Pages { get; set; }


        [XmlElement]
        public string DocumentOptionId { get; set; }


        [XmlElement]
        public StaplingDetails StaplingDetails { get; set; }

    }
}
