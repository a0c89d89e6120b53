/*
 * Test panel for pedal profile files. It shows the path picked in a file dialog and exports the
 * current pedal as profile XML. It also starts a profile import with no source argument.
 */
using Race_Hub_Scripts.MelteNo;
using Race_Hub_Scripts.MelteNo.Devices.Pedals;
using Race_Hub_Scripts.MelteNo.XML;
using Race_Hub_Scripts.MelteNo.XML.Pedals;
using SFB;
using TMPro;
using UnityEngine;

public class PedalImportExportTestScript : MonoBehaviour
{
    public TextMeshProUGUI textField;

    private string _test = "";

    // Update is called once per frame
    void Update()
    {
        // Copied every frame, so the label changes as soon as the dialog callback stores a path.
        textField.text = _test;
    }

    public void OnFileDialogOpenClicked()
    {
        var extensions = new[]
        {
            new ExtensionFilter("Profiles", "xml")
        };

        StandaloneFileBrowser.OpenFilePanelAsync("Import Profile", "", extensions, false,
            strings =>
            {
                // A cancelled dialog returns no paths, and the previous text stays.
                if (strings.Length == 0)
                {
                    return;
                }
                _test = strings[0];
            });
    }

    public void OnExportClicked()
    {
        RenroTorPedal pedal = MediatorPedalsMaster.CurrentPedal;
        // Without a current pedal, nothing is exported.
        if (pedal == null)
            return;
        XMLImportExportService.ExportXml(new RenroTorPedalProfileXML(pedal), SimDeviceType.Pedal);
    }



    public void OnImportClicked()
    {
        XMLImportExportService.ImportXML(null, XmlImportExportType.Profile);
    }
}
