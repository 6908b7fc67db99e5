using Xunit;

namespace EvlaNo.Tests
{
    public class CommonFunctionTests
    {
        // The free-space text of the install-folder page.
        [Theory]
        [InlineData(1023L, "1023 B")]
        [InlineData(1L << 10, "1 KB")]
        [InlineData(1L << 20, "1 MB")]
        [InlineData(1L << 30, "1 GB")]
        [InlineData(1L << 40, "1 TB")]
        [InlineData(1L << 50, "1 PB")]
        [InlineData(1L << 60, "1 EB")]
        [InlineData(1572864L, "1.5 MB")]
        public void TransHumanSize_StepsToEachUnitAtItsPowerOfTwo(long nSize, string strExpected)
        {
            Assert.Equal(strExpected, CommonFunction.TransHumanSize(nSize));
        }

        // FormatBytes stops at its largest unit, TB, however large the value.
        [Fact]
        public void FormatBytes_OfAPetabyte_StaysInTB()
        {
            Assert.Equal("1024 TB", CommonFunction.FormatBytes(1L << 50));
        }
    }
}
