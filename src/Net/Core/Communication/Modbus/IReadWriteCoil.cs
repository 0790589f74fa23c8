/*
 * Contract for a Modbus coil block: Parse loads it from bools, ToArray returns bools, EqualTo
 * compares against a command.
 */
namespace Net.Core.Communication.Modbus
{
    public interface IReadWriteCoil
    {
        ushort ADDRESS { get; }
        ushort QUANTITY { get; }

        bool EqualTo(object cmd);
        bool[] ToArray();
        bool Parse(bool[] dataArray);
        void Copy(object param);
    }
}
