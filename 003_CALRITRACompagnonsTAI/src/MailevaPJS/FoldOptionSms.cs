/*
 * Holds the emission mode string for Sms folds, omitted from the XML when null.
 */
using System.Xml.Serialization;

namespace CALRITRA.Compagnons.TAI.MailevaPJS
{
    public class FoldOptionSms
    {
        public FoldOptionSms()
        {
        }

        [XmlElement]
        public string EmissionMode { get; set; }
    }
}
