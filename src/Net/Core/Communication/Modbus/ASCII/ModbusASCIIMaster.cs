/*
 * Builds a Modbus master that uses ASCII framing over the serial port that ModbusSerialBase owns,
 * and Open calls this override to create it.
 */
using Modbus.Device;
using System.IO.Ports;
using Net.Core.Communication.Serial.Sync;
using Net.Core.Communication.Serial;

namespace Net.Core.Communication.Modbus.ASCII
{
    public class ModbusASCIIMaster : ModbusSerialBase
    {
        public ModbusASCIIMaster() : base() { }

        protected override ModbusSerialMaster CreateModbusMode()
        {
            return ModbusSerialMaster.CreateAscii(serialPort);
        }
    }
}
