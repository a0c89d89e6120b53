namespace CameraRendering
{
    //The render-to-texture cameras of the product views
    public enum CameraRendererCameraIdentifier
    {
        /// <summary>
        /// Used as the key when enabling rendering or hooking actions on a single camera; RTTPedals
        /// is switched by attached pedal devices.
        /// </summary>
        RTTDisplay,
        RTTPedals,
        RTTWheel,
        RTTWheelbaseLeft,
        RTTWheelbaseRight,
        RTTWheelbaseTop,
    }
}
