// Stand-in for the maker's Drarotro.Hesiod.Core library (Impersonation): domain sign-in is not at hand here, so
// credentials are checked against the account list in Drarotro.Hesiod.Core.Accounts.xml beside this assembly.
namespace Drarotro.Hesiod.Core.Impersonation
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    /// <summary>
    /// Sign-in checks.
    /// </summary>
    public static class Impersonation
    {
        /// <summary>
        /// Signs in as <paramref name="domain"/>\<paramref name="user"/>; throws <see cref="UnauthorizedAccessException"/>
        /// when the account is unknown or the password is wrong. Accounts are the
        /// <c>&lt;account domain="" user="" password=""/&gt;</c> elements of Drarotro.Hesiod.Core.Accounts.xml
        /// (domain and user compared ignoring case, password exactly).
        /// </summary>
        public static void TestRemoteLoginGivenUser(string domain, string user, string password)
        {
            string file = Path.Combine(Path.GetDirectoryName(new Uri(typeof(Impersonation).Assembly.CodeBase).LocalPath), "Drarotro.Hesiod.Core.Accounts.xml");
            string name = domain + "\\" + user;
            var account = XDocument.Load(file).Descendants("account").FirstOrDefault(a =>
                string.Equals((string)a.Attribute("domain"), domain, StringComparison.OrdinalIgnoreCase) &&
                string.Equals((string)a.Attribute("user"), user, StringComparison.OrdinalIgnoreCase));
            if (account == null) { throw new UnauthorizedAccessException("Logon failure: unknown user name " + name + "."); }
            if ((string)account.Attribute("password") != password) { throw new UnauthorizedAccessException("Logon failure: bad password for " + name + "."); }
        }
    }
}
