/*
 * Provides the three ways children can be ordered, each wrapping a comparer over elements. There
 * are exactly three instances because the constructor is private, and Parse maps their names to
 * them.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security;

namespace EmberPlusView.Model
{
	internal sealed class SortOrder
	{
		/// <summary>
		/// The Windows shell's logical string compare treats digit runs as numbers, so "Ch2" sorts
		/// before "Ch10".
		/// </summary>
		[DllImport("Shlwapi.dll", CharSet = CharSet.Unicode)]
		[SuppressUnmanagedCodeSecurity]
		public static extern int StrCmpLogicalW(string s1, string s2);

		public static readonly SortOrder Number = new SortOrder(
			new Lanrotor.Common.Comparer<ElementBase>((x, y) => x.Number.CompareTo(y.Number))
		);

		public static readonly SortOrder Identifier = new SortOrder(
			new Lanrotor.Common.Comparer<ElementBase>((x, y) =>
			{
				// Missing identifiers compare as empty strings, so they sort ahead of named ones.
				var a = x.Identifier ?? string.Empty;
				var b = y.Identifier ?? string.Empty;

				return StrCmpLogicalW(a, b);
			})
		);

		public static readonly SortOrder Description = new SortOrder(
			new Lanrotor.Common.Comparer<ElementBase>((x, y) =>
			{
				var a = x.Description ?? string.Empty;
				var b = y.Description ?? string.Empty;

				return StrCmpLogicalW(a, b);
			})
		);

		/// <summary>
		/// Names are case-sensitive; an unknown name, or null, returns the given default, or Number
		/// when no default is given.
		/// </summary>
		public static SortOrder Parse(string order, SortOrder @default = null)
		{
			switch (order)
			{
				case "Identifier":
					return SortOrder.Identifier;

				case "Description":
					return SortOrder.Description;

				case "Number":
					return SortOrder.Number;

				default:
					return @default ?? SortOrder.Number;
			}
		}

		public IComparer<ElementBase> Comparer { get; }

		private SortOrder(IComparer<ElementBase> comparer)
		{
			Comparer = comparer;
		}
	}
}
