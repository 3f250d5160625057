/*
 * Polls a REST server, built from the server and port fields, for the project list and the
 * activity being recorded, and lets callers start and stop recordings there. A timer started by
 * the constructor calls fetchProjectAndActivity on a thread-pool thread, first after two seconds
 * and then every ten. That method refreshes the projects table and currentActivity, then raises
 * ProjectsUpdatedEvent. StartRecording, CreateProjectAndStartrecording and
 * StopRecordingCurrentActivity post to the same endpoints, update currentActivity themselves and,
 * when updateData is true, run the same refresh. Every network method catches its own exceptions,
 * logs them and returns false.
 */
using System;
using System.IO;
using System.Net;
using System.Collections;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Procurios.Public;
using System.Windows;
using KnowSEnsor.REST.DataObjects;

namespace KnowSEnsor
{
    class ServerConfiguration
    {
        /// <summary>
        /// Raised after every refresh, on whichever thread ran it, with the projects table and
        /// currentActivity (null when nothing is recording); it fires even when both fetches
        /// failed, carrying the previous values.
        /// </summary>
        public event ProjectsUpdatedDelegate ProjectsUpdatedEvent;
        /// <summary>
        /// Maps project id to ProjectData; fetchProjects swaps in a whole new table rather than
        /// editing this one.
        /// </summary>
        private Hashtable projects;
        public Hashtable Projects
        {
            get { return projects; }
        }

        /// <summary>
        /// The server's current recording, or null; set by fetchRecordingActivity, StartRecording
        /// and a successful StopRecordingCurrentActivity.
        /// </summary>
        private ActitityData currentActivity;

        private static volatile ServerConfiguration instance;
        private static object syncRoot = new Object();
        private string server = "http://localhost";
        private string port = "8182";

        private Logger logger = new Logger(System.Reflection.MethodBase.GetCurrentMethod().ReflectedType.Name);

        /// <summary>
        /// Starts at 2000 ms so the first refresh comes soon after start-up; timer_Elapsed then
        /// raises it to 10000 ms, and AutoReset stays at its default so the timer keeps firing.
        /// </summary>
        public System.Timers.Timer timer = new System.Timers.Timer(2000);

        /// <summary>
        /// Double-checked lazy creation: the volatile field lets the unlocked first test see a
        /// fully built object, and the lock keeps concurrent first callers from each creating one.
        /// </summary>
        public static ServerConfiguration Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new ServerConfiguration();
                        }
                    }
                }

                return instance;
            }
        }

        public ServerConfiguration()
        {
            projects = new Hashtable();
            timer.Enabled = true;
            timer.Elapsed += timer_Elapsed;
            logger.log("Started Configuration Client");
        }

        public string BasUrl
        {
            get { return server + ":" + port + "/mirror/"; }
        }


        /// <summary>
        /// Assigning Interval while the timer is enabled restarts its countdown, so each next tick
        /// comes about ten seconds after this fetch returns.
        /// </summary>
        void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            fetchProjectAndActivity();
            timer.Interval = 10000;
        }

        /// <summary>
        /// Projects are fetched before the activity; both results are ignored, so listeners are
        /// notified even when nothing was updated.
        /// </summary>
        private void fetchProjectAndActivity()
        {
            fetchProjects();
            fetchRecordingActivity();
            if (ProjectsUpdatedEvent != null)
            {
                ProjectsUpdatedEvent(projects, currentActivity);
            }
        }

        /// <summary>
        /// Rebuilds the projects table from the server. Returns false and logs on any failure.
        /// </summary>
        private bool fetchProjects()
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(server + ":" + port + "/mirror/KCProjects");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "GET";

                // GetResponse throws WebException both for connection failures and for non-success
                // HTTP statuses, so only a success response reaches the parsing below.
                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (TextReader reader = new StreamReader(responseStream))
                {
                    // Filled into a new table that replaces the old one only when complete, so a
                    // malformed response or a failure part-way through keeps the known projects,
                    // and readers on other threads never see the table change under them.
                    Hashtable fetchedProjects = new Hashtable();
                    var responseText = reader.ReadToEnd();
                    // The response must decode to a JSON array; each element goes to ProjectData
                    // as a dynamic value, so its members are resolved at run time.
                    ArrayList arrayList = (ArrayList)JSON.JsonDecode(responseText);
                    foreach (dynamic jsonObject in arrayList)
                    {
                        ProjectData projectData = new ProjectData(jsonObject);
                        // Hashtable.Add throws on a duplicate id; that lands in the generic catch
                        // with the old table kept.
                        fetchedProjects.Add(projectData.id, projectData);
                    }
                    projects = fetchedProjects;
                    logger.log("Projects updated!");
                    return true;
                }
            }
            catch (WebException wex)
            {
                // A refused connection is the expected case when the server is not running, so it
                // gets a short message; other failures log the whole exception.
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    logger.log("KnowServer not available");
                }
                else
                {
                    logger.log(wex);
                }
                // For error statuses the exception carries the response, which is closed to
                // release the connection; ConnectFailure has none, hence the null check.
                wex.Response?.Close();
            }
            catch (Exception ex)
            {
                logger.log(ex);
            }
            return false;
        }

        private bool fetchRecordingActivity()
        {
            try
            {
                
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(server + ":" + port + "/mirror/KCActivities");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "GET";

                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (TextReader reader = new StreamReader(responseStream))
                {
                    var responseText = reader.ReadToEnd();
                    // Dynamic so that Count binds to whatever JsonDecode returns, object or array;
                    // an empty one of either clears currentActivity, while a null result throws at
                    // Count and leaves it unchanged.
                    dynamic dynamicObj = JSON.JsonDecode(responseText);
                    if (dynamicObj.Count > 0)
                    {
                        currentActivity = new ActitityData(dynamicObj);
                    }
                    else
                    {
                        currentActivity = null;
                    }
                    return true;
                }
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    logger.log("KnowServer not available");
                }
                else
                {
                    logger.log(wex);
                }
                wex.Response?.Close();
            }
            catch (Exception ex)
            {
                logger.log(ex);

            }
            return false;
        }


        /// <summary>
        /// Posts a new activity with empty id and color, the start time as current UTC in
        /// yyyy-MM-ddTHH:mm:ssZ (whole seconds), and the name and comment URI-escaped, e.g. "Team
        /// meeting" is sent as "Team%20meeting". A null name or comment throws in EscapeUriString
        /// and ends in the generic catch with false. The reply becomes currentActivity; with
        /// updateData, a successful refresh then replaces it with the server's view and raises
        /// ProjectsUpdatedEvent.
        /// </summary>
        public bool StartRecording(ProjectData project, string ActivityName, System.String comment, bool updateData = true)
        {

            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(server + ":" + port + "/mirror/KCActivities");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                ActitityData postActivityData = new ActitityData("", project.id, Uri.EscapeUriString(ActivityName), DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ"), "", System.Uri.EscapeUriString(comment));
                DataContractJsonSerializer ser = new DataContractJsonSerializer(postActivityData.GetType());
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    ser.WriteObject(requestStream, postActivityData);
                    requestStream.Flush();
                }

                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (TextReader reader = new StreamReader(responseStream))
                {
                    var responseText = reader.ReadToEnd();
                    Hashtable responseHashtable = (Hashtable)JSON.JsonDecode(responseText);
                    currentActivity = new ActitityData(responseHashtable, true);
                    if (updateData)
                    {
                        fetchProjectAndActivity();
                    }
                    return true;
                }
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    logger.log("KnowServer not available");
                }
                else
                {
                    logger.log(wex);
                }
                wex.Response?.Close();
            }
            catch (Exception ex)
            {
                logger.log(ex);
            }
            return false;
        }


        /// <summary>
        /// Exact, case-sensitive match against the last fetched table, so a project not yet fetched
        /// counts as unique; with no projects fetched any name is unique.
        /// </summary>
        public bool IsProjectNameUnique(System.String projectName)
        {
            if (this.GetProjectByName(projectName) != null)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Ordinal string comparison, so "#FF0000" and "#ff0000" count as different colours.
        /// </summary>
        public bool IsProjectColorUnique(System.String projectColor)
        {
            foreach (DictionaryEntry entry in projects)
            {
                ProjectData p = (ProjectData)entry.Value;
                if (projectColor.Equals(p.color))
                {
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Two requests in sequence: POST the project (empty id, URI-escaped name, colour as
        /// given), build ProjectData from the reply, then pass it to StartRecording and return that
        /// result. So false can also mean the project was created but recording did not start. The
        /// new project enters the projects table only with the next successful fetchProjects.
        /// </summary>
        public bool CreateProjectAndStartrecording(System.String projectName, System.String stringColor, System.String ActivityName, System.String comment, bool updateData = true)
        {
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(server + ":" + port + "/mirror/KCProjects");
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";

                System.String escapedName = Uri.EscapeUriString(projectName);
                ProjectData postProjectData = new ProjectData("", escapedName, stringColor);
                DataContractJsonSerializer serP = new DataContractJsonSerializer(postProjectData.GetType());
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    serP.WriteObject(requestStream, postProjectData);
                    requestStream.Flush();
                }

                HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (Stream responseStream = httpResponse.GetResponseStream())
                using (TextReader reader = new StreamReader(responseStream))
                {
                    var responseText = reader.ReadToEnd();
                    Hashtable responseHashtable = (Hashtable)JSON.JsonDecode(responseText);
                    ProjectData projectData = new ProjectData(responseHashtable, true);
                    return this.StartRecording(projectData, ActivityName, comment, updateData);
                }
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    logger.log("KnowServer not available");
                }
                else
                {
                    logger.log(wex);
                }
                wex.Response?.Close();
            }
            catch (Exception ex)
            {
                logger.log(ex);
            }
            return false;
        }

        public bool StopRecordingCurrentActivity(bool updateData = true)
        {
            // With nothing recording there is nothing to stop, and that counts as success.
            if (this.currentActivity != null)
            {
                try
                {
                    // The activity id goes in the URL path; the body repeats it with the end time
                    // added.
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(server + ":" + port + "/mirror/KCActivities/" + currentActivity.id);
                    httpWebRequest.ContentType = "application/json";
                    httpWebRequest.Method = "PUT";

                    // The activity's project field holds a name here and is swapped for the id
                    // before the PUT; after a failed stop or a start without refetch it already
                    // holds the id. If no fetched project has that name or id, localProjectData
                    // is null and the NullReferenceException goes to the generic catch.
                    ProjectData localProjectData = GetProjectByName(currentActivity.project) ?? (ProjectData)projects[currentActivity.project];
                    currentActivity.project = localProjectData.id;
                    currentActivity.end_date = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    // The request body carries the stored fields with the project replaced by its
                    // id, the end time just set, and activity and comment URI-escaped again.
                    ActitityData postActivityData = new ActitityData(currentActivity.id, localProjectData.id, Uri.EscapeUriString(currentActivity.activity), currentActivity.start_date, currentActivity.color, System.Uri.EscapeUriString(currentActivity.comment), currentActivity.end_date);
                    DataContractJsonSerializer ser = new DataContractJsonSerializer(postActivityData.GetType());
                    using (Stream requestStream = httpWebRequest.GetRequestStream())
                    {
                        ser.WriteObject(requestStream, postActivityData);
                        requestStream.Flush();
                    }

                    HttpWebResponse httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                    using (Stream responseStream = httpResponse.GetResponseStream())
                    using (TextReader reader = new StreamReader(responseStream))
                    {
                        var responseText = reader.ReadToEnd();
                        // Cleared only after a success response, so a failed stop leaves the
                        // activity set and a later call tries again.
                        this.currentActivity = null;
                        if (updateData) {
                            fetchProjectAndActivity();
                        }
                        // The reply body is only written to the console, never parsed.
                        Console.WriteLine(responseText);
                        return true;
                    }
                }
                catch (WebException wex)
                {
                    if (wex.Status == WebExceptionStatus.ConnectFailure)
                    {
                        logger.log("KnowServer not available");
                    }
                    else
                    {
                        logger.log(wex);
                    }
                    wex.Response?.Close();
                }
                catch (Exception ex)
                {
                    logger.log(ex);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Linear scan returning the first match in Hashtable order, or null. The foreach reads the
        /// projects field once, so a table swapped in by a concurrent fetch does not disturb a scan
        /// already running.
        /// </summary>
        private ProjectData GetProjectByName(System.String projectName)
        {
            foreach (DictionaryEntry entry in projects)
            {
                ProjectData p = (ProjectData)entry.Value;
                if (projectName.Equals(p.name))
                {
                    return p;
                }
            }
            return null;
        }

    }
}
