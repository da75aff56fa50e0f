public enum AkMemPoolAttributes
{
    AkNoAlloc = 0,
    AkMalloc = 1 << 0,						/// Force data allocation on heap
    AkVirtualAlloc = 1 << 1,						/// Allocates virtual memory.
    /// <summary>
    /// Masks isolate one option group with a bitwise AND, e.g. attributes &amp; AkAllocMask yields
    /// AkNoAlloc, AkMalloc, AkVirtualAlloc or both.
    /// </summary>
    AkAllocMask = AkMalloc | AkVirtualAlloc,     /// Mask for allocation options.

	/// By default, pool blocks are of different size. If you want to prevent fragmentation, you should use this option, which forces all block size to be equal.
	/// For example, if the pool blocks are used to store objects, you could need a fixed size so that there is no memory loss due to fragmentation.
	AkFixedSizeBlocksMode = 1 << 3, ///< Fixed size block management, lot less wasted memory (fragmentation can occur if mode is not set)
	AkBlockMgmtMask = AkFixedSizeBlocksMode,     /// Mask for blocks management options.
};
