using MRG.Controls.UI;
using SetupBusiness.Core;
using SetupBusiness.Helpers;
using SetupBusiness.Properties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Linq;
using Cursors = System.Windows.Forms.Cursors;

namespace SetupBusiness
{
    /// <summary>
    /// Controlo que coleta as informações do SQL Server a partir dos dados informados pelo usuário.
    /// </summary>
    /// <seealso cref="SetupBusiness.Core.BaseWizardStep" />
    public partial class CtlSqlServer : BaseWizardStep
    {
        private ProductVersion _productVersion;
        private bool _isUiDirty;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="CtlSqlServer"/>.
        /// </summary>
        public CtlSqlServer()
        {
            InitializeComponent();

            StepConfigurations = new Dictionary<string, object>();

            // These handlers only set the dirty flag; the folder boxes also have designer handlers
            // that save their text.
            txtServerName.TextChanged += EvtTextChanged;
            txtSqlLogin.TextChanged += EvtTextChanged;
            txtSqlPassword.TextChanged += EvtTextChanged;
            txtSqlInstallFolder.TextChanged += EvtTextChanged;
            txtDataFolder.TextChanged += EvtTextChanged;

            lblServerName.Text = Resources.RES_StepSql_ServerName;
            lblSqlLogin.Text = Resources.RES_StepSql_ServerLogin;
            lblPassword.Text = Resources.RES_StepSql_ServerPassword;
            lblInstallType.Text = Resources.RES_InstallType;
            lblWelcomeHeader.Text = Resources.RES_SqlServerStepTitle;

            cmbInstallType.Items.Add(Resources.RES_NewSqlInstance);
            cmbInstallType.Items.Add(Resources.RES_UseExistingSqlInstance);
            // Index 0 is a new instance and index 1 an existing one; CanExitStep, ConfigureUI and
            // StoreConfigurations all rely on this order.
            cmbInstallType.SelectedIndex = 0;

            cmbInstallType.Select(0, 0);
            cmbInstallType.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Rotina de execução da tela quando o usuário entrar nesta etapa
        /// </summary>
        public override void EnterStep()
        {
            StepConfigurations.TryGetValue("SelectedErpInstance", out object productVersion);
            // The key may be missing, in which case the cast gives null and every branch that
            // depends on a detected version is skipped.
            _productVersion = (ProductVersion)productVersion;

            cmbInstallType.Font = new System.Drawing.Font(BrandingConfig.BaseElementsFontName, BrandingConfig.BaseElementsFontSize);
            cmbInstallType.ForeColor = BrandingConfig.BaseElementsFontColor;
            cmdBrowseSqlDataFolder.BackColor = BrandingConfig.HighlightActiveBackColor;
            cmdBrowseSqlDataFolder.ForeColor = BrandingConfig.HighlightElementsFontColor;
            cmdBrowseSqlInstallFolder.BackColor = BrandingConfig.HighlightActiveBackColor;
            cmdBrowseSqlInstallFolder.ForeColor = BrandingConfig.HighlightElementsFontColor;
            lblWelcomeHeader.Font = new System.Drawing.Font(BrandingConfig.HeaderFontName, BrandingConfig.HeaderFontSize, FontStyle.Bold);
            lblWelcomeHeader.ForeColor = BrandingConfig.HeaderFontColor;
            lblWelcomeHeader.BackColor = Color.Transparent;

            ConfigureUI();

            txtServerName.SelectAll();
        }

        /// <summary>
        /// Rotina de execução da tela quando o usuário sair desta etapa
        /// </summary>
        public override void ExitStep()
        {
            
        }

        /// <summary>
        /// Determina se esta etapa deve aparecer para o usuário
        /// </summary>
        /// <returns></returns>
        public override bool IsStepNeeded()
        {
            return true;
        }

        /// <summary>
        /// Determina se esta etapa pode ser desfeita
        /// </summary>
        /// <returns></returns>
        public override bool CanRecedStep()
        {
            return true;
        }

        /// <summary>
        /// Método chamado antes de mostrar o texto do botão próximo para o usuário
        /// </summary>
        /// <param name="txtNextButton">Texto que está sendo mostrado no botão</param>
        /// <returns>
        /// O texto que será utilizado no botão
        /// </returns>
        public override string NextButtonText(string txtNextButton)
        {
            return Resources.RES_Confirm;
        }

        /// <summary>
        /// Método chamado antes de mostrar o texto do botão anterior para o usuário
        /// </summary>
        /// <param name="txtPreviousButton">Texto que está sendo mostrado no botão</param>
        /// <returns>
        /// O texto que será utilizado no botão
        /// </returns>
        public override string PreviousButtonText(string txtPreviousButton)
        {
            return Resources.RES_Previous;
        }

        /// <summary>
        /// Solicitação para que o botão próximo possa ser mostrado
        /// </summary>
        /// <param name="btnVisible">valor que indica se pode mostrar o botão</param>
        /// <returns>
        /// <c>true</c> se for para mostrar, <c>false</c> se for para esconder o botão próximo
        /// </returns>
        public override bool ShowNextButton(bool btnVisible)
        {
            return true;
        }

        /// <summary>
        /// Solicitação para que o botão anterior possa ser mostrado
        /// </summary>
        /// <param name="btnVisible">valor que indica se pode mostrar o botão</param>
        /// <returns>
        /// <c>true</c> se for para mostrar, <c>false</c> se for para esconder o botão anterior
        /// </returns>
        public override bool ShowPreviousButton(bool btnVisible)
        {
            return true;
        }

        /// <summary>
        /// Método chamado antes do sistema tentar se mover para o próximo passo
        /// </summary>
        /// <param name="forward">se <c>true</c> o próximo passo está sendo solicitado, caso <c>false</c> o sistema está tentando sair deste passo</param>
        /// <returns>
        ///   <c>true</c> se pode ser executada a próxima instrução, <c>false</c> caso contrário
        /// </returns>
        public override bool CanExitStep(bool forward)
        {
            var result = false;
            var resultstr = string.Empty;

            // inicia a instalação de uma nova instância
            if (forward && cmbInstallType.SelectedIndex == 0)
            {
                // A single-line message area is enough for the folder errors; the
                // existing-instance branch uses 56 so a server error message can wrap onto two
                // lines.
                flowLayoutPanel1.MinimumSize = new Size(flowLayoutPanel1.Width, 28);
                flowLayoutPanel1.Height = 28;

                ValidateNewSqlServerInstallParameters(ref result, ref resultstr);

                return result;
            }
            // verifica se não é necessário validar a instância existente
            else if (!(forward && (_productVersion != null || _isUiDirty) && cmbInstallType.SelectedIndex == 1))
            {
                    result = true;
                    return result;
            }
            else
            {
                // configura o tamanho da área de mensagem de input do usuário
                flowLayoutPanel1.MinimumSize = new Size(flowLayoutPanel1.Width, 56);
                flowLayoutPanel1.Height = 56;

                // valida se pode usar uma instância de SQL Server já configurada
                ValidateExistingSqlInstanceParameters();

                // Always false here. The asynchronous test advances the wizard through
                // RaiseCanProceedEvent instead of this return value.
                return result;
            }
        }

        private void ValidateExistingSqlInstanceParameters()
        {
            // Turns off the wizard navigation flags while the test runs so the step cannot be left
            // a second time mid-test; the failure branch below turns them back on.
            RaiseUpdateUIEvent(new WizardStepEventArgs(false, false, true, true));

            lblStatus.Text = Resources.RES_SqlConnectionTest;
            lcircleLoading.Visible = true;
            lblStatus.Visible = true;

            // The connection test runs off the UI thread so the loading circle keeps spinning.
            // CanExitStep has already returned false, so the wizard only moves on when
            // RaiseCanProceedEvent is called after a successful test.
            Task.Factory.StartNew(() =>
            {
                var resultSqlTest = TestSqlServerConnection();

                if (string.IsNullOrWhiteSpace(resultSqlTest))
                {
                    StoreConfigurations();
                    RaiseCanProceedEvent(null);
                }
                else
                {
                    // The failure path posts back to the UI thread because labels and the loading
                    // circle cannot be touched from the worker task.
                    BeginInvoke(new MethodInvoker(() =>
                    {
                        RaiseUpdateUIEvent(new WizardStepEventArgs(true, false, true, true));

                        lblStatus.Text = resultSqlTest;
                        lcircleLoading.Visible = false;
                    }));
                }
            }).ContinueWith(a =>
            {
                // Any other fault of the test (not a SqlException) is logged and shown as a failed
                // connection, and the navigation is given back.
                Exception exp = a.Exception?.InnerException;
                if (exp != null)
                {
                    Log.LogEvent(Resources.RES_SqlConnectionFailed + Environment.NewLine + "Error:" + Environment.NewLine + exp.Message);
                    BeginInvoke(new MethodInvoker(() =>
                    {
                        RaiseUpdateUIEvent(new WizardStepEventArgs(true, false, true, true));

                        lblStatus.Text = Resources.RES_ConnectionFailed + Environment.NewLine + exp.Message;
                        lcircleLoading.Visible = false;
                    }));
                }
            });
        }

        private void ValidateNewSqlServerInstallParameters(ref bool result, ref string resultstr)
        {
            // valida os dados a serem usados posteriormente
            if (!Directory.Exists(txtDataFolder.Text) && !txtDataFolder.Text.Equals(Resources.RES_SqlDefaultDataFolder))
            {
                resultstr = Resources.RES_SqlInvalidSqlDataFolder;
            }

            // The two standard Program Files paths are accepted even if they do not exist yet,
            // because a new instance may create them.
            if (!Directory.Exists(txtSqlInstallFolder.Text) && !txtSqlInstallFolder.Text.Equals(@"C:\Program Files\Microsoft SQL Server") && !txtSqlInstallFolder.Text.Equals(@"C:\Program Files (x86)\Microsoft SQL Server"))
            {
                resultstr = Resources.RES_SqlInvalidSqlInstallFolder;
            }

            if (string.IsNullOrWhiteSpace(resultstr))
            {

                StoreConfigurations();

                result = true;
            }
            else
            {
                // mostra a mensagem de erro na tela
                lblStatus.Visible = true;
                lblStatus.Text = resultstr;
            }
        }

        private void ConfigureUI()
        {
            lblStatus.Visible = false;
            lcircleLoading.Visible = false;

            if (cmbInstallType.SelectedIndex == 0)
            {
                txtServerName.Enabled = false;
                // A new instance always uses this fixed server name and login, so these fields are
                // locked.
                txtServerName.Text = ".\\PRIEXPRESS100";
                txtSqlLogin.Enabled = false;
                txtSqlLogin.Text = "sa";

                txtDataFolder.Visible = true;
                txtSqlInstallFolder.Visible = true;
                lblSqlInstallFolder.Visible = true;
                lblDataFolder.Visible = true;
                cmdBrowseSqlDataFolder.Visible = true;
                cmdBrowseSqlInstallFolder.Visible = true;
                flowLayoutPanel3.Visible = true;
                flowLayoutPanel4.Visible = true;

                RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, true, true));
            }
            else
            {
                // The detected version's credentials fill the fields only until a connection has
                // succeeded once; after that, what the user typed and stored is kept.
                if (_productVersion != null && StepConfigurations.Keys.Contains("SqlServerConnectionSuccessfull") == false)
                {
                    txtServerName.Text = _productVersion.ServerName;
                    txtSqlLogin.Text = _productVersion.ServerUserName;
                    txtSqlPassword.Text = _productVersion.ServerUserPassword;
                }

                txtServerName.Enabled = true;
                txtSqlLogin.Enabled = true;

                lblDataFolder.Visible = false;
                txtDataFolder.Visible = false;
                lblSqlInstallFolder.Visible = false;
                txtSqlInstallFolder.Visible = false;
                cmdBrowseSqlDataFolder.Visible = false;
                cmdBrowseSqlInstallFolder.Visible = false;
                flowLayoutPanel3.Visible = false;
                flowLayoutPanel4.Visible = false;

                RaiseUpdateUIEvent(new WizardStepEventArgs(true, true, true, true));
            }

            cmbInstallType.Enabled = true;
            txtSqlPassword.Enabled = true;

            // Empty fields fall back to the defaults, so both install types always show a server,
            // login and password.
            txtServerName.Text = string.IsNullOrWhiteSpace(txtServerName.Text) ? ".\\PRIEXPRESS100" : txtServerName.Text;
            txtSqlLogin.Text = string.IsNullOrWhiteSpace(txtSqlLogin.Text) ? "sa" : txtSqlLogin.Text;
            txtSqlPassword.Text = string.IsNullOrWhiteSpace(txtSqlPassword.Text) ? "<SQL_SA_DEFAULT_PASSWORD>" : txtSqlPassword.Text;
            // The saved install folder wins over the default, so going back and forth through the
            // wizard keeps the user's choice.
            txtSqlInstallFolder.Text = StepConfigurations.ContainsKey("SqlInstallForder") ? (string)StepConfigurations["SqlInstallForder"] : @"C:\Program Files\Microsoft SQL Server";
            // An empty stored data folder, which StoreConfigurations writes for the default, is
            // shown again as the default resource text.
            txtDataFolder.Text = StepConfigurations.ContainsKey("SqlDataFolder") && !(string.IsNullOrWhiteSpace((string)StepConfigurations["SqlDataFolder"])) ? (string)StepConfigurations["SqlDataFolder"] : Resources.RES_SqlDefaultDataFolder;
            // ajusta a altura do painel de label para pegar a do control
            flowLayoutPanel1.Height = lblStatus.Height;
        }

        private void StoreConfigurations()
        {
            var installTypeIdx = -1;

            // StoreConfigurations can run on the worker task, so the combo index is read through
            // Invoke. The text boxes below are read directly.
            Invoke(new MethodInvoker(() =>
            {
                installTypeIdx = cmbInstallType.SelectedIndex;
            }));

            // Choosing an existing instance marks the SQL Express package as not to be downloaded.
            // The key is added only once, and removed again when the user switches back to a new
            // instance.
            if (installTypeIdx == 1 && !StepConfigurations.ContainsKey("AvoidProductsToDownload"))
            {
                StepConfigurations.Add("AvoidProductsToDownload", new List<string>() { "SQL Express" });
            }
            else if (installTypeIdx == 0)
            {
                StepConfigurations.Remove("AvoidProductsToDownload");
            }
            StepConfigurations.Remove("SelectedSqlServer");
            StepConfigurations.Remove("SelectedSqlServerUserName");
            StepConfigurations.Remove("SelectedSqlServerUserPassword");
            StepConfigurations.Remove("SqlServerConnectionSuccessfull");
            StepConfigurations.Remove("SqlInstallForder");
            StepConfigurations.Remove("SqlDataFolder");

            StepConfigurations.Add("SelectedSqlServer", txtServerName.Text);
            StepConfigurations.Add("SelectedSqlServerUserName", txtSqlLogin.Text);
            StepConfigurations.Add("SelectedSqlServerUserPassword", txtSqlPassword.Text);
            StepConfigurations.Add("SqlServerConnectionSuccessfull", true);
            StepConfigurations.Add("SqlInstallForder", txtSqlInstallFolder.Text);
            StepConfigurations.Add("SqlDataFolder", txtDataFolder.Text != Resources.RES_SqlDefaultDataFolder ? txtDataFolder.Text : string.Empty);

            // Clears the pointer to a previous install's configuration first, so it only survives
            // when the new credentials match the detected version.
            if (ModulesConfig.Attribute("previousInstallConfigDir") != null)
            {
                ModulesConfig.Attribute("previousInstallConfigDir").Remove();
            }

            // verifica se a configuração deste novo SQL Server é o mesmo do BSS da versão atual
            if (_productVersion != null && txtServerName.Text.Equals(_productVersion.ServerName, StringComparison.OrdinalIgnoreCase) && txtSqlLogin.Text.Equals(_productVersion.ServerUserName, StringComparison.OrdinalIgnoreCase) && txtSqlPassword.Text.Equals(_productVersion.ServerUserPassword, StringComparison.Ordinal))
            {
                ModulesConfig.SetAttributeValue("previousInstallConfigDir", _productVersion.InstallConfigPath);
            }
        }

        private string TestSqlServerConnection()
        {
            var result = string.Empty;
            var connectionString = string.Empty;

            // The TCP probe runs before any SqlConnection is built so an unreachable host fails
            // after the short socket wait, with its own message, instead of running through the
            // SqlClient login timeout. It goes to the server part of "server\instance", "." being
            // this machine.
            var serverPart = txtServerName.Text.Split('\\')[0];
            if (!TestForServer(serverPart == "." ? "localhost" : serverPart, 1433))
            {
                result = Resources.RES_SqlServerNotFound;
                Log.LogEvent(result);
            }
            else
            {
                if (_productVersion != null)
                {
                    // When the typed server, login and password match the detected product
                    // version, the test also opens that version's database, proving the login can
                    // reach it and not only the server. Any other combination is tested without an
                    // initial catalog.
                    if (txtServerName.Text.Equals(_productVersion.ServerName, StringComparison.OrdinalIgnoreCase) && txtSqlLogin.Text.Equals(_productVersion.ServerUserName, StringComparison.OrdinalIgnoreCase) && txtSqlPassword.Text.Equals(_productVersion.ServerUserPassword, StringComparison.Ordinal))
                    {
                        connectionString = new SqlConnectionStringBuilder { DataSource = _productVersion.ServerName ?? string.Empty, InitialCatalog = _productVersion.DatabaseName ?? string.Empty, UserID = _productVersion.ServerUserName ?? string.Empty, Password = _productVersion.ServerUserPassword ?? string.Empty }.ConnectionString;
                    }
                    else
                    {
                        connectionString = new SqlConnectionStringBuilder { DataSource = txtServerName.Text, UserID = txtSqlLogin.Text, Password = txtSqlPassword.Text }.ConnectionString;
                    }
                }
                else
                {
                    connectionString = new SqlConnectionStringBuilder { DataSource = txtServerName.Text, UserID = txtSqlLogin.Text, Password = txtSqlPassword.Text }.ConnectionString;
                }

                using (var con = new SqlConnection(connectionString))
                {
                    try
                    {
                        con.Open();
                        // Open either succeeds or throws; this state check is a second guard that
                        // reports failure with the same resource text.
                        if (con.State != ConnectionState.Open)
                        {
                            result = Resources.RES_ConnectionFailed;
                        }

                        con.Close();
                    }
                    catch (SqlException exSql)
                    {
                        // Only SqlException is caught here. The server message is appended for the
                        // user, and the log gets its own text.
                        result = Resources.RES_ConnectionFailed + Environment.NewLine + "Mensagem do Servidor: " + exSql.Message;
                        Log.LogEvent(Resources.RES_SqlConnectionFailed + Environment.NewLine + "Error:" + Environment.NewLine + exSql.Message);
                    }
                }
            }

            return result;
        }

        private void EvtTextChanged(object sender, EventArgs e)
        {
            // Any edit of the connection fields forces the existing-instance test on exit, even
            // when no previous version was detected.
            _isUiDirty = true;
        }

        private static bool TestForServer(string address, int port)
        {
            var connectionTimeoutMilliseconds = 2000;
            var connected = false;

            try
            {
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // WaitOne takes milliseconds, so the probe waits at most 2000 ms for the TCP
                    // handshake; a false result means no connection was accepted within that time,
                    // and the pending connect is dropped when the socket is closed.
                    connected = socket.BeginConnect(address, port, null, null).AsyncWaitHandle.WaitOne(connectionTimeoutMilliseconds, true) && socket.Connected;
                    socket.Close();
                }

                return connected;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Opens the list on any click so the combo acts as a pick-only list.
        /// </summary>
        private void cmbInstallType_Click(object sender, EventArgs e)
        {
            if (!cmbInstallType.DroppedDown)
            {
                cmbInstallType.DroppedDown = true;
            }
        }

        private void cmbInstallType_SelectedIndexChanged(object sender, EventArgs e)
        {
            ConfigureUI();

            // Clears the text selection that changing the index leaves in the combo box.
            cmbInstallType.Select(0, 0);
        }

        private void cmdBrowseSqlInstallFolder_Click(object sender, EventArgs e)
        {
            FolderSelectDialog fod = new FolderSelectDialog();

            if (Directory.Exists(txtSqlInstallFolder.Text))
                fod.InitialDirectory = txtSqlInstallFolder.Text;
            else
                fod.InitialDirectory = @"C:\Program Files";

            // Cancelling the dialog resets the field to the default path instead of keeping the
            // previous text.
            if (fod.ShowDialog())
                txtSqlInstallFolder.Text = fod.FileName;
            else
                txtSqlInstallFolder.Text = @"C:\Program Files\Microsoft SQL Server";

            fod = null;
        }

        /// <summary>
        /// Every edit is saved at once, so the folder survives ConfigureUI rebuilding the fields
        /// even before the step is confirmed.
        /// </summary>
        private void txtSqlInstallFolder_TextChanged(object sender, EventArgs e)
        {
            StepConfigurations.Remove("SqlInstallForder");
            StepConfigurations.Add("SqlInstallForder", txtSqlInstallFolder.Text);
        }

        private void cmdBrowseSqlDataFolder_Click(object sender, EventArgs e)
        {
            FolderSelectDialog fod = new FolderSelectDialog();

            if (Directory.Exists(txtDataFolder.Text))
                fod.InitialDirectory = txtDataFolder.Text;
            else
                fod.InitialDirectory = @"C:\Program Files";

            // Cancelling resets the data folder to the default resource text, which validation
            // always accepts.
            if (fod.ShowDialog())
                txtDataFolder.Text = fod.FileName;
            else
                txtDataFolder.Text = Resources.RES_SqlDefaultDataFolder;

            fod = null;
        }

        private void txtDataFolder_TextChanged(object sender, EventArgs e)
        {
            StepConfigurations.Remove("SqlDataFolder");
            StepConfigurations.Add("SqlDataFolder", txtDataFolder.Text);
        }
    }
}
