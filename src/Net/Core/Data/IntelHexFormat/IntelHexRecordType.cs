namespace Net.Core.Data.IntelHexFormat
{
    /// <summary>
    /// Member order fixes the values 0x00 to 0x05, which must match the record type byte of each
    /// HEX line.
    /// </summary>
    public enum IntelHexRecordType : byte
    {
        /// <summary>
        /// 数据记录范围： 0000 ～ FFFF
        /// </summary>
        DataRecord = 0x00,
        /// <summary>
        /// 文件结束定义：即：背景地址:0000000001FF
        /// </summary>
        EndOfFileRecord,
        /// <summary>
        /// 段地址范围
        /// </summary>
        ExtendedSegmentAddressRecord,
        /// <summary>
        /// 启动段范围
        /// </summary>
        StartSegmentAddressRecord,
        /// <summary>
        /// 扩展线性地址范围
        /// </summary>
        ExtendedLinearAddressRecord,
        /// <summary>
        /// 启动线性地址
        /// </summary>
        StartLinearAddressRecord
    }
}
