using System.Reflection;
using System.Runtime.CompilerServices;

namespace Drarotro.Platform.Security
{
	/// <summary>
	/// Validate if a valid assembly is calling the method being called
	/// </summary>
	public static class ValidationHelper
	{
		/// <summary>
		/// Valid the caller of the assembly.
		/// </summary>
		/// <param name="callingAssembly">The calling assembly.</param>
		public static void ValidateCaller(Assembly callingAssembly)
		{
			// The caller supplies the assembly to check, instead of it being taken from
			// GetCallingAssembly.
			Functions.CheckCallingAssemblySecurity(callingAssembly);
		}
	}
}
