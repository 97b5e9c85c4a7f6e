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

		/// <summary>
		/// Opens a model with its loaded links. A local file on disk that Files does not hold opens
		/// as a plain empty model with its path and title, as its contents cannot be read here.
		/// </summary>
		internal Document Open(ModelPath path)
		{
			var doc = Files.FirstOrDefault(d => path is FilePath ? !d.IsModelInCloud && string.Equals(d.PathName, path.UserVisiblePath, StringComparison.OrdinalIgnoreCase)
				: d.CloudModelPath?.ProjectGuid == path.ProjectGuid && d.CloudModelPath.ModelGuid == path.ModelGuid);
			if (doc == null && path is FilePath && File.Exists(path.UserVisiblePath))
				Files.Add(doc = new Document { PathName = path.UserVisiblePath, Title = Path.GetFileNameWithoutExtension(path.UserVisiblePath) });
			if (doc == null) throw new FileNotFoundException("No such model.", path.UserVisiblePath);
			foreach (var opened in new[] { doc }.Concat(doc.Elements.OfType<RevitLinkInstance>().Select(x => x.LinkDocument).Where(x => x != null)))
			{
				opened.Application = this;
				Documents.Insert(opened);
			}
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
