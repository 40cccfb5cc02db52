/*
 * Keys for client parameters, grouped into basic, window and base settings. The enum is stored as
 * uint and used as lookup keys in ParamDictionary.
 */
using Newtonsoft.Json.Linq;
using GalvaTor.Web;
using GalvaTor.Log;

namespace GalvaTor
{
    /// <summary>
    /// Values are implicit, starting at 0 in declaration order, so inserting or reordering a member
    /// shifts every later value.
    /// </summary>
    public enum EParams : uint
    {
        //
        // basic
        //
        client_version,
        platform,
        language,
        log_mode,

        //
        //  windows
        //
        enable_access_log,
        outdated,
        article,
        picture_news,

        //
        // Base class
        //
        country_code,
        username,
        password,
        user_type,
        remember_passsword,
        mac,
        system,
        os_version,
        client_ip,
        system_plat,
        uid,
        expire_date,
        package_name,
        nick_name,
        low_speed,
        speed_tishi,
        auto_login,// 自动登录
        boot_start,// 开机启动
        is_union_login,// 是否是联合登录
        union_openid,// 联合登录 OpenId
        union_plat,// 联合登录 PlatForm
        blacklist,
        dns_rule,
        dns_rule_exits,
        dns_rule_traffic_level,
        rules,
        flow_id,
        entrance,
        up_stream_limit,
        down_stream_limit,
        islogin,
        speed_state,
        proxy_mode
    }
}
