using System;
using System.Collections;
using System.Runtime.Serialization;

namespace KnowSEnsor.REST.DataObjects
{
    /// <summary>
    /// A project of the server. The lower-case property names are the JSON field names, and the
    /// project forms bind "id" and "name".
    /// </summary>
    [DataContract]
    public class ProjectData
    {
        [DataMember]
        public String id { get; set; }
        [DataMember]
        public String name { get; set; }
        [DataMember]
        public String color { get; set; }

        public ProjectData(String id, String name, String color)
        {
            this.id = id;
            this.name = name;
            this.color = color;
        }

        /// <summary>
        /// From a decoded JSON object.
        /// </summary>
        public ProjectData(Hashtable json) : this(json, false)
        {
        }

        /// <summary>
        /// With unescape, the name is URI-unescaped: the server answers a POST with the text that
        /// the client sent escaped.
        /// </summary>
        public ProjectData(Hashtable json, bool unescape)
            : this((String)json["id"], (String)json["name"], (String)json["color"])
        {
            if (unescape)
            {
                this.name = Uri.UnescapeDataString(this.name);
            }
        }
    }
}
