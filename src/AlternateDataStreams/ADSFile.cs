/*
 * Reads and writes a named alternate data stream of a file through kernel32 calls, addressing the
 * stream by joining the file path and the stream name with a colon. Read opens the stream, sizes a
 * buffer from the stream's length, reads it whole and decodes it as ASCII. Write encodes text as
 * ASCII and replaces the stream's content. Both open a handle, use it and close it within the same
 * call, so no state is kept between calls. The private constructor leaves only the static methods
 * usable.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AlternateDataStreams
{
    public class ADSFile
    {
        //private Constructor to stop instantiating of class
        private ADSFile() { }

        /// <summary>
        /// Access, share and creation values passed to CreateFile. Read uses the read access, read
        /// sharing and open-existing values; Write uses the write access, write sharing and
        /// create-always values.
        /// </summary>
        const uint GENERIC_WRITE = 0x40000000;
        const uint GENERIC_READ = 0x80000000;
        const uint FILE_SHARE_READ = 0x00000001;
        const uint FILE_SHARE_WRITE = 0x00000002;
        const uint CREATE_NEW = 1;
        const uint CREATE_ALWAYS = 2;
        const uint OPEN_EXISTING = 3;
        const uint OPEN_ALWAYS = 4;
        
        [DllImport("kernel32", SetLastError = true)]
        static extern uint GetFileSize(uint handle, IntPtr size);

        [DllImport("kernel32", SetLastError = true)]
        static extern uint ReadFile(uint handle, byte[] buffer, uint byteToRead,
                                                ref uint bytesRead, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true)]
        static extern uint CreateFile(string filename, uint desiredAccess, uint shareMode,
                                      IntPtr attributes, uint creationDisposition,
                                      uint flagsAndAttributes, IntPtr templateFile);


        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool WriteFile(uint hFile, byte[] lpBuffer, uint nNumberOfBytesToWrite,
                                                        ref uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool CloseHandle(uint hFile);
        
        public static bool Read(string file, string stream, out string data)
        {
            data = string.Empty;
            // A "file:stream" path such as "notes.txt:meta" names the stream. OPEN_EXISTING makes
            // the open fail when the stream is absent instead of creating it.
            uint handle = CreateFile(file + ":" + stream, GENERIC_READ, FILE_SHARE_READ, IntPtr.Zero,
                                                OPEN_EXISTING, 0, IntPtr.Zero);
            // With this uint signature, the failure value of CreateFile arrives as uint.MaxValue;
            // data stays empty and false is returned.
            if (handle == uint.MaxValue)
                return false;
            
            // With no pointer for the high part, only the low 32 bits of the length come back, and
            // that value sizes the buffer; a zero-length stream yields an empty string.
            uint size = GetFileSize(handle, IntPtr.Zero);
            byte[] buffer = new byte[size];
            uint bytesRead = 0;
            ReadFile(handle, buffer, size, ref bytesRead, IntPtr.Zero);
            CloseHandle(handle);            
            // Each byte becomes one char, and bytes above 127 decode as '?'.
            data = ASCIIEncoding.ASCII.GetString(buffer);
            return true;
        }

        /// <summary>
        /// Writes a Stream to a file
        /// </summary>
        /// <param name="data">The text that should be stored</param>
        /// <param name="file">The file that should be written to</param>
        /// <param name="stream">The alternate stream of the file to write to</param>
        /// <returns>True if successful, false if any errors</returns>
        public static bool Write(string data, string file, string stream)
        {
            // Characters outside ASCII are encoded as '?', so Read returns the same text only for
            // ASCII input.
            byte[] buffer = ASCIIEncoding.ASCII.GetBytes(data);
            uint count = 0;
            // CREATE_ALWAYS creates the stream or truncates an existing one, so the new text
            // replaces the old content rather than being appended.
            uint handle = CreateFile(file + ":" + stream, GENERIC_WRITE, FILE_SHARE_WRITE,
                                                    IntPtr.Zero, CREATE_ALWAYS, 0, IntPtr.Zero);
            // The return value is WriteFile's success flag; count receives the number of bytes
            // written but is not passed back.
            bool returnVal = WriteFile(handle, buffer, (uint)buffer.Length, ref count, IntPtr.Zero);
            CloseHandle(handle);
            return returnVal;
        }
    }
}
