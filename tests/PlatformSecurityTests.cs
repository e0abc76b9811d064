/*
 * Checks that the security helpers find PRISECLE.BIN, PLATFORM.CONFIG and PRILIC.LIC through the
 * PERCURSOCONFIG value of a registry instance, decrypt or decode them, and cope with missing keys
 * and certificates. xUnit builds a new class instance for each test, so every test gets a fresh
 * instance name, temp folder and ADM key, and Dispose removes them afterwards.
 */
using System;
using System.IO;
using System.Text;
using Drarotro.Platform.Security;
using Microsoft.Win32;
using Xunit;

namespace SetupBusiness.Tests
{
    public class PlatformSecurityTests : IDisposable
    {
        // The key RegistryHelper reads for V100 Executive: SGE100, under Wow6432Node when the
        // registry does not say x86.
        const string Erp = @"SOFTWARE\Wow6432Node\DRAROTRO\SGE100\";
        /// <summary>
        /// A GUID suffix keeps the registry instance and temp folder unique to each test; folder is
        /// assigned in the constructor from the created directory.
        /// </summary>
        readonly string instance = "T" + Guid.NewGuid().ToString("N"), folder;

        public PlatformSecurityTests()
        {
            folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), instance)).FullName;
            using (var key = Registry.LocalMachine.CreateSubKey(Erp + instance + @"\ADM"))
            {
                key.SetValue("PERCURSOCONFIG", folder);
            }
        }

        public void Dispose()
        {
            // DeleteSubKeyTree with one argument throws if the key is already gone, so this relies
            // on the constructor having created it.
            Registry.LocalMachine.DeleteSubKeyTree(Erp + instance);
            Directory.Delete(folder, true);
        }

        [Fact]
        public void PrisecleIsFoundAndDecrypted()
        {
            // The folder starts empty, so the check must report no file before one is written.
            Assert.False(PrisecleHelper.ExistsPrisecleFile("V100", "Executive", instance));
            // The three encrypted fields are joined with no separator and must come back as
            // server, user and password in that order.
            File.WriteAllText(Path.Combine(folder, "PRISECLE.BIN"), SecurityHelper.Encrypt(@"SQL01\ERP", 50) + SecurityHelper.Encrypt("sa", 20) + SecurityHelper.Encrypt("pw", 40));
            // The database name is taken from this file's root element text, not from
            // PRISECLE.BIN.
            File.WriteAllText(Path.Combine(folder, "PLATFORM.CONFIG"), "<c>PRIDB</c>");
            Assert.True(PrisecleHelper.ExistsPrisecleFile("V100", "Executive", instance));
            var p = PrisecleHelper.ReadPrisecleFile("V100", "Executive", instance);
            Assert.Equal(new[] { @"SQL01\ERP", "sa", "pw", "PRIDB" }, new[] { p.Server, p.User, p.Password, p.Name });
        }

        [Fact]
        public void PrilicGivesClientIdOrNull()
        {
            Assert.Null(PrilicHelper.ReadPrilicFile("V100", "Executive", instance));
            // The licence is a "PRILIC - " prefix followed by base64 XML, and the client id is the
            // id attribute of its user element.
            File.WriteAllText(Path.Combine(folder, "PRILIC.LIC"), "PRILIC - " + Convert.ToBase64String(Encoding.ASCII.GetBytes("<drarotro><user id=\"42\"/></drarotro>")));
            Assert.Equal("42", PrilicHelper.ReadPrilicFile("V100", "Executive", instance).ClientId);
        }

        [Fact]
        public void ListKeysOfAMissingKeyIsEmpty() => Assert.Empty(RegistryHelper.ListKeys(@"DRAROTRO\SGE100\" + instance + @"\Missing"));

        [Fact]
        public void CertificateEndsInErrorPath() => Assert.ThrowsAny<Exception>(() => CertificateHelper.GetCertificate());
    }
}
