/*
 * Finds an interface by its generic CLR name, for example "IDictionary" with 2 giving
 * "IDictionary`2". The shorter overload ignores case.
 */
using System;

namespace Lanrotor.Common.Extensions
{
	public static class TypeExtension
	{
		public static Type GetGenericInterface(this Type type, string interfaceName, int numberOfGenerics)
			=> GetGenericInterface(type, interfaceName, numberOfGenerics, true);

		public static Type GetGenericInterface(this Type type, string interfaceName, int numberOfGenerics, bool ignoreCase)
			=> type.GetInterface(string.Format("{0}`{1}", interfaceName, numberOfGenerics), ignoreCase);
	}
}
