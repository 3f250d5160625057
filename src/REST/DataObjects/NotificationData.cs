using System;
using System.Collections;

namespace KnowSEnsor.REST.DataObjects
{
    /// <summary>
    /// A prompt of the server: the text to show, and the action to run on Yes (open_knowself,
    /// write_to_diary or record_project).
    /// </summary>
    public class NotificationData
    {
        public String message { get; set; }
        public String action { get; set; }

        /// <summary>
        /// From a decoded JSON object.
        /// </summary>
        public NotificationData(Hashtable json)
        {
            this.message = (String)json["message"];
            this.action = (String)json["action"];
        }
    }
}
