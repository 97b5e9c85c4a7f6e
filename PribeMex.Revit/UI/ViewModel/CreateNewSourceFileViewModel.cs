/*
 * Backs the dialog that registers a model under a new file name. The view binds FileName and
 * Discipline, and its buttons run CreateCommand and CancelCommand. Create checks three things in
 * order: both fields are filled, the name is not among the project's names, and the server accepts
 * it. On the first failure it shows a Revit dialog and the window stays open. Both a successful
 * create and a cancel raise OnClose. The caller tells the two apart by Canceled, which only Cancel
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.UI;
using Prisalix.UI.Helpers;
using PribeMex.Common.RestClient;

namespace PribeMex.Revit.UI.ViewModel
{
    /// <summary>
    /// Registers a model under a new file name with a discipline; the name is accepted only when
    /// the project does not hold it and the server finds it free.
    /// </summary>
    public class CreateNewSourceFileViewModel
    {
        /// <summary>
        /// This is the project's existing file names. The view model only reads them, for the
        /// duplicate check in Create.
        /// </summary>
        private readonly ObservableCollection<string> _fileNames;
        private readonly int _projectId;
        private readonly int _databaseId;
        private readonly IItemsAsync _itemsAsync;

        public List<string> DisciplineOptions { get; }
        public string FileName { get; set; }
        public string Discipline { get; set; }
        public bool Canceled { get; private set; }
        public RelayCommand CreateCommand { get; }
        public RelayCommand CancelCommand { get; }

        public event Action OnClose;

        /// <summary>
        /// The model's own file name is offered as the new name.
        /// </summary>
        public CreateNewSourceFileViewModel(List<string> disciplines, ObservableCollection<string> fileNames, string name, int projectId, int databaseId, IItemsAsync itemsAsync)
        {
            DisciplineOptions = disciplines;
            _fileNames = fileNames;
            FileName = name;
            _projectId = projectId;
            _databaseId = databaseId;
            _itemsAsync = itemsAsync;

            CreateCommand = new RelayCommand(o => Create());
            CancelCommand = new RelayCommand(o =>
            {
                Canceled = true;
                OnClose?.Invoke();
            });
        }

        private void Create()
        {
            if (string.IsNullOrWhiteSpace(FileName) || string.IsNullOrWhiteSpace(Discipline))
            {
                TaskDialog.Show("Error", "Please enter a file name and select a discipline.");
                return;
            }

            // The comparison ignores case, so "Model.rvt" and "MODEL.RVT" count as the same name.
            if (_fileNames.Any(x => string.Equals(x, FileName, StringComparison.InvariantCultureIgnoreCase)))
            {
                TaskDialog.Show("Error", "This file name is already registered in the project, please select it from the list.");
                return;
            }

            // The server answers with a message rather than a flag: null, empty or whitespace
            // means the name is free, and any other text is shown to the user as the reason it is
            // not.
            var message = _itemsAsync.IsFilenameAvailable(_databaseId, _projectId, FileName);
            if (!string.IsNullOrWhiteSpace(message))
            {
                TaskDialog.Show("Error", message);
                return;
            }

            // On success Canceled stays false, which tells the OnClose handler to go ahead with
            // FileName and Discipline.
            OnClose?.Invoke();
        }
    }
}
