using System.Diagnostics;

namespace MireLio
{
    /// <summary>
    /// Writes the debug log to the file DebugWriter.DebugOn names, each line as it comes.
    /// </summary>
    class MyTraceListener : TextWriterTraceListener
    {
        public MyTraceListener(string fileName) : base(fileName)
        {
        }

        public override void WriteLine(string message)
        {
            base.WriteLine(message);
            // Flush after every line so the file stays current if the process dies.
            Flush();
        }
    }
}
