using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace MilaNo
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Files with these names are never copied in either direction. The log file name is added
        /// at load.
        /// </summary>
        static List<string> excludedFileNames = new List<string>()
        {
            "uninstall.lnk",
            "updater.exe"
        };

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            string[] args = Environment.GetCommandLineArgs();
            string updateDir = null;
            string appDir = null;
            string logfile = null;
            string afterRunApp = null;
            string afterRunAppArguments = null;
            string appName = null;
            // Flags are matched case-insensitively. A flag given as the last argument, with no
            // value after it, is ignored. The values of -appversion and -altappname are skipped.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].ToLower() == "-updatedir" && i < args.Length - 1)
                {
                    updateDir = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-appdir" && i < args.Length - 1)
                {
                    appDir = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-logfile" && i < args.Length - 1)
                {
                    logfile = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-afterrunapp" && i < args.Length - 1)
                {
                    afterRunApp = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-afterrunapparguments" && i < args.Length - 1)
                {
                    afterRunAppArguments = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-appversion" && i < args.Length - 1)
                {
                    i++;
                }
                else if (args[i].ToLower() == "-appname" && i < args.Length - 1)
                {
                    appName = args[i + 1];
                    i++;
                }
                else if (args[i].ToLower() == "-altappname" && i < args.Length - 1)
                {
                    i++;
                }
                else if (args[i].ToLower() == "-lang" && i < args.Length - 1)
                {
                    LanguageManager.Lang = args[i + 1];
                    i++;
                }
            }

            Logger.Init(logfile);

            excludedFileNames.Add(Path.GetFileName(logfile));

            Logger.Debug("Updater run with args: " + String.Join(" ", args));

            Logger.Debug("Update '" + appDir + "' from '" + updateDir + "', run after '" + afterRunApp + " " + afterRunAppArguments + "'");


            this.Text = appName + " update";

            SetProgress(0, LanguageManager.GetTranslate("start update"));

            // If the directories are missing or the app does not close, the update is skipped, but
            // the app is still launched and the updater exits.
            if (CheckForValid(updateDir, appDir, afterRunApp, afterRunAppArguments))
            {
                SetProgress(5, LanguageManager.GetTranslate("wait for close app"));
                if (WaitForCloseAllAppCopies(afterRunApp))
                {
                    SetProgress(10, "");
                    // The update directory is kept; only the backup is deleted afterwards.
                    ProcessUpdate(updateDir, appDir, afterRunApp, false);
                }
            }

            SetProgress(100, LanguageManager.GetTranslate("end update"));

            RunApp(afterRunApp, afterRunAppArguments);

            Exit();
        }

        void SetProgress(int progress, string text)
        {
            progressBar1.Value = progress;
            label1.Text = text;
        }

        bool CheckForValid(string updateDir, string appDir, string afterRunApp, string afterRunAppArguments)
        {
            if (!Directory.Exists(updateDir)) return false;
            if (!Directory.Exists(appDir)) return false;

            return true;
        }

        bool WaitForCloseAllAppCopies(string launchProgram)
        {
            Logger.Debug("Start wait close app: '{0}'", launchProgram);
            // Makes up to 30 checks one second apart. Only processes whose main module path equals
            // launchProgram count. An exception during a check is logged and the check is retried,
            // so it never counts as closed.
            for (int i = 0; i < 30; i++)
            {
                try
                {
                    bool appStillRunning = false;
                    Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(launchProgram));
                    foreach (Process p in processes)
                    {
                        if (p.MainModule.FileName.Equals(launchProgram, StringComparison.OrdinalIgnoreCase))
                        {
                            Logger.Debug("Application: '{0}' still running.", launchProgram);
                            appStillRunning = true;
                            break;
                        }
                    }

                    if (!appStillRunning)
                    {
                        Logger.Debug("Application: '{0}' closed.", launchProgram);
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("When wait for close application copies error {0}", ex.Message);
                }
                Thread.Sleep(1000);
            }

            Logger.Debug("Application: '{0}' still running. Stop wait.", launchProgram);
            return false;
        }

        bool ProcessUpdate(string updateDir, string appDir, string afterRunApp, bool deleteUpdateDir = true)
        {
            Logger.Debug("Start update app from " + updateDir + " to " + appDir);

            // The backup sits in the parent of the update directory.
            string tempDir = Path.Combine(Path.GetDirectoryName(updateDir), "CurrentVersionBK");

            try
            {

                SetProgress(30, LanguageManager.GetTranslate("copy files"));
                // The current files are copied to the backup before the update overwrites appDir.
                // Files missing from the update stay in appDir.
                MoveDirectoryContents(appDir, tempDir, excludedFileNames, true);

                SetProgress(50, LanguageManager.GetTranslate("copy files"));

                MoveDirectoryContents(updateDir, appDir, excludedFileNames, true);

                SetProgress(80, LanguageManager.GetTranslate("copy files"));

                // A missing launch executable after copying is treated as failure, and the backup
                // is copied back.
                if (!File.Exists(afterRunApp))
                {
                    Logger.Debug("Update failed, " + afterRunApp + " not exists, try restore current from " + tempDir + ".");
                    MoveDirectoryContents(tempDir, appDir, excludedFileNames, true);
                    return false;
                }

            }
            catch (Exception ex)
            {
                try
                {
                    Logger.Debug("Update failed, ex: " + ex.Message + ", try restore current from " + tempDir + ".");
                    // A failure during the restore is only logged, and the method still returns
                    // false.
                    MoveDirectoryContents(tempDir, appDir, excludedFileNames, true);
                }
                catch (Exception ex1)
                {
                    Logger.Debug("Then try restore, ex: " + ex1.Message + ".");
                }

                return false;
            }

            // A failure to delete the backup is logged, and the update still counts as successful.
            try
            {
                Logger.Debug("Delete temp: " + tempDir + ", " + (deleteUpdateDir ? ", " + updateDir : "") + ".");
                Directory.Delete(tempDir, true);
                if (deleteUpdateDir)
                    Directory.Delete(updateDir, true);
            }
            catch (Exception ex)
            {
                Logger.Debug("Then try delete temp, ex: " + ex.Message + ".");
            }

            return true;
        }

        /// <summary>
        /// Copies recursively and deletes sources only when deleteSource is set. Exclusions match
        /// file names at every depth, not directories. An IOException is rethrown as
        /// InvalidOperationException, while other exceptions pass through unchanged.
        /// </summary>
        void MoveDirectoryContents(string sourceDir, string destDir, IEnumerable<string> excludedFileNames, bool overwrite = false, bool deleteSource = false)
        {
            if (string.IsNullOrWhiteSpace(sourceDir))
            {
                throw new ArgumentException("Source directory path cannot be empty", "sourceDir");
            }
            if (string.IsNullOrWhiteSpace(destDir))
            {
                throw new ArgumentException("Destination directory path cannot be empty", "destDir");
            }
            if (!Directory.Exists(sourceDir))
            {
                throw new DirectoryNotFoundException("Source directory not found: " + sourceDir);
            }

            // Если excludeFiles равно null, используем пустую коллекцию
            var excludedSet = new HashSet<string>(
                excludedFileNames ?? Enumerable.Empty<string>(),
                StringComparer.OrdinalIgnoreCase);

            // Обеспечиваем существование целевой директории
            Directory.CreateDirectory(destDir);

            // Получаем все файлы в исходной директории
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string fileName = Path.GetFileName(file);
                if (!excludedSet.Contains(fileName))
                {
                    string destFile = Path.Combine(destDir, fileName);
                    try
                    {
                        File.Copy(file, destFile, overwrite);
                        if (deleteSource)
                        {
                            File.Delete(file);
                        }
                    }
                    catch (IOException ex)
                    {
                        throw new InvalidOperationException(
                            $"Error moving file '{file}' to '{destFile}': {ex.Message}", ex);
                    }
                }
            }

            // Рекурсивно обрабатываем подкаталоги
            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                string subDirName = Path.GetFileName(subDir);
                string destSubDir = Path.Combine(destDir, subDirName);

                // Рекурсивный вызов для подкаталога
                MoveDirectoryContents(subDir, destSubDir, excludedSet, overwrite, deleteSource);

                // Удаляем исходный пустой подкаталог если требуется
                try
                {
                    if (deleteSource && !Directory.EnumerateFileSystemEntries(subDir).Any())
                    {
                        Directory.Delete(subDir, false);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug("Then try delete " + subDir + ", ex: " + ex.Message + ".");
                }
            }
        }

        /// <summary>
        /// A start failure is only logged, so the caller always goes on to exit.
        /// </summary>
        void RunApp(string path, string args)
        {
            Logger.Debug("Run application " + path + " " + args);

            Process process = new Process();
            try
            {
                process.StartInfo.FileName = path;
                process.StartInfo.Arguments = args;
                process.Start();
                Thread.Sleep(1);
            }
            catch (Exception ex)
            {
                Logger.Debug("Error run app: {0}", ex.ToString());
            }
        }

        void Exit()
        {
            Logger.Debug("Quit");
            Application.Exit();
        }

    }
}
