/*
 * Checks a server's X.509 certificate against a list of accepted hash strings, and falls back to
 * the framework's peer and chain trust validators, chosen by two flags, when no hash matches. The
 * constructor runs the calling-assembly check first. It then seeds the list with the hash of the
 * certificate decrypted from embedded resources, imported into the machine or user key set.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace Drarotro.Platform.Security
{
    public class MyX509ServerCertificateValidator : X509CertificateValidator
    {
        public List<string> ValidCertificatesHashString { get; set; }
        public bool PeerTrust { get; set; }
        public bool ChainTrust { get; set; }

        /// <summary>
        /// The list and both flags are public setters, so callers can add hashes or change trust
        /// modes after construction.
        /// </summary>
        public MyX509ServerCertificateValidator(bool usePersonalStore)
        {
            Functions.CheckCallingAssemblySecurity(Assembly.GetCallingAssembly());

            this.ValidCertificatesHashString = new List<string>();

            if (usePersonalStore)
            {
                this.ValidCertificatesHashString.Add(CertificateHelper.GetCertificatePersonal().GetCertHashString());
            }
            else
            {
                this.ValidCertificatesHashString.Add(CertificateHelper.GetCertificate().GetCertHashString());
            }
            


            this.PeerTrust = true;
            this.ChainTrust = true;
        }

        /// <summary>
        /// Defaults to the machine key set import.
        /// </summary>
        public MyX509ServerCertificateValidator():this(false)
        {
        }

        public override void Validate(X509Certificate2 certificate)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("certificate");
            }

            // Comparison ignores case, so lowercase and uppercase hex hashes both match; an empty
            // list goes straight to the trust checks.
            foreach (var validCertHash in ValidCertificatesHashString)
            {
                if (certificate.GetCertHashString().Equals(validCertHash, StringComparison.OrdinalIgnoreCase))
                {
                    // Check if the certificate thumbprint matches valid thumbprint and return
                    return;
                }
            }

            // Check if the certificate is trusted based on the PeerTrust/ChainTrust and throw exception if not trusted.
            if (this.PeerTrust && this.ChainTrust)
            {
                // With both flags true, the constructor default, the certificate is accepted if
                // either peer or chain trust accepts it; these validators throw instead of
                // returning false.
                X509CertificateValidator.PeerOrChainTrust.Validate(certificate);
            }
            else if (this.PeerTrust)
            {
                X509CertificateValidator.PeerTrust.Validate(certificate);
            }
            else if (this.ChainTrust)
            {
                X509CertificateValidator.ChainTrust.Validate(certificate);
            }
            else
            {
                // Reached only when both flags are false and no hash matched, so every unlisted
                // certificate is rejected.
                throw new System.IdentityModel.Tokens.SecurityTokenValidationException("Certificate not trusted");
            }
           
        }
    }
}
