// Stand-in for Revit's API (a CAD host program that cannot run here): commands, ribbon, task dialog, UI application and documents, dialog events.
using System;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
	/// <summary>
	/// Revit's Result also has Failed; this stub has no such value.
	/// </summary>
	public enum Result { Succeeded, Cancelled }

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalCommandAvailability
	{
		bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
	}

	public class ExternalCommandData
	{
		public UIApplication Application { get; set; }
	}

	public enum ContextualHelpType { Url }

	public class ContextualHelp
	{
		public ContextualHelp(ContextualHelpType helpType, string helpPath) { }
	}

	public class PushButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) { Name = name; AssemblyName = assemblyName; ClassName = className; }
		internal string Name { get; }
		internal string AssemblyName { get; }
		internal string ClassName { get; }
		// Nobody presses F1 on a button here.
		public void SetContextualHelp(ContextualHelp help) { }
	}

	public class PushButton
	{
		internal string Name { get; set; }
		public string AssemblyName { get; internal set; }
		public string ClassName { get; internal set; }
		public string AvailabilityClassName { get; set; }
		public string ToolTip { get; set; }
		public object Image { get; set; } // an ImageSource in Revit; object here, so the ribbon loads where WPF does not
		public object LargeImage { get; set; }
	}

	public class RibbonPanel
	{
		readonly List<PushButton> _items = new List<PushButton>();
		/// <summary>
		/// The panel name is ignored, so Title starts null; in Revit the panel keeps the name it
		/// was created with.
		/// </summary>
		public RibbonPanel(string name) { }
		public string Title { get; set; }
		public IList<PushButton> GetItems() => _items;

		/// <summary>Adds a button; a second item with the same name fails.</summary>
		public PushButton AddItem(PushButtonData d)
		{
			if (_items.Exists(i => i.Name == d.Name))
				throw new ArgumentException("An item named " + d.Name + " is already on the panel.");
			var b = new PushButton { Name = d.Name, AssemblyName = d.AssemblyName, ClassName = d.ClassName };
			_items.Add(b);
			return b;
		}
	}

	public enum TaskDialogResult { Ok, CommandLink2 }

	public static class TaskDialog
	{
		/// <summary>
		/// Revit shows a modal dialog; this stub only writes the title and text to the console.
		/// </summary>
		public static void Show(string title, string mainInstruction) => Console.WriteLine(title + ": " + mainInstruction);
	}

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public class UIApplication
	{
		public UIApplication(Application application) { Application = application; }
		public Application Application { get; }
		public UIDocument ActiveUIDocument { get; private set; }

		public UIDocument OpenAndActivateDocument(string fileName) => Activate(new FilePath(fileName));
		/// <summary>
		/// The open options and detachAndPrompt are ignored; the model is simply opened and made
		/// active.
		/// </summary>
		public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt) => Activate(modelPath);
		UIDocument Activate(ModelPath path) => ActiveUIDocument = new UIDocument(Application.Open(path), this);
	}

	public class UIDocument
	{
		internal UIDocument(Document document, UIApplication application) { Document = document; Application = application; }
		public Document Document { get; }
		public UIApplication Application { get; }
	}

	/// <summary>What an add-in gets at start-up: the ribbon and the host's events.</summary>
	public class UIControlledApplication
	{
		readonly HashSet<string> _tabs = new HashSet<string>();
		public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }
		public ControlledApplication ControlledApplication { get; }
#pragma warning disable CS0067 // the stand-in shows no dialogs
		public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
#pragma warning restore CS0067

		public void CreateRibbonTab(string tabName)
		{
			if (!_tabs.Add(tabName)) throw new ArgumentException("The tab " + tabName + " already exists.");
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName) =>
			_tabs.Contains(tabName) ? new RibbonPanel(panelName) : throw new ArgumentException("No tab " + tabName + ".");
	}
}

namespace Autodesk.Revit.UI.Events
{
	/// <summary>Never raised: the stand-in shows no dialogs.</summary>
	public class DialogBoxShowingEventArgs : EventArgs
	{
		public string DialogId { get; }
		public bool Cancellable { get; }
		public void Cancel() { }
		public bool OverrideResult(int resultCode) => true;
	}
}
