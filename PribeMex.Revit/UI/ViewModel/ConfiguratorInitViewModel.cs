/*
 * Collects the database (workspace) and project choice, then opens the configurator dialog for
 * them. The constructor loads every database detail sorted by display name. It then preselects the
 * given database, which fills ProjectOptions through the setter, and then the given project from
 * that list. It also keeps any base source file id. NextCommand fetches the chosen project's
 * source files and shows the configurator modally with them. It then closes the calling window and
 * keeps whatever base source id the configurator produced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.UI;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Project;
using PribeMex.Revit.UI.Views;
using Document = Autodesk.Revit.DB.Document;

namespace PribeMex.Revit.UI.ViewModel;

public class ConfiguratorInitViewModel
{
    private readonly IItemsAsync _itemsAsync;
    private readonly List<Document> _linkedDocuments;
    private readonly Document _document;
    private DatabaseDetailModel _selectedDbDetailModel;
    private ProjectModel _selectedProject;
    private string FileName { get; set; }

    public List<DatabaseDetailModel> DbDetailModels { get; set; }

    public DatabaseDetailModel SelectedDbDetailModel
    {
        get { return _selectedDbDetailModel; }
        set
        {
            _selectedDbDetailModel = value;
            // Every assignment reloads ProjectOptions for the new database, so a project can only
            // be chosen from the list after this setter has run.
            PopulateProjectOptions(_selectedDbDetailModel.Id);
        }
    }  

    public ProjectModel SelectedProject
    {
        get { return _selectedProject; }
        set { _selectedProject = value; }
    }

    public RelayCommand<Window> NextCommand { get; set; }

    public int SelectedSourceFileId { get; set; }

    public ObservableCollection<ProjectModel> ProjectOptions { get; set; } = new ObservableCollection<ProjectModel>();
    
    public ConfiguratorInitViewModel(IItemsAsync itemsAsync, List<Document> linkedDocuments, string fileName, int? databaseId, int? projectId, int? baseSourceFileId, Document document)
    {
        _itemsAsync = itemsAsync;
        _linkedDocuments = linkedDocuments;
        _document = document;
        FileName = fileName;
        // Sorting by DisplayName gives the database choices in alphabetical order.
        DbDetailModels = itemsAsync.GetAllDatabaseDetails().OrderBy(x => x.DisplayName).ToList();

        if (databaseId is not null)
        {
            // An id with no match leaves the database unselected and ProjectOptions empty, so the
            // project lookup below then yields null.
            var selectedDbDetailModel = DbDetailModels.SingleOrDefault(x => x.Id.Equals(databaseId));
            if (selectedDbDetailModel != null) SelectedDbDetailModel = selectedDbDetailModel;
                
            if (projectId is not null)
            {
                // ProjectOptions is filled only by the SelectedDbDetailModel setter above, so this
                // lookup depends on that assignment having happened first.
                SelectedProject = ProjectOptions.SingleOrDefault(x => x.Id.Equals((int)projectId));
            }
        }

        if (baseSourceFileId is not null)
        {
            SelectedSourceFileId = (int)baseSourceFileId;
        }

        NextCommand = new RelayCommand<Window>(Next);
    }

    private void Next(Window window)
    {
        // Both choices are needed because the source file query and the configurator take the
        // database id and project id together.
        if (SelectedProject is not null && SelectedDbDetailModel is not null)
        {
            var sourceFiles = _itemsAsync.GetSourceFilesByProjectId(SelectedDbDetailModel.Id, SelectedProject.Id);

            var configuratorView = new ConfiguratorView();

            var configuratorViewModel = new ConfiguratorViewModel(sourceFiles, _linkedDocuments, SelectedSourceFileId, FileName, SelectedDbDetailModel.Id, SelectedProject.Id, _itemsAsync, configuratorView.Close, _document);

            configuratorView.DataContext = configuratorViewModel;

            // ShowDialog blocks until the configurator closes, either by the user or through the
            // configuratorView.Close action the configurator calls after a successful save.
            configuratorView.ShowDialog();

            window.Close();

            // BaseSourceId stays null unless the configurator saved source files and looked up the
            // base file's id, so a cancelled dialog keeps the earlier SelectedSourceFileId.
            if (configuratorViewModel.BaseSourceId.HasValue)
            {
                this.SelectedSourceFileId = configuratorViewModel.BaseSourceId.Value;
            }
        }
        else
        {
            TaskDialog.Show("Error", "Please select workspace and project");
        }
    }
    private void PopulateProjectOptions(int dbId)
    {
        try
        {
            var projects = _itemsAsync.GetProjects(dbId).OrderBy(x => x.Name).ToList();
            // The list is cleared only after the fetch has succeeded, so a failed fetch keeps the
            // previous projects and only shows the error message.
            ProjectOptions.Clear();

            foreach (var projectModel in projects)
            {
                ProjectOptions.Add(projectModel);
            }
        }
        catch (Exception e)
        {
            TaskDialog.Show("Error", e.Message);
        }
    }
}
