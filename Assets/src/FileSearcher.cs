/*
 * Finds files that a chosen file mentions by name, such as textures and material libraries next to
 * a model. FileSearch scans a text file line by line for one or more strings. FileSearcher lists
 * sibling files with image or .mtl extensions and asks FileSearch which of their names appear in
 * the chosen file. It returns the hits as full paths in the same directory.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

public static class FileSearch
{
    /// <summary>
    /// Stops at the first line that contains the string, so a match cannot span a line break. A
    /// missing file returns false, while other I/O errors still throw.
    /// </summary>
    public static bool ContainsString(string filePath, string searchString, System.StringComparison comparisonType = System.StringComparison.Ordinal, System.Text.Encoding encoding = null)
    {
        if (encoding == null)
        {
            encoding = System.Text.Encoding.UTF8;
        }

        try
        {
            using (StreamReader reader = new StreamReader(filePath, encoding))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    if (line != null && line.Contains(searchString, comparisonType))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
        catch (FileNotFoundException)
        {
            return false;
        }
    }

    /// <summary>
    /// Every string is tested against every line and added once per matching line, so a name
    /// mentioned on three lines appears three times. Results follow line order, and a missing file
    /// returns null rather than an empty list.
    /// </summary>
    public static List<string> ContainsStrings(string filePath, IEnumerable<string> searchStrings, System.StringComparison comparisonType = System.StringComparison.Ordinal, System.Text.Encoding encoding = null)
    {
        if (encoding == null)
        {
            encoding = System.Text.Encoding.UTF8;
        }

        try
        {
            List<string> list = new List<string>();
            using (StreamReader reader = new StreamReader(filePath, encoding))
            {
                while (!reader.EndOfStream)
                {
                    string line = reader.ReadLine();
                    foreach (string searchString in searchStrings)
                    {
                        if (line != null && line.Contains(searchString, comparisonType))
                        {
                            list.Add(searchString);
                        }
                    }
                }
            }
            return list;
        }
        catch (FileNotFoundException)
        {
            return null;
        }
    }
}



public class FileSearcher
{
    /// <summary>
    /// Path of the chosen file; its directory is the one that gets scanned.
    /// </summary>
    private string file;

    public FileSearcher(string _file)
    {
        file = _file;
    }

    /// <summary>
    /// 搜索与选择文件可能有关系的文件，例如obj模型关联的mtl和图片
    /// </summary>
    public async Task<List<string>> CollectFilesBySelected()
    {
        // The method contains no await, so the whole scan runs synchronously on the calling thread
        // before the returned task completes.
        string dirPath = Path.GetDirectoryName(file);
        string[] filesInDir = Directory.GetFiles(dirPath);

        //获取文件是否包含关键字
        List<string> files = new List<string>();

        //先简单添加同目录下的其他文件
        List<string> otherFile = new List<string>() { ".jpg", ".png", ".bmp", ".mtl" };
        List<string> searchString = new List<string>();
        for (int i = 0; i < filesInDir.Length; i++)
        {
            // The chosen file is skipped by an exact string match against the path that
            // Directory.GetFiles lists.
            if (file.Equals(filesInDir[i])) continue;

            // The extension is lower-cased so "Tex.PNG" qualifies; only .jpg, .png, .bmp and .mtl
            // become candidates.
            string extension = Path.GetExtension(filesInDir[i]).ToLowerInvariant();
            if (otherFile.Contains(extension))
            {
                // Only the bare name is searched for, e.g. "chair.mtl" in a line "mtllib
                // chair.mtl".
                searchString.Add(Path.GetFileName(filesInDir[i]));
            }
        }

        //搜索文件中是否有提到的
        files = FileSearch.ContainsStrings(file, searchString);
        for (int i = 0; i < files.Count; i++)
        {
            // Bare names are turned back into full paths inside the scanned directory.
            files[i] = Path.Combine(dirPath, files[i]);
        }

        return files;
    }
}
