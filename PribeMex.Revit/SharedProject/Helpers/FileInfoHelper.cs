using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace PribeMex.Revit.SharedProject.Helpers
{
    /// <summary>
    /// Finds the file on disk behind a document: its own path, or for a model hosted in the cloud
    /// the local copy Revit keeps of it.
    /// </summary>
    public static class FileInfoHelper
    {
        /// <summary>
        /// Cloud-hosted models have paths such as "BIM 360://Project/Model.rvt".
        /// </summary>
        public static bool IsHubFile(string path)
        {
            return path.StartsWith("bim 360://", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith("Autodesk Docs://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Revit keeps the local copy of a cloud model in its collaboration cache, under the
        /// project's GUID and named by the model's GUID. When there is none, the returned info
        /// names a file that does not exist.
        /// </summary>
        public static FileInfo GetFileInfo(string path, bool isHubFile, Document document)
        {
            if (!isHubFile) return new FileInfo(path);

            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Autodesk", "Revit", "Autodesk Revit " + document.Application.VersionNumber, "CollaborationCache");
            var cloudPath = document.GetCloudModelPath();
            var fileName = cloudPath.GetModelGUID() + ".rvt";
            var projectFolders = Directory.Exists(cache)
                ? Directory.GetDirectories(cache, cloudPath.GetProjectGUID().ToString(), SearchOption.AllDirectories)
                : new string[0];
            var localCopy = projectFolders.Select(x => Path.Combine(x, fileName)).FirstOrDefault(File.Exists);
            return new FileInfo(localCopy ?? Path.Combine(cache, fileName));
        }
    }
}
