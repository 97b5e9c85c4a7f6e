using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using Prisalix.Revit.Configuration;

namespace PribeMex.Revit.Project
{
    /// <summary>
    /// Keeps the model's project settings (workspace, project and the model's own source file) as
    /// JSON on the model's project information.
    /// </summary>
    public class ProjectFileManager
    {
        private static readonly Guid SchemaId = new Guid("5C0E5B8A-2D4F-4E61-9A37-7B1F0C6D2E94");
        private const string SchemaName = "PribeMexProjectFile";

        private readonly Document _document;
        private readonly IDocumentProjectManager _documentProjectManager = new DocumentProjectManager();

        /// <summary>
        /// The settings belong to the host model only; the linked documents and the server
        /// connection are not read.
        /// </summary>
        public ProjectFileManager(Document document, List<Document> linkedDocuments, IItemsAsync itemsAsync)
        {
            _document = document;
        }

        /// <summary>
        /// Null when the model has not been configured.
        /// </summary>
        public ProjectFileModel Get()
        {
            return _documentProjectManager.GetConfiguration<ProjectFileModel>(_document, SchemaId);
        }

        public void SaveFile(ProjectFileModel projectFileModel)
        {
            _documentProjectManager.SaveConfiguration(_document, projectFileModel, SchemaId, SchemaName);
        }
    }
}
