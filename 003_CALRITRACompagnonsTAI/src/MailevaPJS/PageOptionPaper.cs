/*
 * Holds the two ids a page option applies on paper, a background and an inserted page; each is
 * omitted while null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class PageOptionPaper
    {
        /// <summary>
        /// Background unit/digital document.
        /// </summary>
        [XmlElement]
        public string BackgroundId { get; set; }

        [XmlElement]
        public string InsertPageId { get; set; }

        public PageOptionPaper()
        {
        }
    }
}
