/*
 * Tests IFC reading and upload with the sample.ifc copied into the output Data folder. The first
 * test parses the sample and checks each element and property line. The second registers two names
 * on the shared server that both point at the sample, runs IfcProcessor and checks the crawls and
 * progress it produced. RecordingProgress keeps the status texts and counts it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PribeMex.IFC.Builders;
using PribeMex.IFC.Models;
using PribeMex.Lib.Dto;
using PribeMex.Server;
using Prisalix.UI.Managers;
using Xunit;

namespace PribeMex.Tests
{
    [Collection("Server")]
    public class IfcTests
    {
        private static readonly string Sample = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "sample.ifc");
        private readonly ServerFixture _fixture;

        public IfcTests(ServerFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void DataBuilderReadsProjectAndProductsWithTheirProperties()
        {
            // Parses the sample file directly; no server is involved.
            var file = new IfcDataBuilder(Sample).RunDataCollection();

            Assert.Equal(Sample, file.Filepath);
            // Each line is step id, GlobalId, name and IFC category.
            Assert.Equal(new[]
            {
                "1 0YvctVUKr0kugbFTf53O9L Sample Project IfcProject",
                "10 2O2Fr$t4X7Zf8NOew3FLOH Wall A IfcWallStandardCase",
                "11 2O2Fr$t4X7Zf8NOew3FLOI Wall B IfcWall",
                "12 1hOSvn6df7F8_7GcBWlRGQ Door 'Main' IfcDoor"
            }, file.Elements.Cast<IfcElementModel>().Select(x => $"{x.StepId} {x.GlobalId} {x.Name} {x.Category}"));

            // The wall set lists Reference twice and it is kept once; the quantity set adds nothing;
            // the door's complex property is flattened into its set.
            var expected = new[]
            {
                "1 #25 Project Info Phase=Design",
                "10 #20 Pset_WallCommon IsExternal=True", "10 #21 Pset_WallCommon Reference=W-01", "10 #22 Pset_WallCommon Width=0.25",
                "11 #20 Pset_WallCommon IsExternal=True", "11 #21 Pset_WallCommon Reference=W-01", "11 #22 Pset_WallCommon Width=0.25",
                "12 #24 Pset_DoorCommon FireRating=EI 60", "12 #30 Pset_DoorCommon Thickness=50", "12 #31 Pset_DoorCommon Material=Oak"
            };
            // Both sides are sorted, so only the set of lines counts, not the parse order.
            Assert.Equal(expected.OrderBy(x => x), file.ElementParameters.Cast<IfcElementParameterModel>()
                .Select(x => $"{x.ElementStepId} #{x.StepId} {x.PropertySetName} {x.Name}={x.Value}").OrderBy(x => x));
        }

        [Fact]
        public void ProcessorUploadsBothDataSetsOfACheckedFileAndSkipsAnUncheckedOne()
        {
            var items = _fixture.SignedIn();
            // Guids in the names keep rows apart on the shared server.
            var names = new[] { "checked-" + Guid.NewGuid() + ".ifc", "unchecked-" + Guid.NewGuid() + ".ifc" };
            items.SaveSourceFiles(1, 10, names.Select(x => new SourceFileModel { Name = x, Discipline = "IFC", FileExt = "ifc" }).ToList());
            // Both inputs read the same sample file and differ only in IsChecked.
            var files = names.Select(x => new InputFileModel
            {
                FileName = x, Filepath = Sample, IsChecked = x.StartsWith("checked"), SourceFileModel = items.GetSourceFileByIdAndName(1, 10, x)
            }).ToList();
            var progress = new RecordingProgress();

            new IfcProcessor().ProcessFiles(progress, files, items);

            List<Crawl> crawls;
            lock (_fixture.Server.Store)
                crawls = _fixture.Server.Store.Crawls.Where(x => files.Any(f => f.SourceFileModel.Id == x.FileId)).ToList();
            // Every crawl belongs to the checked file, so the unchecked one uploaded nothing.
            Assert.All(crawls, x => Assert.Equal(files[0].SourceFileModel.Id, x.FileId));
            var elements = crawls.Single(x => x.Items.ContainsKey("ifcElements"));
            var parameters = crawls.Single(x => x.Items.ContainsKey("ifcElementParameters"));
            // 4 elements and 10 parameters, as the first test reads from the sample.
            Assert.Equal(4, elements.Items["ifcElements"].Count);
            Assert.Equal(10, parameters.Items["ifcElementParameters"].Count);
            Assert.Equal(new object[] { "IFC Elements", 4 }, new object[] { elements.Log.RvtCollectorScope, elements.Log.RvtElementCount });
            Assert.Equal(new object[] { "IFC Parameters", 10 }, new object[] { parameters.Log.RvtCollectorScope, parameters.Log.RvtElementCount });
            // The unchecked file still gets a processing status but no upload status.
            Assert.Equal(new[] { "Processing " + names[0], "Uploading 16", "Processing " + names[1] }, progress.Texts);
            Assert.Equal(16, progress.Total);
            // Done equal to Total shows every counted step was incremented.
            Assert.Equal(16, progress.Done);
        }

        private class RecordingProgress : IProgressManager
        {
            public readonly List<string> Texts = new List<string>();
            public int Total;
            /// <summary>
            /// Interlocked.Add keeps this right if Increment is called from several threads at
            /// once.
            /// </summary>
            public int Done;

            /// <summary>
            /// Empty accessors: handlers are dropped and the event is never raised.
            /// </summary>
            public event EventHandler ProgressManagerClose { add { } remove { } }
            public void SetIndeterminate() { }
            public void Close(bool isClosing = false) { }
            public void Update(int index) { }
            public void SetStatusText(string msg) => Texts.Add(msg);
            public void Increment(int count) => Interlocked.Add(ref Done, count);
            public void Init(int count) => Total = count;
        }
    }
}
