/*
 * Lists the kinds of debug file: device log, track, game data, screenshot.
 */
namespace FENLEREN.Debugging
{
    public enum EDebugFileTypes
    {
        DeviceLog,
        TrackFile,
        GameData,
		Screenshot
    }
}
