using System;
using System.Collections;
using System.Linq;
using System.Net;
using KnowSEnsor;
using KnowSEnsor.Notification.Trigger;
using KnowSEnsor.REST.DataObjects;
using KnowSEnsor.Settings;
using KnowServerStub;
using Procurios.Public;
using Xunit;

namespace KnowSensor.Tests
{
    /// <summary>
    /// The client's server calls, against the stand-in server on the address that the client uses.
    /// </summary>
    public class ServerTests : IDisposable
    {
        private readonly MirrorServer server = new MirrorServer("http://localhost:8182/");
        private readonly ServerConfiguration conf = new ServerConfiguration();
        private Hashtable projects;
        private ActitityData recording;

        public ServerTests()
        {
            conf.timer.Stop();
            conf.ProjectsUpdatedEvent += (updatedProjects, recordingActivity) =>
            {
                projects = updatedProjects;
                recording = recordingActivity;
            };
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        private ProjectData Project(string name)
        {
            return projects.Values.Cast<ProjectData>().Single(p => p.name == name);
        }

        [Fact]
        public void CreatingAProjectStartsRecordingIt()
        {
            Assert.True(conf.IsProjectNameUnique("Thesis Writing"));
            Assert.True(conf.CreateProjectAndStartrecording("Thesis Writing", "#0E0EFF", "Reading papers", "week 1"));

            Assert.Equal("#0E0EFF", Project("Thesis Writing").color);
            Assert.Equal("Thesis Writing", recording.project);
            Assert.Equal("Reading papers", recording.activity);
            Assert.Equal("week 1", recording.comment);
            Assert.Null(recording.end_date);
            Assert.False(conf.IsProjectNameUnique("Thesis Writing"));
            Assert.False(conf.IsProjectColorUnique("#0E0EFF"));
            Assert.True(conf.IsProjectColorUnique("#FF0000"));
        }

        [Fact]
        public void RecordingAnotherProjectAndStoppingLeavesNothingRecording()
        {
            // As the new-project and start-recording dialogs do: stop what records, then start.
            Assert.True(conf.CreateProjectAndStartrecording("Thesis Writing", "#0E0EFF", "Reading papers", ""));
            Assert.True(conf.StopRecordingCurrentActivity(false));
            // A second stop before any refetch finds nothing recording, as after a refused name.
            Assert.True(conf.StopRecordingCurrentActivity(false));
            Assert.True(conf.CreateProjectAndStartrecording("Teaching", "#FF0000", "Grading", ""));
            Assert.Equal("Teaching", recording.project);

            Assert.True(conf.StopRecordingCurrentActivity(false));
            Assert.True(conf.StartRecording(Project("Thesis Writing"), "Writing", "chapter 2"));
            Assert.Equal("Thesis Writing", recording.project);
            Assert.Equal("Writing", recording.activity);

            Assert.True(conf.StopRecordingCurrentActivity());
            Assert.Null(recording);
            Assert.Equal(2, projects.Count);

            // The tray and the dialogs read Projects while the timer refetches it on another thread.
            foreach (DictionaryEntry entry in conf.Projects)
            {
                Assert.True(conf.StartRecording((ProjectData)entry.Value, "Reviewing", ""));
            }
        }

        [Fact]
        public void TextWithSpacesAndNonAsciiLettersComesBackAsTyped()
        {
            Assert.True(conf.CreateProjectAndStartrecording("Größe & Maß", "#00FF00", "Lesen über Kräfte", "50% fertig, naïve Ansätze"));

            Assert.Equal("Größe & Maß", Project("Größe & Maß").name);
            Assert.Equal("Größe & Maß", recording.project);
            Assert.Equal("Lesen über Kräfte", recording.activity);
            Assert.Equal("50% fertig, naïve Ansätze", recording.comment);
        }

        [Fact]
        public void WithTheServerDownTheCallsReturnFalse()
        {
            Assert.True(conf.CreateProjectAndStartrecording("Thesis Writing", "#0E0EFF", "Reading papers", ""));
            ProjectData thesis = Project("Thesis Writing");
            server.Stop();

            Assert.False(conf.StopRecordingCurrentActivity());
            Assert.False(conf.StartRecording(thesis, "Writing", ""));
            Assert.False(conf.CreateProjectAndStartrecording("Teaching", "#FF0000", "Grading", ""));
        }

        [Fact]
        public void TheTriggerQueuesTheRecordPromptOnlyWhileNotificationsAreOn()
        {
            ServerConfiguration.Instance.timer.Stop();
            ClientSettings settings = new ClientSettings();
            settings.NotificationTimeFrom = TimeSpan.Zero;
            settings.NotificationTimeTo = new TimeSpan(23, 59, 59);
            ClientSettingsManager.Instance.Settings = settings;
            NotificationTrigger trigger = new NotificationTrigger();

            settings.EnableNotifications = false;
            Assert.False(trigger.TriggerNotifications());
            Assert.Empty(Prompts());

            settings.EnableNotifications = true;
            Assert.True(trigger.TriggerNotifications());
            Assert.True(trigger.TriggerNotifications());
            NotificationData prompt = Assert.Single(Prompts());
            Assert.Equal("record_project", prompt.action);
            Assert.Empty(Prompts());
        }

        private static NotificationData[] Prompts()
        {
            using (WebClient client = new WebClient())
            {
                ArrayList decoded = (ArrayList)JSON.JsonDecode(client.DownloadString(ServerConfiguration.Instance.BasUrl + "KCNotifications"));
                return decoded.Cast<Hashtable>().Select(entry => new NotificationData(entry)).ToArray();
            }
        }
    }
}
