/*
 * Two flag sets that keep bit positions in a 32-bit and a 64-bit integer, which are set, cleared
 * and tested one bit at a time.
 */
namespace BrareBex.Utils
{
	public class BitMask
	{
		private uint bmask = 0;

		public void Add (int index)
		{
			// C# masks an int shift count to five bits, so index 33 sets the same bit as index 1.
			bmask |= (uint)(1 << index);
		}
	
		public void Remove (int index)
		{
			bmask &= ~(uint)(1 << index);
		}

		public bool IsSet(int index)
		{
			return ((bmask & (1u << index)) == (1u << index));
		}
	}

	public class BitMaskLarge
	{
		private ulong bmask = 0;

		public void Add (int index)
		{
			bmask |= (1ul << index);
		}
	
		public void Remove (int index)
		{
			bmask &= ~(1ul << index);
		}

		public bool IsSet(int index)
		{
			return ((bmask & (1ul << index)) == (1ul << index));
		}
	}
}
