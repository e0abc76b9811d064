#pragma warning disable 1591
namespace SetupBusiness.Core
{
    /// <summary>
    /// Members take implicit values Error=0, Reboot=1, Warning=2, Success=3, Info=4, General=5.
    /// Reordering them changes those numbers.
    /// </summary>
    public enum InstallEventType : int
    {
        Error,
        Reboot,
        Warning,
        Success,
        Info,
        General
    }
}
#pragma warning restore 1591
