// Stands in for the product's web service, which cannot be had here: what the stand-in server holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PribeMex.Lib.Dto;

namespace PribeMex.Server;

/// <summary>
/// Everything the server knows: the seed (workspaces, projects, the one user, annotation category
/// names) and what clients have sent since it started. Lock it while reading it from another thread.
/// </summary>
public class Store
{
    public List<DatabaseDetailModel> Workspaces { get; set; } = new();
    public List<ProjectModel> Projects { get; set; } = new();
    public User User { get; set; } = new();
    public List<string> AnnotationCategoryNames { get; set; } = new();

    public HashSet<string> Tokens { get; } = new();
    public List<SourceFileModel> SourceFiles { get; } = new();
    public List<DataDrop> DataDrops { get; } = new();
    public List<Crawl> Crawls { get; } = new();

    public static Store Load(string seedFile) => JsonConvert.DeserializeObject<Store>(File.ReadAllText(seedFile));

    public Crawl Crawl(string key) => Crawls.FirstOrDefault(x => x.Key == key);
}

public class DataDrop
{
    public int Id { get; set; }
    public int DatabaseId { get; set; }
    public int ProjectId { get; set; }
    public string UserName { get; set; }
    public bool Cancelled { get; set; }
}

/// <summary>
/// One crawl: the items uploaded under its key, per endpoint type, and its extract log once sent.
/// </summary>
public class Crawl
{
    public string Key { get; set; }
    public int FileId { get; set; }
    public Dictionary<string, List<JObject>> Items { get; } = new(StringComparer.OrdinalIgnoreCase);
    public RvtExtractLogModel Log { get; set; }
}
