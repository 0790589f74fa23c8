/*
 * Contract for a Modbus register block: Parse loads it from words, ToArray returns words, EqualTo
 * compares against a command.
 */
namespace Net.Core.Communication.Modbus
{
    public interface IReadWriteRegister
    {
        ushort ADDRESS { get; }
        ushort QUANTITY { get; }

        bool EqualTo(object cmd);
        ushort[] ToArray();
        bool Parse(ushort[] dataArray);
        void Copy(object param);
    }
}
