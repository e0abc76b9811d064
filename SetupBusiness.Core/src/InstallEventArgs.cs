/*
 * Carries the product, release, product name and licence ids of an installation, with InstallError
 * holding any exception; every member starts null.
 */
namespace SetupBusiness.Core
{
    #region Using Directives

    using System;
    using System.Collections.Generic;

    #endregion

    public class InstallEventArgs : EventArgs
    {
        public IList<string> LicenseIds
        { get; set; }

        public string ReleaseId
        { get; set; }

        public string ProductId
        { get; set; }

        public string ProductName
        { get; set; }

        public Exception InstallError
        { get; set; }
    }
}
