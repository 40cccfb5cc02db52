/*
 * Holds process-wide settings keyed by EParams in a static concurrent dictionary, falling back to
 * built-in defaults when a key was never stored. Values enter through Add or AddString, and
 * AddString swaps blank input for the key's default. The typed getters read the store first and
 * then the default. LoadParamsFromLocal fills chosen keys from an INI file or per-user registry
 * values, and SaveParamsToLocal writes them back through the same getters, so a key that was never
 * set is saved as its default.
 */
using System;
using System.Collections.Concurrent;

namespace GalvaTor
{
    public class ParamDictionary
    {
        /// <summary>
        /// Shared by all callers for the life of the process. Entries are only ever added or
        /// overwritten, never removed.
        /// </summary>
        private static ConcurrentDictionary<EParams, object> dictionary = new ConcurrentDictionary<EParams, object>();

        public static bool ContainParam(EParams param)
        {
            return dictionary.ContainsKey(param);
        }

        /// <summary>
        /// Returns the fallback for a key, or null when the key has none. The assembly version,
        /// MAC, IP and OS values are fetched from their sources on every call rather than stored
        /// here.
        /// </summary>
        public static object DefaultParams(EParams param)
        {
            switch (param)
            {
                case EParams.platform:
                    return "WINDOWS";
                case EParams.client_version:
                    return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
                case EParams.language:
                    return "zh-CN";
                case EParams.mac:
                    return SystemParams.Mac;
                case EParams.system_plat:
                    return "pc";
                case EParams.system:
                    return OsVersionHelper.HVersion;
                case EParams.os_version:
                    return OsVersionHelper.FVersion;
                case EParams.client_ip:
                    return SystemParams.IPAddress;
                case EParams.country_code:
                    return "86";
                case EParams.user_type:
                    return "2";
                case EParams.remember_passsword:
                    return "1";
                case EParams.auto_login:
                    return "0";
                case EParams.speed_tishi:
                    return "1";
                case EParams.proxy_mode:
                    return "1";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Overwrites an existing entry, otherwise adds one. A null value is stored as is, and
        /// later reads treat it like a missing key.
        /// </summary>
        public static void Add(EParams key, object value)
        {
            if (ContainParam(key))
                dictionary[key] = value;
            else
                dictionary.TryAdd(key, value);
        }

        /// <summary>
        /// Null, empty or whitespace-only input stores the key's default instead. If the key has no
        /// default, the store is left untouched. For example, a blank language becomes "zh-CN",
        /// while a blank username changes nothing.
        /// </summary>
        public static void AddString(EParams key, string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                if (DefaultParams(key) != null)
                    Add(key, DefaultParams(key));
                return;
            }

            Add(key, value);
        }

        /// <summary>
        /// Returns null both for a missing key and for a key stored with a null value, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static object GetValue(EParams key)
        {
            if (ContainParam(key))
            {
                return dictionary[key];
            }
            else
                return null;
        }

        /// <summary>
        /// Uses the stored value, else the default, converted with ToString. Returns null only when
        /// neither exists.
        /// </summary>
        public static string GetString(EParams key)
        {
            object result = GetValue(key);
            if (result == null)
            {
                result = DefaultParams(key);
                if(result == null)
                    return null;

            }
            return result.ToString();
        }

        /// <summary>
        /// Uses the same fallback as GetString, then parses the text. Stored "1" yields 1, while
        /// "abc", an out-of-range number, or a missing key without a default all yield 0.
        /// </summary>
        public static int GetInt32(EParams key)
        {
            object result = GetValue(key);
            if (result == null)
            {
                result = DefaultParams(key);
                if (result == null)
                    return 0;
            }
            int outNum = 0;
            if (!int.TryParse(result.ToString(), out outNum))
                outNum = 0;
            return outNum;

        }

        /// <summary>
        /// Reads each requested key from the INI file (language, speed_tishi) or the per-user
        /// registry section, and stores it via AddString. A blank result therefore falls back to
        /// the key's default.
        /// </summary>
        public static void LoadParamsFromLocal(EParams[] keys)
        {

            // Makes sure the INI directory and file exist before any read. Appending an empty
            // string creates the file without changing its content. Failures here are swallowed,
            // so reading goes ahead anyway.
            try
            {
                if (!System.IO.Directory.Exists(Default.UserConf.INI.Dir))
                    System.IO.Directory.CreateDirectory(Default.UserConf.INI.Dir);
                if (!System.IO.File.Exists(Default.UserConf.INI.FileName))
                    System.IO.File.AppendAllText(Default.UserConf.INI.FileName, "");
            }
            catch { }

            foreach (EParams cKey in keys)
            {

                switch (cKey)
                {
                    case EParams.language:
                        AddString(EParams.language,
                            IniconfigIO.Read(Default.UserConf.INI.Section, "Languages", Default.UserConf.INI.FileName));
                        break;
                    case EParams.speed_tishi:
                        AddString(EParams.speed_tishi,
                            IniconfigIO.Read(Default.UserConf.INI.Section, "SpeedTishi", Default.UserConf.INI.FileName));
                        break;
                    case EParams.user_type:
                        AddString(EParams.user_type,
                            RegistryHelper.Read("usertype", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    case EParams.remember_passsword:
                        AddString(EParams.remember_passsword,
                            RegistryHelper.Read("rempwd", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    // Unlike the other keys, username and password skip the store entirely when
                    // the registry value is blank; continue moves straight to the next key, so
                    // nothing is written.
                    case EParams.username:
                        string vUserName = RegistryHelper.Read("username", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        if (string.IsNullOrWhiteSpace(vUserName))
                            continue;

                        AddString(EParams.username, vUserName);
                        break;
                    case EParams.password:
                        string vPassword = RegistryHelper.Read("password", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        if (string.IsNullOrWhiteSpace(vPassword))
                            continue;


                        // The stored text is StringHelper.Encrypt output. Decrypt returns an empty
                        // string on malformed input, and since password has no default, AddString
                        // then leaves the store unchanged.
                        AddString(EParams.password, StringHelper.Decrypt(vPassword));
                        break;
                    case EParams.country_code:
                        // The code is stored with plus signs removed, and falls back to "86" when
                        // blank or not an integer. For example, "+44" is stored as "44", while
                        // "+4a" is first stored as "4a" and then overwritten with "86".
                        string vCountryCode = RegistryHelper.Read("countryCode", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        if (!string.IsNullOrWhiteSpace(vCountryCode))
                        {
                            AddString(EParams.country_code, vCountryCode.Replace("+", ""));
                            int nran = 0;
                            if (!int.TryParse(vCountryCode.Replace("+", ""), out nran))
                                AddString(EParams.country_code, "86");
                        }
                        else
                            AddString(EParams.country_code, "86");
                        break;
                    case EParams.auto_login:
                        AddString(EParams.auto_login,
                            RegistryHelper.Read("autologin", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    case EParams.boot_start:
                        AddString(EParams.boot_start,
                            RegistryHelper.Read("iStart", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    case EParams.is_union_login:
                        AddString(EParams.is_union_login, RegistryHelper.Read("IsUnionLogin", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    case EParams.union_openid:
                        AddString(EParams.union_openid, RegistryHelper.Read("UnionOpenId", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    case EParams.union_plat:
                        AddString(EParams.union_plat, RegistryHelper.Read("UnionPlat", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section));
                        break;
                    // Keys with no local storage location, such as platform or mac, are only
                    // logged.
                    default:
                        LOG.ERROR(string.Format("Unknow Param Type [ {0} ]", cKey.ToString()));
                        break;
                }
            }
        }

        /// <summary>
        /// Mirrors LoadParamsFromLocal with the same INI keys and registry value names. Values come
        /// from GetString, so a key that was never set is saved as its default, and a key with
        /// neither a value nor a default is passed to the writer as null.
        /// </summary>
        public static void SaveParamsToLocal(params EParams[] keys)
        {
            foreach (var cKey in keys)
            {
                switch (cKey)
                {
                    case EParams.language:
                        IniconfigIO.Write(Default.UserConf.INI.Section, "Languages", GetString(EParams.language),
                            Default.UserConf.INI.FileName);
                        break;
                    case EParams.speed_tishi:
                        IniconfigIO.Write(Default.UserConf.INI.Section, "SpeedTishi", GetString(EParams.speed_tishi),
                        Default.UserConf.INI.FileName);
                        break;
                    case EParams.user_type:
                        RegistryHelper.Write("usertype", GetString(EParams.user_type),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.remember_passsword:
                        RegistryHelper.Write("rempwd", GetString(EParams.remember_passsword),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.username:
                        RegistryHelper.Write("username", GetString(EParams.username),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.password:
                        // Encrypt adds a random-length random prefix, so the saved text differs on
                        // every save, even for the same password.
                        RegistryHelper.Write("password", StringHelper.Encrypt(GetString(EParams.password)),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.country_code:
                        RegistryHelper.Write("countryCode", GetString(EParams.country_code),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.auto_login:
                        RegistryHelper.Write("autologin", GetString(EParams.auto_login),
                                   Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.boot_start:
                        RegistryHelper.Write("iStart", GetString(EParams.boot_start),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.is_union_login:
                        RegistryHelper.Write("IsUnionLogin", GetString(EParams.is_union_login),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.union_openid:
                        RegistryHelper.Write("UnionOpenId", GetString(EParams.union_openid),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    case EParams.union_plat:
                        RegistryHelper.Write("UnionPlat", GetString(EParams.union_plat),
                                Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
                        break;
                    default:
                        LOG.ERROR(string.Format("Unknow Param Type [ {0} ]", cKey.ToString()));
                        break;
                }
            }
        }



        /// <summary>
        /// A separate int-to-int map for rule IDs, independent of the EParams store. AddRuleID
        /// overwrites existing keys, and GetRuleID reads absent keys as 0, so a stored 0 and a
        /// missing key look the same.
        /// </summary>
        private static ConcurrentDictionary<int, int> rulesDictionary = new ConcurrentDictionary<int, int>();
        public static void AddRuleID(int key, int value)
        {
            if (!rulesDictionary.ContainsKey(key))
                rulesDictionary.TryAdd(key,value);
            else
                rulesDictionary[key] = value;
        }

        public static int GetRuleID(int key)
        {
            if (!rulesDictionary.ContainsKey(key))
                return 0;
            return rulesDictionary[key];
        }
    }
}
