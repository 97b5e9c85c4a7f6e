// Stand-in for Revit's API (a CAD host program that cannot run here): the application, its events, attributes, exceptions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
	public class Application
	{
		public string Username { get; set; } = "";
		public string VersionNumber { get; set; } = "";
		/// <summary>The documents open in this session.</summary>
		public DocumentSet Documents { get; } = new DocumentSet();
		/// <summary>The models this session can open: on disk by PathName, in the cloud by CloudModelPath.</summary>
		public List<Document> Files { get; } = new List<Document>();

		internal Document Open(ModelPath path)
		{
			var doc = Files.FirstOrDefault(d => path is FilePath ? !d.IsModelInCloud && string.Equals(d.PathName, path.UserVisiblePath, StringComparison.OrdinalIgnoreCase)
				: d.CloudModelPath?.ProjectGuid == path.ProjectGuid && d.CloudModelPath.ModelGuid == path.ModelGuid)
				?? throw new FileNotFoundException("No such model.", path.UserVisiblePath);
			doc.Application = this;
			Documents.Insert(doc);
			return doc;
		}
	}

	public class ControlledApplication
	{
		readonly Application _application;
		public ControlledApplication(Application application) { _application = application; }
		public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
		/// <summary>What the host does once it has started: handlers get the Application as sender.</summary>
		public void RaiseApplicationInitialized() => ApplicationInitialized?.Invoke(_application, new ApplicationInitializedEventArgs());
	}
}

namespace Autodesk.Revit.DB.Events
{
	public class ApplicationInitializedEventArgs : EventArgs { }
}

namespace Autodesk.Revit.Attributes
{
	public enum RegenerationOption { Manual }
	public enum TransactionMode { Manual }

	public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { } }
	public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { } }
}

namespace Autodesk.Revit.Exceptions
{
	public class InvalidOperationException : Exception { public InvalidOperationException(string message) : base(message) { } }
	public class CentralModelException : Exception { }
}

namespace Autodesk.Windows
{
	public static class ComponentManager
	{
		/// <summary>The host's main window handle: none here.</summary>
		public static IntPtr ApplicationWindow { get; }
	}
}
