/*
 * Stand-in for RiffLib's AviReader, which no package registry here serves. It only checks the
 * RIFF header: a file that does not start with "RIFF" and the form type "AVI " gets an error
 * message, and so does one that cannot be read.
 */
using System;
using System.IO;
using System.Text;

namespace RiffLib
{
    public class AviReader
    {
        private FileStream stream;

        public string LastErrorMessage { get; private set; }

        public AviReader(string path)
        {
            try
            {
                stream = File.OpenRead(path);
                byte[] header = new byte[12];
                int read = stream.Read(header, 0, header.Length);
                if (read < header.Length || Encoding.ASCII.GetString(header, 0, 4) != "RIFF"
                    || Encoding.ASCII.GetString(header, 8, 4) != "AVI ")
                {
                    LastErrorMessage = "Not an AVI movie file: " + path;
                }
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
            }
        }

        public void Close()
        {
            if (stream != null)
            {
                stream.Dispose();
                stream = null;
            }
        }
    }
}
