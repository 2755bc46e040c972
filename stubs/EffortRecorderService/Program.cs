// Stand-in for the EffortRecorder web service that WorkScheduler's EffortRecorderOnline talks to
// (a service hosted in SharePoint). It listens on 127.0.0.1 only, at the port given on the
// command line, keeps attendances, task hours and the closed booking date in memory, and answers
// reads from them and from the projects, tasks, cost types and accounts of its seed file.
//   dotnet EffortRecorderService.dll <port> [seed.json]
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

// Each request is served in turn on one thread. A GET is answered only when its path ends in
// /SitePages/Home.aspx. Any other method has its body read as JSON and is sent, by the last
// segment of its path, to one of four operations, whose JSON or empty text goes back with status
// 200. An unknown name gives 404, and a thrown exception gives 500 with no body. All state lives
// in one EffortRecorderService and is lost when the process stops.
if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: EffortRecorderService <port> [seed.json]");
    return 2;
}
var seedFile = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "seed.json");
var service = new EffortRecorderService(JsonNode.Parse(File.ReadAllText(seedFile))!.AsObject());

using var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"Listening on http://127.0.0.1:{port}/");
while (listener.IsListening)
{
    var context = listener.GetContext();
    try
    {
        string body;
        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            body = reader.ReadToEnd();
        var (status, reply) = service.Handle(context.Request.HttpMethod, context.Request.Url!.AbsolutePath, body);
        var bytes = Encoding.UTF8.GetBytes(reply);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(bytes);
    }
    catch (Exception exc)
    {
        Console.Error.WriteLine(exc);
        context.Response.StatusCode = 500;
    }
    context.Response.Close();
}
return 0;

/// <summary>
/// The service's state and its answers. Durations are minutes; ids go out as "{UPPER}".
/// </summary>
class EffortRecorderService
{
    record Attendance(Guid Id, DateTime Date, TimeSpan? Enter, TimeSpan? Exit, string Comment);
    record TaskHour(Guid Id, DateTime Date, Guid TaskId, Guid CostTypeId, long Duration, string Comment);
    record TaskInfo(Guid Id, Guid ProjectId, string ProjectName, string Name, Guid ChildId, long RemainingEffort);

    private readonly JsonObject seed_;
    private readonly Dictionary<Guid, TaskInfo> tasks_ = new();
    private readonly List<Attendance> attendances_ = new();
    private readonly List<TaskHour> taskHours_ = new();
    private DateTime closedUntil_ = DateTime.MinValue;

    public EffortRecorderService(JsonObject seed)
    {
        seed_ = seed;
        foreach (var project in seed["projects"]!.AsArray())
            foreach (var task in project!["tasks"]!.AsArray())
            {
                var child = (string)task!["ChildGUID"]!;
                tasks_[Guid.Parse((string)task["GUID"]!)] = new TaskInfo(Guid.Parse((string)task["GUID"]!), Guid.Parse((string)project["GUID"]!),
                    (string)project["Name"]!, (string)task["Name"]!, child.Length == 0 ? Guid.Empty : Guid.Parse(child), (long)task["remainingEffort"]!);
            }
    }

    private static string Id(Guid id) => id.ToString("B").ToUpperInvariant();

    private static DateTime Date(JsonNode? text) => DateTime.ParseExact((string)text!, "yyyy-MM-dd", CultureInfo.InvariantCulture);

    private static TimeSpan? Time(JsonNode? iso) => iso is null ? null : DateTime.Parse((string)iso!, CultureInfo.InvariantCulture).TimeOfDay;

    private bool Closed(DateTime date) => date <= closedUntil_;

    private long Remaining(TaskInfo task) => task.RemainingEffort - taskHours_.Where(x => x.TaskId == task.Id).Sum(x => x.Duration);

    public (int Status, string Body) Handle(string method, string path, string body)
    {
        if (method == "GET")
            return path.EndsWith("/SitePages/Home.aspx", StringComparison.OrdinalIgnoreCase) ? (200, "<html></html>") : (404, "");
        var request = body.Length == 0 ? new JsonObject() : JsonNode.Parse(body)!.AsObject();
        var name = path[(path.LastIndexOf('/') + 1)..];
        return name switch
        {
            "GetEffortRecorderItemsJS" => (200, Read(request).ToJsonString()),
            "PutAttendance" => (200, PutAttendance(request).ToJsonString()),
            "PutTaskHour" => (200, PutTaskHour(request).ToJsonString()),
            "PutResourceBooking" => (200, Close(request)),
            _ => (404, ""),
        };
    }

    private JsonObject Read(JsonObject request)
    {
        var property = request["effortRecorderProperty"]!;
        var flags = request["updateFlagProperty"]!;
        var reply = new JsonObject();
        if ((bool)flags["GetAttendances"]!)
        {
            var date = Date(property["strStart"]);
            reply["GetAttendancesResult"] = new JsonArray(attendances_.Where(x => x.Date == date).Select(x => (JsonNode)new JsonObject
            {
                ["AttendanceID"] = Id(x.Id),
                ["CanEdit"] = !Closed(x.Date),
                ["lDuration"] = x.Enter.HasValue && x.Exit.HasValue ? (long)(x.Exit.Value - x.Enter.Value).TotalMinutes : 0,
                ["tiEnter"] = x.Enter.HasValue ? (x.Date + x.Enter.Value).ToString("s") : null,
                ["tiExit"] = x.Exit.HasValue ? (x.Date + x.Exit.Value).ToString("s") : null,
                ["Comment"] = x.Comment,
            }).ToArray());
        }
        if ((bool)flags["GetTaskHours"]!)
        {
            var date = Date(property["strStart"]);
            reply["GetTaskHoursResult"] = new JsonArray(taskHours_.Where(x => x.Date == date).Select(x =>
            {
                var task = tasks_[x.TaskId];
                return (JsonNode)new JsonObject
                {
                    ["TaskHourID"] = Id(x.Id), ["CanEdit"] = !Closed(x.Date), ["Comment"] = x.Comment, ["lDuration"] = x.Duration,
                    ["Project"] = task.ProjectName, ["ProjectID"] = Id(task.ProjectId), ["Task"] = task.Name, ["TaskID"] = Id(task.Id),
                    ["CostTypeID"] = Id(x.CostTypeId), ["lRemainingEffort"] = Remaining(task),
                };
            }).ToArray());
        }
        if ((bool)flags["GetProjectsOnly"]!)
            reply["GetProjectsOnlyResult"] = new JsonArray(seed_["projects"]!.AsArray().Select(x => (JsonNode)new JsonObject { ["GUID"] = (string)x!["GUID"]!, ["Name"] = (string)x["Name"]! }).ToArray());
        if ((bool)flags["GetTasks"]!)
        {
            var project = Guid.Parse((string)property["strProjectID"]!);
            reply["GetTasksResult"] = new JsonArray(tasks_.Values.Where(x => x.ProjectId == project).Select(x => (JsonNode)new JsonObject
            {
                ["GUID"] = x.Id.ToString(), ["ChildGUID"] = x.ChildId == Guid.Empty ? "" : x.ChildId.ToString(), ["Name"] = x.Name,
            }).ToArray());
        }
        if ((bool)flags["GetCostTypes"]!)
            reply["GetCostTypesResult"] = seed_["costTypes"]!.DeepClone();
        if ((bool)flags["GetUserInfoRest"]!)
        {
            var info = new JsonObject();
            var accounts = seed_["accounts"]!.AsObject();
            for (int i = 1; i <= 3; i++)
            {
                var account = (string?)property[$"strAccount{i}"];
                if (string.IsNullOrEmpty(account) || !accounts.ContainsKey(account)) continue;
                info[$"Account{i}Name"] = account;
                info[$"Account{i}Formatted"] = (string)accounts[account]!;
            }
            reply["GetUserInfoRestResult"] = info;
        }
        return reply;
    }

    /// <summary>
    /// No id: a new attendance (without times: a whole day away). An id with times: a change; an
    /// id without times: a deletion.
    /// </summary>
    private JsonObject PutAttendance(JsonObject request)
    {
        var date = Date(request["strDate"]);
        if (Closed(date))
            return new JsonObject { ["AttendanceID"] = "error", ["Comment"] = $"The bookings up to {closedUntil_:yyyy-MM-dd} are closed." };
        var text = (string?)request["strAttendanceID"];
        var enter = Time(request["strEnterTime"]);
        var exit = Time(request["strExitTime"]);
        var comment = (string?)request["strComment"] ?? "";
        if (string.IsNullOrEmpty(text))
        {
            var created = new Attendance(Guid.NewGuid(), date, enter, exit, comment);
            attendances_.Add(created);
            return new JsonObject { ["AttendanceID"] = Id(created.Id), ["Comment"] = comment };
        }
        var id = Guid.Parse(text);
        var index = attendances_.FindIndex(x => x.Id == id);
        if (index < 0)
            return new JsonObject { ["AttendanceID"] = "error", ["Comment"] = $"Attendance {text} not found." };
        if (enter is null || exit is null)
            attendances_.RemoveAt(index);
        else
            attendances_[index] = attendances_[index] with { Enter = enter, Exit = exit, Comment = comment };
        return new JsonObject { ["AttendanceID"] = Id(id), ["Comment"] = comment };
    }

    /// <summary>
    /// No id: new hours on a task. An id: the new total of those hours; without hours: a deletion.
    /// </summary>
    private JsonObject PutTaskHour(JsonObject request)
    {
        var date = Date(request["strDate"]);
        if (Closed(date))
            return new JsonObject { ["TaskHourID"] = "error", ["Comment"] = $"The bookings up to {closedUntil_:yyyy-MM-dd} are closed." };
        var text = (string?)request["strTaskHourID"];
        var duration = (long?)request["lDuration"];
        var comment = (string?)request["strComment"] ?? "";
        TaskInfo task;
        if (string.IsNullOrEmpty(text))
        {
            if (!Guid.TryParse((string?)request["strTaskID"], out var taskId) || !tasks_.TryGetValue(taskId, out task!))
                return new JsonObject { ["TaskHourID"] = "error", ["Comment"] = $"Task {(string?)request["strTaskID"]} not found." };
            Guid.TryParse((string?)request["strCostTypeID"], out var costType);
            var created = new TaskHour(Guid.NewGuid(), date, taskId, costType, duration ?? 0, comment);
            taskHours_.Add(created);
            return Reply(created.Id, task, comment);
        }
        var id = Guid.Parse(text);
        var index = taskHours_.FindIndex(x => x.Id == id);
        if (index < 0)
            return new JsonObject { ["TaskHourID"] = "error", ["Comment"] = $"Task hour {text} not found." };
        task = tasks_[taskHours_[index].TaskId];
        if (duration is null or 0)
            taskHours_.RemoveAt(index);
        else
            taskHours_[index] = taskHours_[index] with { Duration = duration.Value, Comment = comment };
        return Reply(id, task, comment);
    }

    private JsonObject Reply(Guid id, TaskInfo task, string comment) => new()
    {
        ["TaskHourID"] = Id(id), ["Comment"] = comment, ["lRemainingEffort"] = Remaining(task), ["ProjectID"] = Id(task.ProjectId), ["TaskID"] = Id(task.Id),
    };

    /// <summary>
    /// Closes the bookings up to the date; the reply is empty when it worked.
    /// </summary>
    private string Close(JsonObject request)
    {
        var date = Date(request["strBookingDate"]);
        if (date > closedUntil_)
            closedUntil_ = date;
        return "";
    }
}
