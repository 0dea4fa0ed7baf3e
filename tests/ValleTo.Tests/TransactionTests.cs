/*
 * Checks that a Transaction counts only status 200 as success, and that the dictionary Foreach
 * extension passes its callback indexes counted from zero.
 */
using System.Collections.Generic;
using ValleTo.Clases;
using Xunit;

namespace ValleTo.Tests
{
    public class TransactionTests
    {
        /// <summary>
        /// The rows try 200, the nearby success code 201 and the default 0.
        /// </summary>
        [Theory]
        [InlineData(200, true)]
        [InlineData(201, false)]
        [InlineData(0, false)]
        public void OnlyStatus200IsSuccess(int status, bool expected)
        {
            Assert.Equal(expected, new Transaction<bool> { StatusCode = status }.IsSuccess());
        }

        [Fact]
        public void ForeachGivesIndexesFromZero()
        {
            var seen = new List<int>();
            // The callback gets index, key and value; only the index is kept, so two entries
            // should give 0 then 1.
            new Dictionary<string, int> { ["a"] = 1, ["b"] = 2 }.Foreach((i, k, v) => seen.Add(i));
            Assert.Equal(new[] { 0, 1 }, seen);
        }
    }
}
