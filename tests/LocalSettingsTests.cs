/*
 * Checks two local stores. One is LOG's running.log, which sits in the test root because it opened
 * there once per process. The other is the save and reload of user settings across the registry
 * key and the user_config.ini that TestBase points at a fresh place for each test.
 */
using System.IO;
using System.Linq;
using GalvaTor;
using Xunit;

namespace ralrizo.Tests
{
    public class LocalSettingsTests : TestBase
    {
        [Fact]
        public void RunningLogWritesOneEncryptedLinePerEntry()
        {
            LOG.INFO("info-line 中文");
            LOG.ERROR("error-line");

            string log = Path.Combine(Root, "running.log");
            // The wait covers only the error line. The checks after it then expect each entry to
            // be encrypted as a line of its own.
            Assert.True(WaitFor(() => ReadShared(log).Any(l => StringHelper.Decrypt(l).Contains("error-line"))));
            string[] lines = ReadShared(log);
            // No raw line may hold the plain text, and each entry must decrypt from exactly one
            // line, with its level in brackets before the message.
            Assert.DoesNotContain(lines, l => l.Contains("info-line"));
            Assert.Single(lines, l => StringHelper.Decrypt(l).Contains("[INFO] info-line 中文"));
            Assert.Single(lines, l => StringHelper.Decrypt(l).Contains("[ERROR] error-line"));
        }

        [Fact]
        public void SettingsRoundTripThroughRegistryAndIni()
        {
            ParamDictionary.Add(EParams.user_type, "1");
            ParamDictionary.Add(EParams.username, "someone@example.com");
            ParamDictionary.Add(EParams.password, "secret pass");
            ParamDictionary.Add(EParams.country_code, "44");
            ParamDictionary.Add(EParams.language, "en-US");
            ParamDictionary.Add(EParams.auto_login, "1");
            // InitParams names the keys to store. All six are then overwritten with "changed", so
            // the values asserted after LoadParamsFromLocal must come from disk.
            ParamDictionary.SaveParamsToLocal(Default.UserConf.InitParams);

            foreach (EParams key in new[] { EParams.user_type, EParams.username, EParams.password, EParams.country_code, EParams.language, EParams.auto_login })
                ParamDictionary.Add(key, "changed");
            ParamDictionary.LoadParamsFromLocal(Default.UserConf.InitParams);

            Assert.Equal("1", ParamDictionary.GetString(EParams.user_type));
            Assert.Equal("someone@example.com", ParamDictionary.GetString(EParams.username));
            Assert.Equal("secret pass", ParamDictionary.GetString(EParams.password));
            Assert.Equal("44", ParamDictionary.GetString(EParams.country_code));
            Assert.Equal("en-US", ParamDictionary.GetString(EParams.language));
            Assert.Equal("1", ParamDictionary.GetString(EParams.auto_login));
            // The language lands in the ini file as Languages=, while the password lands in the
            // registry in encrypted form.
            Assert.Contains("Languages=en-US", File.ReadAllText(Path.Combine(Dir, "Data", "user_config.ini")));
            string stored = RegistryHelper.Read("password", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
            Assert.NotEqual("secret pass", stored);
            Assert.Equal("secret pass", StringHelper.Decrypt(stored));

            // A country code that is not a number, written straight to the registry, must be
            // replaced on load by "86".
            RegistryHelper.Write("countryCode", "+abc", Default.UserConf.REG.Major, Default.UserConf.REG.Minor, Default.UserConf.REG.Section);
            ParamDictionary.LoadParamsFromLocal(new[] { EParams.country_code });
            Assert.Equal("86", ParamDictionary.GetString(EParams.country_code));
        }
    }
}
