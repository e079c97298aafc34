/*
 * Holds the app's shared palette as static read-only Xamarin.Forms colors built from hex strings,
 * so views such as the inventory cell take one named value instead of repeating hex literals. The
 * type keeps a public parameterless constructor although every member is static.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public class ColorZALVERO
    {
		public ColorZALVERO() { }

		public static readonly Color Primary = Color.FromHex("446e9b");
		public static readonly Color PrimaryDisabled = Color.FromHex("dce5ef");

		/// <summary>
		/// The numeric suffix grows as the shade lightens, from 1f3247 up to 7198c1, and Primary
		/// falls between Primary40 and Primary50.
		/// </summary>
		public static readonly Color Primary20 = Color.FromHex("1f3247");
		public static readonly Color Primary30 = Color.FromHex("2f4c6a");
		public static readonly Color Primary35 = Color.FromHex("36587c");
		public static readonly Color Primary40 = Color.FromHex("3e658e");
		public static readonly Color Primary50 = Color.FromHex("4e7eb1");
		public static readonly Color Primary55 = Color.FromHex("5f8bb9");
		public static readonly Color Primary60 = Color.FromHex("7198c1");

		public static readonly Color Alert = Color.FromHex("dc0000");
		public static readonly Color Success = Color.FromHex("009900");
		public static readonly Color Info = Color.FromHex("666666");
		public static readonly Color InfoDark = Color.FromHex("333333");
		public static readonly Color Warning = Color.Orange;
	}
}
