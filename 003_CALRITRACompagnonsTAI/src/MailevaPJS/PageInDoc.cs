/*
 * Links a page number, written as an attribute, to the id of a page option.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class PageInDoc
    {
        [XmlAttribute]
        public int Number { get; set; }

        [XmlElement]
        public string PageOptionId { get; set; }

        public PageInDoc()
        {
        }
    }
}
