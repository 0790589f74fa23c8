// Stand-in for NModbus's serial master (NModbus is not served by NuGet): the members that
// Net.Core calls, doing real Modbus RTU (CRC-16) and ASCII (LRC) framing over a SerialPort.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using Modbus.IO;

namespace Modbus.Device
{
    public interface IModbusMaster { }

    public class ModbusSerialMaster
    {
        private ModbusSerialMaster(ModbusSerialTransport transport) { Transport = transport; }

        public ModbusSerialTransport Transport { get; private set; }

        public static ModbusSerialMaster CreateRtu(SerialPort serialPort) { return new ModbusSerialMaster(new ModbusSerialTransport(serialPort, false)); }

        public static ModbusSerialMaster CreateAscii(SerialPort serialPort) { return new ModbusSerialMaster(new ModbusSerialTransport(serialPort, true)); }

        /// <summary>
        /// No range check on numberOfPoints in this stub, unlike NModbus, which throws
        /// ArgumentException for 0 or more than 125 registers.
        /// </summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] data = Transport.Request(slaveAddress, 3, Header(startAddress, numberOfPoints));
            if (data[0] != numberOfPoints * 2) throw new InvalidOperationException("Unexpected byte count " + data[0]);
            ushort[] registers = new ushort[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                registers[i] = (ushort)(data[1 + 2 * i] << 8 | data[2 + 2 * i]);
            return registers;
        }

        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            List<byte> request = Header(startAddress, (ushort)data.Length).ToList();
            request.Add((byte)(data.Length * 2));
            foreach (ushort value in data) request.AddRange(new[] { (byte)(value >> 8), (byte)value });
            Transport.Request(slaveAddress, 16, request.ToArray());
        }

        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            byte[] data = Transport.Request(slaveAddress, 1, Header(startAddress, numberOfPoints));
            if (data[0] != (numberOfPoints + 7) / 8) throw new InvalidOperationException("Unexpected byte count " + data[0]);
            bool[] coils = new bool[numberOfPoints];
            for (int i = 0; i < numberOfPoints; i++)
                coils[i] = (data[1 + i / 8] & (1 << (i % 8))) != 0;
            return coils;
        }

        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
        {
            List<byte> request = Header(startAddress, (ushort)data.Length).ToList();
            byte[] packed = new byte[(data.Length + 7) / 8];
            for (int i = 0; i < data.Length; i++)
                if (data[i]) packed[i / 8] |= (byte)(1 << (i % 8));
            request.Add((byte)packed.Length);
            request.AddRange(packed);
            Transport.Request(slaveAddress, 15, request.ToArray());
        }

        private static byte[] Header(ushort startAddress, ushort count)
        {
            return new[] { (byte)(startAddress >> 8), (byte)startAddress, (byte)(count >> 8), (byte)count };
        }
    }
}

namespace Modbus.IO
{
    public class ModbusSerialTransport
    {
        private readonly SerialPort port;
        private readonly bool isAscii;

        internal ModbusSerialTransport(SerialPort serialPort, bool ascii)
        {
            port = serialPort;
            isAscii = ascii;
            Retries = 3;
        }

        public int Retries { get; set; }

        public int ReadTimeout { get { return port.ReadTimeout; } set { port.ReadTimeout = value; } }

        /// <summary>
        /// Sends one request and returns the data of the reply, after the address and function
        /// code. A request with no reply is sent again up to Retries times.
        /// </summary>
        internal byte[] Request(byte slaveAddress, byte function, byte[] data)
        {
            byte[] message = new[] { slaveAddress, function }.Concat(data).ToArray();
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    port.DiscardInBuffer();
                    if (isAscii)
                    {
                        string text = ":" + Hex(message.Concat(new[] { Lrc(message) })) + "\r\n";
                        port.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
                    }
                    else
                    {
                        ushort crc = Crc(message);
                        byte[] frame = message.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
                        port.Write(frame, 0, frame.Length);
                    }
                    byte[] reply = isAscii ? ReadAscii() : ReadRtu(function);
                    if (reply[0] != slaveAddress || (reply[1] & 0x7F) != function)
                        throw new InvalidOperationException("Reply from another slave or function");
                    // An exception reply throws InvalidOperationException in this stub, where
                    // NModbus throws SlaveException.
                    if ((reply[1] & 0x80) != 0)
                        throw new InvalidOperationException("Slave exception code " + reply[2]);
                    return reply.Skip(2).ToArray();
                }
                catch (TimeoutException)
                {
                    if (attempt >= Retries) throw;
                }
            }
        }

        private byte[] ReadRtu(byte function)
        {
            List<byte> reply = Read(2).ToList();
            if ((reply[1] & 0x80) != 0)
                reply.AddRange(Read(1));
            else if (function == 1 || function == 3)
            {
                reply.AddRange(Read(1));
                reply.AddRange(Read(reply[2]));
            }
            else
                reply.AddRange(Read(4));
            byte[] crc = Read(2);
            if (Crc(reply) != (ushort)(crc[0] | crc[1] << 8))
                throw new InvalidOperationException("Reply CRC is wrong");
            return reply.ToArray();
        }

        private byte[] ReadAscii()
        {
            StringBuilder line = new StringBuilder();
            while (!line.ToString().EndsWith("\r\n"))
                line.Append((char)Read(1)[0]);
            string text = line.ToString().Trim();
            if (!text.StartsWith(":") || text.Length % 2 == 0)
                throw new InvalidOperationException("Reply is not an ASCII frame");
            byte[] frame = Enumerable.Range(0, text.Length / 2).Select(i => Convert.ToByte(text.Substring(1 + 2 * i, 2), 16)).ToArray();
            byte[] reply = frame.Take(frame.Length - 1).ToArray();
            if (Lrc(reply) != frame[frame.Length - 1])
                throw new InvalidOperationException("Reply LRC is wrong");
            return reply;
        }

        private byte[] Read(int count)
        {
            byte[] buffer = new byte[count];
            for (int offset = 0; offset < count;)
                offset += port.Read(buffer, offset, count - offset);
            return buffer;
        }

        private static string Hex(IEnumerable<byte> bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }

        private static byte Lrc(IEnumerable<byte> bytes)
        {
            return (byte)-bytes.Aggregate(0, (sum, b) => sum + b);
        }

        private static ushort Crc(IEnumerable<byte> bytes)
        {
            ushort crc = 0xFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
            }
            return crc;
        }
    }
}

namespace Modbus.Message
{
    public interface IModbusMessage { }
}
