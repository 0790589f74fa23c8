/*
 * Contract for a read-only Modbus register block at ADDRESS, QUANTITY registers long, loaded by
 * Parse.
 */
namespace Net.Core.Communication.Modbus
{
    public interface IReadOnlyRegister
    {
        ushort ADDRESS { get; }
        ushort QUANTITY { get; }

        bool Parse(ushort[] dataArray);
        void Copy(object param);
    }
}
