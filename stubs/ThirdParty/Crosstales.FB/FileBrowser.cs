// Stand-in for Crosstales File Browser's FileBrowser (native open/save dialogs): no dialog is shown; each dialog answers
// with the paths the host queued in Answers, or with none (as when the user cancels).
using System;
using System.Collections.Generic;

namespace Crosstales.FB
{
    public class FileBrowser
    {
        static FileBrowser instance;

        public static FileBrowser Instance => instance ?? (instance = new FileBrowser());

        // Paths the user "picks" in the coming dialogs, one entry a dialog.
        public readonly Queue<string[]> Answers = new Queue<string[]>();

        string[] NextAnswer(bool multiselect)
        {
            var answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            if (answer == null || answer.Length == 0)
                return new string[0];
            return multiselect ? answer : new[] { answer[0] };
        }

        public void OpenFilesAsync(Action<string[]> cb, string title, string directory, string defaultName, bool multiselect, params ExtensionFilter[] extensions)
        {
            cb?.Invoke(NextAnswer(multiselect));
        }

        public string[] OpenFolders(string title, string directory, bool multiselect = true)
        {
            return NextAnswer(multiselect);
        }

        public void OpenFoldersAsync(Action<string[]> cb, string title, string directory, bool multiselect = true)
        {
            cb?.Invoke(NextAnswer(multiselect));
        }

        public string SaveFile(string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            var answer = NextAnswer(false);
            return answer.Length > 0 ? answer[0] : string.Empty;
        }

        public void SaveFileAsync(Action<string> cb, string title, string directory, string defaultName, params ExtensionFilter[] extensions)
        {
            cb?.Invoke(SaveFile(title, directory, defaultName, extensions));
        }
    }
}
