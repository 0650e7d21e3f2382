/*
 * Captures Unity log messages into a shared list on the logging thread and lets a background
 * thread append them to a file about once a second. Start creates the single instance; later calls
 * are ignored until Stop. The constructor deletes any old file at the path and subscribes to
 * Application.logMessageReceived. Stop unsubscribes, clears the run flag and waits for the writer
 * thread. The message list is shared between the two threads under lockObj.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using UnityEngine;

public class Logger
{
    public delegate bool ErrorValidator(string err);
    /// <summary>
    /// When set, any message it rejects is dropped before formatting.
    /// </summary>
    public static ErrorValidator OnErrorValid;
    
    private bool enable = true;
    private string logPath = "";
    private static object lockObj = new object();
    private List<string> mess;
    private static Thread th = null;
    private static Logger loger = null;

    public static void Start(string path)
    {
        if (loger != null) { return; } 
        loger = new Logger(path);
        th = new Thread(loger.LogWriter);
        th.Start();
        Thread.Sleep(0);
    }

    public static void Stop()
    {
        try
        {
            if (loger != null)
            {
                // The flag is cleared before joining, so the writer loop exits after its current
                // sleep of up to one second.
                loger.enable = false;
                loger.Dispose();
                loger = null;
            }

            if (th != null)
            {
                th.Join();
                th.Interrupt();
                th = null;
            }
        }
        catch (Exception e)
        {
        }
    }

    public Logger(string path)
    {
        mess = new List<string>();
        logPath = path;
        Debug.LogFormat("Temp log path: {0}", logPath);
        Application.logMessageReceived += HandleLog;
        try
        {
            if (File.Exists(logPath))
            {
                File.Delete(logPath);
            }
        }
        catch (Exception e)
        {
            Debug.LogWarningFormat("Error delete old log path: {0}", e.Message);
        }
    }
    
    public void Dispose()
    {
        Application.logMessageReceived -= HandleLog;
    }
    
    public void LogWriter()
    {
        while (enable)
        {
            if (mess.Count > 0)
            {
                // Messages are moved out under the lock, so the slow file write runs outside it
                // and HandleLog is not blocked.
                var newMess = new List<string>();
                lock (lockObj)
                {
                    newMess.AddRange(mess);
                    mess.Clear();
                }

                try
                {
                    // Write errors are swallowed, and that batch is lost.
                    WriteLog(newMess);
                }
                catch (Exception e)
                {
                }
            }

            Thread.Sleep(1000);
        }
    }

    private void WriteLog(List<string> _mess)
    {
        // OpenOrCreate followed by a seek to the end appends to the file, and FileShare.Read lets
        // other readers open the file while it is being written.
        using (var fs = new FileStream(logPath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
        {
            fs.Seek(0, SeekOrigin.End);
            using (TextWriter tw = new StreamWriter(fs, Encoding.UTF8))
            {
                for (var i = 0; i < _mess.Count; i++)
                {
                    tw.WriteLine(_mess[i]);
                }
            }
        }

        _mess.Clear();
    }

    private void HandleLog(string logString, string stackTrace, LogType type)
    {
        if (OnErrorValid != null && !OnErrorValid.Invoke(logString)) { return;}
        if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
        {
            // The stack trace is appended only for errors, exceptions and asserts.
            logString = string.Format("{0}\n{1}", logString, stackTrace);
        }

        // Prefixes the local time in the Spanish "G" format: a day-first date followed by 24-hour
        // time.
        logString = string.Format("[{0}] {1}",
            DateTime.Now.ToString("G", CultureInfo.CreateSpecificCulture("es-ES")), logString);
        lock (lockObj)
        {
            mess.Add(logString);
        }
    }
}
