using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace MilaNo
{
    class Logger
    {
        public static void Init(string _logpath)
        {
            // Null or empty keeps the default log file beside the executing assembly.
            if (string.IsNullOrEmpty(_logpath))
                return;

            logpath = _logpath;
        }


        static object lockLog = new object();

        static string logpath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "update_log.txt");

        public static void Debug(string mess, params object[] args)
        {
            Debug(string.Format(mess, args));
        }

        public static void Debug(object obj)
        {
            Debug(string.Format("{0}", obj));
        }

        public static void Debug(string mess)
        {
            // The lock keeps lines from concurrent threads of this process from interleaving in
            // the file.
            lock (lockLog)
            {
                try
                {
                    var strToWrite = string.Format("[{0}]: {1}", DateTime.Now.ToLongTimeString(), mess);

                    using (var file = new FileStream(logpath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
                    {
                        // OpenOrCreate does not truncate, so seeking to the end makes each write
                        // append.
                        file.Seek(0, SeekOrigin.End);
                        using (TextWriter writer = new StreamWriter(file, Encoding.UTF8))
                        {
                            writer.WriteLine(strToWrite);
                        }
                    }

                    Console.WriteLine(strToWrite);
                }
                catch (Exception ex)
                {
                    // Write failures only reach the console and never propagate to the caller.
                    Console.WriteLine(ex.Message);
                }
            }
        }
    }
}
