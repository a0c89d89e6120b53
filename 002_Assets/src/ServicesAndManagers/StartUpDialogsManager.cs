/*
 * Shows two startup dialogs: a photosensitivity warning gated by saved settings, and a voucher
 * offer whose content comes from Azure Blob Storage. The voucher flow is one coroutine that starts
 * two helper coroutines in turn. The first downloads and deserializes a JSON description into
 * _voucherInfo. The second downloads the icon that description names into _voucherIcon. Each
 * helper is started through CoroutineHandler with a callback that sets a local flag, and the flow
 * waits on that flag. As a result the logo step starts only after the text step has produced a
 * non-null _voucherInfo.
 */
using System;
using System.Collections;
using System.IO;
using MenuHandling.DialogBoxes;
using Microsoft.Azure.Storage.Blob;
using Newtonsoft.Json;
using Race_Hub_Scripts.Services;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Localization;

namespace ServicesAndManagers
{
    /// <summary>
    /// Handles startup dialogs once the app finished starting up.
    /// </summary>
    public class StartUpDialogsManager : SingletonMonoBehaviour<StartUpDialogsManager>
    {
        #region Serialized Private Variables

        [SerializeField] private LocalizedString dontShowAgainToggleText;
        [SerializeField] private LocalizedString photosensitivityWarningTitle;
        [SerializeField] private LocalizedString photosensitivityWarningHeader;
        [SerializeField] private LocalizedString photosensitivityWarningText;

        #endregion

        #region Non Serialized Private Variables

        /// <summary>
        /// Blob name appended to the path from AzureConnectionManager to locate the voucher JSON.
        /// </summary>
        private readonly string _voucherFileName = "VoucherInformation.json";
        /// <summary>
        /// Null until the JSON download succeeds; CO_VoucherDialog, GetVoucherLink and
        /// VoucherDialogAvailable all treat null as no voucher.
        /// </summary>
        private VoucherInfo _voucherInfo;
        /// <summary>
        /// Stays null if the icon download fails; CO_VoucherDialog passes it to SpawnVoucherDialog
        /// either way.
        /// </summary>
        private Sprite _voucherIcon;
        /// <summary>
        /// Shared by both download coroutines, which each overwrite job and jobHandle with a newly
        /// scheduled job.
        /// </summary>
        private AzureConnectionManagerJob job;
        private JobHandle jobHandle;

        #endregion

        #region Startup

        private void Start()
        {
            // Both start in the same frame and run independently; the warning is requested at
            // once, while the voucher dialog waits for two downloads.
            StartCoroutine(CO_PhotosensitivityDialog());
            StartCoroutine(CO_VoucherDialog());
        }

        /// <summary>
        /// Photosensitivity warning.
        /// </summary>
        private IEnumerator CO_PhotosensitivityDialog()
        {
            // Skipped only when both don't-show-again and accepted are set; either flag alone
            // still shows the warning.
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain) && SettingsManager.GetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted))
                yield break;
            // The Ok callback records acceptance, which together with the don't-show-again setting
            // passed here lets the check above skip later launches.
            DialogBoxHandler.SpawnSaveShowAgainConfirmationDialog(photosensitivityWarningTitle.GetLocalizedString(), photosensitivityWarningHeader.GetLocalizedString(), photosensitivityWarningText.GetLocalizedString(), dontShowAgainToggleText, RaceHubSettingsBool.PhotosensitivityWarningDontShowAgain, "Ok", () => { SettingsManager.SetBoolSetting(RaceHubSettingsBool.PhotosensitivityWarningAccepted ,true); }, DialogBoxQueuePriority.PhotosensitivityWarning);
            yield break;
        }

        /// <summary>
        /// Shows the same warning on demand, without the toggle or the acceptance callback, at
        /// default priority.
        /// </summary>
        public void SpawnPhotoSensitivityConfirmationDialog()
        {
            DialogBoxHandler.SpawnConfirmationDialogWithHeader(photosensitivityWarningTitle.GetLocalizedString(), photosensitivityWarningHeader.GetLocalizedString(), photosensitivityWarningText.GetLocalizedString(), "Ok", DialogBoxQueuePriority.Default);
        }

        private IEnumerator CO_VoucherDialog()
        {
            // Without internet the flow ends silently and _voucherInfo stays null.
            if (!InternetConnectionService.IsConnectedToInternet)
                yield break;

            // Set by dummyAction, which is handed to CoroutineHandler with each helper coroutine;
            // the WaitUntil calls poll it every frame, so progress depends on that action being
            // invoked.
            var dummy = false;

            Action dummyAction = () => { dummy = true; };

            AzureConnectionManager.GetFullPathWithAction(AzurePaths.racehub, (path) =>
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_GetTextStringsFromOnlineFile(path), null, dummyAction);
            });
            
            yield return new WaitUntil(() => dummy);
            // A failed download leaves _voucherInfo null, which ends the flow before the logo step
            // dereferences it.
            if (_voucherInfo == null)
                yield break;
            // Reset so the second WaitUntil waits for the logo coroutine instead of passing at
            // once.
            dummy = false;

            AzureConnectionManager.GetFullPathWithAction(AzurePaths.racehub, (path) =>
            {
                CoroutineHandler.StartCoroutineExternalWithAction(CO_GetLogoOnline(path), null, dummyAction);
            });
            
            yield return new WaitUntil(() => dummy);
            // These checks run only after both downloads, so _voucherInfo is loaded even when the
            // dialog is suppressed, keeping GetVoucherLink and VoucherDialogAvailable usable.
            if (!_voucherInfo.ShowVoucherDialog)
                yield break;
            if (SettingsManager.GetBoolSetting(RaceHubSettingsBool.VoucherDontShowAgain))
                yield break;

            DialogBoxHandler.SpawnVoucherDialog(_voucherIcon, _voucherInfo.VoucherTitle, _voucherInfo.VoucherHeader, _voucherInfo.VoucherText, _voucherInfo.VoucherLink, dontShowAgainToggleText, RaceHubSettingsBool.VoucherDontShowAgain, _voucherInfo.VoucherCancelButtonText, _voucherInfo.VoucherOkButtonText, null, null, DialogBoxQueuePriority.VoucherDialog);
        }

        /// <summary>
        /// Return VoucherLink. Check to avoid Null Reference
        /// </summary>
        public string GetVoucherLink() => _voucherInfo?.VoucherLink;

        private IEnumerator CO_GetTextStringsFromOnlineFile(string path)
        {
            job = new AzureConnectionManagerJob();
            jobHandle = job.Schedule();
            yield return jobHandle;
            // The path is concatenated directly with the file name, so it has to end with a
            // separator.
            var cloudBlob = new CloudBlockBlob(new System.Uri(path + _voucherFileName));
            var downloadTextTask = cloudBlob.DownloadTextAsync();
            // Polling IsCompleted each frame waits for the download without blocking the frame.
            yield return new WaitUntil(() => downloadTextTask.IsCompleted);

            // On failure _voucherInfo is left unchanged, null on first run, and CO_VoucherDialog
            // then stops.
            if (downloadTextTask.Exception != null)
            {
                ErrorInformer.AddErrorMessage("Failed to download Voucher info");
                yield break;
            }
            
            var result = JsonConvert.DeserializeObject<VoucherInfo>(downloadTextTask.Result);
            _voucherInfo = result;
        }

        private IEnumerator CO_GetLogoOnline(string path)
        {
            job = new AzureConnectionManagerJob();
            jobHandle = job.Schedule();
            yield return jobHandle;
            // Needs _voucherInfo set, which CO_VoucherDialog checks before starting this
            // coroutine.
            var logoPath = path + _voucherInfo.VoucherIconName;
            ErrorInformer.AddMessage(logoPath);
            var cloudBlob = new CloudBlockBlob(new System.Uri(logoPath));
            using (var stream = new System.IO.MemoryStream())
            {
                var downloadTask = cloudBlob.DownloadToStreamAsync(stream);
                yield return new WaitUntil(() => downloadTask.IsCompleted);

                if (downloadTask.Exception != null)
                {
                    // On failure _voucherIcon is left unchanged, and leaving the using block
                    // disposes the stream.
                    yield break;
                }

                // The 2x2 size is a placeholder; LoadImage resizes the texture to the decoded
                // image's dimensions.
                var tex = new Texture2D(2, 2);
                tex.wrapMode = TextureWrapMode.Clamp;
                tex.Apply(false);
                tex.LoadImage(stream.ToArray());
                // The sprite covers the whole texture with its pivot at the bottom-left corner.
                _voucherIcon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0));
            }
        }

        /// <summary>
        /// Return ShowVoucherDialog. Check to avoid Null Reference
        /// </summary>
        public bool VoucherDialogAvailable() => _voucherInfo?.ShowVoucherDialog ?? false;

        #endregion
    }

    /// <summary>
    /// Filled by Newtonsoft.Json from the voucher file by matching JSON names to these public
    /// fields; VoucherIconName is the blob name of the icon under the same path.
    /// </summary>
    public class VoucherInfo
    {
        public bool ShowVoucherDialog;
        public string VoucherTitle;
        public string VoucherHeader;
        public string VoucherText;
        public string VoucherLink;
        public string VoucherOkButtonText;
        public string VoucherCancelButtonText;
        public string VoucherIconName;
    }
}
