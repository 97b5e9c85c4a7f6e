/*
 * Backs the analytics window with data and commands built from a ProjectLoadResult. The
 * constructor resolves the workspace database, fetches that project's source files and matches
 * them against the loaded ones through LinksHelper, producing the rows shown in the list. Four
 * relay commands open the project dashboard or marketplace pages in the default browser. Other
 * private helpers open a bundled template file or read the .pbix handler path from the registry.
 */
using System;
using System.IO;
using System.Collections.Generic;
using PribeMex.Common.Helpers;
using PribeMex.Revit.Models;
using System.Diagnostics;
using PribeMex.Lib.Dto;
using PribeMex.Common.Models;
using Autodesk.Revit.UI;
using System.Reflection;
using Microsoft.Win32;

namespace PribeMex.Revit.UI.ViewModel
{
    class AnalyticsViewModel
    {
        /// <summary>
        /// Initialized here, so the bound list is never null, even before the constructor fills it.
        /// </summary>
        public List<SourceFileListViewModel> SourceFileListView { get; set; } = new List<SourceFileListViewModel>();


        public Prisalix.UI.Helpers.RelayCommand OpenProjectDashBoardCommand { get; set; }

        public Prisalix.UI.Helpers.RelayCommand WorkspaceTCommand { get; set; }

        public Prisalix.UI.Helpers.RelayCommand ProjectTCommand { get; set; }

        public Prisalix.UI.Helpers.RelayCommand ModelTCommand { get; set; }

        public ProjectModel Project { get; set; }

        public DatabaseDetailModel DatabaseDetail { get; set; }

        public AnalyticsViewModel(ProjectLoadResult projectLoadResult)
        {
            this.OpenProjectDashBoardCommand = new Prisalix.UI.Helpers.RelayCommand(OpenProjectDashBoard);
            this.WorkspaceTCommand = new Prisalix.UI.Helpers.RelayCommand(OpenWorkspaceTemplate);
            this.ProjectTCommand = new Prisalix.UI.Helpers.RelayCommand(OpenProjectTemplate);
            this.ModelTCommand = new Prisalix.UI.Helpers.RelayCommand(OpenModelTemplate);

            this.Project = projectLoadResult.ProjectModel;
            // DatabaseDetail must be resolved before the next call, because its Id is passed there
            // together with Project.Id.
            this.DatabaseDetail = projectLoadResult.ItemsAsync.GetDatabaseDetails(projectLoadResult.ProjectFileModel.DatabaseId);
            
            var sourceFiles = projectLoadResult.ItemsAsync.GetSourceFilesByProjectId(this.DatabaseDetail.Id, this.Project.Id);

            // Only the Name, Id and Registered values of each matched entry are copied into the
            // list rows below.
            var sfByAlias = PribeMex.Revit.Helpers.LinksHelper.GetSourceFilesAliases(projectLoadResult.SourceFiles, sourceFiles);


            foreach (var sf in sfByAlias)
            {
                SourceFileListView.Add(new SourceFileListViewModel() { Name = sf.Name, Id = sf.Id, Registered = sf.Registered });
            }

        }

        
        private void OpenProjectDashBoard(object obj)
        {
            // The project and workspace ids are inserted into the query string. Unlike the
            // marketplace links, a failure to start this one is not caught here.
            Process.Start(new ProcessStartInfo($"https://api.sync-portal.example/ProjectDashboard?projectId={this.Project.Id}&workspaceId={this.DatabaseDetail.Id}"));
        }

        private void OpenModelTemplate(object obj)
        {
            try
            {
                // If the link cannot be opened, an "Invalid Link" dialog is shown instead of an
                // exception being raised.
                Process.Start("https://www.sync-portal.example/marketplace?category=PowerBI-Model");
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", "Invalid Link");
            }
        }

        private void OpenProjectTemplate(object obj)
        {
            try
            {
                Process.Start("https://www.sync-portal.example/marketplace?category=PowerBI-Project");
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", "Invalid Link");
            }
        }

        private void OpenWorkspaceTemplate(object obj)
        {
            try
            {
                Process.Start("https://www.sync-portal.example/marketplace?category=PowerBI-Workspace");
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", "Invalid Link");
            }
        }

        private void OpenTemplate(string templateFileName)
        {
            try
            {
                // The file is looked for in a Resources folder beside the running assembly and
                // opened with its associated program.
                Process.Start(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Resources\\" + templateFileName);
            }
            catch (Exception ex)
            {
                TaskDialog.Show("Error", "Could not find Power BI template: " + ex.Message);
            }

        }

        /// <summary>
        /// Registry.GetValue with an empty value name reads the key's default value. The first read
        /// gives the class name registered for .pbix, and the second gives that class's open
        /// command.
        /// </summary>
        private string FindPBI()
        {
            // Find user default application for opening a pbix file type
            var pbi = "";

            string targetName = Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\{0}", ".pbix"), string.Empty, string.Empty) as string;

            if (!string.IsNullOrEmpty(targetName))
            {
                string openCmd = Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\{0}\\shell\\open\\command", targetName), string.Empty, string.Empty) as string;
                // Takes the text between the leading quote and the next quote. For example,
                // "C:\Apps\app.exe" "%1" yields C:\Apps\app.exe.
                pbi = openCmd.Substring(1, openCmd.IndexOf("\"", 1) - 1);

            }

            // Returns an empty string when no .pbix association is registered.
            return pbi;
        }

    }
}
