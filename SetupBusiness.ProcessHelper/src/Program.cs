/*
 * Command-line entry point where the first argument names the operation and the second is its
 * input. Results are written to standard output with no trailing newline.
 */
using System;

namespace SetupBusiness.ProcessHelper
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            switch (args[0])
            {
                case "GetParentFile":
                    // The second argument must parse as an integer process id. Output is the
                    // parent's executable path, or nothing when no parent is found.
                    var parentProcess = ParentProcessUtilities.GetParentProcess(int.Parse(args[1]));
                    if (parentProcess != null)
                    {
                        Console.Write(parentProcess.MainModule.FileName);
                        return;
                    }
                    break;

                case "GetProcessesInUse":
                    // Labels are joined with '|', the same separator the input uses.
                    Console.Write(string.Join("|", ParentProcessUtilities.GetProcessesInUse(args[1])));
                    return;

                case "KillProcessesInUse":
                    ParentProcessUtilities.KillProcessesInUse(args[1]);
                    return;

                default:
                    // An unrecognised command writes "error" instead of a result.
                    Console.Write("error");
                    break;
            }
        }


    }
}
