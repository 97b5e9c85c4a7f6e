/*
 * Integration tests that drive a DataUploaderService against a server fixture shared by the
 * "Server" collection. Each test instance signs in, registers its own source file and data drop,
 * and builds an uploader with a private cancellation source. Tests queue built data sets, start
 * the uploader and poll IsComplete. They then read the server's stored crawl, keyed by each set's
 * extract log, to check progress counts, cancellation and error reporting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PribeMex.Common.Helpers;
using PribeMex.Lib.Dto;
using PribeMex.Server;
using Xunit;

namespace PribeMex.Tests
{
    [Collection("Server")]
    public class UploadTests
    {
        private readonly ServerFixture _fixture;
        private readonly SourceFileModel _file;
        private readonly int _dataDrop;
        private readonly CancellationTokenSource _source = new CancellationTokenSource();
        private readonly DataUploaderService _uploader;

        public UploadTests(ServerFixture fixture)
        {
            _fixture = fixture;
            var items = fixture.SignedIn();
            // A fresh Guid keeps the name unique on the shared server, so the lookup by id and
            // name below finds this test's file.
            var name = "upload-" + Guid.NewGuid() + ".rvt";
            items.SaveSourceFiles(1, 10, new List<SourceFileModel> { new SourceFileModel { Name = name } });
            _file = items.GetSourceFileByIdAndName(1, 10, name);
            _dataDrop = items.CreateDataDrop(1, 10, "demo");
            _uploader = new DataUploaderService(items, _source, _file);
        }

        private BuiltDataSet Sheets(int count) =>
            new BuiltDataSet(Enumerable.Range(1, count).Select(i => (BaseModel)new SheetModel { SheetNumber = "A" + i }).ToList(),
                new RvtExtractLogModel(_dataDrop), "sheets", _file);

        private Crawl Crawl(BuiltDataSet set)
        {
            // Reads the store under its lock. A set that never reached the server yields no crawl,
            // which the cancel test checks as null.
            lock (_fixture.Server.Store) return _fixture.Server.Store.Crawl(set.ExtractLogModel.RvtCrawlKey);
        }

        private void WaitForComplete()
        {
            // Polls up to 100 times at 100 ms, about ten seconds in all, before the assert fails.
            for (var i = 0; i < 100 && !_uploader.IsComplete(); i++) Thread.Sleep(100);
            Assert.True(_uploader.IsComplete());
        }

        [Fact]
        public void DataSetsReachTheServerWithTheirLogsAndCountedProgress()
        {
            var uploaded = 0;
            _uploader.ProgressIncrement += count => Interlocked.Add(ref uploaded, count);
            _uploader.Start();
            var sets = new[] { Sheets(3), Sheets(2) };
            foreach (var set in sets) _uploader.AddItem(set);
            var total = _uploader.GetApproxUploadRemainingSize();

            WaitForComplete();
            _uploader.Stop();

            // Each set counts one unit per model plus one for its log: 3 + 1 and 2 + 1 give 7.
            Assert.Equal(3 + 1 + 2 + 1, total);
            Assert.Equal(total, uploaded);
            Assert.Equal(0, _uploader.GetApproxUploadRemainingSize());
            foreach (var set in sets)
            {
                var crawl = Crawl(set);
                Assert.Equal(set.Models.Count, crawl.Items["sheets"].Count);
                Assert.Equal(_dataDrop, crawl.Log.DataDropId);
                Assert.Equal(_file.Id, crawl.FileId);
            }
        }

        [Fact]
        public void CancellingStopsTheUploadsStillToGo()
        {
            // Cancelled once the first set's models are up: neither its log nor the next set follows.
            _uploader.ProgressIncrement += count => _source.Cancel();
            var first = Sheets(2);
            var second = Sheets(2);
            // Both sets are queued before Start, so each is waiting when the first progress event
            // cancels the source.
            _uploader.AddItem(first);
            _uploader.AddItem(second);
            _uploader.Start();

            WaitForComplete();

            Assert.Equal(2, Crawl(first).Items["sheets"].Count);
            Assert.Null(Crawl(first).Log);
            Assert.Null(Crawl(second));
        }

        [Fact]
        public void AFailedUploadReachesTheWaitingCaller()
        {
            _uploader.Start();
            _uploader.AddItem(new BuiltDataSet(new List<BaseModel> { new SheetModel() }, new RvtExtractLogModel(_dataDrop), "sheets",
                new SourceFileModel { Id = -1 }));

            Exception error = null;
            for (var i = 0; i < 100 && error == null; i++)
            {
                // IsComplete rethrows the upload's failure to the caller, so the loop keeps
                // polling until it catches that exception.
                try { _uploader.IsComplete(); Thread.Sleep(100); }
                catch (Exception e) { error = e; }
            }
            Assert.Contains("400", error.Message);
        }
    }
}
