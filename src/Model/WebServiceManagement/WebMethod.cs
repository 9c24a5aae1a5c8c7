/*
 * Read-only description of one web method, holding its HTTP verb, URL mapping and required
 * permission names, built by WebService from routing template XML.
 */
using System.Collections.Generic;

namespace NationalInstruments.WebConfiguration.Model.WebServiceManagement
{
    public class WebMethod
    {
        public WebMethod(string httpMethod, string urlMapping, HashSet<string> permissions)
        {
            HttpMethod = httpMethod;
            Mapping = urlMapping;
            Permissions = permissions;
        }

        public string HttpMethod { get; }

        public string Mapping { get; }

        public HashSet<string> Permissions { get; }
    }
}
