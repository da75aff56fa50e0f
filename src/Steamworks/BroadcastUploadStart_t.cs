/*
 * Callback 4604 carries no fields; its arrival alone is the signal.
 */
using System.Runtime.InteropServices;
namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack = 8), CallbackIdentity(4604)]
	public struct BroadcastUploadStart_t
	{
		public const int k_iCallback = 4604;
	}
}
