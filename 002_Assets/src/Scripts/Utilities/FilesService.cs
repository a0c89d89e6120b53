/*
 * Writes named text files to disk, either packed into one zip archive or as separate files under a
 * folder. fileNames and fileData are paired by index. On failure, both static methods log through
 * ErrorInformer and return the exception through the out parameter. When showDialog is set, they
 * also raise a flag on the singleton. The next Update then queues a localized alert, so the dialog
 * is shown later rather than inside the failing call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using MenuHandling.DialogBoxes;
using Race_Hub_Scripts.Services;
using ServicesAndManagers;
using UnityEngine;
using UnityEngine.Localization;

public class FilesService : SingletonMonoBehaviour<FilesService>
{
    [SerializeField] private LocalizedString adminPrivilegesText;
    /// <summary>
    /// Set by the static methods on failure and consumed once in Update.
    /// </summary>
    private bool _showDialog;

    void Update()
    {
        if (_showDialog)
        {
            // Cleared before queueing, so each failure produces one alert.
            _showDialog = false;
            DialogBoxHandler.AddToNotificationQueueAlert(adminPrivilegesText.GetLocalizedString());
        }
    }

    public static void ZipFiles(List<string> fileNames, List<string> fileData, string path, out Exception exception, bool showDialog = true)
    {
        try
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen is true so the MemoryStream survives when the archive is disposed. The
                // archive must be disposed, ending this block, before its bytes are complete for
                // copying.
                using (ZipArchive zipArchive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    // fileData is indexed by the fileNames count, so it needs at least as many
                    // entries as fileNames.
                    for (int i = 0; i < fileNames.Count; i++)
                    {
                        using Stream zipStream = zipArchive.CreateEntry(fileNames[i]).Open();
                        using StreamWriter streamWriter = new StreamWriter(zipStream);
                        streamWriter.Write(fileData[i]);
                    }
                }

                using FileStream fileStream = new FileStream(path, FileMode.Create);
                // The stream is rewound because writing left its position at the end.
                // FileMode.Create replaces any existing file at path.
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fileStream);
            }

            // null signals success to the caller.
            exception = null;
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage(
                "Missing read permissions. Try running RaceHub with Administrator privileges");
            ErrorInformer.AddException(e);
            exception = e;
            
            if (showDialog) 
            {
                // Requires the FilesService singleton to exist in the scene.
                SingletonMonoBehaviour<FilesService>.Instance._showDialog = true;
            }
        }
    }

    public static void DumpFiles(List<string> fileNames, List<string> fileData, string path, out Exception exception, bool showDialog = true)
    {
        try
        {
            // Make sure the directory exists
            Directory.CreateDirectory(path);
            for (int i = 0; i < fileNames.Count; i++)
            {
                // Names can include subfolders, which are created below. Path.Combine returns a
                // rooted name unchanged, ignoring path.
                var filePath = Path.Combine(path, fileNames[i]);
                var dirPath = Path.GetDirectoryName(filePath);

                if (!string.IsNullOrEmpty(dirPath))
                {
                    Directory.CreateDirectory(dirPath);
                }

                // Existing files are overwritten. An exception stops the loop, and files already
                // written stay on disk.
                File.WriteAllText(filePath, fileData[i]);
            }

            exception = null;
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage(
                "Missing read permissions. Try running RaceHub with Administrator privileges");
            ErrorInformer.AddException(e);
            exception = e;
            
            if (showDialog) 
            {
                SingletonMonoBehaviour<FilesService>.Instance._showDialog = true;
            }
        }
    }
}
