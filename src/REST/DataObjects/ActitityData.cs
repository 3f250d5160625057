using System;
using System.Collections;
using System.Runtime.Serialization;

namespace KnowSEnsor.REST.DataObjects
{
    /// <summary>
    /// An activity recorded for a project. The server's answer names the project in "project";
    /// the client posts the project's id there. Dates are UTC text "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    [DataContract]
    public class ActitityData
    {
        [DataMember]
        public String id { get; set; }
        [DataMember]
        public String project { get; set; }
        [DataMember]
        public String activity { get; set; }
        [DataMember]
        public String start_date { get; set; }
        [DataMember]
        public String end_date { get; set; }
        [DataMember]
        public String color { get; set; }
        [DataMember]
        public String comment { get; set; }

        public ActitityData(String id, String project, String activity, String start_date, String color, String comment)
            : this(id, project, activity, start_date, color, comment, null)
        {
        }

        public ActitityData(String id, String project, String activity, String start_date, String color, String comment, String end_date)
        {
            this.id = id;
            this.project = project;
            this.activity = activity;
            this.start_date = start_date;
            this.end_date = end_date;
            this.color = color;
            this.comment = comment;
        }

        /// <summary>
        /// From a decoded JSON object.
        /// </summary>
        public ActitityData(Hashtable json) : this(json, false)
        {
        }

        /// <summary>
        /// With unescape, activity and comment are URI-unescaped: the server answers a POST with
        /// the text that the client sent escaped.
        /// </summary>
        public ActitityData(Hashtable json, bool unescape)
            : this((String)json["id"], (String)json["project"], (String)json["activity"], (String)json["start_date"], (String)json["color"], (String)json["comment"], (String)json["end_date"])
        {
            if (unescape)
            {
                this.activity = Uri.UnescapeDataString(this.activity);
                this.comment = Uri.UnescapeDataString(this.comment);
            }
        }
    }
}
