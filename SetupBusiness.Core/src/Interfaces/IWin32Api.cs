namespace SetupBusiness.Core.Interfaces
{
    using System;
    using SetupBusiness.Core.Managers;

    /// <summary>
    /// Structure all methods to get win32 members
    /// </summary>
    public interface IWin32Api
    {
        /// <summary>
        /// The NetShareAdd share with client App.
        /// </summary>
        /// <param name="strServer">client Server.</param>
        /// <param name="dwLevel">dw = double word.</param>
        /// <param name="buf">The buffer.</param>
        /// <param name="parmerr">The parmerr.</param>
        /// <returns>Returns a int.</returns>
        int NetShareAdd(string strServer, int dwLevel, IntPtr buf, IntPtr parmerr);

        /// <summary>
        /// Determines whether [is OS supported].
        /// </summary>
        /// <returns>Returns a boolean</returns>
        bool IsWindowsSupported();
    }
}
