/*
 * XML mapping for one routing template, holding its HTTP verb, its template string and a set of
 * permission names.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    [XmlRoot("RoutingTemplate")]
    public class RoutingTemplate
    {
        [XmlElement("HTTPMethod")]
        public string HTTPMethod { get; set; } = string.Empty;

        [XmlElement("TemplateString")]
        public string UrlMapping { get; set; } = string.Empty;

        /// <summary>
        /// Duplicate Permission elements collapse into a single entry because they are stored in a
        /// set.
        /// </summary>
        [XmlArray("Permissions"), XmlArrayItem("Permission")]
        public HashSet<string> Permissions { get; set; } = new HashSet<string>();
    }
}
