/*
 * Builds the root element of a Maileva PJS campaign and converts it to and from XML. The
 * constructor sets fixed attribute defaults, declares four namespace prefixes and creates an empty
 * User and Requests list, so callers can add requests at once. ToXml serializes the whole object
 * graph into a rewound in-memory stream, and FromXml turns such bytes back into an object.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    [XmlRoot("Campaign",Namespace = "http://www.maileva.fr/MailevaPJSSchema")]
    public class Campaign
    {
        public Campaign()
        {
            // XmlSerializer calls this constructor before it reads attributes, so a parsed
            // document that lacks Version or Application keeps these defaults.
            Version = "1.0";
            Application = "TAI";
            // These prefixes are declared on the root element, so nested elements from the common,
            // PJS and specific schemas are written with com:, pjs: and spec: rather than repeated
            // xmlns declarations.
            Namespaces = new XmlSerializerNamespaces();
            Namespaces.Add("com", "http://www.maileva.fr/CommonSchema");
            Namespaces.Add("pjs", "http://www.maileva.fr/MailevaPJSSchema");
            Namespaces.Add("spec", "http://www.maileva.fr/MailevaSpecificSchema");
            Namespaces.Add("xsi", "http://www.w3.org/2001/XMLSchema-instance");


            // Non-null defaults let callers set user fields and append requests straight after
            // construction.
            this.User = new User();
            this.Requests = new List<Request>();
        }

        [XmlNamespaceDeclarations]
        public XmlSerializerNamespaces Namespaces { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string TrackId { get; set; }

        [XmlAttribute]
        public string Application { get; set; }

        [XmlAttribute]
        public string BreakdownCode { get; set; }

        [XmlElement]
        public User User { get; set; }

        [XmlArray]
        public List<Request> Requests { get; set; }


        public MemoryStream ToXml()
        {
            // The caller owns the returned stream and must dispose it.
            MemoryStream stream = new MemoryStream();

            XmlSerializer serializer = new XmlSerializer(typeof(Campaign));
            serializer.Serialize(stream, this);

            // Serialize leaves the position at the end; without this rewind a reader of the
            // returned stream would get no bytes.
            stream.Seek(0, System.IO.SeekOrigin.Begin);
            return stream;
        }

        public static Campaign FromXml(byte[] data)
        {
            // Malformed or non-matching XML makes Deserialize throw InvalidOperationException, and
            // a null array makes the MemoryStream constructor throw.
            using (MemoryStream ms = new MemoryStream(data))
            {
                var ser = new XmlSerializer(typeof(Campaign));
                // The 'as' cast yields null rather than throwing if the result is not a Campaign.
                return ser.Deserialize(ms) as Campaign;
            }
        }
    }
}
