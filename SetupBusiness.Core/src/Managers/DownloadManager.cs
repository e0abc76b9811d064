/*
 * An internal class whose only member is an empty public constructor.
 */
namespace SetupBusiness.Core.Managers
{
    internal class DownloadManager
    {
        public DownloadManager()
        {
        }
    }
}
