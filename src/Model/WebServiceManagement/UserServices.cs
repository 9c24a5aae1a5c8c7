/*
 * XML mapping for a list of web service names, with one WSName element per name, kept in document
 * order.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    [XmlRoot("UserServices")]
    public class UserServices
    {
        [XmlElement("WSName")]
        public List<string> WebServiceNames { get; set; } = new List<string>();
    }
}
