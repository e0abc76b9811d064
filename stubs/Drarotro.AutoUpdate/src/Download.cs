// Stand-in for the maker's Drarotro.AutoUpdate library (Engine.Download): synchronous HTTP downloads that
// retry, resume a partial file with a Range request and report their progress.
namespace Drarotro.AutoUpdate.Engine.Download
{
    using System;
    using System.IO;
    using System.Net;
    using Drarotro.AutoUpdate.Core.Communication;
    using Drarotro.AutoUpdate.Core.Configuration;
    using Drarotro.AutoUpdate.Core.Deploy;

    /// <summary>Reports a download's progress: <paramref name="bytesTransferred"/> received by this request,
    /// <paramref name="totalBytes"/> the whole file's size (-1 when unknown).</summary>
    public delegate void DownloadingStatusEventHandler(string productID, string releaseID, string downloadID, int percentComplete, long bytesTransferred, long totalBytes);

    /// <summary>Downloads files over HTTP through the configured proxy.</summary>
    public class DownloadManager : IDisposable
    {
        private readonly ProxyConfiguration proxy;

        /// <summary>Creates a downloader that goes through <paramref name="proxyConfig"/> (null or disabled: direct).</summary>
        public DownloadManager(ProxyConfiguration proxyConfig)
        {
            proxy = proxyConfig;
        }

        /// <summary>Raised after each block received.</summary>
        public event DownloadingStatusEventHandler DownloadingStatus;

        /// <summary>Gets or sets the request timeout in milliseconds.</summary>
        public int RequestTimeout { get; set; } = 100000;

        /// <summary>Gets or sets how many times a failed download is tried again.</summary>
        public int RetryCount { get; set; }

        /// <summary>Gets or sets whether an existing partial file is resumed rather than replaced.</summary>
        public bool AppendFile { get; set; }

        /// <summary>Gets or sets whether the file goes straight into the folder rather than a release subfolder.</summary>
        public bool IgnoreReleaseIdOnDownloadPath { get; set; }

        /// <summary>Gets or sets the id passed back in <see cref="DownloadingStatus"/>.</summary>
        public string DownloadID { get; set; }

        /// <summary>Gets the error of the last download, or null when it succeeded.</summary>
        public Exception Error { get; private set; }

        /// <summary>Downloads <paramref name="url"/> to <paramref name="folder"/>[/<paramref name="releaseId"/>]/<paramref name="fileName"/>;
        /// a failure after the retries is kept in <see cref="Error"/>.</summary>
        public void Download(string productId, string releaseId, string folder, string fileName, string url)
        {
            folder = IgnoreReleaseIdOnDownloadPath ? folder : Path.Combine(folder, releaseId ?? string.Empty);
            string file = Path.Combine(folder, fileName);
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    // The file goes where the program's Directory and File calls see it. Under MONO_IOMAP
                    // FileStream opens (FileMode.Open) a file that exists under the name given, but checks
                    // the folder, and creates a file, under the name with '/' for '\': the folder is made
                    // under both names and a new file is first moved in (File.Move is not mapped).
                    Directory.CreateDirectory(folder);
                    Directory.CreateDirectory(DeployHelper.LocalPath(folder));
                    if (!File.Exists(file))
                    {
                        File.Move(Path.GetTempFileName(), file);
                    }

                    Fetch(productId, releaseId, file, url, AppendFile);
                    Error = null;
                    return;
                }
                catch (Exception ex)
                {
                    Error = ex;
                    if (attempt >= RetryCount)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>Releases nothing: each request is closed when done.</summary>
        public void Dispose()
        {
        }

        private void Fetch(string productId, string releaseId, string file, string url, bool resume)
        {
            long offset = resume ? new FileInfo(file).Length : 0;
            var request = WebRequestFactory.Create(url, proxy, RequestTimeout);
            if (offset > 0)
            {
                request.AddRange(offset);
            }

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (offset > 0 && (ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable)
            {
                // The partial file is not shorter than the server's: start again from nothing.
                Fetch(productId, releaseId, file, url, false);
                return;
            }

            using (response)
            {
                if (response.StatusCode != HttpStatusCode.PartialContent)
                {
                    offset = 0;
                }

                long total = response.ContentLength < 0 ? -1 : response.ContentLength + offset;
                using (var input = response.GetResponseStream())
                using (var output = new FileStream(file, FileMode.Open, FileAccess.Write))
                {
                    output.SetLength(offset);
                    output.Seek(offset, SeekOrigin.Begin);
                    var buffer = new byte[65536];
                    long done = 0;
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        output.Write(buffer, 0, read);
                        done += read;
                        DownloadingStatus?.Invoke(productId, releaseId, DownloadID, total > 0 ? (int)((offset + done) * 100 / total) : 0, done, total);
                    }
                }
            }
        }
    }
}
