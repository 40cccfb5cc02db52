/*
 * Login identifiers (Phone, Email) and third-party sign-in sources.
 */
namespace GalvaTor.Login
{
    public enum LoginType
    {
        Phone,
        Email,
    }

    public enum ThirdPartyType
    {
        WeChat,
        QQ,
        Weibo,
        Alipay,
    }
}
