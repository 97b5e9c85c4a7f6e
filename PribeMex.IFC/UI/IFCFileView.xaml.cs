/*
 * Creates its view model as the data context and, once the view has loaded, opens the file picker
 * through StartFile.
 */
using System.Windows;
using PribeMex.IFC.UI;

namespace PribeMex.IFC.UI
{
    public partial class IFCFileView
    {
        public IFCFileView()
        {
            var vm = new IfcFileViewModel();
            this.DataContext = vm;
            this.Loaded += (o, r) =>
            {
                vm.StartFile();
            };
            InitializeComponent();
        }
    }
}
