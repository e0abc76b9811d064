/*
 * Finds and ends the running programs named in a modules configuration by passing the work to
 * SetupBusiness.ProcessHelper.exe. Both methods collect the text of every shutdownApp element,
 * join the values with '|' into one argument after a command word, and start the helper without a
 * window. RunningModulesList reads the helper's '|'-separated reply, while KillModulesList only
 * starts the helper.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace SetupBusiness.Core
{
    /// <summary>
    /// Running process helper
    /// </summary>
    public static class RunningProcessHelper
    {
        /// <summary>
        /// Shutdowns the modules list.
        /// </summary>
        /// <param name="modulesConfig">The modules config.</param>
        /// <returns>a list of modules containing the full path name.</returns>
        public static List<string> RunningModulesList(XContainer modulesConfig)
        {
            if (modulesConfig == null)
            {
                throw new ArgumentNullException("modulesConfig");
            }
            
            // Values are taken in document order from any depth; e.g. "a.exe" and "b.exe" become
            // the argument "GetProcessesInUse a.exe|b.exe".
            List<string> modulesToShutDown = modulesConfig.Descendants("shutdownApp").Select(x => x.Value).ToList();
           
            Process processHelper = new Process
            {
                StartInfo =
                {
                    FileName = "SetupBusiness.ProcessHelper.exe",
                    Arguments = "GetProcessesInUse " + string.Join("|", modulesToShutDown),
                    ErrorDialog = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            processHelper.Start();
            // Standard error is drained in the background, so the helper never blocks on it.
            processHelper.BeginErrorReadLine();

            // Output is read to the end before WaitForExit, so the helper can finish writing
            // before the caller starts waiting for it to exit.
            string executables = processHelper.StandardOutput.ReadToEnd();
            processHelper.WaitForExit();
            processHelper.Dispose();

            // Empty output means nothing is running and gives an empty list, not a list holding
            // one empty string.
            if (string.IsNullOrEmpty(executables))
            {
                return new List<string>();
            }

            // Names come back in the helper's order, unchanged.
            return executables.Split('|').ToList();
        }

          /// <summary>
        /// Kills the modules list.
        /// </summary>
        /// <param name="modulesConfig">The modules config.</param>
       public static void KillModulesList(XContainer modulesConfig)
        {
            if (modulesConfig == null)
            {
                throw new ArgumentNullException("modulesConfig");
            }

            List<string> modulesToShutDown = modulesConfig.Descendants("shutdownApp").Select(x => x.Value).ToList();
           
           Process processHelper = new Process
            {
                StartInfo =
                {
                    FileName = "SetupBusiness.ProcessHelper.exe",
                    Arguments = "KillProcessesInUse " + string.Join("|", modulesToShutDown),
                    ErrorDialog = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            };

            // The method returns as soon as the helper starts; it neither waits for the helper nor
            // disposes the Process object.
            processHelper.Start();
        }
    }
}
