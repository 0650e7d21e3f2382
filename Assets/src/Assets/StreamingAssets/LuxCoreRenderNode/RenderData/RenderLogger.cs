/*
 * Process-wide logger that appends each line to the file at LogPath and to an in-memory buffer.
 * The first Log after start or after Reset deletes the old file and starts a new buffer. Out
 * returns the buffer and triggers that reset.
 */
using System;
using System.IO;
using System.Text;

namespace Rendering
{
    public class RenderLogger
    {
        public static string LogPath { get; set; }

        static StringBuilder stringBuilder;
        static bool inited = false;

        static void Init()
        {
            if (inited)
            {
                return;
            }

            stringBuilder = new StringBuilder();
            RemoveLogFile();
            inited = true;
        }

        /// <summary>
        /// Errors such as a locked file are swallowed, so logging continues by appending to the
        /// existing file.
        /// </summary>
        static bool RemoveLogFile()
        {
            try
            {
                if (File.Exists(LogPath))
                    File.Delete(LogPath);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        public static void Log(string text)
        {
            Init();

            stringBuilder.AppendLine(text);

            // File write errors are swallowed, but the line is still kept in the buffer. An extra
            // "\n" leaves a blank line after each entry.
            try
            {
                using (FileStream fsSource = new FileStream(LogPath, FileMode.Append, FileAccess.Write, FileShare.Read))
                // append text to the file
                using (TextWriter writer = new StreamWriter(fsSource, System.Text.Encoding.UTF8))
                {
                    writer.WriteLine(text + "\n");
                    writer.Flush();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only clears the flag. The next Log deletes the file and replaces the buffer.
        /// </summary>
        public static void Reset()
        {
            inited = false;
        }

        public static string Out()
        {
            if (stringBuilder == null)
            {
                return string.Empty;
            }

            string res = stringBuilder.ToString();
            Reset();
            return res;
        }
    }
}
