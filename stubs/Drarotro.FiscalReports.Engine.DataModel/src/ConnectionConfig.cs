// Stand-in for the installed fiscal reports engine's Drarotro.FiscalReports.Engine.DataModel library (Config),
// which the plug-in loads from <install>/PFR100/Apl/ to write the reports' connection files.
namespace Drarotro.FiscalReports.Engine.DataModel.Config
{
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// The reports engine's database connection, written as two XML files: the connection
    /// (<c>&lt;connection name provider dataSource userId password timeout/&gt;</c>) and the database
    /// (<c>&lt;database name/&gt;</c>).
    /// </summary>
    public class ConnectionConfig
    {
        private readonly string configPath, databasePath;

        /// <summary>Creates a connection kept in <paramref name="configPath"/> and <paramref name="databasePath"/>.</summary>
        public ConnectionConfig(string configPath, string databasePath)
        {
            this.configPath = configPath;
            this.databasePath = databasePath;
        }

        /// <summary>Gets or sets the connection's name.</summary>
        public string Name { get; set; }

        /// <summary>Gets or sets the data provider's invariant name.</summary>
        public string Provider { get; set; }

        /// <summary>Gets or sets the server.</summary>
        public string DataSource { get; set; }

        /// <summary>Gets or sets the login.</summary>
        public string UserId { get; set; }

        /// <summary>Gets or sets the password.</summary>
        public string Password { get; set; }

        /// <summary>Gets or sets the command timeout, in seconds.</summary>
        public int Timeout { get; set; }

        /// <summary>Gets or sets the database's name.</summary>
        public string DatabaseName { get; set; }

        /// <summary>Writes both files, creating their folders.</summary>
        public void WriteConfigurationFiles()
        {
            Write(configPath, new XElement("connection", new XAttribute("name", Name ?? string.Empty), new XAttribute("provider", Provider ?? string.Empty), new XAttribute("dataSource", DataSource ?? string.Empty), new XAttribute("userId", UserId ?? string.Empty), new XAttribute("password", Password ?? string.Empty), new XAttribute("timeout", Timeout)));
            Write(databasePath, new XElement("database", new XAttribute("name", DatabaseName ?? string.Empty)));
        }

        private static void Write(string path, XElement root)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            new XDocument(root).Save(path);
        }
    }
}
