/*
 * Builds a Modbus master that uses RTU framing on the inherited serial port, which matches the
 * base class default.
 */
using Modbus.Device;
using System.IO.Ports;
using Net.Core.Communication.Serial.Sync;
using Net.Core.Communication.Serial;

namespace Net.Core.Communication.Modbus.RTU
{
    public class ModbusRTUMaster : ModbusSerialBase
    {
        public ModbusRTUMaster() : base() { }

        protected override ModbusSerialMaster CreateModbusMode()
        {
            return ModbusSerialMaster.CreateRtu(serialPort);
        }
    }
}
