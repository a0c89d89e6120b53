/*
 * Drives two info-page buttons. One asks StartUpDialogsManager for the photosensitivity dialog.
 * The other opens a voucher link, and its visibility and URL follow StartUpDialogsManager's state,
 * which is polled every frame.
 */
using MyBox;
using UnityEngine;
using UnityEngine.UI;

namespace ServicesAndManagers
{
	public class InfoPageManager : SingletonMonoBehaviour<InfoPageManager>
	{

		#region Inspector Fields

		[SerializeField] private Button _photosensitivityWarningButton;
		[SerializeField] private Button _voucherButton     ;

		#endregion

		#region Local fields

		private string _voucherUrl = "";

		#endregion

		#region Unity Methods

		private void Start()
		{
			_photosensitivityWarningButton.onClick.AddListener(ShowPhotosensitivityWarningDialog);
			_voucherButton.onClick.AddListener(GoToVoucherLink);
		}

		private void Update()
		{
			// Runs every frame. Once the button is visible with a non-empty cached link, it
			// returns at once, so GetVoucherLink is only called again while the link is still
			// empty.
			if (StartUpDialogsManager.Instance.VoucherDialogAvailable())
			{
				// If the voucher button is (already) visible and a url has been set, the update is complete
				if (_voucherButton.gameObject.activeSelf && !_voucherUrl.IsNullOrEmpty())
					return;

				_voucherButton.gameObject.SetActive(true);
				_voucherUrl = StartUpDialogsManager.Instance.GetVoucherLink();
			}
			else
			{
				// The button is hidden only when it is currently shown, so SetActive is not called
				// every frame.
				if (_voucherButton.gameObject.activeSelf == false)
					return;
				_voucherButton.gameObject.SetActive(false);
			}
		}

		#endregion

		#region Methods

		private void GoToVoucherLink()
		{
			// Opens the link cached by Update, not a fresh one from StartUpDialogsManager.
			LaunchURLUtil.LaunchURL(_voucherUrl);
		}

		private void ShowPhotosensitivityWarningDialog()
		{
			StartUpDialogsManager.Instance.SpawnPhotoSensitivityConfirmationDialog();
		}

		#endregion
	}
}
