/*
 * Bit flags of a 16-bit AP state word. NONE is zero and the other constants each hold one distinct
 * bit from 1 up to 32768. A word such as 24 (8 | 16) therefore has both RUNNING and ACCESS_DENIED
 * set.
 */
namespace Dravevio.NextGenAP.App.ViewModels
{
	public static class DriveConnectionHelper
	{
		/// <summary>
		/// NONE has no bit, so a test like state &amp; AP_STATE_NONE is always zero; to find it,
		/// compare the whole word with 0.
		/// </summary>
		public const ushort AP_STATE_NONE = 0;
		public const ushort AP_STATE_INIT = 1;
		public const ushort AP_STATE_EDIT = 2;
		public const ushort AP_STATE_EDIT_DONE = 4;
		public const ushort AP_STATE_RUNNING = 8;
		public const ushort AP_STATE_ACCESS_DENIED = 16;
		public const ushort AP_STATE_BIT6 = 32;
		public const ushort AP_STATE_BIT7 = 64;
		public const ushort AP_STATE_BIT8 = 128;
		public const ushort AP_STATE_BIT9 = 256;
		public const ushort AP_STATE_BIT10 = 512;
		public const ushort AP_STATE_BIT11 = 1024;
		public const ushort AP_STATE_BIT12 = 2048;
		public const ushort AP_STATE_BIT13 = 4096;
		public const ushort AP_STATE_BIT14 = 8192;
		public const ushort AP_STATE_CHANGE_ONGOING = 16384;
		public const ushort AP_STATE_ERROR = 32768;
	}
}
