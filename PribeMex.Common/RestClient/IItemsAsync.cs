/*
 * Declares the calls a client makes for databases, projects, source files and data drops, plus a
 * token check. Most members address their target by integer ids, databaseId first, then projectId
 * and sometimes fileId.
 */
using System.Collections.Generic;
using PribeMex.Lib.Dto;
using System.Threading;

namespace PribeMex.Common.RestClient
{
    public interface IItemsAsync
    {
        /// <summary>
        /// Returns nothing; progress arrives through the int callback, and the caller hands over a
        /// CancellationTokenSource rather than a token.
        /// </summary>
        void UploadItems<T>(int databaseId, int projectId, int fileId, string crawlId, System.Action<int> uploadProgress, List<T> data, string endpointType, CancellationTokenSource source);
        bool IsRoomDefining(int databaseId, int projectId, int fileId);
        List<ElementPointModel> GetProjectRoomElements(int databaseId, int projectId, int fileId);
        int CreateDataDrop(int databaseId, int projectId, string userName);
        /// <summary>
        /// Takes a list of data drop ids, so several drops can be cancelled in one call.
        /// </summary>
        bool CancelDataDrop(int databaseId, int projectId, List<int> dataDropIds);
        List<ProjectModel> GetProjects(int databaseId);
        ProjectModel GetProjectDetails(int databaseId, int projectId, int sourceFileId);
        DatabaseDetailModel GetDatabaseDetails(int databaseId);
        List<DatabaseDetailModel> GetAllDatabaseDetails();
        List<SourceFileModel> GetSourceFilesByProjectId(int databaseId, int projectId);
        SourceFileModel GetSourceFileByIdAndName(int databaseId, int projectId, string name);
        void SaveSourceFiles(int databaseId, int projectId, List<SourceFileModel> sourceFiles);
        List<string> GetAnnotationCategoryNames(int databaseId);
        /// <summary>
        /// Returns a string rather than a bool, as AreFilenamesAvailable does.
        /// </summary>
        string IsFilenameAvailable(int databaseId, int projectId, string filename);
        string AreFilenamesAvailable(int databaseId, int projectId, List<SourceFileModel> sourceFiles);
        bool TokenCheck();
        List<SourceFileModel> GetSourceFilesByName(string fileName);
        bool IsFilenameTakenInWorkSpace(int databaseId, string filename);
    }
}
