/*
 * Window code-behind that only loads its XAML layout.
 */
namespace PribeMex.IFC.UI
{
	public partial class ConfiguratorView : System.Windows.Window
	{
		public ConfiguratorView()
		{
			InitializeComponent();
		}
	}
}
