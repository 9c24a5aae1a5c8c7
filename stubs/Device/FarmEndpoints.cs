// Stands in for the compile farm server's web service (NIFarmWebService): jobs, workers, users, sessions and
// farm properties in memory. The workers stand for other machines, so no job ever compiles here.
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Device;

public static class FarmEndpoints
{
    // FarmResult values, sent as numeric text.
    private const string Success = "0";
    private const string InvalidJobId = "-123007";
    private const string InvalidSessionId = "-123009";
    private const string InvalidPropertyName = "-123041";
    private const string InvalidPropertyParameter = "-123042";
    private const string CannotConvertToPropertyValue = "-123043";
    private const string InvalidJobStateTransition = "-123053";

    // JobState and WorkerState values, as in the data file and on the wire.
    private const int Queued = 2, Running = 3, Finished = 4, Canceled = 5, AbortedError = 6;
    private const int ReadyToWork = 1;

    private class CapabilityRecord
    {
        public string CapabilityId { get; set; }
        public string VendorId { get; set; }
        public string ProductId { get; set; }
        public string CapabilityName { get; set; }
    }

    private class UserRecord
    {
        public string UserId { get; set; }
        public string UserName { get; set; }
    }

    private class SessionRecord
    {
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public string HostName { get; set; }
        public string IpAddress { get; set; }
    }

    private class WorkerRecord
    {
        public string WorkerId { get; set; }
        public string CapabilityId { get; set; }
        public string SessionId { get; set; }
        /// <summary>Plain text here; Base64 of its UTF-8 on the wire.</summary>
        public string Description { get; set; }
        public int WorkerState { get; set; }
        public string JobId { get; set; }
        public int InactiveTimeoutDelayInSecs { get; set; }
        public int DisabledTimeoutDelayInSecs { get; set; }
    }

    private class JobRecord
    {
        public string JobId { get; set; }
        public string ClientUserId { get; set; }
        public string ClientSessionId { get; set; }
        public string CapabilityId { get; set; }
        /// <summary>Plain text here; Base64 of its UTF-8 on the wire.</summary>
        public string Description { get; set; }
        public string WorkerId { get; set; }
        public string JobDataFileName { get; set; }
        public string JobResultsFileName { get; set; }
        public int JobState { get; set; }
        public string Status { get; set; }
        public string TimeJobCreated { get; set; }
        public string TimeJobQueued { get; set; }
        public string TimeJobRunning { get; set; }
        public string TimeJobCompleted { get; set; }
    }

    private class PropertyRecord
    {
        public string Name { get; set; }
        public string Params { get; set; }
        public string Value { get; set; }
    }

    /// <summary>The farm's state. Jobs keep the queue order: queued jobs are listed front of the queue first.</summary>
    private class FarmData
    {
        public List<CapabilityRecord> Capabilities { get; set; }
        public List<UserRecord> Users { get; set; }
        public List<SessionRecord> Sessions { get; set; }
        public List<WorkerRecord> Workers { get; set; }
        public List<JobRecord> Jobs { get; set; }
        public List<PropertyRecord> Properties { get; set; }
    }

    private static readonly FarmData Farm = Program.LoadData<FarmData>("farm.json");

    /// <summary>Every endpoint but OpenSession, called with the request's form and its open session.</summary>
    private static readonly Dictionary<string, Func<IFormCollection, SessionRecord, IResult>> Endpoints = new()
    {
        ["CloseSession"] = (form, session) =>
        {
            Farm.Sessions.Remove(session);
            return Response(Success);
        },
        ["ListJobs"] = (form, session) => Response(Success, null, new XElement("Jobs", Farm.Jobs.Select(JobElement))),
        ["ListWorkers"] = (form, session) => Response(Success, null, new XElement("Workers", Farm.Workers.Select(WorkerElement))),
        ["ListUsers"] = (form, session) => Response(Success, null, new XElement("Users", Farm.Users.Select(UserElement))),
        ["ListSessions"] = (form, session) => Response(Success, null, new XElement("Sessions", Farm.Sessions.Select(SessionElement))),
        ["ListCapabilities"] = (form, session) => Response(Success, null, new XElement("Capabilities", Farm.Capabilities.Select(CapabilityElement))),
        ["ReadProperty"] = (form, session) => WithProperty(form, property => Response(Success, null, Element("PropertyValue", property.Value))),
        ["WriteProperty"] = (form, session) => WithProperty(form, property =>
        {
            string value = form["PropertyValue"];
            // The new value must be of the property's type: a boolean or an integer.
            if (!(bool.TryParse(property.Value, out _) ? bool.TryParse(value, out _) : int.TryParse(value, CultureInfo.InvariantCulture, out _)))
            {
                return Response(CannotConvertToPropertyValue, $"'{value}' is not a valid value for {property.Name}.");
            }
            property.Value = value;
            return Response(Success, null, Element("PropertyValue", property.Value));
        }),
        ["CancelJob"] = (form, session) => WithJob(form, job =>
        {
            if (job.JobState != Queued && job.JobState != Running)
            {
                return null;
            }
            ReleaseWorker(job);
            job.JobState = Canceled;
            job.Status = "Canceled.";
            job.TimeJobCompleted = Now();
            return job;
        }),
        ["ReSubmitJob"] = (form, session) => WithJob(form, job =>
        {
            if (job.JobState != Running)
            {
                return null;
            }
            ReleaseWorker(job);
            job.JobState = Queued;
            job.Status = null;
            job.TimeJobQueued = Now();
            job.TimeJobRunning = null;
            // Back in the queue behind every other pending job.
            Farm.Jobs.Remove(job);
            Farm.Jobs.Add(job);
            return job;
        }),
        ["DeleteJob"] = (form, session) => WithJob(form, job =>
        {
            if (job.JobState != Finished && job.JobState != Canceled && job.JobState != AbortedError)
            {
                return null;
            }
            Farm.Jobs.Remove(job);
            return job;
        }),
        ["MoveJobToFrontOfQueue"] = (form, session) => WithJob(form, job => MoveInQueue(job, (index, count) => 0)),
        ["MoveJobToBackOfQueue"] = (form, session) => WithJob(form, job => MoveInQueue(job, (index, count) => count - 1)),
        ["MoveJobUpQueue"] = (form, session) => WithJob(form, job => MoveInQueue(job, (index, count) => Math.Max(index - 1, 0))),
        ["MoveJobDownQueue"] = (form, session) => WithJob(form, job => MoveInQueue(job, (index, count) => Math.Min(index + 1, count - 1))),
    };

    /// <summary>
    /// POST /NIFarmWebService/{endpoint} on the page port, with the form fields CompileFarmClientService sends.
    /// Every endpoint but OpenSession needs an open SessionId. Setting Device:FarmAvailable (default true) set
    /// to false makes the farm absent: every endpoint answers 404.
    /// </summary>
    public static void Map(WebApplication app)
    {
        var pagePort = app.Configuration.GetValue("Device:PagePort", 5080);
        app.MapPost("/NIFarmWebService/{endpoint}", async (HttpContext context, string endpoint) =>
        {
            if (!app.Configuration.GetValue("Device:FarmAvailable", true) || (endpoint != "OpenSession" && !Endpoints.ContainsKey(endpoint)))
            {
                return Results.NotFound();
            }
            var form = await context.Request.ReadFormAsync();
            lock (Farm)
            {
                if (endpoint == "OpenSession")
                {
                    return OpenSession(form, context.Connection.RemoteIpAddress);
                }
                var session = Farm.Sessions.Find(s => s.SessionId == (string)form["SessionId"]);
                return session == null
                    ? Response(InvalidSessionId, "The session is not open.")
                    : Endpoints[endpoint](form, session);
            }
        }).RequireHost($"*:{pagePort}");
    }

    /// <summary>Opens a session for the named user, adding the user when the farm does not know it yet.</summary>
    private static IResult OpenSession(IFormCollection form, IPAddress address)
    {
        string userName = form["UserName"];
        var user = string.IsNullOrEmpty(userName) ? null : Farm.Users.Find(u => u.UserName == userName);
        if (user == null && !string.IsNullOrEmpty(userName))
        {
            user = new UserRecord { UserId = NewId(), UserName = userName };
            Farm.Users.Add(user);
        }
        var ipAddress = address?.ToString();
        var session = new SessionRecord { SessionId = NewId(), UserId = user?.UserId, HostName = ipAddress, IpAddress = ipAddress };
        Farm.Sessions.Add(session);
        return Response(Success, null, Element("SessionId", session.SessionId), Element("UserId", session.UserId));
    }

    private static IResult WithProperty(IFormCollection form, Func<PropertyRecord, IResult> answer)
    {
        string name = form["PropertyName"];
        var properties = Farm.Properties.Where(p => p.Name == name).ToList();
        if (properties.Count == 0)
        {
            return Response(InvalidPropertyName, $"There is no property {name}.");
        }
        var property = properties.Find(p => p.Params == form["PropertyParams"].ToString());
        return property == null
            ? Response(InvalidPropertyParameter, $"'{form["PropertyParams"]}' are not valid parameters for {name}.")
            : answer(property);
    }

    /// <summary>Applies the change to the job; the change gives back null when the job's state does not allow it.</summary>
    private static IResult WithJob(IFormCollection form, Func<JobRecord, JobRecord> change)
    {
        string jobId = form["JobId"];
        var job = Farm.Jobs.Find(j => j.JobId == jobId);
        if (job == null)
        {
            return Response(InvalidJobId, $"There is no job {jobId}.", Element("JobId", jobId));
        }
        var state = job.JobState;
        return change(job) == null
            ? Response(InvalidJobStateTransition, $"Job {jobId} is {StateName(state)}, which does not allow this request.", Element("JobId", jobId))
            : Response(Success, null, Element("JobId", jobId));
    }

    /// <summary>Moves a queued job to the queue position given by its current position and the queue length.</summary>
    private static JobRecord MoveInQueue(JobRecord job, Func<int, int, int> newIndex)
    {
        if (job.JobState != Queued)
        {
            return null;
        }
        var queue = Farm.Jobs.Where(j => j.JobState == Queued).ToList();
        var index = queue.IndexOf(job);
        queue.RemoveAt(index);
        queue.Insert(newIndex(index, queue.Count + 1), job);
        // The queued jobs take back their slots in the job list, in the new order.
        var next = 0;
        for (var i = 0; i < Farm.Jobs.Count; i++)
        {
            if (Farm.Jobs[i].JobState == Queued)
            {
                Farm.Jobs[i] = queue[next++];
            }
        }
        return job;
    }

    /// <summary>The worker running the job stops and is ready for other work.</summary>
    private static void ReleaseWorker(JobRecord job)
    {
        foreach (var worker in Farm.Workers.Where(w => w.JobId == job.JobId))
        {
            worker.JobId = null;
            worker.WorkerState = ReadyToWork;
        }
        job.WorkerId = null;
    }

    private static string StateName(int jobState) => jobState switch
    {
        Queued => "queued",
        Running => "running",
        Finished => "finished",
        Canceled => "canceled",
        AbortedError => "aborted",
        _ => "not submitted",
    };

    private static string NewId() => Guid.NewGuid().ToString("N");

    private static string Now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

    private static XElement JobElement(JobRecord job) => new("Job",
        Element("JobId", job.JobId),
        Element("ClientUserId", job.ClientUserId),
        Element("ClientSessionId", job.ClientSessionId),
        Element("CapabilityId", job.CapabilityId),
        Element("Description", Base64(job.Description)),
        Element("WorkerId", job.WorkerId),
        Element("JobDataFileName", job.JobDataFileName),
        Element("JobResultsFileName", job.JobResultsFileName),
        Element("JobState", job.JobState.ToString(CultureInfo.InvariantCulture)),
        Element("Status", job.Status),
        Element("TimeJobCreated", job.TimeJobCreated),
        Element("TimeJobQueued", job.TimeJobQueued),
        Element("TimeJobRunning", job.TimeJobRunning),
        Element("TimeJobCompleted", job.TimeJobCompleted));

    private static XElement WorkerElement(WorkerRecord worker) => new("Worker",
        Element("WorkerId", worker.WorkerId),
        Element("CapabilityId", worker.CapabilityId),
        Element("SessionId", worker.SessionId),
        Element("Description", Base64(worker.Description)),
        Element("WorkerState", worker.WorkerState.ToString(CultureInfo.InvariantCulture)),
        Element("JobId", worker.JobId),
        Element("InactiveTimeoutDelayInSecs", worker.InactiveTimeoutDelayInSecs.ToString(CultureInfo.InvariantCulture)),
        Element("DisabledTimeoutDelayInSecs", worker.DisabledTimeoutDelayInSecs.ToString(CultureInfo.InvariantCulture)));

    private static XElement UserElement(UserRecord user) => new("User",
        Element("UserId", user.UserId),
        Element("UserName", user.UserName),
        new XElement("SessionIds", Farm.Sessions.Where(s => s.UserId == user.UserId).Select(s => new XElement("SessionId", s.SessionId))));

    private static XElement SessionElement(SessionRecord session) => new("Session",
        Element("SessionId", session.SessionId),
        Element("UserId", session.UserId),
        Element("HostName", session.HostName),
        Element("IpAddress", session.IpAddress),
        new XElement("JobIds", Farm.Jobs.Where(j => j.ClientSessionId == session.SessionId).Select(j => new XElement("JobId", j.JobId))),
        new XElement("WorkerIds", Farm.Workers.Where(w => w.SessionId == session.SessionId).Select(w => new XElement("WorkerId", w.WorkerId))));

    private static XElement CapabilityElement(CapabilityRecord capability) => new("Capability",
        Element("CapabilityId", capability.CapabilityId),
        Element("VendorId", capability.VendorId),
        Element("ProductId", capability.ProductId),
        Element("CapabilityName", capability.CapabilityName),
        new XElement("WorkerIds", Farm.Workers.Where(w => w.CapabilityId == capability.CapabilityId).Select(w => new XElement("WorkerId", w.WorkerId))),
        new XElement("JobQueue", Farm.Jobs.Where(j => j.CapabilityId == capability.CapabilityId && j.JobState == Queued).Select(j => new XElement("JobId", j.JobId))));

    /// <summary>An element for the value, or nothing when there is no value.</summary>
    private static XElement Element(string name, string value) => value == null ? null : new XElement(name, value);

    private static string Base64(string text) => text == null ? null : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

    /// <summary>The &lt;Response&gt; the client deserializes into ResponseArgs: the Result, a Reason on failure, then the answer.</summary>
    private static IResult Response(string result, string reason = null, params XElement[] content) =>
        Results.Content(new XElement("Response", new XElement("Result", result), Element("Reason", reason), content).ToString(), "application/xml");
}
