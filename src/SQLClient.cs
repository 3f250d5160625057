/*
 * Keeps sensor events in a local SQLite database and logs the rows it stores. The constructor
 * opens one connection and makes sure the table exists. That connection stays open for the
 * object's lifetime and is shared by every later query. Send takes an event object, turns its
 * Base64 data field back into text when it can, and inserts one row through a parameterized
 * command. ReadAllEntries walks the table newest first and logs each row.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SQLite;

namespace KnowSEnsor
{
    class SQLClient
    {
        private string baseDir;
        private string dataSource;
        string dataPlain;

        String tableName = "sensordata";

        SQLiteConnection connection = new SQLiteConnection();

        private Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);


        /// <summary>
        /// Opens the database at baseDir + "/KnowSensor.db", which SQLite creates when absent;
        /// failures to open or create the table propagate to the caller.
        /// </summary>
        public SQLClient(String baseDir)
        {
            this.baseDir = baseDir;
            this.dataSource = baseDir + "/KnowSensor.db";
            connection.ConnectionString = "Data Source=" + this.dataSource;
            connection.Open();

            SQLiteCommand cmd = new SQLiteCommand(connection);
            // IF NOT EXISTS leaves an existing table and its rows as they are, so a restart reuses
            // earlier data; an existing table with other columns is not altered.
            cmd.CommandText = "CREATE TABLE IF NOT EXISTS " + tableName + " ( id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT, userid VARCHAR(200), deviceid VARCHAR(200), sensorid VARCHAR(200), timestamp VARCHAR(200), type VARCHAR(200), application VARCHAR(200), data BLOB);";
            cmd.ExecuteNonQuery();

            logger.log("Opening SQLite Connection and creating table " + tableName);
        }

        public void ReadAllEntries()
        {
            using (SQLiteCommand cmd = new SQLiteCommand(connection))
            {
                cmd.CommandText = "SELECT * FROM " + tableName + "  ORDER BY id DESC";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // reader[0] and reader[1] are id and userid in the schema created by the
                        // constructor.
                        logger.log("Reading SQLite Entries" + reader[0].ToString() + ":" + reader[1].ToString());
                    }
                }
            }
        }

        public void Send(object data, String urlForEventId)
        {
            // Exact type match: any other type, including a subclass of EventData, is ignored
            // without a log entry.
            if (data.GetType().Equals(typeof(KnowSEnsor.REST.DataObjects.EventData)))
            {
                KnowSEnsor.REST.DataObjects.EventData eventDataReal = (KnowSEnsor.REST.DataObjects.EventData)data;

                SQLiteCommand cmd = new SQLiteCommand(connection);

                try
                {
                    var encoding = new UTF8Encoding();
                    var decoder = encoding.GetDecoder();
                    byte[] todecode_byte = Convert.FromBase64String(eventDataReal.data);
                    int charCount = decoder.GetCharCount(todecode_byte, 0, todecode_byte.Length);
                    var decodedChar = new char[charCount];
                    // The default UTF8Encoding replaces invalid byte sequences instead of
                    // throwing, so only input that is not valid Base64 reaches the catch; e.g.
                    // "aGk=" is stored as "hi".
                    decoder.GetChars(todecode_byte, 0, todecode_byte.Length, decodedChar, 0);
                    dataPlain = new string(decodedChar);
                }
                catch (Exception)
                {
                    logger.log("Field data could not be decoded, using encoded data");
                    dataPlain = eventDataReal.data.ToString();
                }

                cmd.CommandText = "INSERT INTO " + this.tableName + " (userid, deviceid, sensorid, timestamp, type, application, data) VALUES(@userid, @deviceid, @sensorid, @timestamp, @type, @application, @data)";
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add(new SQLiteParameter("@userid", eventDataReal.userid));
                cmd.Parameters.Add(new SQLiteParameter("@deviceid", eventDataReal.deviceid));
                cmd.Parameters.Add(new SQLiteParameter("@sensorid", eventDataReal.sensorid));
                // Stored as its ToString() text, so the format follows that type's default
                // formatting.
                cmd.Parameters.Add(new SQLiteParameter("@timestamp", eventDataReal.timestamp.ToString()));
                cmd.Parameters.Add(new SQLiteParameter("@type", eventDataReal.type));
                cmd.Parameters.Add(new SQLiteParameter("@application", eventDataReal.application));
                cmd.Parameters.Add(new SQLiteParameter("@data", this.dataPlain));
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                logger.log("Storing event " + urlForEventId);
            }
        }
    }
}
