using System;
using System.IO;
using ClsDatabase;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Job 2: with no SqlConnectionString in the host's appSettings, CConnString asks the platform
    /// service for the encrypted string and decrypts it. CConnString keeps the string in statics, so
    /// each host config runs in an AppDomain of its own.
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
