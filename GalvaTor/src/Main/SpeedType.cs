/*
 * Byte-backed states starting at SD_NONE = 1, so SD_RUNNING is 3.
 */
namespace GalvaTor.Main
{
    public enum SpeedType : byte
    {
        SD_NONE = 1,
        SD_OPEN,
        SD_RUNNING,
    }
}
