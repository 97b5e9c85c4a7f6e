using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Prisalix.Revit.Configuration;
using Prisalix.Revit.Helpers;
using Prisalix.Revit.Ribbon;
using Xunit;

namespace PribeMex.Tests
{
    public class PrisalixRevitTests
    {
        /// <summary>
        /// The settings type written into and read back from a model.
        /// </summary>
        public class Prefs
        {
            public int ProjectId { get; set; }
        }

        [Fact]
        public void SettingsSavedIntoAModelAreReadBack()
        {
            var manager = new DocumentProjectManager();
            var schemaId = Guid.NewGuid();
            var document = new Document();

            // A document with nothing saved gives null, with or without a name.
            Assert.Null(manager.GetConfiguration<Prefs>(document, schemaId));
            Assert.Null(manager.GetConfiguration<Prefs>(document, schemaId, "Prefs"));

            manager.SaveConfiguration(document, new Prefs { ProjectId = 7 }, schemaId, "PrefsSchema");
            manager.SaveConfiguration(document, new Prefs { ProjectId = 9 }, schemaId, "PrefsSchema", "Prefs");
            // The named save replaces 9 with 10, while the unnamed entry keeps 7.
            manager.SaveConfiguration(document, new Prefs { ProjectId = 10 }, schemaId, "PrefsSchema", "Prefs");

            Assert.Equal(7, manager.GetConfiguration<Prefs>(document, schemaId).ProjectId);
            Assert.Equal(10, manager.GetConfiguration<Prefs>(document, schemaId, "Prefs").ProjectId);
            Assert.Null(manager.GetConfiguration<Prefs>(document, schemaId, "Other"));
            // Settings belong to one document; a new one holds none.
            Assert.Null(manager.GetConfiguration<Prefs>(new Document(), schemaId));
        }

        [Fact]
        public void SettingsAreReadFromAnAddInsConfig()
        {
            // Both ways of reading the value look in the test assembly's config.
            Assert.Equal("Local", ConfigHelper.GetConfigProperty("Regions", GetType()));
            Assert.Equal("Local", new ConfigurationService(GetType().Assembly).GetConfigValue("Regions"));
        }

        public class PlainCommand : IExternalCommand
        {
            public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) => Result.Succeeded;
        }

        public class AvailableCommand : PlainCommand, IExternalCommandAvailability
        {
            public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories) => true;
        }

        [Fact]
        public void AddButtonNamesTheCommandAndItsAvailabilityClass()
        {
            var panel = new RibbonPanel("Tab");
            // The button gets the command type's FullName and the Location of its assembly.
            var plain = panel.AddButton<PlainCommand>("Plain", "tip");
            var available = panel.AddButton<AvailableCommand>("Available");

            Assert.Equal(typeof(PlainCommand).FullName, plain.ClassName);
            Assert.Equal(typeof(PlainCommand).Assembly.Location, plain.AssemblyName);
            Assert.Equal("tip", plain.ToolTip);
            // PlainCommand does not implement IExternalCommandAvailability, so no availability
            // class is set.
            Assert.Null(plain.AvailabilityClassName);
            Assert.Equal(typeof(AvailableCommand).FullName, available.AvailabilityClassName);
            // Different names keep AddItem from refusing the second button.
            Assert.Equal(2, panel.GetItems().Count);
        }

        [Fact]
        public void ParameterValuesAsText()
        {
            Assert.Equal("42", new Parameter("Count", 42).GetParameterValueAsString());
            Assert.Equal("Text", new Parameter("Mark", "Text").GetParameterValueAsString());
            Assert.Equal("5", new Parameter("Level", new ElementId(5)).GetParameterValueAsString());
            // When ValueString is set, it wins over the raw number.
            Assert.Equal("3000 mm", new Parameter("Width", 9.84) { ValueString = "3000 mm" }.GetParameterValueAsString());
        }
    }
}
