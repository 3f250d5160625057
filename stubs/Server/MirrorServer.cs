// Stand-in for the local server that the client talks to (a Java program, not part of this
// project): it serves the client's REST calls under /mirror/ from memory, and a plain HTML page
// for every other address.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;

namespace KnowServerStub
{
    [DataContract]
    public class Project
    {
        [DataMember] public string id;
        [DataMember] public string name;
        [DataMember] public string color;
    }

    [DataContract]
    public class Activity
    {
        [DataMember] public string id;
        [DataMember] public string project;
        [DataMember] public string activity;
        [DataMember] public string start_date;
        [DataMember] public string end_date;
        [DataMember] public string color;
        [DataMember] public string comment;
    }

    [DataContract]
    public class Notification
    {
        [DataMember] public string message;
        [DataMember] public string action;
    }

    /// <summary>
    /// Serves one request at a time on a thread of its own, between Start and Stop. Text that the
    /// client posts URI-escaped is stored unescaped.
    /// </summary>
    public class MirrorServer
    {
        private readonly HttpListener listener = new HttpListener();
        private Thread thread;
        private int lastId;
        private readonly List<Project> projects = new List<Project>();
        private readonly List<Activity> activities = new List<Activity>();
        private readonly List<Notification> queued = new List<Notification>();

        public MirrorServer(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public void Start()
        {
            listener.Start();
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8182/";
            new MirrorServer(prefix).Start();
            Console.WriteLine("Serving " + prefix + "mirror/ ; Ctrl+C ends.");
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                HttpListenerResponse response = context.Response;
                response.KeepAlive = false;
                try
                {
                    Handle(context.Request, response);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    response.StatusCode = ex is SerializationException ? 400 : 500;
                }
                response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            string path = request.Url.AbsolutePath;
            if (!path.StartsWith("/mirror/"))
            {
                byte[] page = Encoding.UTF8.GetBytes("<html><head><title>KnowSelf</title></head><body><h1>KnowSelf</h1><p>" + WebUtility.HtmlEncode(path) + "</p></body></html>");
                response.ContentType = "text/html; charset=utf-8";
                response.OutputStream.Write(page, 0, page.Length);
                return;
            }
            string resource = path.Substring("/mirror/".Length);
            string method = request.HttpMethod;

            if (resource == "KCProjects" && method == "GET")
            {
                Write(response, projects);
            }
            else if (resource == "KCProjects" && method == "POST")
            {
                Project posted = Read<Project>(request);
                posted.id = NextId();
                projects.Add(new Project { id = posted.id, name = Unescape(posted.name), color = posted.color });
                Write(response, posted);
            }
            else if (resource == "KCActivities" && method == "GET")
            {
                Activity open = Recording();
                if (open == null)
                {
                    Write(response, new Activity[0]);
                    return;
                }
                Project project = projects.FirstOrDefault(p => p.id == open.project);
                Write(response, new Activity
                {
                    id = open.id, project = project == null ? open.project : project.name, activity = open.activity,
                    start_date = open.start_date, end_date = open.end_date, color = open.color, comment = open.comment
                });
            }
            else if (resource == "KCActivities" && method == "POST")
            {
                Activity posted = Read<Activity>(request);
                posted.id = NextId();
                activities.Add(new Activity
                {
                    id = posted.id, project = posted.project, activity = Unescape(posted.activity),
                    start_date = posted.start_date, end_date = posted.end_date, color = posted.color, comment = Unescape(posted.comment)
                });
                Write(response, posted);
            }
            else if (resource.StartsWith("KCActivities/") && method == "PUT")
            {
                Activity put = Read<Activity>(request);
                Activity stored = activities.FirstOrDefault(a => a.id == resource.Substring("KCActivities/".Length));
                if (stored == null)
                {
                    response.StatusCode = 404;
                    return;
                }
                stored.project = put.project;
                stored.activity = Unescape(put.activity);
                stored.start_date = put.start_date;
                stored.end_date = put.end_date ?? DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                stored.color = put.color;
                stored.comment = Unescape(put.comment);
                Write(response, stored);
            }
            else if (resource == "KCNotifications" && method == "GET")
            {
                // Each queued prompt is handed out once.
                Write(response, queued.ToArray());
                queued.Clear();
            }
            else if (resource == "KCNotificationTrigger" && method == "GET")
            {
                if (Recording() == null && !queued.Any(n => n.action == "record_project"))
                {
                    queued.Add(new Notification { message = "You are not recording any project. Would you like to record one?", action = "record_project" });
                }
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// The activity that records now: the last one posted that has no end date.
        /// </summary>
        private Activity Recording()
        {
            return activities.LastOrDefault(a => a.end_date == null);
        }

        private string NextId()
        {
            lastId++;
            return lastId.ToString();
        }

        private static string Unescape(string text)
        {
            return text == null ? null : Uri.UnescapeDataString(text);
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(request.InputStream);
        }

        private static void Write(HttpListenerResponse response, object value)
        {
            response.ContentType = "application/json; charset=utf-8";
            new DataContractJsonSerializer(value.GetType()).WriteObject(response.OutputStream, value);
        }
    }
}
