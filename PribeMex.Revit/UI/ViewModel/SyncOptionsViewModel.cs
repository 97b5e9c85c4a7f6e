using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Prisalix.UI.Helpers;
using Prisalix.UI.Managers;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Models;
using Document = Autodesk.Revit.DB.Document;

namespace PribeMex.Revit.UI.ViewModel
{
    /// <summary>
    /// The files of the model and its links to tick for syncing (registered ones only), the sync
    /// options, and the Sync button that runs the sync with its progress window.
    /// </summary>
    public class SyncOptionsViewModel
    {
        private readonly ProjectLoadResult _projectResult;
        private readonly Document _document;
        private readonly string _userName;
        private readonly Action _close;

        public List<SourceFileListViewModel> SourceFileListView { get; }
        public bool ProcessAnnotationElements { get; set; } = true;
        public bool ProcessChangedOnly { get; set; }
        public bool ProcessSpatialDetection { get; set; } = true;
        public RelayCommand SyncCommand { get; }

        public SyncOptionsViewModel(ProjectLoadResult projectResult, Document document, string userName, Action close)
        {
            _projectResult = projectResult;
            _document = document;
            _userName = userName;
            _close = close;

            // Registered is set first, since Sync only takes a tick on a registered row.
            SourceFileListView = projectResult.SourceFiles
                .Select(x => new SourceFileListViewModel { Id = x.Id, Name = x.Name, Registered = x.Registered, Sync = x.Registered })
                .ToList();

            SyncCommand = new RelayCommand(o => Sync());
        }

        /// <summary>
        /// The host model is always synced, so its file stays among the enabled ones.
        /// </summary>
        private void Sync()
        {
            _close();

            var enabledSourceFiles = _projectResult.SourceFiles
                .Where((x, i) => SourceFileListView[i].Sync || x.Id == _projectResult.ProjectFileModel.SourceFileId)
                .ToList();
            var linkedDocuments = LinksHelper.GetEnabledLinkedDocuments(_projectResult.LinkedDocuments.Cast<Document>().ToList(), enabledSourceFiles);

            var progressManager = new ProgressManager(true, ComponentManager.ApplicationWindow, ImageHelper.IcoImagePath("WellaVoCloudIcon.ico"));
            string result;
            try
            {
                var syncProcess = new SyncProcess(progressManager, _document, linkedDocuments, _projectResult.ItemsAsync, enabledSourceFiles,
                    ProcessAnnotationElements, ProcessChangedOnly);
                syncProcess.ProcessDocument(_userName, ProcessSpatialDetection);
                result = "Sync completed";
            }
            catch (OperationCanceledException)
            {
                result = "Sync cancelled";
            }
            catch (Exception e)
            {
                result = "Sync failed: " + e.Message;
            }
            finally
            {
                progressManager.Close();
            }

            TaskDialog.Show("Sync", result);
        }
    }
}
