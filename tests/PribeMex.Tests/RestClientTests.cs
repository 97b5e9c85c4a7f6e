/*
 * Exercises the REST client against the server hosted by ServerFixture: sign-in and token checks,
 * saving and looking up source files, file name availability across projects, and creating and
 * cancelling data drops. Most tests take a signed-in ItemsAsync from the fixture. The sign-in test
 * builds its own AuthenticationConnector so it can also see a wrong password refused. Because the
 * server and its store outlive each test, files get a fresh name from NewName and results are
 * checked by that name, never by counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using PribeMex.Common.RestClient;
using PribeMex.Lib.Dto;
using Xunit;

namespace PribeMex.Tests
{
    /// <summary>
    /// Sign-in and every server call, through ItemsAsync and AuthenticationConnector, against the
    /// hosted stand-in server. Its seed holds workspace 1 with projects 10 and 11, and workspace 2
    /// with project 20. Each test saves files under names of its own, as the server is shared.
    /// </summary>
    [Collection("Server")]
    public class RestClientTests
    {
        private readonly ServerFixture _server;

        public RestClientTests(ServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// "N" formats the GUID as 32 hex digits with no dashes, so every call gives a name no
        /// other test or run has used, and lookups by name can use Single.
        /// </summary>
        private static string NewName() => Guid.NewGuid().ToString("N") + ".rvt";

        private SourceFileModel Save(ItemsAsync items, int projectId, string name)
        {
            // The file goes into workspace 1 and is then read back by project, so the caller gets
            // the server's record with its assigned Id and DatabaseId. Single fails the calling
            // test if the name is missing or listed twice.
            items.SaveSourceFiles(1, projectId, new List<SourceFileModel> { new SourceFileModel { Name = name, IsRoomDefining = true } });
            return items.GetSourceFilesByProjectId(1, projectId).Single(x => x.Name == name);
        }

        [Fact]
        public void SeededUserSignsInAndOthersGetTheServersRefusal()
        {
            var user = _server.Server.Store.User;
            var auth = new AuthenticationConnector(_server.BaseAddress);

            var token = auth.GetToken(user.Username, user.Password);

            Assert.True(new ItemsAsync(_server.BaseAddress, token).TokenCheck());
            // Workspace 1 is in the seed, so the token just issued must carry permission for it.
            Assert.True(auth.HasDbPermission(1, token));
            // One extra character in the password is enough for a refusal, raised as
            // LoginException with the server's wording.
            var refused = Assert.Throws<LoginException>(() => auth.GetToken(user.Username, user.Password + "x"));
            Assert.Contains("incorrect", refused.Message);
        }

        [Fact]
        public void UnknownTokenIsAnswered401()
        {
            // ItemsAsync lets the failed HTTP call surface with its status code in the message.
            var failure = Assert.Throws<HttpRequestException>(() => new ItemsAsync(_server.BaseAddress, "unknown").TokenCheck());
            Assert.Contains("401", failure.Message);
            // Assert.Throws matches the exact type, so HasDbPermission must throw Exception
            // itself, not a subclass.
            Assert.Throws<Exception>(() => new AuthenticationConnector(_server.BaseAddress).HasDbPermission(1, "unknown"));
        }

        [Fact]
        public void SavedSourceFilesAreFoundByNameAndByProject()
        {
            var items = _server.SignedIn();
            var name = NewName();

            var saved = Save(items, 10, name);

            // A positive Id shows the server assigned one; DatabaseId echoes the workspace passed
            // to SaveSourceFiles.
            Assert.True(saved.Id > 0);
            Assert.Equal(1, saved.DatabaseId);
            Assert.True(saved.IsRoomDefining);
            Assert.Equal(saved.Id, items.GetSourceFilesByName(name).Single().Id);
            Assert.Equal(saved.Id, items.GetSourceFileByIdAndName(1, 10, name).Id);
            // Project 11 is in the same workspace but must not list a file saved under project 10.
            Assert.DoesNotContain(items.GetSourceFilesByProjectId(1, 11), x => x.Name == name);
        }

        [Fact]
        public void FileNamesTakenInAnotherProjectAreRefusedAndFreeOnesAccepted()
        {
            var items = _server.SignedIn();
            var taken = NewName();
            var free = NewName();
            Save(items, 10, taken);

            Assert.True(items.IsFilenameTakenInWorkSpace(1, taken));
            Assert.False(items.IsFilenameTakenInWorkSpace(1, free));
            // When taken, the answer is a message naming the file; blank means the name may be
            // used.
            Assert.Contains(taken, items.IsFilenameAvailable(1, 11, taken));
            // A name already in the target project itself counts as available.
            Assert.True(string.IsNullOrWhiteSpace(items.IsFilenameAvailable(1, 10, taken)));
            Assert.True(string.IsNullOrWhiteSpace(items.IsFilenameAvailable(1, 11, free)));

            var files = new List<SourceFileModel> { new SourceFileModel { Name = free }, new SourceFileModel { Name = taken } };
            Assert.Contains(taken, items.AreFilenamesAvailable(1, 11, files));
            // Take(1) leaves only the free name, so the same list minus the taken file passes.
            Assert.True(string.IsNullOrWhiteSpace(items.AreFilenamesAvailable(1, 11, files.Take(1).ToList())));
        }

        [Fact]
        public void DataDropsAreCreatedAndCancelled()
        {
            var items = _server.SignedIn();

            var kept = items.CreateDataDrop(1, 10, "demo");
            var cancelled = items.CreateDataDrop(1, 10, "demo");

            // Two drops with identical arguments still get distinct ids.
            Assert.NotEqual(kept, cancelled);
            Assert.True(items.CancelDataDrop(1, 10, new List<int> { cancelled }));
            Assert.True(_server.Server.Store.DataDrops.Single(x => x.Id == cancelled).Cancelled);
            Assert.False(_server.Server.Store.DataDrops.Single(x => x.Id == kept).Cancelled);
            // An id the store never issued is answered false rather than with an error.
            Assert.False(items.CancelDataDrop(1, 10, new List<int> { int.MaxValue }));
            // Project 20 belongs to workspace 2, so asking for it under workspace 1 is refused,
            // with the project id in the message.
            var refused = Assert.Throws<HttpRequestException>(() => items.CreateDataDrop(1, 20, "demo"));
            Assert.Contains("20", refused.Message);
        }
    }
}
