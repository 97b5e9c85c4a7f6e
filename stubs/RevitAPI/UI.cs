// Stand-in for Revit's API (a CAD host program that cannot run here): commands, ribbon, task dialog, UI application and documents, dialog events.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
	public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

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

	public enum ContextualHelpType { None, Url, ContextId, ChmFile, HelpTopicUrl }

	public class ContextualHelp
	{
		public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
		public ContextualHelpType HelpType { get; }
		public string HelpPath { get; }
	}

	public abstract class RibbonItemData
	{
		protected RibbonItemData(string name) { Name = name; }
		public string Name { get; }
		public string Text { get; set; }
		public string ToolTip { get; set; }
		public ContextualHelp ContextualHelp { get; private set; }
		public void SetContextualHelp(ContextualHelp help) { ContextualHelp = help; }
	}

	public class ButtonData : RibbonItemData
	{
		public ButtonData(string name, string text, string assemblyName, string className) : base(name)
		{
			Text = text; AssemblyName = assemblyName; ClassName = className;
		}
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
		public string AvailabilityClassName { get; set; }
		public object Image { get; set; } // an ImageSource in Revit; object here, so the ribbon loads where WPF does not
		public object LargeImage { get; set; }
	}

	public class PushButtonData : ButtonData
	{
		public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text, assemblyName, className) { }
	}

	public abstract class RibbonItem
	{
		public string Name { get; internal set; }
		public string ItemText { get; set; }
		public string ToolTip { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
		public ContextualHelp ContextualHelp { get; private set; }
		public void SetContextualHelp(ContextualHelp help) { ContextualHelp = help; }
		public ContextualHelp GetContextualHelp() => ContextualHelp;
	}

	public class PushButton : RibbonItem
	{
		public string AssemblyName { get; set; }
		public string ClassName { get; set; }
		public string AvailabilityClassName { get; set; }
		public object Image { get; set; }
		public object LargeImage { get; set; }
	}

	public class RibbonPanel
	{
		readonly List<RibbonItem> _items = new List<RibbonItem>();
		public RibbonPanel(string name) { Name = name; }
		public string Name { get; }
		public string Title { get; set; }
		public IList<RibbonItem> GetItems() => _items.AsReadOnly();

		/// <summary>Adds a button; a second item with the same name fails.</summary>
		public RibbonItem AddItem(RibbonItemData itemData)
		{
			if (_items.Exists(i => i.Name == itemData.Name))
				throw new ArgumentException("An item named " + itemData.Name + " is already on the panel.");
			if (!(itemData is PushButtonData d)) throw new NotSupportedException(itemData.GetType().Name);
			var b = new PushButton
			{
				Name = d.Name, ItemText = d.Text, AssemblyName = d.AssemblyName, ClassName = d.ClassName, ToolTip = d.ToolTip,
				AvailabilityClassName = d.AvailabilityClassName, Image = d.Image, LargeImage = d.LargeImage
			};
			if (d.ContextualHelp != null) b.SetContextualHelp(d.ContextualHelp);
			_items.Add(b);
			return b;
		}
	}

	public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close, CommandLink1, CommandLink2, CommandLink3, CommandLink4 }

	public class TaskDialog
	{
		public static TaskDialogResult Show(string title, string mainInstruction)
		{
			Console.WriteLine(title + ": " + mainInstruction);
			return TaskDialogResult.Close;
		}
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
		public UIDocument ActiveUIDocument { get; set; }

		public UIDocument OpenAndActivateDocument(string fileName) => Activate(Application.OpenDocumentFile(fileName));
		public UIDocument OpenAndActivateDocument(ModelPath modelPath, OpenOptions openOptions, bool detachAndPrompt) =>
			Activate(Application.OpenDocumentFile(modelPath, openOptions));
		UIDocument Activate(Document doc) => ActiveUIDocument = new UIDocument(doc) { Application = this };
	}

	public class UIDocument
	{
		public UIDocument(Document document) { Document = document; }
		public Document Document { get; }
		public UIApplication Application { get; set; }
	}

	/// <summary>What an add-in gets at start-up: the ribbon and the host's events.</summary>
	public class UIControlledApplication
	{
		readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();
		public UIControlledApplication(ControlledApplication controlledApplication) { ControlledApplication = controlledApplication; }
		public ControlledApplication ControlledApplication { get; }
		public event EventHandler<DialogBoxShowingEventArgs> DialogBoxShowing;
		/// <summary>What the host does before it shows a dialog.</summary>
		public void RaiseDialogBoxShowing(DialogBoxShowingEventArgs e) => DialogBoxShowing?.Invoke(this, e);

		public void CreateRibbonTab(string tabName)
		{
			if (_tabs.ContainsKey(tabName)) throw new ArgumentException("The tab " + tabName + " already exists.");
			_tabs[tabName] = new List<RibbonPanel>();
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if (!_tabs.TryGetValue(tabName, out var panels)) throw new ArgumentException("No tab " + tabName + ".");
			var panel = new RibbonPanel(panelName);
			panels.Add(panel);
			return panel;
		}

		public List<RibbonPanel> GetRibbonPanels(string tabName) => _tabs[tabName].ToList();
	}
}

namespace Autodesk.Revit.UI.Events
{
	public class DialogBoxShowingEventArgs : EventArgs
	{
		public DialogBoxShowingEventArgs(string dialogId, bool cancellable) { DialogId = dialogId; Cancellable = cancellable; }
		public string DialogId { get; }
		public bool Cancellable { get; }
		public bool IsCancelled { get; private set; }
		/// <summary>The answer given in the user's place; null when none.</summary>
		public int? OverriddenResult { get; private set; }
		public void Cancel()
		{
			if (!Cancellable) throw new InvalidOperationException("The dialog cannot be cancelled.");
			IsCancelled = true;
		}
		public bool OverrideResult(int resultCode) { OverriddenResult = resultCode; return true; }
	}
}
