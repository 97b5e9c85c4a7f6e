/*
 * Holds the ids of a source file, its project and its database, and bundles the outcome of loading
 * a project. ProjectLoadResult cannot be changed once built. The one-argument constructor records
 * only the success flag and leaves every other property null. The full constructor stores all the
 * loaded parts and always sets RunResult to true.
 */
using System.Collections.Generic;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;

namespace PribeMex.Common.Models
{
    public class ProjectFileModel
    {
        public int SourceFileId { get; set; }
        public int ProjectId { get; set; }
        public int DatabaseId { get; set; }
    }

    public class ProjectLoadResult
    {
        public ProjectFileModel ProjectFileModel { get; }
        public List<Lib.Dto.SourceFileModel> SourceFiles { get; }
        public ItemsAsync ItemsAsync { get; }
        public ProjectModel ProjectModel { get; }
        public bool RunResult { get; }
        public List<object> LinkedDocuments { get; }

        public ProjectLoadResult(bool result)
        {
            RunResult = result;
        }

        public ProjectLoadResult(ProjectFileModel projectFileModel, List<Lib.Dto.SourceFileModel> sourceFiles, ItemsAsync itemsAsync, ProjectModel projectModel, List<object> linkedDocuments)
        {
            ProjectFileModel = projectFileModel;
            SourceFiles = sourceFiles;
            ItemsAsync = itemsAsync;
            ProjectModel = projectModel;
            LinkedDocuments = linkedDocuments;
            RunResult = true;
        }
    }
}
