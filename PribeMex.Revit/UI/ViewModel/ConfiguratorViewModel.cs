/*
 * Builds the source file configuration for one project: one row for the base (host) file and one
 * row per linked document. Each row is matched to a stored source file record or checked for name
 * availability. Rows are edited through commands that pick a registered file name, create a new
 * source file or mark a control file. UpdateUnselectedFileOptions limits each row's choices to
 * names that no row has taken yet. MakeItSo validates the rows, turns them into SourceFileModel
 * records and saves them. It then looks up the base file's id and passes the database, project and
 * source file ids to ProjectFileManager before closing the window through the supplied action.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Prisalix.UI.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Models;
using PribeMex.Revit.Project;
using PribeMex.Revit.UI.Views;
using View = Autodesk.Revit.DB.View;

namespace PribeMex.Revit.UI.ViewModel;

public class ConfiguratorViewModel
{
    private readonly Action _closeWindow;
    private readonly Document _document;
    private readonly int _databaseId;
    private readonly int _projectId;
    private readonly IItemsAsync _itemsAsync;
    private readonly List<SourceFileModel> _sourceFiles;
    private readonly List<Document> _linkedDocuments;
        
    public ObservableCollection<string> FileNameOptions { get; set; }
    public RelayCommand MakeItSoCommand { get; set; }
    public RelayCommand<SourceFileListViewModel> CreateNewSourceFileCommand { get; set; }
    public RelayCommand<SourceFileListViewModel> CheckedCommand { get; set; }
    public RelayCommand FileNameSelectionChangedCommand { get; set; }
    public ObservableCollection<SourceFileListViewModel> SourceFileListView { get; set; } = new ObservableCollection<SourceFileListViewModel>();
    /// <summary>
    /// Set by MakeItSo once the save has gone through and the base record's id has been looked up;
    /// the calling view model reads it after the dialog closes.
    /// </summary>
    internal int? BaseSourceId;
    /// <summary>
    /// Filled as the constructor's last step; the same list instance is handed to
    /// CreateNewSourceFileViewModel.
    /// </summary>
    public List<string> DisciplineOptions { get; set; } = new List<string>();
    public ObservableCollection<SourceFileListViewModel> BaseSourceFiles { get; set; } = new ObservableCollection<SourceFileListViewModel>();
        
    public ConfiguratorViewModel(List<SourceFileModel> sourceFiles, List<Document> linkedDocuments, int baseSourceFileId, string fileName, int databaseId, int projectId, IItemsAsync itemsAsync, Action closeWindow, Document document)
    {
        _closeWindow = closeWindow;
        _document = document;
        _databaseId = databaseId;
        _projectId = projectId;
        _itemsAsync = itemsAsync;
        _sourceFiles = sourceFiles;
        _linkedDocuments = linkedDocuments;
        // Order matters: FileNameOptions must exist and both row lists must be built before
        // UpdateUnselectedFileOptions can subtract the names already taken.
        AssignFileNameOptions(sourceFiles);
        AssignBaseSourceFiles(sourceFiles, baseSourceFileId, fileName);
        AssignSourceFiles(sourceFiles, linkedDocuments);
        UpdateUnselectedFileOptions();

        MakeItSoCommand = new RelayCommand((o) => { MakeItSo(); });
        CreateNewSourceFileCommand = new RelayCommand<SourceFileListViewModel>(CreateNewSourceFile);
        CheckedCommand = new RelayCommand<SourceFileListViewModel>(OnControlFileChange);
        FileNameSelectionChangedCommand = new RelayCommand((o) => { UpdateUnselectedFileOptions(); });
        PopulateDisciplineOptions();
    }

    private void AssignFileNameOptions(List<SourceFileModel> sourceFiles)
    {
        // The pool of registered names rows can pick from starts as the name of every source file
        // record of the project.
        FileNameOptions = new ObservableCollection<string>(sourceFiles.Select(x => x.Name));
    }

    private void CreateNewSourceFile(SourceFileListViewModel selectedSourceFile)
    {
        var createNewSourceFileView = new CreateNewSourceFileView();
        var createNewSourceFileViewModel = new CreateNewSourceFileViewModel(DisciplineOptions, FileNameOptions, selectedSourceFile.Name, _projectId, _databaseId, _itemsAsync);

        createNewSourceFileViewModel.OnClose += createNewSourceFileView.Close;

        createNewSourceFileView.DataContext = createNewSourceFileViewModel;

        var result = createNewSourceFileView.ShowDialog();

        // Closing without a result, a blank name or discipline, or a cancel leaves all rows and
        // options unchanged.
        if ((result.HasValue == false) ||
            (string.IsNullOrWhiteSpace(createNewSourceFileViewModel.FileName)) ||
            (string.IsNullOrWhiteSpace(createNewSourceFileViewModel.Discipline)) ||
                (createNewSourceFileViewModel.Canceled))
        {
            return;
        }

        this.FileNameOptions.Add(createNewSourceFileViewModel.FileName);

        this.UpdateUnselectedFileOptions();

        // Rows are matched by Name ignoring case, so every row in either list whose name equals
        // the selected one (e.g. "B.rvt" and "b.RVT") takes the new registered name and
        // discipline.
        foreach (var sourceFile in this.SourceFileListView)
        {
            if (string.Equals(sourceFile.Name, selectedSourceFile.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                sourceFile.RegisteredFileName = createNewSourceFileViewModel.FileName;
                sourceFile.Discipline = createNewSourceFileViewModel.Discipline;
            }
        }

        foreach (var sourceFile in this.BaseSourceFiles)
        {
            if (string.Equals(sourceFile.Name, selectedSourceFile.Name, StringComparison.InvariantCultureIgnoreCase))
            {
                sourceFile.RegisteredFileName = createNewSourceFileViewModel.FileName;
                sourceFile.Discipline = createNewSourceFileViewModel.Discipline;
            }
        }
    }

    private void AssignBaseSourceFiles(List<SourceFileModel> sourceFiles, int baseSourceFileId, string fileName)
    {
        // An id with no matching record, such as 0 when none was stored, falls to the else branch
        // and the file is treated as unregistered.
        var baseSourceFileModel = sourceFiles.FirstOrDefault(x => x.Id == baseSourceFileId);

        if (baseSourceFileModel is not null)
        {
            var baseSourceFileListViewModel = new SourceFileListViewModel
            {
                Name = fileName ?? "Not Found",
                Id = baseSourceFileModel.Id,
                Discipline = baseSourceFileModel.Discipline,
                IsControlFile = baseSourceFileModel.IsControlFile,
                IsRoomDefining = baseSourceFileModel.IsRoomDefining,
                RegisteredFileName = baseSourceFileModel.Name,
                FileNameUnavailableMessage = baseSourceFileModel.FileNameUnavailableMessage,
                FileNameUnavailable = baseSourceFileModel.FileNameUnavailable
            };

            // When the record was last saved under another alias, the discipline, flags and
            // registered name come from the record named by that alias; if no such record exists
            // the record's own values stay.
            if (baseSourceFileModel.LastAlias != baseSourceFileModel.Name)
            {
                var alias = _sourceFiles.FirstOrDefault(x => x.Name == baseSourceFileModel.LastAlias);

                if (alias is not null)
                {
                    baseSourceFileListViewModel.Discipline = alias.Discipline;
                    baseSourceFileListViewModel.IsControlFile = alias.IsControlFile;
                    baseSourceFileListViewModel.IsRoomDefining = alias.IsRoomDefining;
                    baseSourceFileListViewModel.RegisteredFileName = alias.Name;
                }
            }

            // A row counts as registered only when both the registered name and the discipline are
            // non-blank.
            if (!string.IsNullOrWhiteSpace(baseSourceFileListViewModel.RegisteredFileName) && !string.IsNullOrWhiteSpace(baseSourceFileListViewModel.Discipline))
            {
                baseSourceFileListViewModel.Registered = true;
            }

            BaseSourceFiles.Add(baseSourceFileListViewModel);
        }
        else
        {
            var baseSourceFileListViewModel = new SourceFileListViewModel
            {
                Name = fileName
            };

            // A non-blank message from IsFilenameAvailable means the name cannot be used, and the
            // row is flagged with that message.
            var message = _itemsAsync.IsFilenameAvailable(_databaseId, _projectId, baseSourceFileListViewModel.Name);

            if (!string.IsNullOrWhiteSpace(message))
            {
                baseSourceFileListViewModel.FileNameUnavailableMessage = message;
                baseSourceFileListViewModel.FileNameUnavailable = true;
            }

            BaseSourceFiles.Add(baseSourceFileListViewModel);
        }
    }

    private void AssignSourceFiles(List<SourceFileModel> sourceFiles, List<Document> linkedDocuments)
    {
        foreach (var document in linkedDocuments)
        {
            // FindSourceFile is an extension method that pairs the linked document with a stored
            // record; null sends the document to the unknown-file branch.
            var linkedSourceFile = sourceFiles.FindSourceFile(document);

            if (linkedSourceFile is not null)
            {
                var sourceFileListViewModel = new SourceFileListViewModel
                {
                    Name = Path.GetFileName(document.PathName),
                    Id = linkedSourceFile.Id,
                    Discipline = linkedSourceFile.Discipline,
                    IsControlFile = linkedSourceFile.IsControlFile,
                    IsRoomDefining = linkedSourceFile.IsRoomDefining,
                    RegisteredFileName = linkedSourceFile.Name,
                    FileNameUnavailableMessage = linkedSourceFile.FileNameUnavailableMessage,
                    FileNameUnavailable = linkedSourceFile.FileNameUnavailable
                };

                if (linkedSourceFile.LastAlias != linkedSourceFile.Name)
                {
                    var alias = _sourceFiles.FirstOrDefault(x => x.Name == linkedSourceFile.LastAlias);

                    if (alias is not null)
                    {
                        sourceFileListViewModel.Discipline = alias.Discipline;
                        sourceFileListViewModel.IsControlFile = alias.IsControlFile;
                        sourceFileListViewModel.IsRoomDefining = alias.IsRoomDefining;
                        sourceFileListViewModel.RegisteredFileName = alias.Name;
                    }
                }

                if (!string.IsNullOrWhiteSpace(sourceFileListViewModel.RegisteredFileName) && !string.IsNullOrWhiteSpace(sourceFileListViewModel.Discipline))
                {
                    sourceFileListViewModel.Registered = true;
                }

                SourceFileListView.Add(sourceFileListViewModel);
            }
            else
            {
                var unknownSourceFile = new SourceFileListViewModel
                {
                    Name = Path.GetFileName(document.PathName)
                };

                var message = _itemsAsync.IsFilenameAvailable(_databaseId, _projectId, unknownSourceFile.Name);

                if (!string.IsNullOrWhiteSpace(message))
                {
                    unknownSourceFile.FileNameUnavailableMessage = message;
                    unknownSourceFile.FileNameUnavailable = true;
                }

                SourceFileListView.Add(unknownSourceFile);
            }
        }
    }

    private void MakeItSo()
    {
        try
        {
            //append info to outputSourceFileModels so we have the baseSourceFile as well
            var outputSourceFileListViewModels = SourceFileListView.ToList().FindAll(x => !string.IsNullOrWhiteSpace(x.RegisteredFileName));

            if (BaseSourceFiles.Any(x => string.IsNullOrWhiteSpace(x.RegisteredFileName)))
            {
                TaskDialog.Show("Error", "Configuration not saved, please set the registered filename for the base file.");
                return;
            }

            outputSourceFileListViewModels.AddRange(BaseSourceFiles);

            //verify that source file names are unique
            if (outputSourceFileListViewModels.GroupBy(x => x.Name.ToLower()).Any(g => g.Count() > 1))
            {
                TaskDialog.Show("Error", "Duplicate source file name found, please ensure all that source file names are unique.");
                return;
            }
                

            //validation
            //ensure that there is only one control file
            if (outputSourceFileListViewModels.FindAll(x => x.IsControlFile).Count > 1)
            {
                TaskDialog.Show("Error", "Configuration not saved, configuration cannot have more than one control file.");
                return;
            }
                

            //ensure that the registered file names are unique
            if (outputSourceFileListViewModels.Select(x => x.RegisteredFileName).Count() !=
                outputSourceFileListViewModels.Select(x => x.RegisteredFileName).Distinct().Count())
            {
                TaskDialog.Show("Error", "Duplicate registered filename found, please ensure that all registered file names are unique.");
                return;
            }

            var outputSourceFiles = GetSourceFileModelsFromListView(outputSourceFileListViewModels);

            // The server checks the whole set at once. Line breaks in its message that arrive as
            // the literal text backslash-r backslash-n are turned into real newlines before
            // display.
            var filenamesMessage = _itemsAsync.AreFilenamesAvailable(_databaseId, _projectId, outputSourceFiles);

            if (!string.IsNullOrWhiteSpace(filenamesMessage))
            {
                TaskDialog.Show("Save canceled", $"Error, unable to save configuration: " + filenamesMessage.Replace("\\r\\n", Environment.NewLine));
                return;
            }

            _itemsAsync.SaveSourceFiles(_databaseId, _projectId, outputSourceFiles);

            // Each constructor branch adds exactly one base row, so First is that row; looking it
            // up by Name after saving yields its id, including the id of a record the save just
            // created.
            BaseSourceId = _itemsAsync.GetSourceFileByIdAndName(_databaseId, _projectId, BaseSourceFiles.First().Name).Id;

            var projectFileManager = new ProjectFileManager(_document, _linkedDocuments, _itemsAsync);

            var projectFileModel = new ProjectFileModel
            {
                DatabaseId = _databaseId,
                ProjectId = _projectId,
                SourceFileId = BaseSourceId.Value
            };

            projectFileManager.SaveFile(projectFileModel);

            TaskDialog.Show("Completed", "Configuration Saved");

            // The window closes only when every step succeeds; a validation failure or an
            // exception leaves it open for correction.
            _closeWindow();
        }
        catch (Exception e)
        {
            TaskDialog.Show("Error", "Error, unable to save configuration: " + e.Message);
        }
    }

    private List<SourceFileModel> GetSourceFileModelsFromListView(List<SourceFileListViewModel> outputSourceFileListViewModels)
    {
        var outputSourceFiles = new List<SourceFileModel>();
            
        foreach (var outputSourceFile in outputSourceFileListViewModels)
        {
            // Each row is matched to the loaded records by Name ignoring case.
            var sourceFile = _sourceFiles.FirstOrDefault(x =>
                string.Equals(x.Name, outputSourceFile.Name, StringComparison.InvariantCultureIgnoreCase));

            var id = sourceFile?.Id ?? 0;

            // Matching records are changed in place inside _sourceFiles, so later lookups in this
            // view model see the updated alias, flags and discipline.
            if (sourceFile is not null)
            {
                //update the SourceFileInstance values
                sourceFile.LastAlias = outputSourceFile.RegisteredFileName;
                sourceFile.IsRoomDefining = outputSourceFile.IsRoomDefining;
                sourceFile.IsControlFile = outputSourceFile.IsControlFile;
                sourceFile.Discipline = outputSourceFile.Discipline;
                sourceFile.LinkedDocName = outputSourceFile.Name;
                outputSourceFiles.Add(sourceFile);
            }
            else
            {
                //create a new source file
                outputSourceFiles.Add(new SourceFileModel
                {
                    Id = id,
                    Name = outputSourceFile.Name,
                    LastAlias = outputSourceFile.RegisteredFileName,
                    IsRoomDefining = outputSourceFile.IsRoomDefining,
                    IsControlFile = outputSourceFile.IsControlFile,
                    Registered = true,
                    Discipline = outputSourceFile.Discipline,
                    LinkedDocName = outputSourceFile.Name
                });
            }

            // sourcefiles should be registered with their current name as well as the registered filename.
            if (!string.Equals(outputSourceFile.Name, outputSourceFile.RegisteredFileName,
                    StringComparison.InvariantCultureIgnoreCase))
            {
                var baseSourceFile = _sourceFiles.FirstOrDefault(x =>
                    string.Equals(x.Name, outputSourceFile.RegisteredFileName, StringComparison.InvariantCultureIgnoreCase));

                var fileId = baseSourceFile?.Id ?? 0;

                outputSourceFiles.Add(new SourceFileModel
                {
                    Id = fileId,
                    Name = outputSourceFile.RegisteredFileName,
                    LastAlias = outputSourceFile.RegisteredFileName,
                    IsRoomDefining = outputSourceFile.IsRoomDefining,
                    IsControlFile = outputSourceFile.IsControlFile,
                    Registered = true,
                    Discipline = outputSourceFile.Discipline
                });
            }
        }

        return outputSourceFiles;
    }

    private void OnControlFileChange(SourceFileListViewModel selectedSourceFile)
    {
        // Clears IsControlFile on every row in both lists that is not equal to the selected one,
        // so at most the selected row keeps the flag; this method does not set the selected row's
        // own flag.
        foreach (var baseSource in BaseSourceFiles)
        {
            if (!selectedSourceFile.Equals(baseSource))
            {
                baseSource.IsControlFile = false;
            }
        }

        foreach (var src in SourceFileListView)
        {
            if (!selectedSourceFile.Equals(src))
            {
                src.IsControlFile = false;
            }
        }
    }

    private void PopulateDisciplineOptions()
    {
        DisciplineOptions.Add("Architecture");
        DisciplineOptions.Add("Electrical");
        DisciplineOptions.Add("Fire");
        DisciplineOptions.Add("Mechanical");
        DisciplineOptions.Add("Plumbing");
        DisciplineOptions.Add("Site");
        DisciplineOptions.Add("Structure");
        DisciplineOptions.Add("Coordination");
        DisciplineOptions.Add("Other");
    }

    private void UpdateUnselectedFileOptions()
    {
        // Each row is offered the pool minus every non-blank name already picked by any row,
        // matched exactly; all rows get the same remaining list.
        var options = FileNameOptions.ToList();

        var selected = new List<string>();

        selected.AddRange(BaseSourceFiles.Select(x => x.RegisteredFileName).Where(x => !string.IsNullOrWhiteSpace(x)));
        selected.AddRange(SourceFileListView.Select(x => x.RegisteredFileName).Where(x => !string.IsNullOrWhiteSpace(x)));

        options.RemoveAll(x => selected.Contains(x));

        foreach (var sfl in BaseSourceFiles)
        {
            // The same filtered list is handed to each base row and then to each linked row.
            sfl.SetUnselectedFileOptions(options);
        }

        foreach (var sfl in SourceFileListView)
        {
            sfl.SetUnselectedFileOptions(options);
        }
    }
}
