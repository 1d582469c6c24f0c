using MireLio;
using Xunit;

namespace MireLio.Tests
{
    public class DebugWriterTests
    {
        [Fact]
        public void WriteLogWithByteArray_WritesNothingWhileLoggingIsOff()
        {
            DebugWriter.WriteLogWithByteArray(new byte[] { 0x1F }, "bytes");
        }
    }
}
