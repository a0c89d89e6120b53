namespace CameraRendering
{
    //Kept by the camera renderer for the time between its renders; nothing reads it yet
    public class TimeDeltaTool
    {
    }
}
