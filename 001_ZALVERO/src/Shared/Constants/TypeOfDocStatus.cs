/*
 * Byte status codes: Ready and Sent are 0 and 1, and All is 99, well outside that pair.
 */
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ZALVERO.Shared.Constants
{
    [Preserve(AllMembers = true)]
    public class TypeOfDocStatus
    {
		public TypeOfDocStatus() { }

        public static readonly byte Ready = 0;
		public static readonly byte Sent = 1;
		public static readonly byte All = 99;
	}
}
