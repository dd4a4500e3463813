/*
 * Describes one document of the request: an Id attribute, an optional Shrink flag, its content and
 * merge fields. Size, PageCount and SheetCount are kept in memory only and never written to XML.
 * The constructor creates an empty Content so it can be filled directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    [XmlRoot("Document", Namespace = "http://www.maileva.fr/CommonSchema")]
    public class Document
    {
        public Document()
        {
            this.Content = new DocumentContent();
        }

        [XmlAttribute]
        public string Id { get; set; }


        [XmlElement]
        public int Shrink { get; set; }

        /// <summary>
        /// Shrink is written only when non-zero; 0 leaves the element out.
        /// </summary>
        public bool ShrinkSpecified => Shrink != 0;


        [XmlIgnore]
        public long Size { get; set; }

        public bool SizeSpecified => Size != 0;


        [XmlElement]
        public DocumentContent Content { get; set; }

        [XmlArray]
        public List<MergeField> MergeFields { get; set; }

        [XmlIgnore]
        public int PageCount { get; set; }

        [XmlIgnore]
        public int SheetCount { get; set; }
    }
}
