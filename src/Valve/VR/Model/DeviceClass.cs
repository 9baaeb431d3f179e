namespace Valve.VR.Model
{
    /// <summary>
    /// Class of a known object in lighthousedb.json, read and written through DeviceClassConverter.
    /// </summary>
    public enum DeviceClass
    {
        Controller,
        GenericTracker,
        Hmd
    }
}
