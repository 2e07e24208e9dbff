/*
 * Checks that Dm compares by field values through Equals, ==, != and GetHashCode, and that == with
 * null works on either side.
 */
using TagService.Models;
using Xunit;

namespace TagService.Tests
{
    public class DmTests
    {
        private static Dm Book(string isil)
        {
            // Only Isil varies between calls, so an inequality can come only from that field.
            return new Dm { TypeUsage = TypeUsage.Book, ComplectNo = 1, ComplectCount = 2, Id = "B-1", Country = "RU", Isil = isil };
        }

        [Fact]
        public void DmsWithTheSameFieldsAreEqual()
        {
            Assert.True(object.Equals(Book("RU-1"), Book("RU-1")));
            Assert.True(Book("RU-1") == Book("RU-1"));
            Assert.Equal(Book("RU-1").GetHashCode(), Book("RU-1").GetHashCode());

            Assert.False(object.Equals(Book("RU-1"), Book("RU-2")));
            Assert.True(Book("RU-1") != Book("RU-2"));
            Assert.False(Book("RU-1") == null);
            Assert.True((Dm)null == null);
        }
    }
}
