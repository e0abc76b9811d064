namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using Drarotro.Hesiod.DataModel.Communication.Specific;

    #endregion

    /// <summary>
    /// Download event arguments.
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        /// Update information row.
        /// </summary>
        private UpdateList.UpdatesRow _row;

        /// <summary>
        /// Download notes flag.
        /// </summary>
        private bool _NotesDownloaded;

        /// <summary>
        /// Download package flag.
        /// </summary>
        private bool _PackagedDownloaded;

        /// <summary>
        /// Local download path.
        /// </summary>
        private string _LocalPath = string.Empty;

        /// <summary>
        /// Release Notes file name.
        /// </summary>
        private string _NotesFileName = string.Empty;

        /// <summary>
        /// Software package file name.
        /// </summary>
        private string _PackageFileName = string.Empty;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates the <see cref="DownloadEventArgs"/> class.
        /// </summary>
        /// <param name="updateRow">Data row to search the update information.</param>
        /// <exception cref="System.FormatException">Invalid data row type.</exception>
        public DownloadEventArgs(DataRow updateRow)
        {

            // The row must be exactly UpdateList.UpdatesRow, matched by its full type name. A null
            // row or a row of a derived type raises FormatException, not ArgumentNullException.
            if (updateRow != null && updateRow.GetType().FullName.Equals("Drarotro.Hesiod.DataModel.Communication.Specific.UpdateList+UpdatesRow"))
            {
                this._row = (UpdateList.UpdatesRow)updateRow;
            }
            else
            {
                throw new FormatException("DataRow must be of type Drarotro.Hesiod.DataModel.Communication.Specific.UpdateList.UpdatesRow");
            }
        }

        /// <summary>
        /// Instantiates the <see cref="DownloadEventArgs"/> class.
        /// </summary>
        /// <param name="updateRow">Data row to search the update information.</param>
        /// <param name="notesDownloaded">Release notes flag.</param>
        /// <param name="packagedDownloaded">Software package flag.</param>
        /// <param name="localPath">Local path where information was downloaded.</param>
        /// <param name="notesFileName">Release notes file name.</param>
        /// <param name="packageFileName">Package file name.</param>
        /// <param name="licenses">Licenses.</param>
        public DownloadEventArgs(DataRow updateRow, bool notesDownloaded, bool packagedDownloaded, string localPath, string notesFileName, string packageFileName, IList<string> licenses)
            : this(updateRow)
        {
            this._NotesDownloaded = notesDownloaded;
            this._PackagedDownloaded = packagedDownloaded;
            // These values are stored as given and may be null. The string-empty defaults only
            // apply to the single-argument constructor.
            this._LocalPath = localPath;
            this._NotesFileName = notesFileName;
            this._PackageFileName = packageFileName;
            // The licenses are copied to a new list, so later changes to the caller's list are not
            // seen here. A null licenses argument throws ArgumentNullException from ToList.
            this.Licenses = licenses.ToList<string>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the application.
        /// </summary>
        /// <value>Application.</value>
        public string Application
        {
            // These read-only properties read the wrapped row on every access, so changes to the
            // row show through.
            get { return this._row.Application; }
        }

        /// <summary>
        /// Gets the product id.
        /// </summary>
        /// <value>Product id.</value>
        public string ProductId
        {
            get { return this._row.ProductID; }
        }

        /// <summary>
        /// Gets the release id.
        /// </summary>
        /// <value>Release id.</value>
        public string ReleaseId
        {
            get { return this._row.ReleaseID; }
        }

        /// <summary>
        /// Gets or sets the server id.
        /// </summary>
        /// <value>Server id.</value>
        public string ServerId { get; set; }

        /// <summary>
        /// Gets a value indicating whether [notes downloaded].
        /// </summary>
        /// <value>True or false value.</value>
        public bool NotesDownloaded
        {
            get { return this._NotesDownloaded; }
        }

        /// <summary>
        /// Gets a value indicating whether [package downloaded].
        /// </summary>
        /// <value>True or false value.</value>
        public bool PackagedDownloaded
        {
            get { return this._PackagedDownloaded; }
        }

        /// <summary>
        /// Gets the local download path.
        /// </summary>
        /// <value>The local download path.</value>
        public string LocalDownloadPath
        {
            get { return this._LocalPath; }
        }

        /// <summary>
        /// Gets the notes file name.
        /// </summary>
        /// <value>The notes file name.</value>
        public string NotesFileName
        {
            get { return this._NotesFileName; }
        }

        /// <summary>
        /// Gets the name of the package file.
        /// </summary>
        /// <value>Package file name.</value>
        public string PackageFileName
        {
            get { return this._PackageFileName; }
        }

        /// <summary>
        /// Gets or sets the licenses.
        /// </summary>
        /// <value>The license.</value>
        public IList<string> Licenses { get; set; }

        /// <summary>
        /// Gets or sets the download error (if any).
        /// </summary>
        /// <value>Exception object.</value>
        public Exception DownloadError { get; set; }
        #endregion
    }
}
