/*
 * Drives the IFC import view: it picks .ifc files, links each to a stored source file record, and
 * then schedules or processes the checked ones. StartFile fills InputFiles and fixes one workspace
 * and project in _databaseDetailModel and _project, which Configure, Scheduler and
 * UpdateWorkspaceProject then read. Files with no match or several matches go through Configure,
 * which may ask for a workspace and project, register the file and fetch it back. IsReady gates
 * every command and is cleared while a file pick or a processing run is under way.
 */
using Prisalix.UI.Helpers;
using Prisalix.UI.Managers;
using Microsoft.Win32;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using PribeMex.Common.UI.View;
using PribeMex.Common.UI.ViewModel;
using PribeMex.IFC.Models;
using PribeMex.IFC.Builders;
using PribeMex.Lib.Dto;
using System.Collections.Generic;

namespace PribeMex.IFC.UI
{
    public class IfcFileViewModel : ObservableObject
    {
        private string _workspaceProjectName;
        /// <summary>
        /// Holds the workspace and project that new files are registered under. These are set from
        /// the first matched file or from the configurator dialog, and reset on each new pick.
        /// </summary>
        private DatabaseDetailModel _databaseDetailModel;
        private ProjectModel _project;
        private bool _isReady;
        /// <summary>
        /// A new one is created for each Engage run so the catch block can close it.
        /// </summary>
        private IProgressManager _progressManager;
        private readonly IfcProcessor _ifcProcessor;
        private readonly ItemAsyncHelper _itemAsyncHelper;
        public string WorkspaceProjectName
        {
            get => _workspaceProjectName;
            set
            {
                _workspaceProjectName = value;
                RaisePropertyChangedEvent(nameof(WorkspaceProjectName));
            }
        }
        /// <summary>
        /// Has one entry per file that ended up linked to a source file record. Files whose
        /// configurator dialog was cancelled or whose name was rejected are left out.
        /// </summary>
        public ObservableCollection<InputFileModel> InputFiles { get; set; }
        public RelayCommand OnScheduler { get; set; }
        public RelayCommand OnClickEngage { get; set; }
        public RelayCommand OnClickSelectFile { get; set; }
        public bool IsReady
        {
            get => _isReady;
            set { _isReady = value; RaisePropertyChangedEvent(nameof(IsReady)); }
        }

        /// <summary>
        /// IsReady starts false, so the commands stay disabled until StartFile finishes and its
        /// finally block sets it.
        /// </summary>
        public IfcFileViewModel()
        {
            // Engage is started on a thread-pool task, so the UI thread is not held while files
            // are processed.
            OnClickEngage = new RelayCommand(o => { Task.Run(Engage); }, o => IsReady);
            OnClickSelectFile = new RelayCommand(o => { StartFile(); }, o => IsReady);
            OnScheduler = new RelayCommand(o => { Scheduler(); }, o => IsReady);
            InputFiles = new ObservableCollection<InputFileModel>();
            _itemAsyncHelper = new ItemAsyncHelper();
            _ifcProcessor = new IfcProcessor();
        }

        /// <summary>
        /// Builds one schedule entry per checked file, pairing its stored record with its local
        /// path and the current project name, and opens them all in one scheduler window.
        /// </summary>
        private void Scheduler()
        {
            try
            {
                // This early return guarantees that files[0] exists below.
                if (!InputFiles.Any(x => x.IsChecked))
                {
                    MessageBox.Show("Please ensure items are selected to schedule them", "Error");
                    return;
                }
                var files = new List<Tuple<SourceFileModel, IfcScheduleModel>>();
                foreach (var inputFile in InputFiles)
                {
                    if (inputFile.IsChecked)
                    {
                        var sourceFileModel = inputFile.SourceFileModel;
                        var ifcScheduleModel = new IfcScheduleModel()
                        {
                            ModelLocalPathName = inputFile.Filepath,
                            ProjectName = _project.Name
                        };
                        files.Add(new Tuple<SourceFileModel, IfcScheduleModel>(sourceFileModel, ifcScheduleModel));
                    }
                }

                // The first file seeds the view model and the rest are added as extra tasks.
                // LoadTaskUpdate runs only when there is more than one file; for example, three
                // checked files give one seed and two AddTask calls.
                var vm = new SchedulerViewModel(false, files[0].Item1, files[0].Item2);
                if (files.Count > 1)
                {
                    for (var i = 1; i < files.Count; i++)
                    {
                        var file = files[i];
                        vm.AddTask(file.Item1, file.Item2);
                    }
                    vm.LoadTaskUpdate();
                }

                var view = new SchedulerWindow()
                {
                    DataContext = vm
                };
                view.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Error opening scheduler{System.Environment.NewLine}{ex.Message}{System.Environment.NewLine}{ex.TargetSite}", "Error");
            }
        }

        /// <summary>
        /// Runs on view load and from OnClickSelectFile, and each call replaces the whole file list
        /// and the workspace choice.
        /// </summary>
        public void StartFile()
        {
            try
            {
                IsReady = false;
                var ofd = new OpenFileDialog()
                {
                    Filter = "IFC Files|*.ifc",
                    Multiselect = true,
                    Title = "Select Ifc files to process"
                };
                var res = default(bool?);
                // Reopens the dialog until files are chosen. Choosing Cancel in the prompt closes
                // the main window and leaves the loop with res still not true. The method then
                // returns before touching InputFiles, and the finally block still sets IsReady.
                do
                {
                    res = ofd.ShowDialog(Application.Current.MainWindow);
                    if (res != true)
                    {
                        var mbres = MessageBox.Show("Please select a file.", "No File Selected", MessageBoxButton.OKCancel);
                        if (mbres == MessageBoxResult.Cancel)
                        {
                            Application.Current.MainWindow?.Close();
                            break;
                        }
                    }
                } while (res != true);
                if (res != true)
                    return;

                // Clearing here lets the first file below set a fresh workspace and project
                // instead of reusing the previous pick's.
                InputFiles.Clear();
                ClearWorkspaceProject();

                // Runs before any lookup, so an expired session can be renewed through the login
                // prompt first.
                CheckForLogin();

                var itemsAsync = _itemAsyncHelper.GetItemAsync();
                // FileNames and SafeFileNames share an index, giving each file's full path and
                // bare name.
                for (int i = 0; i < ofd.FileNames.Length; ++i)
                {
                    var filePath = ofd.FileNames[i];
                    var fileName = ofd.SafeFileNames[i];
                    // The lookup is by bare name across all workspaces, so the count decides the
                    // path: several matches or none go to Configure, and exactly one is added
                    // directly.
                    var sourceFiles = itemsAsync.GetSourceFilesByName(fileName);
                    if (sourceFiles.Count > 1)
                    {
                        MessageBox.Show("This file exists in multiple workspaces, please choose the one you want to save to.");
                        Configure(fileName, filePath);
                        continue;
                    }
                    if (sourceFiles.Count < 1)
                    {
                        Configure(fileName, filePath);
                        continue;
                    }
                    AddSourceFileToUI(sourceFiles.Single(), fileName, filePath);
                    // Only the first directly matched file sets the workspace and project, unless
                    // Configure set them earlier. Later files reuse these values, and Configure
                    // then skips its dialog for them.
                    if (_databaseDetailModel == null || _project == null)
                    {
                        _databaseDetailModel = itemsAsync.GetDatabaseDetails(sourceFiles.Single().DatabaseId);
                        _project = itemsAsync.GetProjectDetails(sourceFiles.Single().DatabaseId, sourceFiles.Single().ProjectId, sourceFiles.Single().Id);
                    }
                }

                UpdateWorkspaceProject();  
                return;
            }
            catch(Exception ex)
            {
                // Any exception ends the loop; files added before it stay in the list.
                EventErrorLogger.LogError(ex);
                MessageBox.Show(ex.Message, "Error");
                return;
            }
            finally
            {
                IsReady = true;
                RaisePropertyChangedEvent(string.Empty);
            }
        }

        private void UpdateWorkspaceProject()
        {
            // Null parts show as empty text; for example, with nothing chosen the label reads "(),
            // ()".
            WorkspaceProjectName = $"({_databaseDetailModel?.DisplayName}), ({_project?.Name})";
        }

        private void ClearWorkspaceProject()
        {
            _databaseDetailModel = null;
            _project = null;
            WorkspaceProjectName = null;
        }

        /// <summary>
        /// Exceptions never leave this method. A 401 response, detected from the exception message
        /// text, clears stored credentials and shows the login; any other error is only logged.
        /// </summary>
        private void CheckForLogin()
        {
            try
            {
                _itemAsyncHelper.GetItemAsync().TokenCheck();
            }
            catch(HttpRequestException ex)
            {
                if(ex.Message.Contains("401"))
                {
                    var loginHelper = new LoginHelper(IntPtr.Zero);
                    loginHelper.ClearCredentials();
                    loginHelper.Login(false, false);
                }
            }
            catch(Exception ex)
            {
                EventErrorLogger.LogError(ex);
            }
        }

        private void AddSourceFileToUI(SourceFileModel sourceFileModel, string fileName, string filePath)
        {
            InputFiles.Add(new InputFileModel() { FileName = fileName, Filepath = filePath, IsChecked = true, SourceFileModel = sourceFileModel });
        }

        /// <summary>
        /// Asks for a workspace and project only while none is held, and cancelling the dialog
        /// drops this file. With both set, an existing file of this name in the workspace is
        /// reused. Otherwise the file is checked, saved under the project and read back.
        /// </summary>
        private void Configure(string fileName = null, string filePath = null)
        {
            if (_databaseDetailModel == null || _project == null)
            {
                var view = new ConfiguratorView();
                view.Title += " : " + fileName;
                var vm = new ConfiguratorViewModel(_itemAsyncHelper.GetItemAsync());
                view.DataContext = vm;
                if (view.ShowDialog() != true)
                    return;
                _databaseDetailModel = vm.SelectedDbDetailModel;
                _project = vm.SelectedProject;
            }

            // With no name or path, only the workspace selection is made and nothing is
            // registered.
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(filePath))
                return;

            var itemsAsync = _itemAsyncHelper.GetItemAsync();
            //Check if name exists in selected workspace
            if (itemsAsync.IsFilenameTakenInWorkSpace(_databaseDetailModel.Id, fileName))
            {
                GetSaveModel(fileName, filePath, itemsAsync, _databaseDetailModel.Id);
                return;
            }

            var file = new SourceFileModel()
            {
                DatabaseId = _databaseDetailModel.Id,
                ProjectId = _project.Id,
                Discipline = "IFC",
                FileExt = "ifc",
                Name = fileName
            };

            var fileList = new List<SourceFileModel>() { file };
            var results = itemsAsync.AreFilenamesAvailable(_databaseDetailModel.Id, _project.Id, fileList);

            // A non-empty result is error text from the service, and the file is skipped. Its
            // literal backslash-r-backslash-n sequences become real line breaks and its quotes are
            // removed before display.
            if (!string.IsNullOrWhiteSpace(results))
            {
                MessageBox.Show(results.Replace("\\r\\n", Environment.NewLine).Replace("\"", string.Empty),
                    "Selection Error", MessageBoxButton.OK);
                return;
            }

            itemsAsync.SaveSourceFiles(_databaseDetailModel.Id, _project.Id, fileList);

            // The saved record is read back by name, so the list entry holds the stored record
            // rather than the local one built above.
            GetSaveModel(fileName, filePath, itemsAsync, _databaseDetailModel.Id);
        }

        /// <summary>
        /// Single throws unless exactly one record with this name belongs to the workspace, and
        /// that exception reaches StartFile's catch.
        /// </summary>
        private void GetSaveModel(string fileName, string filePath, IItemsAsync itemsAsync, int workspaceId)
        {
            //Get file with name and workspaceId
            var sourceFileModel = itemsAsync.GetSourceFilesByName(fileName).Single(x => Equals(x.DatabaseId, workspaceId));
            AddSourceFileToUI(sourceFileModel, fileName, filePath);
        }

        /// <summary>
        /// Runs on a thread-pool thread from OnClickEngage. It shows an indeterminate progress
        /// window and hands the whole InputFiles collection and a fresh client to IfcProcessor.
        /// </summary>
        private Task Engage()
        {
            IsReady = false;
            try
            {
                _progressManager = new ProgressManager(true, IntPtr.Zero, ImageHelper.IcoImagePath("WellaVoCloudIcon.ico"));
                _progressManager.SetIndeterminate();
                _ifcProcessor.ProcessFiles(_progressManager, InputFiles, _itemAsyncHelper.GetItemAsync());
                _progressManager.Close(false);
                MessageBox.Show("Processing Complete", "Information");
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _progressManager.Close(false);
                MessageBox.Show($"Error processing the Ifc files{Environment.NewLine}{ex.Message}{Environment.NewLine}{ex.TargetSite}", "Error");
                // The error is both shown here and returned as a faulted task.
                return Task.FromException(ex);
            }
            finally
            {
                // Re-enables the commands after both success and failure.
                IsReady = true;
            }
        }
    }
}
