/*
 * XML mapping for a server reply: each Terminal child element becomes one entry in Terminals, in
 * document order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    [XmlRoot("Response")]
    public class ResponseArgs
    {
        [XmlElement("Terminal")]
        public List<Terminal> Terminals { get; set; } = new List<Terminal>();
    }
}
