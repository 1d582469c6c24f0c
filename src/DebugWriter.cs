/*
 * Debug logging for the whole process, driven by static state. DebugOn creates a folder under the
 * roaming application-data directory, opens a new timestamped log listener and sets the flag that
 * WriteLog and WriteLogWithByteArray check before writing. WriteLog sends text both to the Trace
 * listeners and to that file, and swallows any failure. DebugOff clears the flag and closes the
 * listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace MireLio
{
    class DebugWriter : TextWriterTraceListener
    {
        private static string DebugInfoFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\_debuginfo";

        static MyTraceListener myListener = null;

        static bool bOn = false;
        public static bool IsDebugMode()
        {
            return bOn;
        }

        public static void DebugOn()
        {
            try
            {
                System.IO.Directory.CreateDirectory(DebugInfoFolder);
                // The timestamp has twelve digits, two each for year through second, so two
                // DebugOn calls in the same second reuse one file name.
                String LogName = DateTime.Now.ToString("yyMMddHHmmss");
                myListener?.Close();
                myListener = new MyTraceListener(DebugInfoFolder + @"\PPCPWSSignDriver_debug_" + LogName + @".log");
                bOn = true;
            }
            catch (IOException ex)
            {
                // On an IOException the flag is never set, so logging stays off.
                MessageBox.Show(ex.Message);
            }
        }

        public static void WriteLog(string message)
        {
            if (!bOn) return;

            try
            {
                Trace.WriteLine(message);
                myListener.WriteLine(message);
            }
            catch (Exception)
            {
            }
        }

        public static void WriteLogWithByteArray(byte[] byte_array, string logtitle)
        {
            if (!bOn) return;

            String strHex = "";
            for (int i = 0; i < byte_array.Length; i++)
            {
                strHex += String.Format("{0:X2}", byte_array[i] & 0xff);
            }
            myListener.WriteLine(logtitle + ":" + strHex);
        }

        public static void DebugOff()
        {
            bOn = false;
            if (myListener != null)
                myListener.Close();
        }
    }
}
