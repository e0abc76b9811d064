// Stand-in for the deployment center web service: a small HTTP server (127.0.0.1) over a catalogue folder.
//
// Start: mono DeploymentCenter.exe [--port 8731] --catalogue <folder>
// It prints "listening on <service URL>" once ready and runs until killed.
// Service URL: http://127.0.0.1:<port>/DeploymentCenter/Service.svc (the settings' deploymentCenterService).
//
// Protocol (the client is Drarotro.AutoUpdate's WebServiceManager); every query carries client=<version>
// and licences=<id,id>; the DataSets travel as their WriteXml text (no schema):
//   GET  <svc>                  200: the connectivity check.
//   POST <svc>/updates?groups=&adoption=   body AppList -> UpdateList: each catalogue release newer than the
//                               installed version of an application sent, with its UpdateServers row (package
//                               and notes URLs of this server) and its package's MD5 (Md5FileChecksumGenerator).
//   POST <svc>/applications     body: one module a line -> FamiliesList, always empty: the licence check of
//                               this stand-in refuses every licence.
//   POST <svc>/notify/<Kind>    body: Key=Value lines -> a new transaction id (Guid), after appending
//                               "time<TAB>Kind<TAB>id<TAB>licences=…<TAB>Key=Value…" to <catalogue>/notifications.log.
//   GET|HEAD /DeploymentCenter/packages/<file>              <catalogue>/packages/<file>, with Range (206/416).
//   GET|HEAD /DeploymentCenter/notes/<ReleaseID>.notes.xml  the release's notes, with Range.
//   GET|HEAD /setup/<name>      <catalogue>/setup/<name> with Last-Modified (the setup's self-update check).
//
// Catalogue: releases.xml holds <Releases><Release …/></Releases>. A Release's attributes fill the UpdateList
// row's columns of the same names (ReleaseID, Family, Line, Application, FullName, InstallOrder, UpdateType,
// ReleaseTypeID, SetupType, Cancelled; ProductID defaults to FAMILY_LINE_APPLICATION); Version gives
// Major.Minor.Revision; Package names a file of packages/; <DependsOn ProductID="…"/> children give the
// UpdateDependencies rows. The Release element itself, renamed ReleaseNotes, is served as the release notes
// (CommandLine, Parameters, Reboot: see DeployManager). At start, each folder packages/<name> is zipped into
// packages/<name>.zip when the zip is missing or older than a file of the folder.
namespace DeploymentCenter
{
    using System;
    using System.Data;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using Drarotro.Hesiod.Core.Cryptography;
    using Drarotro.Hesiod.DataModel.Communication.Specific;

    internal static class Program
    {
        private const string Root = "/DeploymentCenter/", Service = Root + "Service.svc";
        private static string catalogue;

        private static int Main(string[] args)
        {
            int at = Array.IndexOf(args, "--catalogue"), port = Array.IndexOf(args, "--port");
            port = port >= 0 && port + 1 < args.Length ? int.Parse(args[port + 1]) : 8731;
            catalogue = at >= 0 && at + 1 < args.Length ? Path.GetFullPath(args[at + 1]) : null;
            if (catalogue == null)
            {
                Console.Error.WriteLine("usage: DeploymentCenter.exe [--port <port>] --catalogue <folder>");
                return 2;
            }

            string packages = Path.Combine(catalogue, "packages");
            foreach (string folder in Directory.Exists(packages) ? Directory.GetDirectories(packages) : new string[0])
            {
                string zip = folder + ".zip";
                if (!File.Exists(zip) || Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Any(f => File.GetLastWriteTimeUtc(f) > File.GetLastWriteTimeUtc(zip)))
                {
                    File.Delete(zip);
                    ZipFile.CreateFromDirectory(folder, zip);
                }
            }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + Service);
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            try
            {
                string path = Uri.UnescapeDataString(request.Url.AbsolutePath);
                string name = Path.GetFileName(path);
                if (path.StartsWith(Service, StringComparison.OrdinalIgnoreCase))
                {
                    Call(context, path.Substring(Service.Length).Trim('/'));
                }
                else if (path.StartsWith(Root + "packages/", StringComparison.OrdinalIgnoreCase))
                {
                    SendFile(context, Path.Combine(catalogue, "packages", name));
                }
                else if (path.StartsWith(Root + "notes/", StringComparison.OrdinalIgnoreCase) && name.EndsWith(".notes.xml", StringComparison.OrdinalIgnoreCase))
                {
                    string releaseId = name.Substring(0, name.Length - ".notes.xml".Length);
                    var release = Releases().FirstOrDefault(r => (string)r.Attribute("ReleaseID") == releaseId);
                    response.StatusCode = release == null ? 404 : 200;
                    if (release != null)
                    {
                        var notes = new XElement("ReleaseNotes", release.Attributes(), release.Nodes());
                        Send(context, new MemoryStream(Encoding.UTF8.GetBytes(notes.ToString())), File.GetLastWriteTimeUtc(Path.Combine(catalogue, "releases.xml")));
                    }
                }
                else if (path.StartsWith("/setup/", StringComparison.OrdinalIgnoreCase))
                {
                    SendFile(context, Path.Combine(catalogue, "setup", name));
                }
                else
                {
                    response.StatusCode = 404;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(request.Url + ": " + ex);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        private static void Call(HttpListenerContext context, string operation)
        {
            var request = context.Request;
            var response = context.Response;
            if (operation.Length == 0)
            {
                Text(response, "Deployment center stand-in serving " + catalogue);
                return;
            }

            if (request.HttpMethod != "POST")
            {
                response.StatusCode = 405;
                return;
            }

            string kind = operation.StartsWith("notify/", StringComparison.OrdinalIgnoreCase) ? operation.Substring(7) : null;
            if (operation.Equals("updates", StringComparison.OrdinalIgnoreCase))
            {
                var applications = new AppList();
                applications.ReadXml(request.InputStream, XmlReadMode.IgnoreSchema);
                Xml(response, Updates(applications, "http://" + request.Url.Authority + Root));
            }
            else if (operation.Equals("applications", StringComparison.OrdinalIgnoreCase))
            {
                request.InputStream.CopyTo(Stream.Null);
                Xml(response, new FamiliesList());
            }
            else if (!string.IsNullOrEmpty(kind) && Regex.IsMatch(kind, @"^\w+$"))
            {
                string id = Guid.NewGuid().ToString();
                string body = new StreamReader(request.InputStream).ReadToEnd();
                string line = string.Join("\t", new[] { DateTime.UtcNow.ToString("o"), kind, id, "licences=" + request.QueryString["licences"] }.Concat(body.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)));
                lock (typeof(Program))
                {
                    File.AppendAllText(Path.Combine(catalogue, "notifications.log"), line + Environment.NewLine);
                }

                Text(response, id);
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        private static XElement[] Releases() => XDocument.Load(Path.Combine(catalogue, "releases.xml")).Root.Elements("Release").ToArray();

        private static UpdateList Updates(AppList applications, string baseUrl)
        {
            var list = new UpdateList();
            var releases = Releases();
            foreach (AppList.ApplicationsRow application in applications.Applications)
            {
                var installed = new Version(int.Parse(application.Major), int.Parse(application.Minor), int.Parse(application.Revision));
                var newer = releases
                    .Where(r => Is(r, "Family", application.Family) && Is(r, "Line", application.Line) && Is(r, "Application", application.Application))
                    .Select(r => new { Release = r, Version = Version.Parse((string)r.Attribute("Version")) })
                    .Where(r => r.Version > installed)
                    .OrderBy(r => r.Version);
                foreach (var item in newer)
                {
                    var release = item.Release;
                    var row = list.Updates.NewRow();
                    foreach (DataColumn column in list.Updates.Columns)
                    {
                        row[column] = (string)release.Attribute(column.ColumnName) ?? string.Empty;
                    }

                    string productId = row["ProductID"] as string, releaseId = (string)release.Attribute("ReleaseID"), package = (string)release.Attribute("Package");
                    if (productId.Length == 0)
                    {
                        row["ProductID"] = productId = string.Join("_", row["Family"], row["Line"], row["Application"]).ToUpperInvariant();
                    }

                    row["Major"] = item.Version.Major.ToString();
                    row["Minor"] = item.Version.Minor.ToString();
                    row["Revision"] = Math.Max(item.Version.Build, 0).ToString();
                    row["Cancelled"] = row["Cancelled"] as string == "true" ? "true" : "false";
                    row["FileCheckSum"] = new Md5FileChecksumGenerator().Generate(Path.Combine(catalogue, "packages", package));
                    list.Updates.Rows.Add(row);
                    list.UpdateServers.Rows.Add(releaseId, new Uri(baseUrl).Authority, baseUrl + "packages/" + Uri.EscapeDataString(package), baseUrl + "notes/" + Uri.EscapeDataString(releaseId) + ".notes.xml");
                    foreach (var dependency in release.Elements("DependsOn"))
                    {
                        list.UpdateDependencies.Rows.Add(productId, releaseId, (string)dependency.Attribute("ProductID"));
                    }
                }
            }

            return list;
        }

        private static bool Is(XElement release, string attribute, string value) => string.Equals((string)release.Attribute(attribute), value, StringComparison.OrdinalIgnoreCase);

        private static void Text(HttpListenerResponse response, string text) => Write(response, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));

        private static void Xml(HttpListenerResponse response, DataSet data)
        {
            var stream = new MemoryStream();
            data.WriteXml(stream);
            Write(response, "text/xml", stream.ToArray());
        }

        private static void Write(HttpListenerResponse response, string type, byte[] bytes)
        {
            response.ContentType = type;
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static void SendFile(HttpListenerContext context, string file)
        {
            context.Response.StatusCode = File.Exists(file) ? 200 : 404;
            using (var stream = File.Exists(file) ? File.OpenRead(file) : null)
            {
                if (stream != null)
                {
                    Send(context, stream, File.GetLastWriteTimeUtc(file));
                }
            }
        }

        // Answers the whole stream, or the part a "Range: bytes=from-[to]" or "bytes=-suffix" header asks for.
        private static void Send(HttpListenerContext context, Stream data, DateTime modified)
        {
            var response = context.Response;
            long length = data.Length, from = 0, to = length - 1;
            response.AddHeader("Accept-Ranges", "bytes");
            response.AddHeader("Last-Modified", modified.ToString("r"));
            var range = Regex.Match(context.Request.Headers["Range"] ?? string.Empty, @"^bytes=(\d*)-(\d*)$");
            if (range.Success && range.Groups[1].Length + range.Groups[2].Length > 0)
            {
                if (range.Groups[1].Length == 0)
                {
                    from = Math.Max(0, length - long.Parse(range.Groups[2].Value));
                }
                else
                {
                    from = long.Parse(range.Groups[1].Value);
                    to = range.Groups[2].Length > 0 ? Math.Min(to, long.Parse(range.Groups[2].Value)) : to;
                }

                if (from > to)
                {
                    response.StatusCode = 416;
                    response.AddHeader("Content-Range", "bytes */" + length);
                    return;
                }

                response.StatusCode = 206;
                response.AddHeader("Content-Range", "bytes " + from + "-" + to + "/" + length);
            }

            response.ContentLength64 = to - from + 1;
            if (context.Request.HttpMethod == "HEAD")
            {
                return;
            }

            data.Position = from;
            var buffer = new byte[65536];
            for (long left = to - from + 1; left > 0;)
            {
                int read = data.Read(buffer, 0, (int)Math.Min(buffer.Length, left));
                if (read <= 0)
                {
                    break;
                }

                response.OutputStream.Write(buffer, 0, read);
                left -= read;
            }
        }
    }
}
