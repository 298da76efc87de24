using System;
using System.Runtime.InteropServices;

namespace IXVEVO.FunctionDiscoveryCOMInterop.PropVariant
{
    /// <summary>
    /// Explicit layout follows the native header: a 2-byte type, three reserved ushorts, then the
    /// value at offset 8.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    internal struct PROPVARIANT
    {
        #region Public Properties

        /// <summary>
        /// Vt decides which member at offset 8 is meaningful. Read Value only for VT_LPWSTR and
        /// Values only for VT_VECTOR | VT_LPWSTR.
        /// </summary>
        public VarEnum Vt
        {
            get { return (VarEnum)vType; }
            set { vType = (ushort)value; }
        }

        public string Value
        {
            // Reads a null-terminated UTF-16 string; a zero pointer gives null.
            get { return Marshal.PtrToStringUni(pwszVal); }
            set { pwszVal = Marshal.StringToCoTaskMemAuto(value); }
        }

        public string[] Values
        {
            get
            {
                // numBlocks is the element count and pBlocks points to packed string pointers,
                // each IntPtr.Size wide. On 64-bit, element 3 is read at pBlocks + 24.
                string[] getValues = new string[(int)pMemoryBlocks.numBlocks];
                for (int i = 0; i < getValues.Length; i++)
                {
                    var memoryStringArray = (MemoryStringArray)Marshal.PtrToStructure(IntPtr.Add(pMemoryBlocks.pBlocks, IntPtr.Size * i),
                                        typeof(MemoryStringArray));
                    getValues[i] = memoryStringArray.String;
                }

                return getValues;
            }
        }

        #endregion Public Properties

        #region Private Fields

        [FieldOffset(0)] private ushort vType;
        [FieldOffset(2)] public ushort wReserved1;
        [FieldOffset(4)] public ushort wReserved2;
        [FieldOffset(6)] public ushort wReserved3;
        /// <summary>
        /// pwszVal and pMemoryBlocks overlap as a union.
        /// </summary>
        [FieldOffset(8)] public IntPtr pwszVal;
        [FieldOffset(8)] public MemoryArray pMemoryBlocks;

        #endregion Private Fields

        internal struct MemoryStringArray
        {
            #region Public Properties

            /// <summary>
            /// Auto decodes as Unicode on Windows, so elements read the same way as Value.
            /// </summary>
            public string String => Marshal.PtrToStringAuto(pArray);

            #endregion Public Properties

            #region Private Fields

            internal IntPtr pArray;

            #endregion Private Fields
        }
    } // struct PROPVARIANT
} // namespace IXVEVO.FunctionDiscoveryCOMInterop.PropVariant
