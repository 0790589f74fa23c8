/*
 * Wraps one SerialPort and a Modbus serial master so a caller can open a port, read or write
 * holding registers and coils on a slave, and close the port again. Open configures and opens the
 * port, then calls the overridable CreateModbusMode to build the master over it and applies
 * retries and read timeout to its transport. Read and Write use that master and report any failure
 * as false instead of throwing. Opening, closing and their errors are reported as SyncCommStatus
 * values through StatusChanged. Before a successful Open, masterModbus is null, and Read and Write
 * catch the resulting exception and return false.
 */
using System;
using System.Linq;
using System.IO.Ports;
using Modbus.Device;
using Net.Core.Communication.Serial.Sync;


namespace Net.Core.Communication.Modbus
{
    public class ModbusSerialBase
    {
        public event CommStatusChangedEventHandler StatusChanged;
        protected SerialPort serialPort;
        /// <summary>
        /// Created only when Open actually opens a closed port, and reused by every Read and Write
        /// until that happens again.
        /// </summary>
        protected ModbusSerialMaster masterModbus;

        public ModbusSerialBase()
        {
            serialPort = new SerialPort();
        }
        public bool Close()
        {
            try
            {
                if (serialPort.IsOpen) serialPort.Close();
                // This check runs even when the port was never open, so closing a closed port
                // still reports Closed and returns true.
                if (!serialPort.IsOpen) ChangeStatusCallback(SyncCommStatus.Closed);
                return !serialPort.IsOpen;
            }            
            catch (System.IO.IOException) { ChangeStatusCallback(SyncCommStatus.NotExist); }
            catch (Exception) { ChangeStatusCallback(SyncCommStatus.Others); }
            // Reached only after an exception, once NotExist (for IOException) or Others has been
            // reported.
            return false;
        }
        public bool Open(string comName, int baudRate, int dataBits, Parity parity, StopBits stopBits)
        {
            // Uses no retries and a 300 ms read timeout on the Modbus transport.
            return Open(comName, baudRate, dataBits, parity, stopBits, 0, 300);
        }
        /// <summary>
        /// Subclasses override this to choose the framing. The base class returns an RTU master.
        /// </summary>
        protected virtual ModbusSerialMaster CreateModbusMode()
        {
            return ModbusSerialMaster.CreateRtu(serialPort);
        }

        public bool Open(string comName, int baudRate, int dataBits, Parity parity, StopBits stopBits, int retries, int readTimeout)
        {
            try
            {
                // If the port is already open, nothing is reconfigured, no status is raised and
                // the existing master keeps its settings. The call simply returns true.
                if (!serialPort.IsOpen)
                {
                    serialPort.PortName = comName;
                    serialPort.BaudRate = baudRate;
                    serialPort.DataBits = dataBits;
                    serialPort.Parity = parity;
                    serialPort.StopBits = stopBits;
                    serialPort.Open();
                    // Built only after serialPort.Open succeeds, so the master always wraps an
                    // open port.
                    masterModbus = CreateModbusMode();
                    masterModbus.Transport.Retries = retries;
                    masterModbus.Transport.ReadTimeout = readTimeout;
                    ChangeStatusCallback(SyncCommStatus.Opened);
                }
                return serialPort.IsOpen;
            }
            catch (System.IO.IOException) { ChangeStatusCallback(SyncCommStatus.NotExist); }
            catch (System.UnauthorizedAccessException) { ChangeStatusCallback(SyncCommStatus.InUse); }
            catch (Exception) { ChangeStatusCallback(SyncCommStatus.Others); }
            // Reached after IOException (NotExist), UnauthorizedAccessException (InUse) or any
            // other error (Others), each reported before false is returned.
            return false;
        }
        public bool Write(byte slaveAddress, IReadWriteRegister cmd)
        {
            try
            {
                // Sends cmd.ToArray() as one multiple-register write starting at cmd.ADDRESS. Any
                // exception, including a timeout, becomes false.
                masterModbus.WriteMultipleRegisters(slaveAddress, cmd.ADDRESS, cmd.ToArray());
                return true;
            }
            catch (TimeoutException) {  }
            catch (Exception) {  }
            return false;
        }
        public bool Read(byte slaveAddress, IReadWriteRegister cmd)
        {
            try
            {
                // Reads cmd.QUANTITY holding registers from cmd.ADDRESS and lets cmd.Parse decide
                // the result, so a parse failure also returns false.
                ushort[] regs = masterModbus.ReadHoldingRegisters(slaveAddress, cmd.ADDRESS, cmd.QUANTITY);
                return cmd.Parse(regs);
            }
            catch (TimeoutException) { }
            catch (Exception) { }
            return false;
        }
        public bool Read(byte slaveAddress, IReadOnlyRegister cmd)
        {
            try
            {
                // Read-only registers use the same holding-register read as the read-write
                // overload.
                ushort[] regs = masterModbus.ReadHoldingRegisters(slaveAddress, cmd.ADDRESS, cmd.QUANTITY);
                return cmd.Parse(regs);
            }
            catch (TimeoutException) { }
            catch (Exception) { }
            return false;
        }
        public bool Read(byte slaveAddress, IReadWriteCoil cmd)
        {
            try
            {
                // Coils come back as one bool per coil, and cmd.Parse turns them into the result.
                bool[] regs = masterModbus.ReadCoils(slaveAddress, cmd.ADDRESS, cmd.QUANTITY);
                return cmd.Parse(regs);
            }
            catch (TimeoutException) { }
            catch (Exception) { }
            return false;
        }
        public bool Write(byte slaveAddress, IReadWriteCoil cmd)
        {
            try
            {
                masterModbus.WriteMultipleCoils(slaveAddress, cmd.ADDRESS, cmd.ToArray());
                return true;
            }
            catch (TimeoutException) { }
            catch (Exception) { }
            return false;
        }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        protected void ChangeStatusCallback(SyncCommStatus status)
        {
            if (StatusChanged != null)
            {
                StatusChanged(status);
            }
        }
    }
}
