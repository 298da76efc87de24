using System;

namespace IXVEVO.FunctionDiscoveryCOMInterop
{
    //https://msdn.microsoft.com/en-us/library/ms662358.aspx
    //PKEY is identifier for Windows Property.
    internal struct PropertyKey
    {
        #region Constructors
        public PropertyKey(Guid initId, uint initPid)
        {
            id = initId;
            pid = initPid;
        } // PropertyKey()

        /// <summary>
        /// b and c are cut to 16 bits and d to k to 8 bits. Example: 0x1FF passed as d becomes
        /// 0xFF.
        /// </summary>
        public PropertyKey(uint a, uint b, uint c, uint d, uint e, uint f, uint g, uint h, uint i, uint j, uint k, uint propertyId) : this(new Guid(a, (ushort)b, (ushort)c, (byte)d, (byte)e, (byte)f, (byte)g, (byte)h, (byte)i, (byte)j, (byte)k), propertyId)
        {
        } // PropertyKey()

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Keys are equal only when both the id and the GUID match; ids alone repeat across
        /// formats.
        /// </summary>
        public bool IsEqualTo(PropertyKey propertyKey)
        {
            return pid == propertyKey.pid && id.Equals(propertyKey.id);
        } // IsEqualTo()

        #endregion Public Methods

        #region Private Fields

        private Guid id;
        private uint pid;
        #endregion Private Fields
    } // struct PropertyKey
} // namespace IXVEVO.FunctionDiscoveryCOMInterop
