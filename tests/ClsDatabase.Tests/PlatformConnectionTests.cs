using System;
using System.IO;
using System.Linq;
using ClsDatabase;
using taltanor.system;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// The connection settings come from the host's appSettings. With no
    /// SqlConnectionString in the host's appSettings, CConnString asks the platform service for the
    /// encrypted string and decrypts it. CConnString keeps the string in statics, so each host config
    /// runs in an AppDomain of its own.
    /// </summary>
    [Collection("db")]
    public class PlatformConnectionTests
    {
        private const int ServicePort = 14332;
        // "Data Source=127.0.0.1,14331;Initial Catalog=main;User ID=sa;Password=stand-in;" encrypted
        // with the password "secret" as the README describes.
        private const string Encrypted = "ABEiM0RVZneImaq7zN3u/5IYaESoVVuK75sIWrINb6G6lHsbkyfpGrxB2/QQWh3B69XYyPgUQJf8vQ0hjwCWpSonoWIMDtRDBWZDspvrfbGPnEjNeUXvv5K0vFlI+1My";

        public class Host : MarshalByRefObject
        {
            public string ConnectionString()
            {
                return CConnString.connString;
            }

            public int Count(string play_form_code)
            {
                return new CDBPlay_form().GetByCode(play_form_code).Count;
            }

            public string[] Settings(string connString)
            {
                CConnString.setConnString(connString);
                return new[] { CConnString.connString, CConnString.connString_money, CConnString.connString_Poker, CConnString.SqlCommandTimeout.ToString() };
            }
        }

        private static Host HostWith(string password, out AppDomain domain)
        {
            string config = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings>" +
                "<add key=\"play_form_code\" value=\"tenant1\"/><add key=\"pwd\" value=\"pwd1\"/><add key=\"password\" value=\"" + password + "\"/>" +
                "</appSettings><system.serviceModel><client><endpoint address=\"http://127.0.0.1:" + ServicePort + "/dsplaysource.asmx\" " +
                "binding=\"basicHttpBinding\" contract=\"ds.dsplaysourceSoap\" name=\"dsplaysourceSoap\"/></client></system.serviceModel></configuration>");
            domain = AppDomain.CreateDomain("host", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = config
            });
            return (Host)domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName);
        }

        [Fact]
        public void ConnectionSettingsComeFromAppSettingsOrAreSetAtRunTime()
        {
            // The test host names the three databases and a timeout of 45.
            string[] strings = { CConnString.connString, CConnString.connString_money, CConnString.connString_Poker };
            Assert.Equal(new[] { "main", "money", "poker" }, strings.Select(c => (string)new manageDB { connString = c }.GetScalar("select db_name()")));
            Assert.Equal(45, CConnString.SqlCommandTimeout);
            // An empty string set at run time falls back to appSettings.
            CConnString.setConnString("");
            Assert.Equal(strings[0], CConnString.connString);

            // A host without those settings uses the string set at run time and a timeout of 30.
            AppDomain domain = null;
            try
            {
                Assert.Equal(new[] { "Data Source=x", null, null, "30" }, HostWith("secret", out domain).Settings("Data Source=x"));
            }
            finally
            {
                if (domain != null) AppDomain.Unload(domain);
            }
        }

        [Fact]
        public void ConnectionStringComesFromThePlatformServiceOnlyWithTheRightPassword()
        {
            new CDBPlay_form().add("tenant1", "Tenant one", Encrypted, "secret", "pwd1");
            string exe = Path.Combine(Servers.Root, "stubs", "PlaySource", "bin", "Debug", "net48", "PlaySource.exe");
            var service = Servers.Start("mono", "\"" + exe + "\" " + ServicePort);
            AppDomain right = null, wrong = null;
            try
            {
                Host host = HostWith("secret", out right);
                Assert.Equal("Data Source=127.0.0.1,14331;Initial Catalog=main;User ID=sa;Password=stand-in;", host.ConnectionString());
                Assert.Equal(1, host.Count("tenant1"));

                // A wrong password fails to decrypt; the error is logged and no string is set.
                Assert.Null(HostWith("wrong", out wrong).ConnectionString());
            }
            finally
            {
                service.Kill();
                if (right != null) AppDomain.Unload(right);
                if (wrong != null) AppDomain.Unload(wrong);
            }
        }
    }
}
