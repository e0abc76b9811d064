// Example for Drarotro.Platform.Security: reads the PRISECLE.BIN and PRILIC.LIC of a folder, which the
// library finds through the registry value PERCURSOCONFIG of an ERP instance (here V100 Executive).
// MONO_IOMAP=all MONO_REGISTRY_PATH=<registry folder> mono out/PlatformSecurityExample.exe <folder> [instance]
// A folder without PRISECLE.BIN first gets sample files.
using System;
using System.IO;
using System.Text;
using Drarotro.Platform.Security;
using Microsoft.Win32;

static class Program
{
    static void Main(string[] args)
    {
        string folder = Path.GetFullPath(args[0]), instance = args.Length > 1 ? args[1] : "DEFAULT";
        foreach (var node in new[] { "", @"Wow6432Node\" })
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\" + node + @"DRAROTRO\SGE100\" + instance + @"\ADM"))
            {
                key.SetValue("PERCURSOCONFIG", folder);
            }
        }
        if (!PrisecleHelper.ExistsPrisecleFile("V100", "Executive", instance))
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "PRISECLE.BIN"), SecurityHelper.Encrypt(@"SQLHOST\ERP", 50) + SecurityHelper.Encrypt("erpuser", 20) + SecurityHelper.Encrypt("example", 40));
            File.WriteAllText(Path.Combine(folder, "PRILIC.LIC"), "PRILIC - " + Convert.ToBase64String(Encoding.ASCII.GetBytes("<drarotro><user id=\"12345\"/></drarotro>")));
            Console.WriteLine("Wrote sample PRISECLE.BIN and PRILIC.LIC in " + folder);
        }
        var prisecle = PrisecleHelper.ReadPrisecleFile("V100", "Executive", instance);
        Console.WriteLine($"Server: {prisecle.Server}\nUser: {prisecle.User}\nPassword: {prisecle.Password.Length} characters\nDatabase: {prisecle.Name}");
        var prilic = PrilicHelper.ReadPrilicFile("V100", "Executive", instance);
        Console.WriteLine(prilic == null ? "No readable PRILIC.LIC" : "Licence client id: " + prilic.ClientId);
    }
}
