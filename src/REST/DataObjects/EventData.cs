using System;

namespace KnowSEnsor.REST.DataObjects
{
    /// <summary>
    /// One sensor event, as SQLClient stores it. data is Base64 of the UTF-8 payload; timestamp is
    /// UTC text "yyyy-MM-ddTHH:mm:ssZ".
    /// </summary>
    public class EventData : IData
    {
        public String userid { get; set; }
        public String deviceid { get; set; }
        public String sensorid { get; set; }
        public String timestamp { get; set; }
        public String type { get; set; }
        public String application { get; set; }
        public String data { get; set; }

        public EventData(String userid, String deviceid, String sensorid, String timestamp, String type, String application, String data)
        {
            this.userid = userid;
            this.deviceid = deviceid;
            this.sensorid = sensorid;
            this.timestamp = timestamp;
            this.type = type;
            this.application = application;
            this.data = data;
        }

        public String toLogString()
        {
            return timestamp + " " + sensorid + " " + type + " " + application;
        }
    }
}
