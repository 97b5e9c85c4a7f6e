// Stands in for the product's web service, which cannot be had here: the routes the REST client calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeMex.Lib.Dto;

namespace PribeMex.Server;

/// <summary>
/// Serves the stand-in routes on HttpListener from a <see cref="Store"/> filled from the seed file
/// and from what clients send. Sign-in gives the seeded user a token; every other route answers
/// 401 to a token it did not give out, 400 with a message to a request it refuses.
/// </summary>
public class StubServer
{
    private const string SignInPath = "api/tokens/authenticate";
    private readonly HttpListener _listener = new();
    private readonly List<(string Method, Regex Path, Func<Call, object> Handle)> _routes = new();

    public Store Store { get; }

    public StubServer(string prefix, string seedFile = null)
    {
        _listener.Prefixes.Add(prefix);
        Store = Store.Load(seedFile ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServerSeed.json"));

        Route("POST", SignInPath, SignIn);
        Route("GET", "api/tokens/{db}/init", c => Store.Workspaces.Any(x => x.Id == c["db"]));
        Route("GET", "api/HealthCheck/TokenCheck", c => true);
        Route("GET", "api/database/GetAllDatabaseDetails", c => Store.Workspaces);
        Route("GET", "api/database/{db}/projects/GetDatabaseDetails", c => Workspace(c["db"]));
        Route("GET", "api/database/{db}/projects", c => Store.Projects.Where(x => x.WorkspaceId == Workspace(c["db"]).Id));
        Route("GET", "api/database/{db}/projects/GetProjectBySourceFileId/{project}/{file}", c => ProjectOf(File(c["db"], c["project"], c["file"])));
        Route("GET", "api/database/{db}/global/GetAnnotationCategoryNames", c => Store.AnnotationCategoryNames);
        Route("GET", "api/database/{db}/projects/GetSourceFilesByProjectId/{project}", c => FilesIn(c["db"], c["project"]));
        Route("POST", "api/database/{db}/projects/GetSourceFilesByName", c => Store.SourceFiles.Where(x => Same(x.Name, c.Read<string>())));
        Route("POST", "api/database/{db}/projects/GetSourceFileByIdAndName/{project}", c => FilesIn(c["db"], c["project"]).FirstOrDefault(x => Same(x.Name, c.Read<string>())));
        Route("POST", "api/database/{db}/projects/IsFilenameTakenInWorkSpace", c => Store.SourceFiles.Any(x => x.DatabaseId == c["db"] && Same(x.Name, c.Read<string>())));
        Route("POST", "api/database/{db}/projects/IsFilenameAvailable/{project}", c => Unavailable(c["db"], c["project"], c.Read<string>()) ?? "");
        Route("POST", "api/database/{db}/projects/AreFilenamesAvailable/{project}", AreFilenamesAvailable);
        Route("POST", "api/database/{db}/projects/SaveSourceFiles/{project}", SaveSourceFiles);
        Route("GET", "api/database/{db}/project/{project}/file/{file}/Room/RoomDefining", c => File(c["db"], c["project"], c["file"]).IsRoomDefining);
        Route("GET", "api/database/{db}/project/{project}/file/{file}/Room/ProjectRoomElements", RoomElements);
        Route("POST", "api/database/{db}/project/{project}/DataDrop/Create", CreateDataDrop);
        Route("POST", "api/database/{db}/project/{project}/DataDrop/Cancel", CancelDataDrops);
        Route("POST", "api/database/{db}/project/{project}/file/{file}/crawl/{crawl}/{endpoint}", Upload);
    }

    public StubServer Start()
    {
        _listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
        return this;
    }

    public void Stop() => _listener.Close();

    private void Route(string method, string path, Func<Call, object> handle)
    {
        var pattern = "^" + Regex.Replace(path, @"\{(\w+)\}", "(?<$1>[^/]+)") + "$";
        _routes.Add((method, new Regex(pattern, RegexOptions.IgnoreCase), handle));
    }

    private void Listen()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = _listener.GetContext(); }
            catch (Exception) { return; } // the listener was stopped
            ThreadPool.QueueUserWorkItem(_ => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.Trim('/');
        var status = 200;
        string body;
        try
        {
            var route = _routes.FirstOrDefault(x => x.Method == request.HttpMethod && x.Path.IsMatch(path));
            if (route.Handle == null)
                throw new Refusal(404, $"No route for {request.HttpMethod} {path}");
            var token = request.Headers["Authorization"]?.Replace("Bearer ", "");
            var call = new Call(route.Path.Match(path), new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd(), request.QueryString);
            lock (Store)
            {
                if (!Same(path, SignInPath) && !Store.Tokens.Contains(token ?? ""))
                    throw new Refusal(401, "Unknown or missing token");
                var result = route.Handle(call);
                body = result is Raw raw ? raw.Text : JsonConvert.SerializeObject(result);
            }
        }
        catch (Exception e)
        {
            status = (e as Refusal)?.Status ?? 500;
            body = JsonConvert.SerializeObject(new { message = e.Message });
        }
        var bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private object SignIn(Call c)
    {
        var user = c.Read<User>();
        if (!Same(user?.Username, Store.User.Username) || user.Password != Store.User.Password)
            throw new Refusal(400, "The user name or password is incorrect.");
        var token = Guid.NewGuid().ToString("N");
        Store.Tokens.Add(token);
        return token;
    }

    /// <summary>
    /// Saves each file under the route's workspace and project: a known id, or else a known name in
    /// that project, is replaced, keeping its last sync; anything else is added with a new id.
    /// </summary>
    private object SaveSourceFiles(Call c)
    {
        var project = Project(c["db"], c["project"]);
        foreach (var file in c.Read<List<SourceFileModel>>())
        {
            var old = Store.SourceFiles.FirstOrDefault(x => x.Id == file.Id && file.Id != 0)
                ?? FilesIn(project.WorkspaceId, project.Id).FirstOrDefault(x => Same(x.Name, file.Name));
            file.Id = old?.Id ?? Store.SourceFiles.Select(x => x.Id).DefaultIfEmpty().Max() + 1;
            file.DatabaseId = project.WorkspaceId;
            file.ProjectId = project.Id;
            file.DateLastSynced ??= old?.DateLastSynced; // set by syncs, not by clients
            if (old != null)
                Store.SourceFiles.Remove(old);
            Store.SourceFiles.Add(file);
        }
        return new Raw("");
    }

    /// <summary>
    /// Empty when every name is free; else the reasons, one a line, as a JSON string.
    /// </summary>
    private object AreFilenamesAvailable(Call c)
    {
        var messages = c.Read<List<SourceFileModel>>().Select(x => Unavailable(c["db"], c["project"], x.Name)).Where(x => x != null).ToList();
        return new Raw(messages.Any() ? JsonConvert.SerializeObject(string.Join("\r\n", messages)) : "");
    }

    /// <summary>
    /// Why a name cannot be used in this project: another project of the workspace holds it. Null when it can.
    /// </summary>
    private string Unavailable(int db, int projectId, string name)
    {
        var taken = Store.SourceFiles.FirstOrDefault(x => x.DatabaseId == Project(db, projectId).WorkspaceId && x.ProjectId != projectId && Same(x.Name, name));
        return taken == null ? null : $"{name} is already registered in project {ProjectOf(taken).Name} of this workspace.";
    }

    /// <summary>
    /// The positions of the elements uploaded for this file in its latest data drop that is not
    /// cancelled, one page of pageCount at a time, pages counted from 1.
    /// </summary>
    private object RoomElements(Call c)
    {
        var file = File(c["db"], c["project"], c["file"]);
        var crawls = Store.Crawls.Where(x => x.FileId == file.Id && x.Log != null && x.Items.ContainsKey("elements")
            && Store.DataDrops.Any(d => d.Id == x.Log.DataDropId && !d.Cancelled)).ToList();
        var latest = crawls.Select(x => x.Log.DataDropId).DefaultIfEmpty().Max();
        var size = int.Parse(c.Query["pageCount"]);
        return crawls.Where(x => x.Log.DataDropId == latest).SelectMany(x => x.Items["elements"])
            .Select(x => x.ToObject<ElementPointModel>())
            .Skip((int.Parse(c.Query["page"]) - 1) * size).Take(size);
    }

    private object CreateDataDrop(Call c)
    {
        var project = Project(c["db"], c["project"]);
        var drop = new DataDrop { Id = Store.DataDrops.Count + 1, DatabaseId = project.WorkspaceId, ProjectId = project.Id, UserName = c.Read<string>() };
        Store.DataDrops.Add(drop);
        return drop.Id;
    }

    private object CancelDataDrops(Call c)
    {
        var ids = c.Read<List<int>>();
        var drops = Store.DataDrops.Where(x => x.DatabaseId == c["db"] && x.ProjectId == c["project"] && ids.Contains(x.Id)).ToList();
        if (drops.Count != ids.Distinct().Count())
            throw new Refusal(400, "Unknown data drop in this project");
        drops.ForEach(x => x.Cancelled = true);
        return true;
    }

    /// <summary>
    /// Keeps the items under their crawl and endpoint type; an item carrying a data drop is the
    /// crawl's extract log, which ties the crawl to its data drop. The file's upload-complete
    /// marker sets its DateLastSynced to the time it arrived.
    /// </summary>
    private object Upload(Call c)
    {
        var file = File(c["db"], c["project"], c["file"]);
        if (Same(c.Text("endpoint"), "uploadComplete"))
            file.DateLastSynced = DateTimeOffset.UtcNow;
        var crawl = Store.Crawl(c.Text("crawl"));
        if (crawl == null)
            Store.Crawls.Add(crawl = new Crawl { Key = c.Text("crawl"), FileId = file.Id });
        if (!crawl.Items.TryGetValue(c.Text("endpoint"), out var items))
            crawl.Items[c.Text("endpoint")] = items = new List<JObject>();
        foreach (var item in c.Read<List<JObject>>())
        {
            items.Add(item);
            if (item["DataDropId"] != null)
                crawl.Log = item.ToObject<RvtExtractLogModel>();
        }
        return true;
    }

    private DatabaseDetailModel Workspace(int db) =>
        Store.Workspaces.FirstOrDefault(x => x.Id == db) ?? throw new Refusal(400, $"No workspace {db}");

    private ProjectModel Project(int db, int project) =>
        Store.Projects.FirstOrDefault(x => x.Id == project && x.WorkspaceId == Workspace(db).Id) ?? throw new Refusal(400, $"No project {project} in workspace {db}");

    private ProjectModel ProjectOf(SourceFileModel file) => Project(file.DatabaseId, file.ProjectId);

    private IEnumerable<SourceFileModel> FilesIn(int db, int project) =>
        Store.SourceFiles.Where(x => x.DatabaseId == db && x.ProjectId == project);

    private SourceFileModel File(int db, int project, int id) =>
        FilesIn(db, project).FirstOrDefault(x => x.Id == id) ?? throw new Refusal(400, $"No source file {id} in project {project}");

    private static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    private class Call
    {
        private readonly Match _match;
        private readonly string _body;
        public System.Collections.Specialized.NameValueCollection Query { get; }

        public Call(Match match, string body, System.Collections.Specialized.NameValueCollection query)
        {
            _match = match;
            _body = body;
            Query = query;
        }

        public int this[string name] => int.Parse(_match.Groups[name].Value);
        public string Text(string name) => _match.Groups[name].Value;
        public T Read<T>() => JsonConvert.DeserializeObject<T>(_body);
    }

    private class Raw
    {
        public string Text { get; }
        public Raw(string text) => Text = text;
    }

    private class Refusal : Exception
    {
        public int Status { get; }
        public Refusal(int status, string message) : base(message) => Status = status;
    }
}
