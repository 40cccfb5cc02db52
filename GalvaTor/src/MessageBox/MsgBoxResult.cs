/*
 * Message box outcomes, NONE = 0 through CLOSE = 3.
 */
namespace GalvaTor.MessageBox
{
    public enum MsgBoxResult
    {
        NONE,
        YES,
        CANCEL,
        CLOSE,
    }
}
