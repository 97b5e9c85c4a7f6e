// Example host doing Revit's part for the add-in (Revit cannot run here), on the Revit stand-in: it reads PribeMex.addin, starts the application it names and, given --DeepSpaceRevitTask=<id>, raises ApplicationInitialized.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        /// <summary>
        /// The manifest is read from beside this program; its assembly path is relative to the
        /// manifest, as Revit takes it.
        /// </summary>
        public static void Main(string[] args)
        {
            var manifest = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PribeMex.addin");
            var addIn = XDocument.Load(manifest).Root.Elements("AddIn").First(x => (string)x.Attribute("Type") == "Application");
            var assembly = Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly")));
            var app = (IExternalApplication)assembly.CreateInstance((string)addIn.Element("FullClassName"));

            var controlledApplication = new ControlledApplication(new Application { Username = Environment.UserName });
            var uiControlledApplication = new UIControlledApplication(controlledApplication);
            Console.WriteLine((string)addIn.Element("FullClassName") + ".OnStartup: " + app.OnStartup(uiControlledApplication));

            // The add-in reads the task id from this process's own command line.
            if (args.Any(x => x.StartsWith("--DeepSpaceRevitTask=", StringComparison.OrdinalIgnoreCase)))
            {
                controlledApplication.RaiseApplicationInitialized();
            }
        }
    }
}
