/*
 * Packs parallel lists of entry names and text contents into a zip archive built in memory, then
 * writes the finished archive to a file path. Failures are logged and returned through the out
 * parameter. When showDialog is true, a failure also raises a flag on the singleton instance.
 * Update turns that flag into a localized notification on a later frame, so the static method
 * never shows the dialog itself.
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

public class ZipFilesService : SingletonMonoBehaviour<ZipFilesService>
{
    [SerializeField] private LocalizedString adminPrivilegesText;
    private bool _showDialog;

    private void Update()
    {
        if (_showDialog)
        {
            _showDialog = false;
            DialogBoxHandler.AddToNotificationQueueAlert(adminPrivilegesText.GetLocalizedString(), 10);
        }
    }

    // Writes the given file contents as entries of a zip archive at the given path
    public static void ZipFiles(List<string> fileNames, List<string> fileData, string path, out Exception exception, bool showDialog = true)
    {
        try
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // leaveOpen is true so memoryStream survives when the archive is disposed, and the
                // archive must be disposed first so the complete zip is written before copying.
                using (ZipArchive zipArchive = new ZipArchive(memoryStream, ZipArchiveMode.Create, true))
                {
                    // fileData is read by the same index, so it needs at least as many items as
                    // fileNames; a shorter list throws and lands in the catch.
                    for (int i = 0; i < fileNames.Count; i++)
                    {
                        using (Stream stream = zipArchive.CreateEntry(fileNames[i]).Open())
                        {
                            using (StreamWriter writer = new StreamWriter(stream))
                            {
                                writer.Write(fileData[i]);
                            }
                        }
                    }
                }

                // FileMode.Create replaces any existing file at path.
                using (FileStream fileStream = new FileStream(path, FileMode.Create))
                {
                    // Rewinds after writing, otherwise CopyTo would start at the end and copy
                    // nothing.
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    memoryStream.CopyTo(fileStream);
                }
            }

            exception = null;
        }
        catch (Exception e)
        {
            ErrorInformer.AddErrorMessage("Missing read permissions. Try running RaceHub with Administrator privileges");
            ErrorInformer.AddException(e);
            exception = e;
            if (showDialog)
            {
                Instance._showDialog = true;
            }
        }
    }
}
