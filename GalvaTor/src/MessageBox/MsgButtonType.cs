/*
 * Message box button kinds, NONE = 0 through CLOSE = 7.
 */
namespace GalvaTor.MessageBox
{
    public enum MsgButtonType
    {
        NONE,
        YES,
        CANCEL,
        HTTP,
        PROFILE,
        BUY,
        KEFU,
        CLOSE
    }
}
