using System;

namespace IXVEVO.FunctionDiscoveryCOMInterop.PropVariant
{
    //A counted array inside a PROPVARIANT (CALPWSTR for VT_VECTOR | VT_LPWSTR): the number of blocks and a
    //pointer to the first.
    internal struct MemoryArray
    {
        #region Private Fields

        internal uint numBlocks;
        internal IntPtr pBlocks;

        #endregion Private Fields
    } // struct MemoryArray
} // namespace IXVEVO.FunctionDiscoveryCOMInterop.PropVariant
