/*
 * Exercises the ERP plug-in's ProductOperations against scratch registry keys and a temp folder.
 * It covers detecting a previous install from the SGS900 keys plus its PRISECLE.BIN, and the
 * post-installation steps that copy or write configuration files under the install path. Each test
 * builds its own keys and files, and Dispose deletes both registry trees without throwing when
 * they are absent, then removes the folder. The Registry collection keeps these tests from running
 * in parallel with the other classes that use the same registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Drarotro.Platform.Security;
using Microsoft.Win32;
using SetupBusiness.Erp100Plugin;
using Xunit;

namespace SetupBusiness.Tests
{
    [Collection("Registry")]
    public class PluginTests : IDisposable
    {
        // The plug-in probes the first key; 004 reads PERCURSOCONFIG under the second (Wow6432Node: this
        // registry does not say x86). A real install writes both.
        const string Erp = @"Software\DRAROTRO\SGS900", Erp64 = @"SOFTWARE\Wow6432Node\DRAROTRO\SGS900";
        readonly string folder = TestEnvironment.NewFolder();

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Erp, false);
            Registry.LocalMachine.DeleteSubKeyTree(Erp64, false);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The (posto, setupRede) pairs map to install types: neither gives "1", POSTO alone gives
        /// "2", and POSTO together with a SetupRede instance gives "0".
        /// </summary>
        [Theory]
        [InlineData(false, false, "1")]
        [InlineData(true, false, "2")]
        [InlineData(true, true, "0")]
        public void PreviousVersionIsFoundWithItsInstallType(bool posto, bool setupRede, string installType)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(Erp + @"\Default\ERP"))
            {
                key.SetValue("NOME", "Starter 9");
                key.SetValue("VERSAO", "9.15");
            }

            using (var key = Registry.LocalMachine.CreateSubKey(Erp + @"\Default\ADM"))
            {
                key.SetValue("PERCURSOCONFIG", folder);
                if (posto) key.SetValue("POSTO", "1");
            }

            // Creating the key is enough here, and Close releases the handle that CreateSubKey
            // returns.
            if (setupRede) Registry.LocalMachine.CreateSubKey(Erp + @"\SetupRede\ADM").Close();
            using (var key = Registry.LocalMachine.CreateSubKey(Erp64 + @"\Default\ADM")) key.SetValue("PERCURSOCONFIG", folder);

            var plugin = new ProductOperations();
            // Without PRISECLE.BIN no version is reported. The same plugin then reports one once
            // the file exists, so the property is evaluated again on each read.
            Assert.Empty(plugin.ProductPreviousVersions);
            File.WriteAllText(Path.Combine(folder, "PRISECLE.BIN"), SecurityHelper.Encrypt(@"SQL01\SGS", 50) + SecurityHelper.Encrypt("sa", 20) + SecurityHelper.Encrypt("pw", 40));
            var v = Assert.Single(plugin.ProductPreviousVersions);
            // PRIEMPRE is expected as the database name even though no PLATFORM.CONFIG is written
            // here, and InstallConfigPath is the folder from PERCURSOCONFIG.
            Assert.Equal(new[] { "Starter 9", "9.15", "Default", installType, @"SQL01\SGS", "sa", "pw", "PRIEMPRE", folder },
                new[] { v.Name, v.Version, v.Instance, v.InstallType, v.ServerName, v.ServerUserName, v.ServerUserPassword, v.DatabaseName, v.InstallConfigPath });
        }

        [Theory]
        [InlineData("Default", "ADM")]
        [InlineData("Default", "ERP")]
        [InlineData("SetupRede", "ADM")]
        public void PreviousVersionIsFoundWithoutItsErpOrAdmKey(string instance, string missing)
        {
            // Only the other key of the ERP/ADM pair is created, so detection must succeed with
            // either one missing. In every case PERCURSOCONFIG comes from the Wow6432Node Default
            // key.
            Registry.LocalMachine.CreateSubKey(Erp + @"\" + instance + @"\" + (missing == "ADM" ? "ERP" : "ADM")).Close();
            using (var key = Registry.LocalMachine.CreateSubKey(Erp64 + @"\Default\ADM")) key.SetValue("PERCURSOCONFIG", folder);
            File.WriteAllText(Path.Combine(folder, "PRISECLE.BIN"), SecurityHelper.Encrypt(@"SQL01\SGS", 50) + SecurityHelper.Encrypt("sa", 20) + SecurityHelper.Encrypt("pw", 40));
            Assert.Equal(@"SQL01\SGS", Assert.Single(new ProductOperations().ProductPreviousVersions).ServerName);
        }

        [Fact]
        public void MigrationCopiesThePreviousPrisecle()
        {
            // previous is the earlier install's config folder, and target is where the new install
            // path keeps PRISECLE.BIN.
            string previous = Directory.CreateDirectory(Path.Combine(folder, "old")).FullName, target = Path.Combine(folder, "ERP100", "Config", "LE", "PRISECLE.BIN");
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.WriteAllText(Path.Combine(previous, "PRISECLE.BIN"), "previous");
            var config = ProductsConfig();
            // previousInstallConfigDir names the folder to migrate from, and is given here with a
            // trailing separator.
            config.SetAttributeValue("previousInstallConfigDir", previous + Path.DirectorySeparatorChar);

            // In update mode the copy is skipped and the target stays absent. The same config
            // without UpdateMode then copies the file.
            new ProductOperations { IsServer = true, UpdateMode = true }.ExecutePostInstallationOperations(config);
            Assert.False(File.Exists(target));
            new ProductOperations { IsServer = true }.ExecutePostInstallationOperations(config);
            Assert.Equal("previous", File.ReadAllText(target));
        }

        [Fact]
        public void NewInstallWritesReportsConnectionThroughInstalledDlls()
        {
            // The post-installation step uses these two assemblies from each product's Apl folder,
            // so copies from the bin folder are placed where an install puts them.
            foreach (var dll in new[] { @"ERP100/Drarotro.Platform.CoreServices100", @"PFR100/Drarotro.FiscalReports.Engine.DataModel" })
            {
                string apl = Directory.CreateDirectory(Path.Combine(folder, Path.GetDirectoryName(dll), "Apl")).FullName;
                File.Copy(Path.Combine(TestEnvironment.BinFolder, Path.GetFileName(dll) + ".dll"), Path.Combine(apl, Path.GetFileName(dll) + ".dll"));
            }

            Directory.CreateDirectory(Path.Combine(folder, "ERP100", "Config", "LE"));
            // On a new server install the report connection files are written under
            // PFR100\Config\Data from the SQL Server settings in productsConfig.
            new ProductOperations { IsServer = true }.ExecutePostInstallationOperations(ProductsConfig());

            var connection = XElement.Load(Path.Combine(folder, "PFR100", "Config", "Data", "Connection.config"));
            // The connection name, provider and timeout are fixed, while the data source and
            // credentials come from the productsConfig attributes.
            Assert.Equal(new[] { "Database.ORM.ORM", "System.Data.SqlClient", @"SQL01\ERP", "sa", "pw", "120" },
                new[] { "name", "provider", "dataSource", "userId", "password", "timeout" }.Select(a => (string)connection.Attribute(a)));
            Assert.Equal("PFR", (string)XElement.Load(Path.Combine(folder, "PFR100", "Config", "Data", "Database.config")).Attribute("name"));

            // The encryptor was loaded, but the Rijndael key and IV are placeholders, not base64: PRISECLE.DAT stays unwritten.
            Assert.Contains(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "Drarotro.Platform.CoreServices100");
            Assert.False(File.Exists(Path.Combine(folder, "ERP100", "Config", "LE", "PRISECLE.DAT")));
        }

        /// <summary>The shipped productsConfig, as FrmMain reads it, with this test's install folder and SQL Server.</summary>
        XElement ProductsConfig()
        {
            // The shipped settings are loaded and the first productsConfig element is taken. The
            // attributes set below play the role of the choices the wizard's pages would record.
            var config = XDocument.Load(Path.Combine(TestEnvironment.BinFolder, "SetupBusiness.exe.config")).Descendants("productsConfig").First();
            config.SetAttributeValue("userInstallPath", folder);
            config.SetAttributeValue("userSQLServerName", @"SQL01\ERP");
            config.SetAttributeValue("userSQLServerLogin", "sa");
            config.SetAttributeValue("userSQLServerPassword", "pw");
            return config;
        }
    }
}
