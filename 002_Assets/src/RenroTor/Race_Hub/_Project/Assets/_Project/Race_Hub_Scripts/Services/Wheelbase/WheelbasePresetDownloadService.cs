/*
 * Downloads the wheelbase presets for one hardware type from the RaceHub blob container and saves
 * them into a folder the user picks. DownloadWheelbasePresets opens a folder picker, and its
 * callback passes the first chosen path to HandleDownload, whose true or false result picks a
 * success or error dialog. DownloadPresetsForType gets the matching blobs from
 * GetListOfPresetsForType, downloads each one's text and hands names and contents to
 * FilesService.DumpFiles. Failures are logged at each level and surface as false from
 * HandleDownload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Azure.Storage.Blob;
using MenuHandling.DialogBoxes;
using ServicesAndManagers;
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.XML;

namespace Race_Hub_Scripts.Services.Wheelbase
{
    public static class WheelbasePresetDownloadService
    {
        private static readonly string DownloadFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments);

        private static readonly SFB.ExtensionFilter[] Extensions = new[] {
            new SFB.ExtensionFilter("Settings", "zip")
        };

        private static string EXPORT_TITLE = "Choose where to save the wheelbase presets";
        /// <summary>
        /// The trailing slash matters because the folder URI built from it is compared for equality
        /// with a directory item's URI, which ends in '/'.
        /// </summary>
        private static string PRESET_FOLDER_PARENT_BASE = "CalvelinWheelbasePresets/";
        /// <summary>
        /// The hardware type name and a '/' are appended to this to form the per-type subfolder
        /// name.
        /// </summary>
        private static string PRESET_FOLDER_BASE = "RenroTorWheelbase";
        
        public static void DownloadWheelbasePresets(WheelbaseHardwareType wheelbaseHardwareType)
        {
            ErrorInformer.AddMessage("Initializing wheelbase preset download flow for hardware type " + wheelbaseHardwareType.ToString());
            // Only path[0] is used; a null or empty entry makes HandleDownload return false, so
            // the error dialog is shown.
            FileSelectWrapper.OpenFolderPanelWithAction(EXPORT_TITLE, DownloadFolder, false, (path) =>
            {
                ErrorInformer.AddMessage("Wheelbase preset download flow path: "  + path[0]);
                if (HandleDownload(path[0], wheelbaseHardwareType))
                {
                    DialogBoxHandler.AddToNotificationQueueSuccess(
                        "Presets were downloaded successfully.\n\nPlease import the relevant presets to RaceHub to start using them.");
                }
                else
                {
                    DialogBoxHandler.AddToNotificationQueueError("Presets download failed");
                }
            });
            
        }

        /// <summary>
        /// Returns false without downloading when the path is null or empty, and false after
        /// logging the message when the download throws; otherwise true.
        /// </summary>
        private static bool HandleDownload(string path, WheelbaseHardwareType wheelbaseHardwareType)
        {
            if(String.IsNullOrEmpty(path))
                return false;
            try
            {
                DownloadPresetsForType(path, wheelbaseHardwareType);
            }
            catch (Exception exception)
            {
                ErrorInformer.AddErrorMessage(exception.Message);
                return false;
            }
            
            return true;
        }

        private static void DownloadPresetsForType(string path, WheelbaseHardwareType wheelbaseHardwareType)
        {
            try
            {
                List<CloudBlockBlob> blobs = GetListOfPresetsForType(wheelbaseHardwareType);
                // A null list means GetListOfPresetsForType caught an exception, so it is turned
                // into a throw here to make HandleDownload report failure.
                if (blobs == null)
                {
                    ErrorInformer.AddErrorMessage("Failed to get list of presets for type: " + wheelbaseHardwareType.ToString() + ". blobs is null.");
                    throw new InvalidOperationException("Failed to get list of presets for type: " + wheelbaseHardwareType.ToString());
                }
                
                var fileNames = new List<string>();
                var fileContents = new List<string>();
                foreach (var cloudBlob in blobs)
                {
                    // Keeps only the part after the last '/', e.g. "a/b/preset.xml" becomes
                    // "preset.xml"; a name without '/' is kept whole since LastIndexOf gives -1.
                    fileNames.Add(cloudBlob.Name.Substring(cloudBlob.Name.LastIndexOf('/') + 1));
                    // Names and contents are added in the same order, so DumpFiles can pair them
                    // by index.
                    fileContents.Add(cloudBlob.DownloadText());
                }
                // DumpFiles reports failure through the out parameter, so it is rethrown to reach
                // the catch below.
                FilesService.DumpFiles(fileNames, fileContents, path, out var exception, true);
                if (exception != null)
                    throw exception;
            }
            catch(Exception e) 
            {
                ErrorInformer.AddMessageWithTrace("Failed in downloading wheelbase preset or saving zip. Exception: "
                                                  + e, null);
                // Rethrown after logging so HandleDownload still sees the failure.
                throw;
            }
        }

        private static List<CloudBlockBlob> GetListOfPresetsForType(WheelbaseHardwareType wheelbaseHardwareType)
        {
            try
            {
                IEnumerable<IListBlobItem> allBlobsInContainer = AzureConnectionManager.GetAllBlobsInRaceHubContainer();
                List<CloudBlockBlob> blobs = new List<CloudBlockBlob>();
                foreach (var blobItem in allBlobsInContainer)
                {
                    string raceHubUrlBase = string.Empty;
                    AzureConnectionManager.GetPathWithAction(AzurePaths.racehub, (s)=> raceHubUrlBase = s);
                    // Skips every top-level item except the one whose URI is the service base URI
                    // plus the racehub path plus the parent preset folder.
                    if(blobItem.Uri != new Uri(blobItem.Container.ServiceClient.BaseUri + raceHubUrlBase + PRESET_FOLDER_PARENT_BASE))
                            continue;
                    var cloudBlobDirectory = blobItem as CloudBlobDirectory;
                    if (cloudBlobDirectory == null)
                        continue;
                    
                    foreach (var blob in cloudBlobDirectory.ListBlobs())
                    {
                        // Builds the expected subfolder URI from the parent's URI, e.g. parent +
                        // "RenroTorWheelbase" + type name + "/".
                        string presetLocalizedFolder = blob.Parent.Uri?.ToString() + PRESET_FOLDER_BASE + wheelbaseHardwareType.ToString() + "/" ;
                        if(blob.Uri != new Uri(presetLocalizedFolder))
                            continue;
                        ErrorInformer.AddMessage("Downloading wheelbase presets from: "  + presetLocalizedFolder);
                        var cloudBlobOfPresetSubFolder = blob as CloudBlobDirectory;
                        if(cloudBlobOfPresetSubFolder == null)
                            continue;
                        // ListBlobs without flat listing returns only the direct children of the
                        // per-type subfolder.
                        blobs.AddRange(cloudBlobOfPresetSubFolder.ListBlobs().Select(
                            presetBlobs =>
                            {
                                return presetBlobs as CloudBlockBlob;
                            }));
                    }
                }
                return blobs;
            }
            catch(Exception e)
            {
                // Any exception is logged here and the method falls through to return null instead
                // of throwing.
                ErrorInformer.AddErrorWithTrace("Failed in downloading wheelbase preset. Exception: " 
                                                + e, null);
            }
            return null;


        }
    }
}
