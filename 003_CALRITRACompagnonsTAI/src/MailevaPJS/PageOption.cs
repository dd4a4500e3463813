/*
 * Names a set of page options by an Id attribute and carries their paper parameters; PaperOption
 * is omitted while null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class PageOption
    {
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>
        /// Specific parameters for printed documents
        /// </summary>
        [XmlElement]
        public PageOptionPaper PaperOption { get; set; }

        public PageOption()
        {
        }
    }
}
