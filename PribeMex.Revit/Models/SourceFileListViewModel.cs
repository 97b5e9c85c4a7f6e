/*
 * Bindable row for one source file in a list view. Each property with a backing field raises a
 * change notification through RaisePropertyChangedEvent, while Id, Enabled, FileNameUnavailable
 * and FileNameUnavailableMessage are plain auto-properties. SetUnselectedFileOptions rebuilds the
 * row's choices from the file names still free and keeps the row's registered file name when one
 * is set.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using Prisalix.UI.Helpers;

namespace PribeMex.Revit.Models
{
    public class SourceFileListViewModel : ObservableObject
    {
        public int Id { get; set; }

        private string _name;
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChangedEvent(nameof(Name));
            }
        }

        private bool _registered;
        public bool Registered
        {
            get => _registered;
            set
            {
                _registered = value;
                RaisePropertyChangedEvent(nameof(Registered));
            }
        }

        private string _registeredFileName;
        public string RegisteredFileName
        {
            get => _registeredFileName;
            set
            {
                _registeredFileName = value;
                RaisePropertyChangedEvent(nameof(RegisteredFileName));
            }
        }

        private string _discipline;
        public string Discipline
        {
            get => _discipline;
            set
            {
                _discipline = value;
                RaisePropertyChangedEvent(nameof(Discipline));
            }
        }

        private bool _isRoomDefining;
        public bool IsRoomDefining
        {
            get => _isRoomDefining;
            set
            {
                _isRoomDefining = value;
                RaisePropertyChangedEvent(nameof(IsRoomDefining));
            }
        }

        private bool _isControlFile;
        public bool IsControlFile
        {
            get => _isControlFile;
            set
            {
                _isControlFile = value;
                RaisePropertyChangedEvent(nameof(IsControlFile));
            }
        }

        private ObservableCollection<string> _unselectedFileOptions;
        public ObservableCollection<string> UnselectedFileOptions
        {
            get => _unselectedFileOptions;
            set
            {
                _unselectedFileOptions = value;
                 RaisePropertyChangedEvent(nameof(UnselectedFileOptions));
            }
        }

        /// <summary>
        /// Sync can only become true on a registered row, so Registered must be set before Sync;
        /// changing Registered later leaves Sync as it is.
        /// </summary>
        private bool _sync;
        public bool Sync
        {
            get => _sync;
            set
            {
                if (Registered)
                    _sync = value;
                else
                    _sync = false;
                RaisePropertyChangedEvent(nameof(Sync));
            }
        }

        public bool Enabled { get; set; }

        public bool FileNameUnavailable { get; set; }

        public string FileNameUnavailableMessage { get; set; }

        /// <summary>
        /// Updates the collection in place, then replaces it with a distinct, alphabetically sorted
        /// copy. Example: current {"A","B"}, RegisteredFileName "B", options {"C","A"}. B stays as
        /// the registered name, A stays as still offered, and C is added, giving {"A","B","C"}.
        /// </summary>
        public void SetUnselectedFileOptions( List<string> options )
        {
            // The collection is created here when null, so a fresh row can be filled on its first
            // call.
            if ( UnselectedFileOptions == null ) UnselectedFileOptions = new ObservableCollection<string>();
            
            //Add the registered file
            if ( !string.IsNullOrWhiteSpace( RegisteredFileName ) && !UnselectedFileOptions.Contains( RegisteredFileName ) )
                UnselectedFileOptions.Add( RegisteredFileName );

            //Remove options that are selected in other source file rows
            var removeOptions = new List<string>();
            // Removals are gathered first because removing from an ObservableCollection inside its
            // own foreach throws InvalidOperationException.
            foreach ( var o in UnselectedFileOptions )
            {
                if ( options.Contains(o)) continue;
                if ( o == RegisteredFileName ) continue; //Keep the registered filename option even for unused filenames
                removeOptions.Add( o );
            }
            removeOptions.ForEach( x => UnselectedFileOptions.Remove( x ) );


            //Add the new options
            foreach ( var o in options )
            {
                if ( UnselectedFileOptions.Contains(o)) continue;
                UnselectedFileOptions.Add( o );
            }
            
            //Sort
            UnselectedFileOptions = new ObservableCollection<string>( UnselectedFileOptions.Distinct().OrderBy( x => x ) ); 

            RaisePropertyChangedEvent(nameof(UnselectedFileOptions));
        }
    }
}
