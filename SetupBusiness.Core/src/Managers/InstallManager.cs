/*
 * An internal class declaring nothing but an empty parameterless constructor.
 */
namespace SetupBusiness.Core.Managers
{
    internal class InstallManager
    {
        public InstallManager()
        {
        }
    }
}
