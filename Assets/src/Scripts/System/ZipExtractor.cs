using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;

// Unpacks a downloaded update archive into a folder (see UpdateManager.Unzipper).
public static class ZipExtractor
{
    /// <summary>
    /// Runs on the thread pool. Cancellation is checked before each entry, so a cancelled run
    /// leaves a partly filled folder.
    /// </summary>
    public static Task ExtractZipAsync(string zipPath, string outputFolder, bool overwrite, CancellationToken cancellationToken = default)
    {
        return Task.Run(() =>
        {
            string root = Path.GetFullPath(outputFolder);
            string rootPrefix = root.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? root : root + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(root);
            using (var archive = ZipFile.OpenRead(zipPath))
            {
                foreach (var entry in archive.Entries)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Entries that resolve outside the output folder, such as "../x", are
                    // rejected. The trailing separator stops a sibling like "out2" from passing as
                    // inside "out".
                    string path = Path.GetFullPath(Path.Combine(root, entry.FullName));
                    if (!path.StartsWith(rootPrefix, StringComparison.Ordinal))
                        throw new IOException($"Entry {entry.FullName} is outside of {outputFolder}");
                    // An entry with an empty Name is a directory entry (its path ends in "/").
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(path);
                        continue;
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    entry.ExtractToFile(path, overwrite);
                }
            }
        }, cancellationToken);
    }
}
