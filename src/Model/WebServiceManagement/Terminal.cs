/*
 * Holds one name/value pair from a server reply, mapped from a Terminal element.
 */
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    [XmlRoot("Terminal")]
    public class Terminal
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
