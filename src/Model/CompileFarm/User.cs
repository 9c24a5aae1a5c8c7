using System.Collections.Generic;
using System.Xml.Serialization;

namespace NationalInstruments.WebConfiguration.Model.CompileFarm
{
    /// <summary>
    /// Rows returned by ListUsers; the IDs here match Job.ClientUserId and Session.UserId.
    /// </summary>
    [XmlRoot("User")]
    public class User
    {
        /// <summary>
        /// The ID of the user.
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// The name of the user.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// A list of the session IDs opened by the user.
        /// </summary>
        [XmlArray("SessionIds")]
        [XmlArrayItem("SessionId")]
        public List<string> SessionIds { get; set; } = new List<string>();
    }
}
