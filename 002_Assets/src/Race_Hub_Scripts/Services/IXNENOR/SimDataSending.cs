using QuavaVex.Services.RaceLCD;
using Race_Hub_Scripts.MelteNo;

namespace Race_Hub_Scripts.Services.IXNENOR
{
    /// <summary>
    /// Sends the sim data of the layouts of an initialized RaceLCD SD card to the device
    /// </summary>
    internal class SimDataSending
    {
        private readonly DataBaseSDCard dataBaseSDCard;
        private readonly SDCardService sdCardService;
        private readonly RaceLCDFeatureVersion raceLCDFeatVersion;

        internal SimDataSending(DataBaseSDCard dataBaseSDCard, SDCardService sdCardService, RaceLCDFeatureVersion raceLCDFeatVersion)
        {
            this.dataBaseSDCard = dataBaseSDCard;
            this.sdCardService = sdCardService;
            this.raceLCDFeatVersion = raceLCDFeatVersion;
        }
    }
}
