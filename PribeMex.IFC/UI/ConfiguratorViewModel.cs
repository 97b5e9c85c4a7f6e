/*
 * Backs the workspace and project picker dialog. It loads every workspace, sorted by display name,
 * at construction and reloads the project list whenever a workspace is selected. It reports
 * success through the window's DialogResult, and the caller then reads SelectedDbDetailModel and
 * SelectedProject.
 */
using Prisalix.UI.Helpers;
using System.Windows;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PribeMex.Lib.Dto;
using System;
using PribeMex.Common.RestClient;

namespace PribeMex.IFC.UI
{
    internal class ConfiguratorViewModel : ObservableObject
    {
        private readonly IItemsAsync _itemsAsync;
        private DatabaseDetailModel _selectedDbDetailModel;

        public List<DatabaseDetailModel> DbDetailModels { get; set; }
        /// <summary>
        /// Setting a workspace at once fetches that workspace's projects by its Id, so
        /// ProjectOptions follows the latest selection.
        /// </summary>
        public DatabaseDetailModel SelectedDbDetailModel
        {
            get => _selectedDbDetailModel;
            set
            {
                _selectedDbDetailModel = value;
                PopulateProjectOptions(_selectedDbDetailModel.Id);
            }
        }
        public ProjectModel SelectedProject { get; set; }
        public ObservableCollection<ProjectModel> ProjectOptions { get; set; } = new ObservableCollection<ProjectModel>();
        public RelayCommand<Window> AddCommand { get; set; }

        public ConfiguratorViewModel(IItemsAsync itemsAsync)
        {
            _itemsAsync = itemsAsync;
            DbDetailModels = _itemsAsync.GetAllDatabaseDetails().OrderBy(x => x.DisplayName).ToList();
            AddCommand = new RelayCommand<Window>(Add);
        }

        private void Add(Window window)
        {
            // DialogResult is true only when both a workspace and a project are chosen. Closing
            // with either one missing reports false, so the caller ignores the selection.
            window.DialogResult = _selectedDbDetailModel != null && SelectedProject != null;
            window.Close();
        }

        private void PopulateProjectOptions(int dbId)
        {
            try
            {
                // Projects are fetched and sorted before the clear, so a failed fetch leaves the
                // previous options in place.
                var projects = _itemsAsync.GetProjects(dbId).OrderBy(x => x.Name).ToList();
                ProjectOptions.Clear();
                foreach (var project in projects)
                {
                    ProjectOptions.Add(project);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error getting the projects", ex.Message);
            }
        }
    }
}
