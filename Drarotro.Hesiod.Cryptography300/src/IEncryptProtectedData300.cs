/*
 * COM-visible contract for storing DPAPI-protected credentials; the fixed GUID keeps its interface
 * ID stable for COM clients across builds.
 */
using System;
using System.Runtime.InteropServices;

namespace Drarotro.Hesiod.Cryptography300
{
    [Guid("58795257-7B4B-40D6-9262-124E3471B768")]
    [ComVisible(true)]
    public interface IEncryptProtectedData300
    {
        #region Public Methods

        [ComVisible(true)]
        void SaveEncryptedUser(String Domain, String User, String Password);

        #endregion Public Methods
    }
}
