/*
 * Runs one sync of the open document and its linked documents. It loads the project configuration
 * and opens a data drop on the server for the host and for each link. It then runs a fixed series
 * of data builders over each document and queues their data sets on a DataUploaderService,
 * blocking until the queue drains. Spatial checks can follow in a drop of their own. Each run
 * recreates the cancellation token source and the uploader, and every private helper reads both,
 * so the helpers only work while ProcessDocument(string, bool) is running. Closing the progress
 * window raises CancelProcess, which stops the uploader, cancels the token and cancels the
 * recorded drops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.UI;
using Prisalix.UI.Managers;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;
using PribeMex.Revit.DataBuilders;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Project;
using PribeMex.Revit.SharedProject.DataBuilders;
using PribeMex.Revit.SharedProject.Helpers;
using PribeMex.Revit.SharedProject.Models;
using Document = Autodesk.Revit.DB.Document;
using RevitLinkInstance = Autodesk.Revit.DB.RevitLinkInstance;

namespace PribeMex.Revit.Helpers
{
    public class SyncProcess
    {
        /// <summary>
        /// Replaced at the start of every run and disposed in its finally block.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Ids of every data drop created in the current run, used to cancel them when the user
        /// closes the progress window.
        /// </summary>
        private readonly List<int> _dataDropIds;

        private ProjectFileModel _projectInfo;
        /// <summary>
        /// Set only by CancelProcess. Drops are cancelled in the finally block only when it is
        /// true.
        /// </summary>
        private bool _manuallyClosed = false;
        private readonly IProgressManager _progressManager;
        private readonly ProgressStateModel _progressStateModel;
        private readonly Document _document;
        private readonly List<Document> _linkedDocs;
        private readonly IItemsAsync _itemsAsync;
        private readonly List<SourceFileModel> _sourceFiles;
        private readonly bool _processChangedOnly;
        private readonly bool _skipAnnotation;
        /// <summary>
        /// Loaded only when annotation elements are skipped, and handed to ElementParameterBuilder
        /// as it stands.
        /// </summary>
        private List<string> _annotationCategories;
        /// <summary>
        /// When set, this id chooses the base source file instead of the project's own
        /// SourceFileId.
        /// </summary>
        private readonly int? _baseAliasId;
        private DataUploaderService _dataUploaderService;
        private List<SourceFileModel> _allSourceFilesInProject;

        public SyncProcess(IProgressManager progressManager, Document document, List<Document> linkedDocs, IItemsAsync itemsAsync, List<SourceFileModel> enabledSourceFiles,
            bool processAnnotationElements, bool processChangedOnly, int? baseAliasId = null)
        {
            _progressStateModel = new ProgressStateModel(progressManager);
            _progressManager = progressManager;
            _document = document;
            _linkedDocs = linkedDocs;
            _itemsAsync = itemsAsync;
            _sourceFiles = enabledSourceFiles;
            _processChangedOnly = processChangedOnly;
            _skipAnnotation = !processAnnotationElements;
            _baseAliasId = baseAliasId;
            _dataDropIds = new List<int>();
        }

        /// <summary>
        /// Runs only while subscribed to ProgressManagerClose during a run. The uploader is stopped
        /// before the token is cancelled, and the drops created so far are then cancelled on the
        /// server.
        /// </summary>
        private void CancelProcess(object o, EventArgs eventArgs)
        {
            _manuallyClosed = true;
            _dataUploaderService.Stop();
            _cancellationTokenSource.Cancel();
            _dataDropIds.ForEach(x =>
            {
                _itemsAsync.CancelDataDrop(_projectInfo.DatabaseId, _projectInfo.ProjectId, _dataDropIds);
            });
        }

        /// <summary>
        /// Only source files the server marks as room defining get a spatial set. That set pairs
        /// the server's room elements for the file with the room spatial elements that RoomBuilder
        /// reads from the document. The link instance is resolved relative to the host document.
        /// </summary>
        private void UpdateSpatialLocations(Document document, SourceFileModel sourceFileModel, int databaseId, int projectId, int spatialDataDropId, Document parentDocument)
        {
            if (_itemsAsync.IsRoomDefining(databaseId, projectId, sourceFileModel.Id))
            {
                var builder = new SpatialLocationBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
                var projectRoomElements = _itemsAsync.GetProjectRoomElements(databaseId, projectId, sourceFileModel.Id);
                var roomBuilder = new RoomBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
                builder.Init(projectRoomElements, roomBuilder.GetRoomSpatialElements());
                var revitLinkInstance = document.GetDocumentRevitLinkInstance(parentDocument);
                var builtSet = builder.BuildDataSet(revitLinkInstance, sourceFileModel, spatialDataDropId);
                _dataUploaderService.AddItem(builtSet);
            }
        }

        public void ProcessDocument(string username, bool processSpatialDetection)
        {
            try
            {
                // Resets per-run state so drops from an earlier run are not cancelled again.
                _dataDropIds.Clear();
                _cancellationTokenSource = new CancellationTokenSource();

                var projectFileManager = new ProjectFileManager(_document, _linkedDocs, _itemsAsync);
                var projectInfo = projectFileManager.Get();
                _projectInfo = projectInfo;

                // Returning here still passes through the finally block, which disposes the new
                // token source.
                if (projectInfo == null)
                {
                    TaskDialog.Show("Error", "Unable to load load project configuration, aborting");
                    return;
                }

                if (_skipAnnotation)
                {
                    _annotationCategories = _itemsAsync.GetAnnotationCategoryNames(projectInfo.DatabaseId);
                }

                _allSourceFilesInProject = _itemsAsync.GetSourceFilesByProjectId(projectInfo.DatabaseId, projectInfo.ProjectId);

                // Subscribed only after configuration loads, and removed again in the finally
                // block.
                _progressManager.ProgressManagerClose += CancelProcess;

                try
                {
                    // This can be null when no enabled source file matches the id. The
                    // changed-only check then counts the file as never synced.
                    var baseSourceFile = _baseAliasId.HasValue
                        ? _sourceFiles.FirstOrDefault(x => x.Id == _baseAliasId.Value)
                        : _sourceFiles.FirstOrDefault(x => x.Id == projectInfo.SourceFileId);

                    // The host document's drop. Each linked document later gets its own, and
                    // spatial checks one more.
                    var dataDropId = _itemsAsync.CreateDataDrop(projectInfo.DatabaseId, projectInfo.ProjectId, username);
                    _dataDropIds.Add(dataDropId);

                    _dataUploaderService = new DataUploaderService(_itemsAsync, _cancellationTokenSource, baseSourceFile);
                    _dataUploaderService.Start();

                    // The step label counts the host, each link and the spatial step. With two
                    // links, total is 4: the host shows "(1/4)", the links "(2/4)" and "(3/4)",
                    // and spatial checks "(4/4)".
                    var count = 1;
                    var total = _linkedDocs.Count + 2;
                    _progressStateModel.PrependText = $"({count++}/{total})";
                    // Per document, the document-level sets are queued first, then element and
                    // room sets, then the completion marker.
                    ProcessDocument(_linkedDocs, _document, baseSourceFile, dataDropId);
                    ProcessElementAndRoomBuilder(_document, _document.GetDocumentRevitLinkInstance(null), baseSourceFile, dataDropId);
                    MarkDocumentUploadComplete(baseSourceFile, dataDropId);

                    // Only instances placed in the host document are found, so each link's sets
                    // are tied to its placements in the host.
                    var linkInstances = GetLinkInstances(_document);

                    var hasLinks = false;
                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    if (_linkedDocs.Any())
                    {
                        hasLinks = true;
                        foreach (var linkedDocument in _linkedDocs)
                        {
                            _progressStateModel.PrependText = $"({count++}/{total})";
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                throw new OperationCanceledException();
                            }

                            var linkedDocSourceFile = _sourceFiles.FindSourceFile(linkedDocument);
                            var dataDropByLinkId = _itemsAsync.CreateDataDrop(projectInfo.DatabaseId, projectInfo.ProjectId, username);
                            _dataDropIds.Add(dataDropByLinkId);

                            ProcessDocument(_linkedDocs, linkedDocument, linkedDocSourceFile, dataDropByLinkId, _document);

                            // Instances are matched by the title of their link document. An
                            // unloaded instance yields a null title and matches nothing.
                            foreach (var revitLinkInstance in linkInstances.Where(x => Equals(x.GetLinkDocument()?.Title, linkedDocument.Title)).ToList())
                            {
                                // Element and room sets for a link are built once per placed
                                // instance, so a link placed twice is uploaded twice with
                                // different LinkInstanceId values.
                                ProcessElementAndRoomBuilder(linkedDocument, revitLinkInstance, linkedDocSourceFile, dataDropByLinkId);
                            }

                            MarkDocumentUploadComplete(linkedDocSourceFile, dataDropByLinkId);
                        }
                    }

                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    // Blocks until the uploader queue is empty, so every document's data is sent
                    // before spatial checks start.
                    UploadRemainingItems();

                    if (processSpatialDetection)
                    {
                        _progressManager.SetStatusText("Spatial Checks");
                        _progressStateModel.PrependText = $"({count++}/{total})";
                        var documentsToRunSpatialCheck = new List<Document>
                        {
                            _document
                        };

                        if (hasLinks)
                        {
                            documentsToRunSpatialCheck.AddRange(_linkedDocs);
                        }

                        // One drop holds the spatial sets of all documents.
                        var spatialDataDropId = _itemsAsync.CreateDataDrop(projectInfo.DatabaseId, projectInfo.ProjectId, username);
                        _dataDropIds.Add(spatialDataDropId);

                        foreach (var doc in documentsToRunSpatialCheck)
                        {
                            if (_cancellationTokenSource.IsCancellationRequested)
                            {
                                throw new TaskCanceledException();
                            }

                            var sourceFileModel = _sourceFiles.FindSourceFile(doc);
                            _progressManager.SetIndeterminate();

                            UpdateSpatialLocations(doc, sourceFileModel, projectInfo.DatabaseId, projectInfo.ProjectId, spatialDataDropId, _document);
                        }
                        // Waits again for the spatial sets to finish uploading.
                        UploadRemainingItems();
                    }

                    if (_cancellationTokenSource.IsCancellationRequested)
                    {
                        throw new TaskCanceledException();
                    }

                    // Reached only when no cancellation was requested.
                    _dataUploaderService.Stop();
                }
                catch (Exception exception)
                {
                    EventErrorLogger.LogError(exception);
                    throw;
                }
            }
            catch (Exception exception)
            {
                EventErrorLogger.LogError(exception);
                throw;
            }
            finally
            {
                // Drops are cancelled here only when cancellation came from the user closing the
                // progress window.
                if (_cancellationTokenSource.IsCancellationRequested && _manuallyClosed)
                {
                    _dataDropIds.ForEach(x =>
                    {
                        _itemsAsync.CancelDataDrop(_projectInfo.DatabaseId, _projectInfo.ProjectId, _dataDropIds);
                    });
                }

                _cancellationTokenSource.Dispose();
                // Detached on every exit path so a later run does not call CancelProcess twice.
                _progressManager.ProgressManagerClose -= CancelProcess;
            }
        }

        private int _incrementCount;
        /// <summary>
        /// Polls once a second until the uploader reports completion. Progress events from the
        /// uploader are summed in _incrementCount and moved into the progress manager by this loop.
        /// </summary>
        private void UploadRemainingItems()
        {
            var remainingQueueSize = _dataUploaderService.GetApproxUploadRemainingSize();

            // Detached first, so a second call does not add each increment twice.
            _dataUploaderService.ProgressIncrement -= AddIncrement;
            _dataUploaderService.ProgressIncrement += AddIncrement;

            // The queue size is approximate, so the bar may not end exactly at its maximum.
            _progressManager.Init(remainingQueueSize);
            _progressManager.SetStatusText($"Uploading {remainingQueueSize}");
            while (!_dataUploaderService.IsComplete())
            {
                //Using this technique because ProgressManager will throw an exception when incrementing and closing at the same time
                if (_incrementCount > 0)
                {
                    // Read and reset in one step, so an increment raised meanwhile is kept.
                    var count = Interlocked.Exchange(ref _incrementCount, 0);
                    _progressManager.Increment(count);
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Interlocked keeps each addition atomic against the Exchange in the polling loop.
        /// </summary>
        private void AddIncrement(int count) => Interlocked.Add(ref _incrementCount, count);

        /// <summary>
        /// Applies both the link category and the RevitLinkInstance class, so the Cast cannot meet
        /// another element type.
        /// </summary>
        private List<RevitLinkInstance> GetLinkInstances(Document doc)
        {
            var categoryCollector = new Autodesk.Revit.DB.FilteredElementCollector(doc);
            return categoryCollector.OfCategory(Autodesk.Revit.DB.BuiltInCategory.OST_RvtLinks)
                .OfClass(typeof(RevitLinkInstance))
                .ToElements().Cast<RevitLinkInstance>().ToList();
        }

        /// <summary>
        /// Queues the document-level data sets: document, links, site compatibility, grids, views,
        /// sheets, file info, warnings, parameters and monitored elements. parentDoc is null for
        /// the host, and for a link it is the host, which resolves the link instance.
        /// </summary>
        private void ProcessDocument(List<Document> linkedDocuments, Document document, SourceFileModel sourceFileModel, int dataDropId, Document parentDoc = null)
        {
            if (IsThisDocumentSyncUpToDate(document, sourceFileModel))
            {
                return;
            }

            // Shown after the step label so progress text names the file being read.
            _progressStateModel.AppendText = "'" + System.IO.Path.GetFileName(document.PathName) + "'";

            var revitDocumentBuilder = new DocumentBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(revitDocumentBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            var federatedLinksBuilder = new FederatedLinksBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(federatedLinksBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            var documentSiteCompabilityBuilder = new DocumentSiteCompabilityBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            documentSiteCompabilityBuilder.SetLinkedDoc(linkedDocuments);
            _dataUploaderService.AddItem(documentSiteCompabilityBuilder.BuildDataSet(null, sourceFileModel, dataDropId));
            // Only the grid intersection set receives the link instance. The other sets here are
            // built with null.
            var revitLinkInstance = document.GetDocumentRevitLinkInstance(parentDoc);

            var gridIntersectBuilder = new GridIntersectBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(gridIntersectBuilder.BuildDataSet(revitLinkInstance, sourceFileModel, dataDropId));

            var viewBuilder = new ViewBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(viewBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            var sheetBuilder = new SheetBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(sheetBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            // Source File Info Items
            var sourceFileInfoBuilder = new SourceFileInfoBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(sourceFileInfoBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            var sourceFileInfoCloudBuilder = new SourceFileInfoCloudBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(sourceFileInfoCloudBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            //Revit Warnings
            var revitWarningBuilder = new RevitWarningBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            _dataUploaderService.AddItem(revitWarningBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            // Gets the skip flag and the annotation category names so annotation elements can be
            // left out.
            var elementParameterBuilder = new ElementParameterBuilder(document, _progressStateModel, _cancellationTokenSource.Token, _skipAnnotation, _annotationCategories);
            _dataUploaderService.AddItem(elementParameterBuilder.BuildDataSet(null, sourceFileModel, dataDropId));

            var monitoredElementsBuilder = new MonitoredElementsBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            // Receives every source file in the project, not just the enabled ones.
            _dataUploaderService.AddItem(monitoredElementsBuilder.BuildDataSet(null, sourceFileModel, dataDropId, _allSourceFilesInProject));
        }

        /// <summary>
        /// Returns true only when changed-only mode is on, the file has a last sync time, and that
        /// time is later than the file's last write. For example, with a sync at 10:00, a write at
        /// 09:30 skips the file, while a write at 10:05 or exactly at 10:00 rebuilds it.
        /// </summary>
        private bool IsThisDocumentSyncUpToDate(Document document, SourceFileModel sourceFileModel)
        {
            if (!_processChangedOnly)
            {
                return false;
            }

            if (sourceFileModel?.DateLastSynced == null)
            {
                return false;
            }

            var documentPath = document.PathName;
            // Hub files are passed to the helper separately because their write time is read
            // differently from a local path.
            var isHubFile = FileInfoHelper.IsHubFile(documentPath);

            var info = FileInfoHelper.GetFileInfo(documentPath, isHubFile, document);
            return sourceFileModel.DateLastSynced.Value > info.LastWriteTimeUtc;
        }

        /// <summary>
        /// Skipped under the same up-to-date check as the document-level sets. Rooms, family
        /// instances and category elements are queued in that order under the given link instance.
        /// </summary>
        private void ProcessElementAndRoomBuilder(Document document, RevitLinkInstance revitLinkInstance, SourceFileModel sourceFileModel, int dataDropId)
        {
            if (IsThisDocumentSyncUpToDate(document, sourceFileModel))
            {
                return;
            }

            var categoryElementBuilder = new CategoryElementBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            var familyElementBuilder = new FamilyInstanceElementBuilder(document, _progressStateModel, _cancellationTokenSource.Token);
            var roomBuilder = new RoomBuilder(document, _progressStateModel, _cancellationTokenSource.Token);

            _dataUploaderService.AddItem(roomBuilder.BuildDataSet(revitLinkInstance, sourceFileModel, dataDropId));
            _dataUploaderService.AddItem(familyElementBuilder.BuildDataSet(revitLinkInstance, sourceFileModel, dataDropId));
            _dataUploaderService.AddItem(categoryElementBuilder.BuildDataSet(revitLinkInstance, sourceFileModel, dataDropId));
        }

        /// <summary>
        /// Queues a one-item set holding a FileSyncComplete marker under "uploadComplete". It runs
        /// after all of a document's sets are queued, and it still runs when the document was
        /// skipped as up to date.
        /// </summary>
        private void MarkDocumentUploadComplete(SourceFileModel sourceFileModel, int dataDropId)
        {
            _dataUploaderService.AddItem(new Lib.Dto.BuiltDataSet(new List<BaseModel> { new FileSyncComplete() }, new RvtExtractLogModel(dataDropId)
            {
                RvtCollectorScope = "uploadComplete",
                RvtElemFilter = "none"
            }, "uploadComplete", sourceFileModel));
        }
    }
}
