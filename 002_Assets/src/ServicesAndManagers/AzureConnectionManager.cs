/*
 * Works out blob storage locations. Static fields hold the blob endpoint and a connection string,
 * each taken from the RACEHUB_AZURE_CONNECTION_STRING environment variable or a built-in default,
 * plus the release and dev folder names. On Awake the racehub and firmware folder prefixes are
 * chosen by whether the running build counts as a release; the callbacks run only once the
 * singleton instance exists. The blob-listing method and the job list the container named by a
 * prefix with its trailing slash removed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Azure.Storage;
using Microsoft.Azure.Storage.Blob;
using Unity.Jobs;
using UnityEngine;

namespace ServicesAndManagers
{
    public class AzureConnectionManager : SingletonMonoBehaviour<AzureConnectionManager>
    {
        /// <summary>
        /// When the variable is set, it is parsed as a connection string and the blob endpoint's
        /// URI is trimmed and given exactly one trailing slash, so folder names can be appended
        /// directly.
        /// </summary>
        public static readonly string CALVELIN_BLOB_URI = Environment.GetEnvironmentVariable("RACEHUB_AZURE_CONNECTION_STRING") is { } blobSetting
            ? CloudStorageAccount.Parse(blobSetting).BlobEndpoint.AbsoluteUri.TrimEnd('/') + "/" : "https://blob.storagehub.example/";
        public const string DOWNLOAD_URL_BASE = "https://downloads.storagehub.example/";
        /// <summary>
        /// The same environment variable, used whole as the connection string for blob clients.
        /// </summary>
        public static readonly string AzureConnectionString = Environment.GetEnvironmentVariable("RACEHUB_AZURE_CONNECTION_STRING") ??
            "BlobEndpoint=https://blob.storagehub.example/" + ";" +
            "QueueEndpoint=https://queue.storagehub.example/" + ";" +
            "FileEndpoint=https://file.storagehub.example/" + ";" +
            "TableEndpoint=https://table.storagehub.example/" + ";" +
            "SharedAccessSignature=<SAS_TOKEN>";
        
        /// <summary>
        /// Null until the Awake callbacks run; code that builds a container name from these must
        /// run afterwards.
        /// </summary>
        public static string FIRMWARE_URL_BASE;
        public static string RACEHUB_URL_BASE;
 
        /// <summary>
        /// Every folder name ends in "/", which the container-name code strips off.
        /// </summary>
        public const string RACEHUB_URL_BASE_DEV = "racehubdev/";
        public const string FIRMWARE_URL_BASE_DEV = "firmwaredev/";
        public const string RACEHUB_URL_BASE_RELEASE = "racehub/";
        public const string FIRMWARE_URL_BASE_RELEASE = "firmware/";

        /// <summary>
        /// Written by AzureConnectionManagerJob when it executes.
        /// </summary>
        public static IEnumerable<IListBlobItem> currentBlobList;

        private void Awake()
        {
            GetPathWithAction(AzurePaths.racehub, value =>
            {
                RACEHUB_URL_BASE = value;
            });
            GetPathWithAction(AzurePaths.firmware, value =>
            {
                FIRMWARE_URL_BASE = value;
            });
        }

        /// <summary>
        /// This function use the current software version to determine if it is a release or a debug version
        /// </summary>
        public static void IsReleaseVersionWithAction(Action<bool> action)
        {
            // The callback is deferred until the singleton instance exists, so results may arrive
            // later than the call.
            SingletonMonoBehaviour<AzureConnectionManager>.RunActionWhenInstanceExists(() =>
            {
                // Debug builds and the editor always count as non-release.
                if (DebugManager.IsDebugging || DebugManager.IsEditor) // We're in editor!
                {
                    action.Invoke(false);
                    return;
                }

                // A build counts as a release when its version type is at or after RELEASE in the
                // enum's order.
                action.Invoke((int)SingletonMonoBehaviour<GetSWVersion>.Instance.versionType >= (int)SWVersionType.RELEASE);
            });
        }

        public static IEnumerable<IListBlobItem> GetAllBlobsInRaceHubContainer()
        {
            CloudBlobClient cloudBlobClient = CloudStorageAccount.Parse(AzureConnectionString).CreateCloudBlobClient();

            string path = string.Empty;

            // Debug builds use the dev folder directly; otherwise RACEHUB_URL_BASE must already
            // have been set by Awake.
            if (DebugManager.IsDebugging)
            {
                path = RACEHUB_URL_BASE_DEV;
            }
            else
            {
                path = RACEHUB_URL_BASE;
            }

            // Drops the last character, so "racehub/" lists the container "racehub".
            return cloudBlobClient.GetContainerReference(path.Substring(0, path.Length - 1)).ListBlobs();
        }
        /// <summary>
        /// Gets the path to the relevant azure folder depending which type of software version we're using
        /// </summary>
        /// <param name="path">Which type of path we're looking for</param>
        /// <param name="action">Function that needs to return the right path</param>
        public static void GetPathWithAction(AzurePaths path, Action<string> action)
        {
            // For any other AzurePaths value the action is never invoked.
            switch (path)
            {
               case AzurePaths.racehub:
                    IsReleaseVersionWithAction(isreleaseversion => 
                    {
                        action.Invoke(isreleaseversion ? RACEHUB_URL_BASE_RELEASE : RACEHUB_URL_BASE_DEV);
                    });
                    break;
               case AzurePaths.firmware:
                    IsReleaseVersionWithAction(isreleaseversion => 
                    {
                        action.Invoke(isreleaseversion ? FIRMWARE_URL_BASE_RELEASE : FIRMWARE_URL_BASE_DEV);
                    });
                    break;
               default:
                   break;
            } 
        }

        /// <summary>
        /// Prefixes the folder with the blob endpoint, for example the endpoint followed by
        /// "firmware/".
        /// </summary>
        public static void GetFullPathWithAction(AzurePaths path, Action<string> action)
        {
            GetPathWithAction(path, azurePath =>
            {
                action.Invoke(CALVELIN_BLOB_URI + azurePath);
            });
        }
    }

    /// <summary>
    /// Lists the racehub container synchronously inside the job, using RACEHUB_URL_BASE, so it
    /// should be scheduled after Awake has set that field.
    /// </summary>
    public struct AzureConnectionManagerJob : IJob
    {
        public void Execute()
        {
            AzureConnectionManager.currentBlobList = 
                CloudStorageAccount
                    .Parse(AzureConnectionManager.AzureConnectionString)
                    .CreateCloudBlobClient()
                    .GetContainerReference(AzureConnectionManager.RACEHUB_URL_BASE
                        .Substring(0, AzureConnectionManager.RACEHUB_URL_BASE.Length - 1))
                    .ListBlobs();
        }
    }
}
