/*
 * Adds an extension method that reads the version string stored in an assembly's file version
 * attribute.
 */
using System;
using System.Reflection;

namespace Dravevio.NextGenAP.App.ErrorHandling
{
	public static class AssemblyExpensions
	{
		public static string GetVersion(this Assembly assembly)
		{
			// Despite the variable name, this reads AssemblyFileVersionAttribute; the method
			// returns null when the assembly lacks that attribute.
			var informationalVersion = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
			if (informationalVersion != null)
			{
				return informationalVersion.Version;
			}
			return null;
		}
	}
}
