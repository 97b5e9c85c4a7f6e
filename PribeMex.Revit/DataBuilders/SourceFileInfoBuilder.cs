/*
 * Produces at most one "sourceFileInfos" record describing the document's saved file: modification
 * time, size in megabytes, saved Revit version and worksharing flags. Local paths, and paths
 * starting with a BIM 360 or Autodesk Docs prefix, are resolved to a file through FileInfoHelper.
 * Any other path containing "://" yields an empty list. GetPropValue reads BasicFileInfo
 * properties by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Autodesk.Revit.DB;
using PribeMex.Lib.Dto;
using PribeMex.Revit.SharedProject.Helpers;
using PribeMex.Revit.SharedProject.Models;

namespace PribeMex.Revit.DataBuilders
{
    internal class SourceFileInfoBuilder : ElementBaseBuilder, IBuilder
    {
        public SourceFileInfoBuilder(Document doc, ProgressStateModel progressStateModel,
            CancellationToken cancellationToken) : base(doc, progressStateModel, cancellationToken)
        {
        }

        public Lib.Dto.BuiltDataSet BuildDataSet(RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel,
            int dataDropId)
        {
            var rvtExtractLogModel = new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "Filesystem",
                RvtElemFilter = "FileInfo",
                LinkInstanceId = revitLinkInstance?.Id.IntegerValue
            };

            var models = new List<BaseModel>();
            var docPath = Doc.PathName;
            var isHubFile = docPath.StartsWith("bim 360://", System.StringComparison.OrdinalIgnoreCase)
                                || docPath.StartsWith("Autodesk Docs://", System.StringComparison.OrdinalIgnoreCase);
            if (!docPath.Contains("://") | isHubFile)
            {
                var fileInfo = FileInfoHelper.GetFileInfo(docPath, isHubFile, Doc);

                // The resolved file must exist on disk because BasicFileInfo.Extract reads it;
                // otherwise the whole build fails with an exception asking for a save.
                if (!File.Exists(fileInfo.FullName))
                    throw new System.Exception("File not found, please save the file and try again");

                var basicFileInfo = BasicFileInfo.Extract(fileInfo.FullName);
                // Tries SavedInVersion, then Format, then the literal "Error"; reading by name
                // means an absent property gives null rather than an exception.
                var revitVersion = GetPropValue(basicFileInfo, "SavedInVersion") ?? GetPropValue(basicFileInfo, "Format") ?? "Error";

                // FileSizeMb divides bytes by 1024 twice in decimal, so 5,242,880 bytes gives 5.
                var model = new SourceFileInfoModel
                {
                    FileDateModified = fileInfo.LastWriteTimeUtc,
                    FileSizeMb = (decimal)fileInfo.Length / 1024 / 1024,
                    RevitBuildInfo = revitVersion,
                    IsWorkShared = basicFileInfo.IsWorkshared,
                    IsCentral = basicFileInfo.IsCentral,
                    IsLocal = basicFileInfo.IsLocal,
                    WorkSharedCentral = basicFileInfo.IsCentral && basicFileInfo.IsWorkshared,
                    CentralLocation = basicFileInfo.CentralPath
                };
                models.Add(model);
            }

            return new Lib.Dto.BuiltDataSet(models, rvtExtractLogModel,
                "sourceFileInfos", sourceFileModel);
        }

        private string GetPropValue(object src, string propName)
        {
            // Returns null when src is null, the property does not exist, or its value is not a
            // string.
            return src?.GetType().GetProperty(propName)?.GetValue(src, null) as string;
        }
    }
}
