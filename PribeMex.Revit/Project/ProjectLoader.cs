using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using PribeMex.Revit.Helpers;

namespace PribeMex.Revit.Project
{
    /// <summary>
    /// Loads what a command works on: a sign-in, the server connection, the model's project
    /// settings, its project's source files and the open linked documents with which of them are
    /// registered.
    /// </summary>
    public class ProjectLoader
    {
        private readonly Document _document;
        private readonly DocumentSet _applicationDocuments;

        public ProjectLoader(Document document, DocumentSet applicationDocuments)
        {
            _document = document;
            _applicationDocuments = applicationDocuments;
        }

        /// <summary>
        /// loadProject fetches the project record (Analytics, Schedule); loadLinks collects the
        /// linked documents open in Revit (Sync, Analytics, the scheduled run); registeredLinksOnly
        /// leaves unregistered links out of the source files (the scheduled run syncs every
        /// registered file); unattended (the scheduled run) shows no window: where a user would be
        /// asked or told, it throws. A model that has not been configured loads nothing.
        /// </summary>
        public ProjectLoadResult Init(bool loadProject, bool loadLinks, bool registeredLinksOnly, bool unattended)
        {
            var loginHelper = new LoginHelper(ComponentManager.ApplicationWindow);
            if (!loginHelper.IsLoggedIn())
            {
                if (unattended)
                {
                    throw new InvalidOperationException("Not signed in, please sign in through Login / Logout");
                }

                if (!loginHelper.Login(false, false))
                {
                    return new ProjectLoadResult(false);
                }
            }

            var itemsAsync = new ItemsAsync(ServerConnection.GetSelectedRegionBaseAddress(), AuthenticationConnector.GetStoredToken());
            var linkedDocuments = loadLinks ? LinksHelper.GetLinkedDocuments(_applicationDocuments, _document) : new List<Document>();

            var projectFileModel = new ProjectFileManager(_document, linkedDocuments, itemsAsync).Get();
            if (projectFileModel == null)
            {
                const string message = "This model is not configured yet, please run Configure first";
                if (unattended)
                {
                    throw new InvalidOperationException(message);
                }

                TaskDialog.Show("Not configured", message);
                return new ProjectLoadResult(false);
            }

            var sourceFiles = itemsAsync.GetSourceFilesByProjectId(projectFileModel.DatabaseId, projectFileModel.ProjectId);
            var registeredSourceFiles = LinksHelper.DetermineRegisteredSourceFiles(sourceFiles, linkedDocuments, projectFileModel.SourceFileId, _document, registeredLinksOnly);
            var project = loadProject ? itemsAsync.GetProjectDetails(projectFileModel.DatabaseId, projectFileModel.ProjectId, projectFileModel.SourceFileId) : null;

            return new ProjectLoadResult(projectFileModel, registeredSourceFiles, itemsAsync, project, linkedDocuments.Cast<object>().ToList());
        }
    }
}
