/*
 * Checks three gates the client keeps before it acts: SecurityManager's check of the login form,
 * LoginHelper.ParseData's check of a server reply, and ConvertRules' conversion of rule entries
 * stored in ParamDictionary into driver items. Input is written straight into UserModel or
 * ParamDictionary. Each case asserts either the error text chosen or what is kept and dropped.
 */
using System;
using System.Linq;
using GalvaTor;
using GalvaTor.Login;
using GalvaTor.Resource;
using GalvaTor.Service;
using GalvaTor.SpeedEngine;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ralrizo.Tests
{
    /// <summary>The rules that login and speed-up rest on: form checks, server replies and rule conversion.</summary>
    public class RuleTests : TestBase
    {
        [Fact]
        public void LoginFormChecks()
        {
            ParamDictionary.Add(EParams.user_type, "2");
            UserModel user = new UserModel { UsernameOfPhone = "1380000000a", PasswordOfPhone = "pass1234" };
            string error = "unchanged";
            Assert.False(SecurityManager.Authenticate(user, ref error));
            Assert.Equal(ResourceUiText.MB_TXT_ENTRY_LEGAL_PHONE, error);

            user.UsernameOfPhone = "13800000000";
            // A 32-character password gets the wrong-password message, not the illegal-phone one,
            // so the phone check passed and the password check failed.
            user.PasswordOfPhone = new string('p', 32);
            Assert.False(SecurityManager.Authenticate(user, ref error));
            Assert.Equal(ResourceUiText.MB_TXT_USERNAME_PASSWORD_ERROR, error);

            user.PasswordOfPhone = "pass1234";
            // error is reset so the next assert shows that a passing check leaves it untouched.
            error = "unchanged";
            Assert.True(SecurityManager.Authenticate(user, ref error));
            Assert.Equal("unchanged", error);

            user.Type = LoginType.Email;
            // In email mode the email fields are read instead, and an address with no @ fails.
            user.UsernameOfEmail = "player.ralrizo.example";
            user.PasswordOfEmail = "pass1234";
            Assert.False(SecurityManager.Authenticate(user, ref error));
            Assert.Equal(ResourceUiText.MB_TXT_ENTRY_LEGAL_EMAIL, error);
        }

        [Fact]
        public void ServerRepliesAreCheckedBeforeTheyAreApplied()
        {
            // A refusal shows the pop-up text when there is one.
            Exception refused = Assert.ThrowsAny<Exception>(() => LoginHelper.ParseData("{\"code\":102,\"info\":\"x\",\"data\":{\"pop\":1,\"pop_content\":\"账号已过期\"}}"));
            // Because pop is 1, the message is pop_content and not the info field "x".
            Assert.Equal("账号已过期", refused.Message);

            // Every expected key must be there.
            ParamDictionary.Add(EParams.islogin, "0");
            // This reply is handed over encrypted and lacks nick_name. The error must name that
            // key, and islogin must stay "0".
            Exception missing = Assert.ThrowsAny<Exception>(() => LoginHelper.ParseData(StringHelper.Encrypt(
                "{\"code\":0,\"info\":\"ok\",\"data\":{\"uid\":7,\"expire_date\":\"2027-01-01\",\"package_name\":\"p\",\"log_mode\":\"1\",\"low_speed\":\"0\"}}")));
            Assert.Contains("nick_name", missing.Message);
            Assert.Equal("0", ParamDictionary.GetString(EParams.islogin));
        }

        [Fact]
        public void RuleConversionDropsWhatItCannotUseAndKeepsTheIds()
        {
            WebApi.initok = true;
            ParamDictionary.Add(EParams.flow_id, "77");
            ParamDictionary.Add(EParams.up_stream_limit, "10");
            ParamDictionary.Add(EParams.down_stream_limit, "20");
            ParamDictionary.Add(EParams.dns_rule_traffic_level, "1");
            ParamDictionary.Add(EParams.dns_rule_exits, JArray.Parse("[{\"addr\":\"127.0.0.2:1\",\"nat\":\"127.0.0.2\"}]"));
            // The second entrance has no ports, so only one entrance server may come out of it.
            ParamDictionary.Add(EParams.entrance, JArray.Parse("[{\"ip\":\"127.0.0.2\",\"ports\":[1]},{\"ip\":\"127.0.0.4\"}]"));
            // An address that is not one, and a rule with no domains, add nothing.
            ParamDictionary.Add(EParams.dns_rule, JArray.Parse("[{\"dns_server\":\"not-an-ip\",\"destination_domain\":[\"a.example\"]},{\"dns_server\":\"127.0.0.53\",\"destination_domain\":[]}]"));
            // The four rules map to flow groups 2 to 5 in order. Rule 11 has no exits key, and
            // rule 12's level of 300 is beyond the byte FlowGroupLevel holds. Rule 13 asks area
            // 65535 with ISP 65535, and rule 14 area 65535 with ISP 1.
            ParamDictionary.Add(EParams.rules, JArray.Parse(@"[
                {""id"":11,""traffic_level"":1,""process"":[""a.exe""],""port"":[""1""],""protocol"":[""TCP""],""destination_ip_domain"":[""x.example""]},
                {""id"":12,""traffic_level"":300,""process"":[""a.exe""],""port"":[""1""],""protocol"":[""TCP""],""destination_ip_domain"":[""x.example""],""exits"":[]},
                {""id"":13,""traffic_level"":1,""process"":[""a.exe""],""port"":[""1""],""protocol"":[""UDP""],""destination_area_id"":[65535],""destination_isp_id"":[65535],""exits"":[]},
                {""id"":14,""traffic_level"":1,""process"":[""a.exe""],""port"":[""1""],""protocol"":[""UDP""],""destination_area_id"":[65535],""destination_isp_id"":[1],""exits"":[]}
            ]"));

            Assert.Empty(ConvertRules.FetchDns());
            Assert.Single(ConvertRules.FetchEntranceServerList());
            var groups = ConvertRules.FetchFlowGroupRulesList();

            // No DNS group; rule 11 (no exits) and 12 (level over a byte) are dropped but keep their ids.
            Assert.Equal(new uint[] { 4, 5 }, groups.Select(group => group.FlowGroupId));
            // Group 4 is rule 13, kept with no rules. Group 5 is rule 14, holding the two table
            // ranges whose ISP is 1.
            Assert.Empty(groups[0].RulesList);
            Assert.Equal(new[] { "1.1.1.0-1.1.1.255", "2.2.2.0-2.2.2.255" }, groups[1].RulesList.Select(rule => rule.Host));
            // GetRuleID maps a flow group back to its rule, dropped groups included: 2 gives 11
            // through 5 giving 14, and no group is numbered 1 here.
            Assert.Equal(new[] { 11, 12, 13, 14 }, new[] { 2, 3, 4, 5 }.Select(ParamDictionary.GetRuleID));
        }
    }
}
