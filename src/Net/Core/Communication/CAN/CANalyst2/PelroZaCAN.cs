/*
 * Byte-backed enums for filter type, operating mode and baud rate preset, so each marshals as one
 * byte inside the CAN structs.
 */
namespace Net.Core.Communication.CAN.CANalyst2
{
    public enum FilterType : byte
    {
        /// <summary>
        /// Numbering starts at 1, so zero is no named filter type.
        /// </summary>
        AllPass = 1,
        Standard,
        Extend,
    }

    public enum ModeType : byte
    {
        Normal = 0,
        Listen,
        SelfTest,
    }

    public enum BaudRateType : byte
    {
        /// <summary>
        /// The presets follow Self_Define = 0 in order, so _5K is 1 and _83P33K is 18.
        /// </summary>
        Self_Define = 0,
        _5K,
        _10K,
        _20K,
        _40K,
        _50K,
        _80K,
        _100K,
        _125K,
        _200K,
        _250K,
        _400K,
        _500K,
        _666K,
        _800K,
        _1000K,
        _33P33K,
        _66P66K,
        _83P33K,
    }

}
