/*
 * Starts the setup wizard as a single instance: any first argument goes to
 * SetupAutoUpdateManager.CopyDownloadedSetup, then a named mutex gates the run. The process
 * holding the mutex checks OS support and any pending reboot, extracts the archives next to the
 * executable and runs FrmMain; a second instance only shows a message. Any exception is shown in a
 * message box with its stack trace.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using SetupBusiness.Core;
using SetupBusiness.Properties;
using ICSharpCode.SharpZipLib.Zip;

namespace SetupBusiness
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            if (args.Length != 0)
            {
                SetupAutoUpdateManager.CopyDownloadedSetup(args[0]);
            }

            try
            {
                // TimeSpan.Zero makes this a non-blocking test that returns false at once if
                // another process holds the mutex.
                if (mutex.WaitOne(TimeSpan.Zero, true))
                {
                    // Check to see if OS is supported
                    Win32Api win32Api = new Win32Api();
                    if (!win32Api.IsWindowsSupported())
                    {
                        if (MessageBox.Show(Resources.RES_WindowsSupporte, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                        {
                            Process.Start("https://helpcenter.example/v10/plataforma-2/instalar-e-manter/pre-requisitos/artigo/requisitos-de-software/");
                        }
                    }
                    else if (InstallationHelper.GetRebootNeeded())
                    {
                        MessageBox.Show(Resources.RES_MustReboot, Assembly.GetExecutingAssembly().GetName().Name, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    }
                    else
                    {
                        UnpackResources("en");
                        UnpackResources("es");
                        UnpackResources("Packaging");
                        UnpackResources("Resources");

                        Application.EnableVisualStyles();
                        Application.SetCompatibleTextRenderingDefault(false);
                        Application.Run(new FrmMain());
                    }

                    // Reached after the unsupported-OS and reboot messages as well as after
                    // Application.Run returns when the form closes, so every non-throwing path
                    // through this branch releases the mutex.
                    mutex.ReleaseMutex();
                }
                else
                {
                    MessageBox.Show(Resources.RES_AlreadyRunning, "", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + " " + ex.StackTrace);
            }
        }

        public static void UnpackResources(string lang)
        {
            // For lang "es" this yields res_es.zip in the startup folder.
            string resourceFile = Path.Combine(Application.StartupPath, string.Format(CultureInfo.InvariantCulture, @"res_{0}.zip", lang));

            // A missing archive is skipped silently, so each pack is optional.
            if (File.Exists(resourceFile))
            {
                var fastZip = new FastZip();
                // The empty file filter extracts every entry into the startup folder.
                fastZip.ExtractZip(resourceFile, Path.Combine(Application.StartupPath), string.Empty);
            }
        }

        private static readonly Mutex mutex = new Mutex(true, "{b9745537-3e08-4621-9619-12065d450ffc}");
    }
}
