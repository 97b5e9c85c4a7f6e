/*
 * Checks the sync: an end-to-end SyncProcess that uploads a host model and its link into data
 * drops on the fixture's server, cancellation from the progress window, and the single builders
 * for positions, grid crossings, room placement, parameters and link matching. Configured builds
 * and registers a two-model project. It returns a factory, so each run gets a SyncProcess over a
 * fresh read of the files from the server. Results are read from the fixture's store while holding
 * a lock on it. Model writes real temporary files, which Dispose deletes. LinkOf wraps a document
 * in a link moved by Turned, so builders can be checked in host and link coordinates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json.Linq;
using PribeMex.Common.Models;
using PribeMex.Lib.Dto;
using PribeMex.Revit.DataBuilders;
using PribeMex.Revit.Helpers;
using PribeMex.Revit.Project;
using PribeMex.Revit.SharedProject.DataBuilders;
using PribeMex.Revit.SharedProject.Models;
using PribeMex.Server;
using Prisalix.UI.Managers;
using Xunit;

namespace PribeMex.Tests
{
    /// <summary>
    /// Sharing the Server collection with RestClientTests means one hosted server, and xUnit runs
    /// the tests of one collection one at a time.
    /// </summary>
    [Collection("Server")]
    public class SyncTests : IDisposable
    {
        private readonly ServerFixture _fixture;
        private readonly List<string> _paths = new List<string>();
        /// <summary>
        /// Every builder call below is made for this file id and workspace 1.
        /// </summary>
        private readonly SourceFileModel _file = new SourceFileModel { Id = 1 };
        /// <summary>
        /// A Progress with no CloseOn never raises its close event, so direct builder calls are not
        /// cancelled by it.
        /// </summary>
        private readonly ProgressStateModel _state = new ProgressStateModel(new Progress());

        public SyncTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Removes the temporary model files Model wrote.
        /// </summary>
        public void Dispose() => _paths.ForEach(File.Delete);

        [Fact]
        public void SyncUploadsHostAndLinkIntoTheirDataDropsThenPlacesElementsInRoomsAndNextSendsUnchangedFilesOnlyTheirMarker()
        {
            var (host, files, sync) = Configured(new Progress());
            // Fresh user names let this test pick out its own drops from everything else in the
            // shared store.
            var (user, again) = ("sync-" + Guid.NewGuid(), "again-" + Guid.NewGuid());

            // The full sync runs first, so the second finds nothing changed on disk.
            sync(false).ProcessDocument(user, true);
            // Nothing changed on disk since: "changed files only" skips both files.
            sync(true).ProcessDocument(again, false);

            var store = _fixture.Server.Store;
            lock (store)
            {
                // Cancelled drops are left out; the rest keep the store's order.
                List<DataDrop> Drops(string name) => store.DataDrops.Where(x => x.UserName == name && !x.Cancelled).ToList();
                var drops = Drops(user);
                // Three drops: the host's, the link's, and a further host drop carrying the room
                // placements.
                Assert.Equal(3, drops.Count);
                // What a file sent into a drop, by endpoint.
                Dictionary<string, List<JObject>> Sent(int file, DataDrop drop) => store.Crawls.Where(x => x.FileId == file && x.Log?.DataDropId == drop.Id)
                    .SelectMany(x => x.Items).GroupBy(x => x.Key).ToDictionary(x => x.Key, x => x.SelectMany(y => y.Value).ToList());
                // Superset allows more endpoints than listed, so only the listed ones are
                // required.
                var hostSets = Sent(files[0].Id, drops[0]);
                Assert.Superset(new HashSet<string> { "documents", "elements", "rooms", "gridIntersects", "elementParameters", "revitWarnings",
                    "views", "monitoredElements", "uploadComplete" }, new HashSet<string>(hostSets.Keys));
                Assert.Superset(new HashSet<string> { "documents", "elements", "rooms", "elementParameters", "uploadComplete" },
                    new HashSet<string>(Sent(files[1].Id, drops[1]).Keys));
                // The host wall monitors the link's wall, so the monitored row names the link's
                // source file.
                Assert.Equal(files[1].Id, (int)hostSets["monitoredElements"].Single()["MonitoredFileId"]);
                var placed = Sent(files[0].Id, drops[2])["spatialLocations"].Single();
                // The door sits at (5, 5, 1) ft. Room 101 spans x 1 to 11, y 0 to 10 and z 0 to 10
                // ft, so the door lands in 101.
                Assert.Equal($"{host.Elements.OfType<FamilyInstance>().Single().Id} 101", $"{placed["RvtElementId"]} {placed["RoomNumber"]}");
                var skipped = Drops(again);
                // On the unchanged run each file sends only its extract log and the completion
                // marker. Sorting makes the comparison independent of send order.
                Assert.Equal(new[] { "rvtExtractLogs", "uploadComplete" }, Sent(files[0].Id, skipped[0]).Keys.OrderBy(x => x));
                Assert.Equal(new[] { "rvtExtractLogs", "uploadComplete" }, Sent(files[1].Id, skipped[1]).Keys.OrderBy(x => x));
            }
        }

        [Fact]
        public void ClosingTheProgressWindowCancelsTheDrops()
        {
            // The window closes at the first status text containing "Uploading", part-way through
            // the sync.
            var (_, _, sync) = Configured(new Progress { CloseOn = "Uploading" });
            var user = "cancel-" + Guid.NewGuid();

            // ThrowsAny accepts OperationCanceledException or any subclass, such as
            // TaskCanceledException.
            Assert.ThrowsAny<OperationCanceledException>(() => sync(false).ProcessDocument(user, false));

            lock (_fixture.Server.Store)
            {
                var drops = _fixture.Server.Store.DataDrops.Where(x => x.UserName == user).ToList();
                // At least one drop was opened before the close, and every drop of this user ends
                // up cancelled.
                Assert.NotEmpty(drops);
                Assert.All(drops, x => Assert.True(x.Cancelled));
            }

            // A builder stopped by the cancel passes it on, as its rows are not all there.
            var doc = new Document();
            doc.Warnings.Add(new FailureMessage(new FailureDefinitionId(Guid.NewGuid())));
            // The token is cancelled from the start, and the one warning gives the builder
            // something to do. Assert.Throws requires exactly TaskCanceledException.
            Assert.Throws<TaskCanceledException>(() => new RevitWarningBuilder(doc, _state, new CancellationToken(true)).BuildDataSet(null, _file, 1));
        }

        [Fact]
        public void ElementPositionsAreMillimetresInTheHostsCoordinates()
        {
            var doc = new Document();
            // One point at (1, 2, 3) ft.
            doc.AddElement(new FamilyInstance { Location = new LocationPoint(new XYZ(1, 2, 3)) });
            var builder = new FamilyInstanceElementBuilder(doc, _state, CancellationToken.None);

            var own = (ElementModel)builder.BuildDataSet(null, _file, 1).Models.Single();
            var linked = (ElementModel)builder.BuildDataSet(LinkOf(doc), _file, 1).Models.Single();

            // Feet times 304.8 gives millimetres: 1, 2 and 3 ft become 304.8, 609.6 and 914.4.
            Assert.Equal(new[] { 304.8m, 609.6m, 914.4m }, new[] { own.RvtPosX, own.RvtPosY, own.RvtPosZ });
            // Through the link, (1, 2) becomes (100 - 2, 1) = (98, 1). Z is unchanged.
            Assert.Equal(new[] { 98 * 304.8m, 304.8m, 914.4m }, new[] { linked.RvtPosX, linked.RvtPosY, linked.RvtPosZ });
        }

        [Fact]
        public void GridsGiveARowForEachOrderedPairThatCrosses()
        {
            var doc = new Document();
            Grid(doc, "A", 0, 0, 50, 0);
            Grid(doc, "B", 0, 10, 50, 10);
            // A and B run along x at y = 0 and y = 10 and never meet. Grid 1 runs along y at x =
            // 10 and crosses both, at (10, 0) and (10, 10) ft.
            Grid(doc, "1", 10, -10, 10, 20);
            var builder = new GridIntersectBuilder(doc, _state, CancellationToken.None);
            // Each row reads names and a crossing point rounded to whole millimetres, sorted so
            // order does not matter.
            string Rows(RevitLinkInstance link) => string.Join(" ", builder.BuildDataSet(link, _file, 1).Models.Cast<GridIntersectModel>()
                .Select(x => $"{x.GridNameA}/{x.GridNameB}:{Math.Round(x.GridIntX.Value)},{Math.Round(x.GridIntY.Value)}").OrderBy(x => x));

            // Each crossing gives two rows, one per naming order. (10, 0) ft is 3048,0 mm and (10,
            // 10) ft is 3048,3048 mm.
            Assert.Equal("1/A:3048,0 1/B:3048,3048 A/1:3048,0 B/1:3048,3048", Rows(null));
            // Through the link, (10, 0) goes to (100, 10), i.e. 30480,3048 mm, and (10, 10) goes
            // to (90, 10), i.e. 27432,3048 mm.
            Assert.Equal("1/A:30480,3048 1/B:27432,3048 A/1:30480,3048 B/1:27432,3048", Rows(LinkOf(doc)));
        }

        [Fact]
        public void RoomsHoldThePointsTakenIntoTheLinksCoordinates()
        {
            var doc = new Document();
            // Points come in millimetres (feet × 304.8) at 1 ft high. R1 spans x 0 to 10 and R2 x
            // 20 to 30, both over y 0 to 10.
            var builder = new SpatialLocationBuilder(doc, _state, CancellationToken.None);
            // Host (95, 5) is (5, 5) in the link, host (95, 25) is (25, 5), host (50, 5) is in no room.
            builder.Init(new[] { (1, 95, 5), (2, 95, 25), (3, 50, 5) }.Select(p => new ElementPointModel
                { RvtElementId = p.Item1, RvtPosX = p.Item2 * 304.8m, RvtPosY = p.Item3 * 304.8m, RvtPosZ = 304.8m }).ToList(),
                new List<Room> { Room(doc, "R1", 0), Room(doc, "R2", 20) });

            // Host points are taken into link coordinates by undoing Turned: (X, Y) goes to (Y,
            // 100 - X). So (50, 5) becomes (5, 50), beyond every room's y range.
            var placed = builder.BuildDataSet(LinkOf(doc), _file, 1).Models.Cast<SpatialLocationModel>();

            // Element 3 lies in no room and gets no row at all.
            Assert.Equal(new[] { "1 R1", "2 R2" }, placed.Select(x => x.RvtElementId + " " + x.RoomNumber));
        }

        [Fact]
        public void ParametersComeOnceInMetricUnitsAndAnnotationCategoriesAreSkipped()
        {
            // Both Walls and Text Notes are registered categories, so the exclusion list, not a
            // missing category, must drop the note.
            var doc = Categorised(new Document());
            var type = doc.AddElement(new ElementType { Parameters = { new Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK, "Type Mark", "T1") } });
            var mark = Mark();
            var width = new Parameter("Width", 2.0) { Id = new ElementId(7) };
            width.Definition.DataType = SpecTypeId.Length;
            // A slope is kept as rise over run: 1 is 45 degrees.
            var pitch = new Parameter("Pitch", 1.0) { Id = new ElementId(8) };
            pitch.Definition.DataType = SpecTypeId.Slope;
            // Mark is given twice but must yield a single row.
            var first = doc.AddElement(new Wall { Category = Walls(), TypeId = type.Id, Parameters = { mark, mark, width, pitch } });
            // The second wall shares the type but has no parameters of its own. The type's row
            // still appears only once, under the first wall.
            doc.AddElement(new Wall { Category = Walls(), TypeId = type.Id });
            // Text Notes is passed to the builder as a category to skip, so this element gives no
            // rows.
            doc.AddElement(new Element { Category = new Category(BuiltInCategory.OST_TextNotes, "Text Notes"), Parameters = { new Parameter("Text", "Hi") } });

            var rows = new ElementParameterBuilder(doc, _state, CancellationToken.None, true, new List<string> { "Text Notes" })
                .BuildDataSet(null, _file, 1).Models.Cast<ElementParameterModel>();

            // Width is a 2 ft length, so it reads 609.6 mm. The slope of 1 reads 45 degrees.
            // InstanceOrType is False for the wall's own parameters and True for its type's.
            Assert.Equal(new[] { first.UniqueId + " False Mark=M1", first.UniqueId + " False Pitch=45", first.UniqueId + " False Width=609.6", first.UniqueId + " True Type Mark=T1" },
                rows.Select(x => $"{x.RvtGuid} {x.InstanceOrType} {x.ParameterName}={x.ParameterValue}").OrderBy(x => x));
        }

        [Fact]
        public void LinksAreMatchedToRegisteredFilesByName()
        {
            var app = new Application { Username = "jo" };
            Document Open(string name) => new Document { PathName = "/models/" + name, Application = app };
            // Host and all three links are open documents of the same application.
            var (host, loaded, unloaded, nested) = (Open("Host.rvt"), Open("Arch.rvt"), Open("Mep.rvt"), Open("Nested.rvt"));
            var open = new DocumentSet();
            foreach (var doc in new[] { host, loaded, unloaded, nested }) open.Insert(doc);
            // An unloaded link is known by its type's name only.
            foreach (var doc in new[] { loaded, unloaded, nested })
                host.AddElement(new RevitLinkInstance { LinkDocument = doc == unloaded ? null : doc,
                    TypeId = host.AddElement(new RevitLinkType { Name = "Mep.rvt", IsNestedLink = doc == nested }).Id });
            // Only Host.rvt and Arch.rvt are registered.
            var registered = new List<SourceFileModel> { new SourceFileModel { Id = 1, Name = "Host.rvt" }, new SourceFileModel { Id = 2, Name = "Arch.rvt" } };

            // Every link type is named Mep.rvt. The loaded link is matched through its own
            // document and the unloaded one through that type name, while the nested link is
            // dropped.
            var links = LinksHelper.GetLinkedDocuments(open, host);
            // Links are listed first, with the host appended last.
            var files = LinksHelper.DetermineRegisteredSourceFiles(registered, links, 1, host);

            Assert.Equal(new[] { loaded, unloaded }, links);
            Assert.Equal(new[] { "Arch.rvt True", "Mep.rvt False", "Host.rvt True" }, files.Select(x => x.Name + " " + x.Registered));
            // Only links whose file is registered stay enabled, so the unregistered Mep.rvt is
            // left out.
            Assert.Equal(new[] { loaded }, LinksHelper.GetEnabledLinkedDocuments(links, files.Where(x => x.Registered).ToList()));
            // With the final flag set, two entries come back instead of three.
            Assert.Equal(2, LinksHelper.DetermineRegisteredSourceFiles(registered, links, 1, host, true).Count);
        }

        /// <summary>
        /// A host with a door in room 101, a wall monitoring its link's wall, crossing grids, a view
        /// and a warning; the link, turned and moved, with a wall and a room. Both are registered,
        /// the host room-defining and its settings kept in it. A sync, changed files only or not,
        /// reads the files from the server as it is made, as the Sync button does.
        /// </summary>
        private (Document, List<SourceFileModel>, Func<bool, SyncProcess>) Configured(Progress progress)
        {
            // Signing in also stores token, user name and region for code that reads them rather
            // than taking ItemsAsync.
            var items = _fixture.SignedIn();
            var app = new Application { Username = "jo", VersionNumber = "2024" };
            // Two real temporary files with random names, so registering them cannot clash on the
            // shared server.
            var (host, link) = (Model("host", app), Model("link", app));
            // The link's wall runs from (0, 0) to (10, 0) ft, beside room L1 at x 0 to 10.
            var linkWall = link.AddElement(new Wall { Category = Walls(), Location = Line(0, 0, 10, 0), Parameters = { Mark() } });
            Room(link, "L1", 0);
            var instance = host.AddElement(new RevitLinkInstance { LinkDocument = link, Transform = Turned() });
            // The door at (5, 5, 1) lies inside room 101 added below.
            host.AddElement(new FamilyInstance { Location = new LocationPoint(new XYZ(5, 5, 1)) });
            var wall = host.AddElement(new Wall { Category = Walls(), Location = Line(30, 0, 40, 0), Parameters = { Mark() } });
            // This monitor link is what makes the host send a monitoredElements row naming the
            // link's file.
            wall.MonitoredLinkIds.Add(new LinkElementId(instance.Id, linkWall.Id));
            Room(host, "101", 1);
            Grid(host, "A", 0, 0, 50, 0);
            Grid(host, "1", 10, -10, 10, 20);
            // A floor plan with a crop box, so the host has a view to send.
            host.AddElement(new View { ViewType = ViewType.FloorPlan, CropBox = new BoundingBoxXYZ { Max = new XYZ(10, 10, 0) } });
            // The warning names the host wall as its failing element.
            host.Warnings.Add(new FailureMessage(new FailureDefinitionId(Guid.NewGuid())) { Description = "Overlap", FailingElements = { wall.Id } });

            var names = new[] { host, link }.Select(x => Path.GetFileName(x.PathName)).ToList();
            // Both files go to workspace 1, project 10; only the host is room-defining.
            items.SaveSourceFiles(1, 10, names.Select(x => new SourceFileModel { Name = x, Discipline = "Other", IsRoomDefining = x == names[0] }).ToList());
            // Read back by name each time, so the factory sees what the server holds at that
            // moment.
            List<SourceFileModel> Files() => names.Select(x => items.GetSourceFileByIdAndName(1, 10, x)).ToList();
            var files = Files();
            var links = new List<Document> { link };
            // Saves the project settings for the host's source file, in workspace 1, project 10.
            new ProjectFileManager(host, links, items).SaveFile(new ProjectFileModel { DatabaseId = 1, ProjectId = 10, SourceFileId = files[0].Id });
            // The flag chooses a changed-files-only sync. Each call builds a new SyncProcess over
            // a fresh Files().
            return (host, files, changedOnly => new SyncProcess(progress, host, links, items, Files(), false, changedOnly));
        }

        private Document Model(string kind, Application app)
        {
            // A fresh GUID keeps files of concurrent or earlier runs apart.
            var path = Path.Combine(Path.GetTempPath(), $"{kind}-{Guid.NewGuid():N}.rvt");
            _paths.Add(path);
            // The file must exist on disk; its content is just the kind.
            File.WriteAllText(path, kind);
            // BasicFileInfo.Files is static, so it is written under a lock. The entry reports the
            // file's format as 2024.
            lock (BasicFileInfo.Files) BasicFileInfo.Files[path] = new BasicFileInfo { Format = "2024" };
            return Categorised(new Document { Title = Path.GetFileNameWithoutExtension(path), PathName = path, Application = app });
        }

        private static Document Categorised(Document doc)
        {
            // Gives the document its Walls and Text Notes categories.
            doc.Settings.Categories.Add(Walls());
            doc.Settings.Categories.Add(new Category(BuiltInCategory.OST_TextNotes, "Text Notes"));
            return doc;
        }

        /// <summary>
        /// Every Mark made here carries M1, so the host and link walls share the value.
        /// </summary>
        private static Parameter Mark() => new Parameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", "M1");

        private static Category Walls() => new Category(BuiltInCategory.OST_Walls, "Walls");

        private static LocationCurve Line(double x0, double y0, double x1, double y1) =>
            new LocationCurve(Autodesk.Revit.DB.Line.CreateBound(new XYZ(x0, y0, 0), new XYZ(x1, y1, 0)));

        /// <summary>
        /// Adds a grid with a straight, bounded curve between the two points in feet.
        /// </summary>
        private static void Grid(Document doc, string name, double x0, double y0, double x1, double y1) =>
            doc.AddElement(new Grid { Name = name, Curve = Line(x0, y0, x1, y1).Curve });

        // A 10 ft cube from x.
        private static Room Room(Document doc, string number, double x) => doc.AddElement(new Room
        {
            Number = number, Location = new LocationPoint(new XYZ(x + 5, 5, 0)),
            BoundingBox = new BoundingBoxXYZ { Min = new XYZ(x, 0, 0), Max = new XYZ(x + 10, 10, 10) }
        });

        // Turned a quarter about Z, then moved 100 ft along X: (x, y) goes to (100 - y, x).
        private static Transform Turned() =>
            new Transform { Origin = new XYZ(100, 0, 0), BasisX = XYZ.BasisY, BasisY = new XYZ(-1, 0, 0), BasisZ = XYZ.BasisZ };

        /// <summary>
        /// The link instance lives in a new, otherwise empty document, which stands as the host.
        /// </summary>
        private static RevitLinkInstance LinkOf(Document doc) =>
            new Document().AddElement(new RevitLinkInstance { LinkDocument = doc, Transform = Turned() });

        // Plays the user closing the window when a status text names the step CloseOn.
        private class Progress : IProgressManager
        {
            /// <summary>
            /// Step text to watch for; null never closes.
            /// </summary>
            public string CloseOn;
            public event EventHandler ProgressManagerClose;
            public void SetIndeterminate() { }
            public void Close(bool isClosing = false) { }
            public void Update(int index) { }
            public void Init(int count) { }
            public void Increment(int count) { }

            public void SetStatusText(string msg)
            {
                // Raises the close event as the window's close would, each time a matching status
                // text arrives.
                if (CloseOn != null && msg.Contains(CloseOn)) ProgressManagerClose?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
