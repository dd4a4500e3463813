/*
 * Pairs an option Id attribute with a PaperOption element; a null PaperOption is left out of the
 * XML.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DocumentOption
    {
        public DocumentOption()
        {
        }

        [XmlAttribute]
        public string Id { get; set; }


        [XmlElement]
        public DocumentOptionPaper PaperOption { get; set; }
    }
}
