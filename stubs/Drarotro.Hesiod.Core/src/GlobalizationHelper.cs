// Stand-in for the maker's Drarotro.Hesiod.Core library (globalization part): the current culture's LCID.
using System.Globalization;

namespace Drarotro.Hesiod.Core.Globalization
{
    /// <summary>Culture helpers.</summary>
    public static class GlobalizationHelper
    {
        /// <summary>LCID of the current UI culture when <paramref name="uiCulture"/> is true, else of the current culture.</summary>
        public static int GetCurrentCultureLcid(bool uiCulture)
        {
            return (uiCulture ? CultureInfo.CurrentUICulture : CultureInfo.CurrentCulture).LCID;
        }
    }
}
