using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Lists a folder on the file explorer canvas: the parent, the folders, then the files whose
/// extension is in FileFilter. Choosing a folder opens it; choosing a file selects it.
/// </summary>
public class FileBrowser : MonoBehaviour
{
    public string Title;
    public string FileFilter = string.Empty;
    public FileSearchType SearchType;
    public string CurrentDirectory;
    public string SelectedFile = string.Empty;
    public TMP_Text TitleText;
    public TMP_Text EntriesText;

    public void LoadDirectory()
    {
        CurrentDirectory = Path.GetFullPath(CurrentDirectory ?? "./");
        string[] extensions = FileFilter.Split(';');
        List<string> entries = new List<string> { "../" };
        entries.AddRange(Directory.GetDirectories(CurrentDirectory).Select(d => Path.GetFileName(d) + "/").Order());
        entries.AddRange(Directory.GetFiles(CurrentDirectory)
            .Where(f => extensions.Contains(Path.GetExtension(f), StringComparer.OrdinalIgnoreCase))
            .Select(Path.GetFileName).Order());
        SelectedFile = string.Empty;
        TitleText.text = Title;
        EntriesText.text = string.Join("\n", entries);
    }

    /// <summary>
    /// What an entry's click calls, with its name in the listed folder or a full path.
    /// </summary>
    public void ChooseEntry(string entry)
    {
        string path = Path.GetFullPath(Path.Combine(CurrentDirectory, entry));
        if (Directory.Exists(path))
        {
            CurrentDirectory = path;
            LoadDirectory();
        }
        else if (File.Exists(path))
        {
            SelectedFile = path;
        }
    }
}
