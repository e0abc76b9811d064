using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Drarotro.Platform.Security
{
    internal static class Functions
    {
        private static Dictionary<Assembly, bool> AssemblyValidation = new Dictionary<Assembly, bool>();

        private const string certificateThumbprint15 = "64E163311CD5B4F1887F8469A7D16E3907652259";
        private const string certificateThumbprint16 = "56e581aa56b26825b318dd4dae03f8aff1aac905";
        private const string certificateThumbprint17 = "cbc7af5061f066bceee03dfa7cf101950c43594e";

		/// <summary>
		/// Checks calling assembly security by comparing executin assembly token, when compiled, with the time the method was called from the executable assembly
		/// Raise exception if not equal.
		/// </summary>
		/// <param name="callingAssembly"></param>		
		internal static void CheckCallingAssemblySecurity(Assembly callingAssembly)
		{
			String certificateThumbprint;

			try
			{   //Checks if the calling and current assemblies ( Framework ) is the same.
				byte[] tokenCallingAssembly = callingAssembly.GetName().GetPublicKeyToken();
				byte[] tokenCurrentAssembly = Assembly.GetExecutingAssembly().GetName().GetPublicKeyToken();

				if (tokenCallingAssembly.SequenceEqual(tokenCurrentAssembly))
				{   //If we are using the same assembly , everything is ok
					return;
				}
			}
			catch
			{
				//if we fail to check, whe know we are not using the same assembly
			}

			//If it is not the same assembly, we need to verify the validity of the calling assembly
			try
			{
				var valueFound = false;
				if (AssemblyValidation.TryGetValue(callingAssembly, out valueFound))
				{   //We have an assembly we already verified. 
					if (valueFound == false)
					{   //If the value saved is false, this assembly is not a valid assembly
						throw new InvalidProgramException(string.Format(CultureInfo.InvariantCulture, "Operation is not allowed from the calling assembly {0}.", callingAssembly.FullName));
					}
				}
				else
				{   //This is the first time we are using this calling assembly.
					//It is not possible to check the context (Signing and Strong Name) where the security checking occurs.
					//Only the assemblies that have our public key token will be considered Microsoft direct products ( mscorlib, Office, operating system, etc)
					//We need to check if the certificate is from Drarotro.

					var location = new Uri(callingAssembly.CodeBase);
					var cert = new X509Certificate2();
					cert.Import(location.LocalPath);
					certificateThumbprint = cert.Thumbprint;

					if ((string.Compare(certificateThumbprint, certificateThumbprint15, StringComparison.InvariantCultureIgnoreCase) != 0) &&
						(string.Compare(certificateThumbprint, certificateThumbprint16, StringComparison.InvariantCultureIgnoreCase) != 0) &&
						(string.Compare(certificateThumbprint, certificateThumbprint17, StringComparison.InvariantCultureIgnoreCase) != 0))
					{
						throw new InvalidProgramException(string.Format(CultureInfo.InvariantCulture, "Operation is not allowed from the calling assembly {0} .", callingAssembly.FullName));
					}

					AddAssemblyToCollection(callingAssembly, true);
				}
			}
			catch (NullReferenceException)
			{
				AddAssemblyToCollection(callingAssembly, false);

				throw new InvalidProgramException(string.Format(CultureInfo.InvariantCulture, "Operation is not allowed from the calling assembly {0} .", callingAssembly.FullName));
			}
			catch (System.Security.Cryptography.CryptographicException)
			{
				AddAssemblyToCollection(callingAssembly, false);

				throw new InvalidProgramException(string.Format(CultureInfo.InvariantCulture, "Operation is not allowed from the calling assembly {0} .", callingAssembly.FullName));
            }
		}

        /// <summary>
        /// Add a calling assembly to our dictionary of validated assemblies. 
        /// </summary>
        /// <param name="assemblyToAdd">Calling assembly, the key</param>
        /// <param name="value">Value to associate with the key</param>
        private static void AddAssemblyToCollection(Assembly assemblyToAdd, bool value)
        {
            if (!AssemblyValidation.ContainsKey(assemblyToAdd))
            {
                AssemblyValidation.Add(assemblyToAdd, value);
            }
        }
    }
}
