using System;
using System.Data.SQLite;
using System.IO;
using System.Text;
using KnowSEnsor;
using KnowSEnsor.REST.DataObjects;
using KnowSEnsor.Settings;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KnowSensor.Tests
{
    public class SettingsAndStoreTests
    {
        [Fact]
        public void SavedSettingsLoadBackAndADamagedFileGivesTheDefaults()
        {
            ClientSettingsManager manager = ClientSettingsManager.Instance;
            ClientSettings saved = new ClientSettings();
            saved.NotificationTimeFrom = new TimeSpan(9, 15, 0);
            saved.NotificationTimeTo = new TimeSpan(17, 45, 0);
            saved.EnableNotifications = false;
            saved.EnableScreenshots = false;
            manager.Settings = saved;
            Assert.True(manager.Save());

            manager.Settings = new ClientSettings();
            manager.Load();
            Assert.Equal(new TimeSpan(9, 15, 0), manager.Settings.NotificationTimeFrom);
            Assert.Equal(new TimeSpan(17, 45, 0), manager.Settings.NotificationTimeTo);
            Assert.False(manager.Settings.EnableNotifications);
            Assert.False(manager.Settings.EnableScreenshots);

            File.WriteAllText("client_config.cfg", "<ClientSettings>damaged");
            manager.Load();
            Assert.Equal(new TimeSpan(8, 0, 0), manager.Settings.NotificationTimeFrom);
            Assert.Equal(new TimeSpan(16, 0, 0), manager.Settings.NotificationTimeTo);
            Assert.True(manager.Settings.EnableNotifications);
            Assert.True(manager.Settings.EnableScreenshots);
            File.Delete("client_config.cfg");
        }

        [Fact]
        public void SendStoresTheEventWithItsPayloadDecodedOrAsItCame()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            SQLClient client = new SQLClient(dir);
            string title = "Übersicht – Thesis.docx";
            EventData focus = new EventData("anna", "desk-1", "Focus Sensor", "2026-12-14T09:00:00Z", "focus", "WINWORD", Convert.ToBase64String(Encoding.UTF8.GetBytes(title)));
            client.Send(focus, focus.toLogString());
            EventData plain = new EventData("anna", "desk-1", "Focus Sensor", "2026-12-14T09:05:00Z", "focus_end", "WINWORD", "not base64!");
            client.Send(plain, plain.toLogString());

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(dir, "KnowSensor.db")))
            {
                connection.Open();
                SQLiteCommand cmd = new SQLiteCommand("SELECT userid, deviceid, sensorid, timestamp, type, application, CAST(data AS TEXT) AS data FROM sensordata ORDER BY id", connection);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new object[] { "anna", "desk-1", "Focus Sensor", "2026-12-14T09:00:00Z", "focus", "WINWORD", title }, Row(reader));
                    Assert.True(reader.Read());
                    Assert.Equal("focus_end", reader["type"]);
                    Assert.Equal("not base64!", reader["data"]);
                    Assert.False(reader.Read());
                }
            }
        }

        private static object[] Row(SQLiteDataReader reader)
        {
            object[] values = new object[reader.FieldCount];
            reader.GetValues(values);
            return values;
        }
    }
}
