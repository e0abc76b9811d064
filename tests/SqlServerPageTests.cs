/*
 * Tests the SQL Server step through a WizardHarness in server, non-update mode. It covers folder
 * checks for a new instance, connection probing of an existing one, and the route from a previous
 * version on the welcome page through this step to the download. When a probe runs in the
 * background, CanExitStep returns false at once, and the tests wait on the status label or the
 * harness's Proceeded count for the outcome. They then inspect the values the step stored in
 * StepConfigurations, and Dispose closes the host windows before deleting the folder.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SetupBusiness.Core;
using Xunit;
using Res = SetupBusiness.Properties.Resources;

namespace SetupBusiness.Tests
{
    /// <summary>The SQL Server page of a server install, and the migration choice of the welcome page that leads to it
    /// (with the other window tests: libgdiplus is not safe for two UI threads at once).</summary>
    [Collection("Registry")]
    public sealed class SqlServerPageTests : System.IDisposable
    {
        private readonly string folder = TestEnvironment.NewFolder();
        private readonly WizardHarness wizard = new WizardHarness(isServer: true, updateMode: false);

        public void Dispose()
        {
            Ui.CloseHosts();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The step is looked up by name on each access, so it always reflects the step the harness
        /// holds under "sql".
        /// </summary>
        private Step Sql => wizard["sql"];

        private T Get<T>(string name) where T : Control => Ui.Find<T>(Sql.StepUi, name);

        [Fact]
        public void NewInstanceChecksAndStoresItsFolders()
        {
            Ui.Enter(wizard, "sql");
            TextBox install = Get<TextBox>("txtSqlInstallFolder"), data = Get<TextBox>("txtDataFolder");
            Label status = Get<Label>("lblStatus");
            // A new instance starts with these default folders, and CanExitStep accepts them
            // unchanged.
            Assert.Equal(new[] { @"C:\Program Files\Microsoft SQL Server", Res.RES_SqlDefaultDataFolder }, new[] { install.Text, data.Text });
            Assert.True(Sql.CanExitStep(true));

            // A missing data folder fails with its own message. The data folder is restored before
            // the install folder is broken, so each message comes from a single field.
            data.Text = Path.Combine(folder, "none");
            Assert.False(Sql.CanExitStep(true));
            Assert.Equal(Res.RES_SqlInvalidSqlDataFolder, status.Text);
            data.Text = folder;
            install.Text = Path.Combine(folder, "none");
            // The install folder text is stored under SqlInstallForder as typed, before any check
            // runs.
            Assert.Equal(install.Text, Sql.StepConfigurations["SqlInstallForder"]);
            Assert.False(Sql.CanExitStep(true));
            Assert.Equal(Res.RES_SqlInvalidSqlInstallFolder, status.Text);

            install.Text = folder;
            Assert.True(Sql.CanExitStep(true));
            var stored = new[] { "SelectedSqlServer", "SelectedSqlServerUserName", "SqlInstallForder", "SqlDataFolder", "SqlServerConnectionSuccessfull" };
            // A passing check stores the default server .\PRIEXPRESS100, user sa, both folders and
            // the success flag.
            Assert.Equal(new object[] { @".\PRIEXPRESS100", "sa", folder, folder, true }, stored.Select(k => Sql.StepConfigurations[k]));
            // A new instance leaves SQL Express among the products to download.
            Assert.False(Sql.StepConfigurations.ContainsKey("AvoidProductsToDownload"));
        }

        [Fact]
        public void ExistingInstanceIsProbedAndEndsWithItsMessage()
        {
            Ui.Enter(wizard, "sql");
            // Index 1 selects an existing instance, which is probed over the network instead of
            // checked on disk.
            Get<ComboBox>("cmbInstallType").SelectedIndex = 1;
            TextBox server = Get<TextBox>("txtServerName");
            Label status = Get<Label>("lblStatus");

            // A name that does not resolve is not found.
            server.Text = "no-such-server.invalid";
            // The probe starts in the background, so the connection-test message shows at once and
            // the not-found message arrives later.
            Assert.False(Sql.CanExitStep(true));
            Assert.Equal(Res.RES_SqlConnectionTest, status.Text);
            Ui.WaitFor(() => status.Text == Res.RES_SqlServerNotFound);

            // The SQL Server stand-in refuses a wrong password with its message, then takes its own account.
            var sqlServer = TestEnvironment.StartStandIn("SqlServer.exe", string.Empty);
            Assert.NotNull(sqlServer);
            try
            {
                // A named instance ("server\instance", here with its port) is probed at its server part, "." being this machine.
                server.Text = @".\PRIEXPRESS100,1433";
                Get<TextBox>("txtSqlPassword").Text = "wrong";
                Assert.False(Sql.CanExitStep(true));
                Ui.WaitFor(() => status.Text.StartsWith(Res.RES_ConnectionFailed));

                // With a reachable server and the wrong password, the login error text follows the
                // failure message.
                server.Text = "127.0.0.1";
                Assert.False(Sql.CanExitStep(true));
                Ui.WaitFor(() => status.Text.StartsWith(Res.RES_ConnectionFailed));
                Assert.Contains("Login failed for user 'sa'.", status.Text);
                // A failed login neither moves the wizard on nor records success, and the last UI
                // state still allows proceeding.
                Assert.Equal(0, wizard.Proceeded);
                Assert.False(Sql.StepConfigurations.ContainsKey("SqlServerConnectionSuccessfull"));
                Assert.True(wizard.UiStates.Last().CanProceed);

                // With the right password CanExitStep still returns false. The page moves the
                // wizard on by itself once the probe succeeds, which Proceeded counts.
                Get<TextBox>("txtSqlPassword").Text = "Sql2024!";
                Assert.False(Sql.CanExitStep(true));
                Ui.WaitFor(() => wizard.Proceeded == 1);

                // A detected version's password counts only when typed with its case.
                Sql.StepConfigurations["SelectedErpInstance"] = new ProductVersion { Name = "ERP 9", ServerName = "127.0.0.1", ServerUserName = "sa", ServerUserPassword = "Sql2024!" };
                // EnterStep reloads the page from SelectedErpInstance. The login below then fails
                // and Proceeded stays at 1.
                Sql.EnterStep();
                Get<TextBox>("txtSqlPassword").Text = "SQL2024!";
                Assert.False(Sql.CanExitStep(true));
                Ui.WaitFor(() => status.Text.StartsWith(Res.RES_ConnectionFailed));
                Assert.Equal(1, wizard.Proceeded);
            }
            finally
            {
                // The process is killed and awaited so it has ended before the test goes on.
                sqlServer.Kill();
                sqlServer.WaitForExit();
            }

            var stored = new[] { "SelectedSqlServer", "SelectedSqlServerUserName", "SelectedSqlServerUserPassword", "SqlServerConnectionSuccessfull" };
            // The stored values are those of the successful login.
            Assert.Equal(new object[] { "127.0.0.1", "sa", "Sql2024!", true }, stored.Select(k => Sql.StepConfigurations[k]));
            // An existing instance puts SQL Express on the list of products not to download.
            Assert.Equal(new[] { "SQL Express" }, (List<string>)Sql.StepConfigurations["AvoidProductsToDownload"]);

            // Back to a new instance, SQL Express is downloaded again.
            Get<ComboBox>("cmbInstallType").SelectedIndex = 0;
            // Switching back to a new instance removes that entry when the step is left.
            Assert.True(Sql.CanExitStep(true));
            Assert.False(Sql.StepConfigurations.ContainsKey("AvoidProductsToDownload"));
        }

        [Fact]
        public void PreviousVersionTakesTheSqlPageFirstThenGoesToDownload()
        {
            Step welcome = wizard["welcome"];
            var version = new ProductVersion { Name = "ERP 9", InstallType = "1", InstallConfigPath = folder, ServerName = @".\PRIEXPRESS100", ServerUserName = "sa", ServerUserPassword = "Secret1" };
            var types = Ui.Find<ComboBox>(welcome.StepUi, "cmbTipoInstalacao");
            types.Items.AddRange(new object[] { "Server", version });
            // Selecting the ProductVersion item at index 1 marks a migration, so leaving the
            // welcome page shows the SQL step instead of moving on.
            types.SelectedIndex = 1;
            Ui.Find<TextBox>(welcome.StepUi, "txtPastaInstalacao").Text = folder;
            Assert.False(welcome.CanExitStep(true));
            // The harness records each step shown, and the welcome page has shown only the SQL
            // step.
            Assert.Same(Sql, wizard.Shown.Single());
            Assert.Equal("1", (string)wizard.Products.Attribute("userInstallType"));

            // As FrmMain shows it: with the welcome page's settings, returning to the welcome page when done.
            Sql.StepConfigurations = welcome.StepConfigurations;
            Ui.Enter(wizard, "sql");
            Get<TextBox>("txtSqlPassword").Text = "Secret1";
            Get<TextBox>("txtSqlInstallFolder").Text = Get<TextBox>("txtDataFolder").Text = folder;
            Assert.True(Sql.CanExitStep(true));
            // Passing the SQL check stores the version's InstallConfigPath as
            // previousInstallConfigDir.
            Assert.Equal(folder, (string)wizard.Products.Attribute("previousInstallConfigDir"));
            welcome.EnterStep();
            // Entering the welcome page again after the SQL step goes straight on to the download
            // page.
            Assert.Equal(new[] { Sql, wizard["download"] }, wizard.Shown);
        }
    }
}
