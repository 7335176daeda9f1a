// Stand-in for tinyfd's native file dialogs: prints the dialog's title and reads the chosen path as the
// next line of standard input; an empty line (or the end of input) cancels and gives null.
using System;

namespace tinyfd
{
    public static class TinyFileDialogs
    {
        public static string OpenFileDialog(string title, string defaultPath, string[] filterPatterns, string filterDescription, bool allowMultipleSelects) =>
            Ask(title);

        public static string SaveFileDialog(string title, string defaultPath, string[] filterPatterns, string filterDescription) =>
            Ask(title);

        static string Ask(string title)
        {
            Console.WriteLine(title + ":");
            var path = Console.In.ReadLine();
            return string.IsNullOrEmpty(path) ? null : path;
        }
    }
}
