/*
 * Wraps the document list, written as a Documents element with one child per entry; the
 * constructor starts it empty.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class DocumentData
    {
        public DocumentData()
        {
            this.Documents = new List<Document>();
        }


        [XmlArray]
        public List<Document> Documents { get; set; }

    }
}
