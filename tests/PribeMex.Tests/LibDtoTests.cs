/*
 * Unit tests of small helper extensions that need neither the server nor a model.
 */
using System;
using Prisalix.UI.Helpers;
using PribeMex.Lib.Helpers;
using Xunit;

namespace PribeMex.Tests
{
    public class LibDtoTests
    {
        [Theory]
        [InlineData("Wall ÄÖ 1", "Wall  1")]
        [InlineData("ÄÖÜ", null)]
        public void CleanStringDropsNonAsciiAndEmptiesToNull(string input, string expected)
        {
            Assert.Equal(expected, input.CleanString());
        }

        [Fact]
        public void BoolToIntCountsNullAsFalse()
        {
            Assert.Equal(1, true.BoolToInt());
            Assert.Equal(0, ((bool?)null).BoolToInt());
        }

        [Fact]
        public void EventRaiserCallsListenersOnlyWhenThere()
        {
            EventHandler<EventArgs<int>> handler = null;
            // Raising with no listeners must not throw.
            handler.Raise(this, 5);
            var got = 0;
            handler += (s, e) => got = e.Value;
            handler.Raise(this, 5);
            Assert.Equal(5, got);
        }
    }
}
