/*
 * News item kinds, starting at IMAGE = 1 and TEXT = 2.
 */
namespace GalvaTor.News
{
    public enum NewsType
    {
        IMAGE = 1,
        TEXT,
    }
}
