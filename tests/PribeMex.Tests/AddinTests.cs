using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LiteDB;
using PribeMex.Common.Helpers;
using PribeMex.Common.Models;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;
using PribeMex.Revit.Commands;
using PribeMex.Revit.Project;
using PribeMex.Revit.SharedProject.Commands;
using PribeMex.Revit.UI.ViewModel;
using Prisalix.UI.Managers;
using Xunit;

namespace PribeMex.Tests
{
    /// <summary>
    /// Configure, the scheduled run, the project loading with Analytics, Info and Logout, on models built here and the hosted
    /// stand-in server (workspace 1, projects 10 "Tower" and 11). Files get names of their own, as
    /// the server is shared; tasks put into Scheduler.db are deleted again.
    /// </summary>
    [Collection("Server")]
    public class AddinTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        private readonly IItemsAsync _items;
        /// <summary>
        /// Shared by every model and run in a test; Run adds each model to its Files before opening
        /// it by path.
        /// </summary>
        private readonly Application _app = new Application { Username = "jo", VersionNumber = "2024" };
        /// <summary>
        /// Ids of tasks Run put into Scheduler.db, for Dispose to delete.
        /// </summary>
        private readonly List<Guid> _taskIds = new List<Guid>();
        /// <summary>
        /// Temp model files made by Model(), for Dispose to delete.
        /// </summary>
        private readonly List<string> _paths = new List<string>();

        public AddinTests(ServerFixture fixture)
        {
            _fixture = fixture;
            _items = fixture.SignedIn();
        }

        public void Dispose()
        {
            // Deletes only the files on disk; the entries Model() put into BasicFileInfo.Files
            // stay.
            _paths.ForEach(File.Delete);
            // No Scheduler.db yet: this test saved nothing.
            if (!File.Exists(ScheduleManager.DbPath)) return;
            // Shared connection mode opens the file for each operation, so the test does not hold
            // it open against the scheduler code.
            using (var db = new LiteDatabase(new ConnectionString { Filename = ScheduleManager.DbPath, Connection = ConnectionType.Shared }))
            {
                // Deleting an id that was never saved returns false in LiteDB rather than
                // throwing.
                _taskIds.ForEach(id => db.GetCollection<ScheduledTaskModel>("tasks").Delete(id));
            }
        }

        [Fact]
        public void ConfigureSavesTheFilesAndTheModelsSettingsAfterRefusingBadRows()
        {
            var (host, link) = (Model(), Model());
            var (hostName, linkName, alias) = (Name(host), Name(link), "alias-" + Name(link));
            var closed = false;
            // Project 11 on database 1, the link as the only linked document, index 0, and a close
            // callback that sets closed.
            var viewModel = new ConfiguratorViewModel(_items.GetSourceFilesByProjectId(1, 11), new List<Document> { link }, 0, hostName, 1, 11, _items, () => closed = true, host);
            var (baseRow, linkRow) = (viewModel.BaseSourceFiles.Single(), viewModel.SourceFileListView.Single());

            // The first save is refused because the base row has no registered name yet.
            Assert.Contains("registered filename for the base file", Save(viewModel));
            baseRow.RegisteredFileName = hostName;
            baseRow.Discipline = "Architecture";
            baseRow.IsControlFile = true;
            linkRow.RegisteredFileName = hostName;
            linkRow.Discipline = "Structure";
            // Both rows now carry the host's name, so the duplicate check refuses the save.
            Assert.Contains("Duplicate registered filename", Save(viewModel));
            linkRow.RegisteredFileName = alias;
            linkRow.IsControlFile = true;
            // Distinct names but two control files, so the save is refused again.
            Assert.Contains("more than one control file", Save(viewModel));
            Assert.False(closed);
            // None of the refused saves closed the window or wrote rows to the server.
            Assert.DoesNotContain(_items.GetSourceFilesByProjectId(1, 11), x => x.Name == hostName);

            // The asserts below show the host's control flag ends false, so checking the link row
            // leaves it as the only control file.
            viewModel.CheckedCommand.Execute(linkRow);
            Assert.Contains("Configuration Saved", Save(viewModel));

            var saved = _items.GetSourceFilesByProjectId(1, 11).ToDictionary(x => x.Name);
            Assert.Equal("Architecture False", saved[hostName].Discipline + " " + saved[hostName].IsControlFile);
            // The link is stored under its own file name with the alias as LastAlias, and the
            // alias gets a registered row of its own.
            Assert.Equal(alias + " True", saved[linkName].LastAlias + " " + saved[linkName].IsControlFile);
            Assert.True(saved[alias].Registered);
            var settings = new ProjectFileManager(host, null, _items).Get();
            // The settings kept in the host point at database 1, project 11 and the host's new
            // server row.
            Assert.Equal(new[] { 1, 11, saved[hostName].Id }, new[] { settings.DatabaseId, settings.ProjectId, settings.SourceFileId });
            Assert.True(closed);
        }

        [Fact]
        public void ScheduledRunSyncsTheModelAndItsLinkAndRecordsSuccessAndFailureInTheTasksHistory()
        {
            var (host, link) = (Model(), Model());
            // AddElement returns the element, so the link type's Id can go straight into the
            // instance.
            host.AddElement(new RevitLinkInstance { LinkDocument = link, TypeId = host.AddElement(new RevitLinkType { Name = Name(link) }).Id });
            var settings = Configured(host, link);
            // The second run uses a fresh model that was never configured, so it must fail.
            var (done, failed) = (Run(host), Run(Model()));

            var success = done.History.Single();
            Assert.Equal(ScheduledTaskResult.Success, success.Result);
            Assert.True(success.ExportStarted <= success.ExportFinished);
            // Run creates the task with IsNewSchedule true, so this shows the run cleared it.
            Assert.False(done.IsNewSchedule);
            var failure = failed.History.Single();
            Assert.Equal(ScheduledTaskResult.Failure, failure.Result);
            Assert.Contains("not configured", failure.ErrorMessage);
            Assert.NotNull(failure.ExportFinished);
            var linkFile = _items.GetSourceFileByIdAndName(1, 10, Name(link)).Id;
            // The store is locked while it is read because the hosted server writes to it.
            lock (_fixture.Server.Store)
            {
                // Item keys of the logged crawls for one file.
                IEnumerable<string> Uploaded(int file) => _fixture.Server.Store.Crawls.Where(x => x.FileId == file && x.Log != null).SelectMany(x => x.Items.Keys);
                Assert.Contains("uploadComplete", Uploaded(settings.SourceFileId));
                Assert.Contains("uploadComplete", Uploaded(linkFile));
            }
        }

        [Fact]
        public void ProjectLoaderLoadsAConfiguredModelWithItsProjectAndLinks()
        {
            // Only the second model is registered; the third is linked but unknown to the server.
            var (host, registered, unregistered) = (Model(), Model(), Model());
            foreach (var linkDoc in new[] { registered, unregistered })
            {
                host.AddElement(new RevitLinkInstance { LinkDocument = linkDoc, TypeId = host.AddElement(new RevitLinkType { Name = Name(linkDoc) }).Id });
            }
            var settings = Configured(host, registered);
            var open = new DocumentSet();
            foreach (var doc in new[] { host, registered, unregistered }) open.Insert(doc);

            var result = new ProjectLoader(host, open).Init(true, true, false, false);

            Assert.True(result.RunResult);
            Assert.Equal(settings.SourceFileId, result.ProjectFileModel.SourceFileId);
            Assert.Equal("Tower", result.ProjectModel.Name);
            Assert.Equal(new object[] { registered, unregistered }, result.LinkedDocuments);
            // Links come first in their link order, then the host; the unregistered link is listed
            // with Registered false.
            Assert.Equal(new[] { Name(registered) + " True", Name(unregistered) + " False", Name(host) + " True" },
                result.SourceFiles.Select(x => x.Name + " " + x.Registered));
            // Loading from the unregistered link fails because it holds no settings.
            Assert.False(new ProjectLoader(unregistered, open).Init(true, true, false, false).RunResult);

            var analytics = new AnalyticsViewModel(result);
            Assert.Equal(new[] { Name(registered) + " True", Name(unregistered) + " False", Name(host) + " True" },
                analytics.SourceFileListView.Select(x => x.Name + " " + x.Registered));
        }

        [Fact]
        public void InfoShowsTheSignedInUserAndLogoutSignsOut()
        {
            var data = new ExternalCommandData { Application = new UIApplication(_app) };
            string message = null;

            Assert.Contains("User: " + _fixture.Server.Store.User.Username, Output(() => new InformationCommand().Execute(data, ref message, null)));
            Assert.Equal(Result.Succeeded, new LoginLogoutCommand().Execute(data, ref message, null));
            // After the logout command, a fresh helper sees no signed-in user.
            Assert.False(new LoginHelper(IntPtr.Zero).IsLoggedIn());
        }

        /// <summary>
        /// Runs a new task for the model as the scheduled Revit does, opening it with its links,
        /// and reads the task back.
        /// </summary>
        private ScheduledTaskModel Run(Document model)
        {
            var task = new ScheduledTaskModel { SourceFileName = Name(model), FilePath = model.PathName, IsNewSchedule = true };
            // Recorded before the run, so Dispose deletes the task even if the run throws.
            _taskIds.Add(task.Id);
            _app.Files.Add(model);
            var opened = new UIApplication(_app).OpenAndActivateDocument(task.FilePath);

            new ScheduledTaskProcessor(opened.Document, opened.Application, new Progress()).Run(task, true, false);

            // Read back through a new manager, so the result comes from Scheduler.db.
            return new ScheduleManager().GetTask(task.Id);
        }

        private static string Save(ConfiguratorViewModel viewModel) => Output(() => viewModel.MakeItSoCommand.Execute(null));

        /// <summary>
        /// What the action writes to the console, where the stand-in's TaskDialog shows its text.
        /// </summary>
        private static string Output(Action action)
        {
            // Console.Out is process-wide, so the finally restores it even when the action throws.
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }

            return output.ToString();
        }

        /// <summary>
        /// Registers the host and the given links in project 10 and keeps the settings in the host.
        /// </summary>
        private ProjectFileModel Configured(Document host, params Document[] links)
        {
            // Host first, then the links, all saved to database 1, project 10 as Architecture.
            _items.SaveSourceFiles(1, 10, new[] { host }.Concat(links).Select(x => new SourceFileModel { Name = Name(x), Discipline = "Architecture" }).ToList());
            // The host's server id is looked up by name after the save.
            var settings = new ProjectFileModel { DatabaseId = 1, ProjectId = 10, SourceFileId = _items.GetSourceFileByIdAndName(1, 10, Name(host)).Id };
            new ProjectFileManager(host, links.ToList(), _items).SaveFile(settings);
            return settings;
        }

        /// <summary>
        /// A model with a wall, on disk as the file-info builders need it.
        /// </summary>
        private Document Model()
        {
            // A new Guid per file keeps names apart on the shared server.
            var path = Path.Combine(Path.GetTempPath(), $"addin-{Guid.NewGuid():N}.rvt");
            _paths.Add(path);
            File.WriteAllText(path, "model");
            // BasicFileInfo.Files is static and shared, hence the lock; 2024 matches _app's
            // VersionNumber.
            lock (BasicFileInfo.Files) BasicFileInfo.Files[path] = new BasicFileInfo { Format = "2024" };
            var doc = new Document { Title = Path.GetFileNameWithoutExtension(path), PathName = path, Application = _app };
            doc.AddElement(new Wall { Category = new Category(BuiltInCategory.OST_Walls, "Walls") });
            return doc;
        }

        private static string Name(Document doc) => Path.GetFileName(doc.PathName);

        /// <summary>
        /// Progress calls are all ignored; ProgressManagerClose is never raised.
        /// </summary>
        private class Progress : IProgressManager
        {
            public event EventHandler ProgressManagerClose;
            public void SetIndeterminate() { }
            public void Close(bool isClosing = false) { }
            public void Update(int index) { }
            public void SetStatusText(string msg) { }
            public void Increment(int count) { }
            public void Init(int count) { }
        }
    }
}
