/*
 * Client for the project-data REST API, with every request carrying the bearer token given at
 * construction. Most reads go through ProcessResult, which blocks on the HTTP task, turns failures
 * into HttpRequestException and deserializes the JSON body into the requested type. String
 * arguments are posted as JSON-serialized bodies rather than placed in the URL. Large transfers
 * are split: GetProjectRoomElements requests pages until a short one arrives, and UploadItems
 * posts data in chunks with retry, progress reports and a cancellation check between chunks.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Prisalix.Services.Rest;
using Newtonsoft.Json;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;

namespace PribeMex.Common.RestClient;

public class ItemsAsync : Http2ClientConnector, IItemsAsync
{
    /// <summary>
    /// Items per posted chunk in UploadItems and per requested page in GetProjectRoomElements,
    /// whose loop treats a full page as a sign that more may follow.
    /// </summary>
    private const int UploadChunkSize = 1000000;
    private const int DownloadChunkSize = 1000000;

    public ItemsAsync(string siteUrl, string token) : base(siteUrl)
    {
        // Set once on the client's default headers, so every call from this instance sends the
        // same token.
        Client.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue("Bearer", token);
    }

    public bool IsRoomDefining(int databaseId, int projectId, int fileId)
    {
        return ProcessResult<bool>(Client.GetAsync($"api/database/{databaseId}/project/{projectId}/file/{fileId}/Room/RoomDefining"));
    }

    public List<ElementPointModel> GetProjectRoomElements(int databaseId, int projectId, int fileId)
    {
        var result = new List<ElementPointModel>();
        // Pages are 1-based; page++ sends the current number and advances it for the next pass.
        var page = 1;

        List<ElementPointModel> chunk;
        do
        {
            chunk =
                ProcessResult<List<ElementPointModel>>(Client.GetAsync($"api/database/{databaseId}/project/{projectId}/file/{fileId}/Room/ProjectRoomElements?page={page++}&pageCount={DownloadChunkSize}"));
            result.AddRange(chunk);
        }
        while(chunk.Count >=DownloadChunkSize);
        return result;
    }

    public List<ProjectModel> GetProjects(int databaseId)
    {
        return ProcessResult<List<ProjectModel>>(Client.GetAsync($"api/database/{databaseId}/projects"));
    }

    public int CreateDataDrop(int databaseId, int projectId, string userName)
    {
        var userNameContents = new StringContent(JsonConvert.SerializeObject(userName), Encoding.UTF8, "application/json");
        return ProcessResult<int>(Client.PostAsync($"api/database/{databaseId}/project/{projectId}/DataDrop/Create", userNameContents));
    }

    public bool CancelDataDrop(int databaseId, int projectId, List<int> dataDropIds)
    {
        var dataDropIdsContents = new StringContent(JsonConvert.SerializeObject(dataDropIds), Encoding.UTF8, "application/json");
        // Returns only whether the server accepted the request; the response body is not read.
        return Client.PostAsync($"api/database/{databaseId}/project/{projectId}/DataDrop/Cancel", dataDropIdsContents).Result.IsSuccessStatusCode;
    }

    public ProjectModel GetProjectDetails(int databaseId, int projectId, int sourceFileId)
    {
        return ProcessResult<ProjectModel>(Client.GetAsync($"api/database/{databaseId}/projects/GetProjectBySourceFileId/{projectId}/{sourceFileId}"));
    }

    public DatabaseDetailModel GetDatabaseDetails(int databaseId)
    {
        return ProcessResult<DatabaseDetailModel>(Client.GetAsync($"api/database/{databaseId}/projects/GetDatabaseDetails"));
    }

    public List<DatabaseDetailModel> GetAllDatabaseDetails()
    {
        return ProcessResult<List<DatabaseDetailModel>>(Client.GetAsync($"api/database/GetAllDatabaseDetails"));
    }

    public bool TokenCheck()
    {
        return ProcessResult<bool>(Client.GetAsync("api/HealthCheck/TokenCheck"));
    }

    public List<SourceFileModel> GetSourceFilesByProjectId(int databaseId, int projectId)
    {
        return ProcessResult<List<SourceFileModel>>(Client.GetAsync($"api/database/{databaseId}/projects/GetSourceFilesByProjectId/{projectId}"));
    }

    public List<SourceFileModel> GetSourceFilesByName(string fileName)
    {
        var json = JsonConvert.SerializeObject(fileName);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        // No databaseId parameter is taken, so the path carries 0 in the database slot.
        return ProcessResult<List<SourceFileModel>>(Client.PostAsync("api/database/0/projects/GetSourceFilesByName", data));
    }

    public SourceFileModel GetSourceFileByIdAndName(int databaseId, int projectId, string name)
    {
        var json = JsonConvert.SerializeObject(name);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        return ProcessResult<SourceFileModel>(Client.PostAsync($"api/database/{databaseId}/projects/GetSourceFileByIdAndName/{projectId}", data));
    }

    public bool IsFilenameTakenInWorkSpace(int databaseId, string filename)
    {
        var json = JsonConvert.SerializeObject(filename);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        return ProcessResult<bool>(Client.PostAsync($"api/database/{databaseId}/projects/IsFilenameTakenInWorkSpace", data));
    }

    public string IsFilenameAvailable(int databaseId, int projectId, string filename)
    {
        var json = JsonConvert.SerializeObject(filename);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        return ProcessResult<string>(Client.PostAsync($"api/database/{databaseId}/projects/IsFilenameAvailable/{projectId}", data));
    }

    public string AreFilenamesAvailable(int databaseId, int projectId, List<SourceFileModel> sourceFiles)
    {
        var json = JsonConvert.SerializeObject(sourceFiles);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        var response = Client.PostAsync($"api/database/{databaseId}/projects/AreFilenamesAvailable/{projectId}", data).Result;
        response.EnsureSuccessStatusCode();
        // Unlike IsFilenameAvailable, the body comes back as raw text without JSON
        // deserialization, and a 400 fails through EnsureSuccessStatusCode without the server's
        // message.
        return response.Content.ReadAsStringAsync().Result;
    }

    public void SaveSourceFiles(int databaseId, int projectId, List<SourceFileModel> sourceFiles)
    {
        var json = JsonConvert.SerializeObject(sourceFiles);
        var data = new StringContent(json, Encoding.UTF8, "application/json");
        var response = Client.PostAsync($"api/database/{databaseId}/projects/SaveSourceFiles/{projectId}", data).Result;
        response.EnsureSuccessStatusCode();
    }

    public void UploadItems<T>(int databaseId, int projectId, int fileId, string crawlId, Action<int> uploadProgress, List<T> data, string endpointType, CancellationTokenSource source)
    {
        var chunker = new ChunkItem<T>();
        // Null properties are left out of each chunk's JSON.
        var serializerSettings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };
        
        var chunks = chunker.Chunk(data, UploadChunkSize);
        try
        {
            var url = $"/api/database/{databaseId}/project/{projectId}/file/{fileId}/crawl/{crawlId}/{endpointType}";
            foreach (var chunk in chunks)
            {
                // Cancellation is checked only between chunks: a chunk already being sent
                // completes, then the method returns without an exception, leaving earlier chunks
                // on the server.
                if (source.IsCancellationRequested) { return; }
                RetryApiAction(() => PushChunk(chunk, serializerSettings, url));
                // Reports the item count of the chunk just sent, not a running total.
                uploadProgress.Invoke(chunk.Count);
            }
        }
        catch (Exception e)
        {
            // Any failure disposes the shared client, so this instance can send no further
            // requests; the error is written to the console and EventErrorLogger, then rethrown.
            Client.Dispose();
            Console.WriteLine(e);
            EventErrorLogger.LogError(e);
            throw;
        }
    }

    private HttpResponseMessage PushChunk<T>(List<T> chunk, JsonSerializerSettings serializerSettings, string url)
    {
        var chunkJson = JsonConvert.SerializeObject(chunk, serializerSettings);
        var data = new StringContent(chunkJson, Encoding.UTF8, "application/json");
        var response = Client.PostAsync(url, data).Result;
        // Throwing on a non-success status lets RetryApiAction see the failed push.
        response.EnsureSuccessStatusCode();
        return response;
    }

    private T ProcessResult<T>(Task<HttpResponseMessage> responseTask)
    {
        var response = responseTask.Result;
        // A 400 becomes an HttpRequestException whose message is the response body, so the
        // server's explanation reaches the caller.
        if (!response.IsSuccessStatusCode && response.StatusCode == HttpStatusCode.BadRequest)
        {
            var resultMessage = $"Error Processing {response.ReasonPhrase}";
            try
            {
                resultMessage = response.Content.ReadAsStringAsync().Result;
            }
            finally
            {
                // The finally always throws; if reading the body failed, the message stays at the
                // reason-phrase text and the read exception is replaced.
                throw new HttpRequestException(resultMessage);
            }
        }

        response.EnsureSuccessStatusCode();
        // Any other non-success status throws here; on success the body is deserialized as JSON
        // into T.
        return JsonConvert.DeserializeObject<T>(response.Content.ReadAsStringAsync().Result);
    }

    public List<string> GetAnnotationCategoryNames(int databaseId)
    {
        var result = new List<string>();
        result.AddRange(ProcessResult<List<string>>(Client.GetAsync($"api/database/{databaseId}/global/GetAnnotationCategoryNames")));
        return result;
    }
}
