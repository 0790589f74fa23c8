/*
 * Declares Modbus contracts: a message data collection that exposes its bytes and byte count, the
 * four Modbus data tables, a serial master that adds a transport and a ReturnQueryData call taking
 * a slave address and 16-bit data, and a request that validates a response message.
 */
namespace Modbus.Data
{
	[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711:IdentifiersShouldNotHaveIncorrectSuffix")]
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public interface IModbusMessageDataCollection
	{
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
		byte[] NetworkBytes { get; }

		/// <summary>
		/// ByteCount is a byte, so it can describe at most 255 bytes.
		/// </summary>
		byte ByteCount { get; }
	}

	[global::System.Runtime.InteropServices.ComVisible(true)]
	public enum ModbusDataType
	{
		/// <summary>
		/// The four tables are numbered 0 to 3; reordering them changes the integers that callers
		/// store or pass through COM.
		/// </summary>
		HoldingRegister = 0,
		InputRegister = 1,
		Coil = 2,
		Input = 3
	}
}

namespace Modbus.Device
{
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public interface IModbusSerialMaster : IModbusMaster, global::System.IDisposable
	{
		global::Modbus.IO.ModbusSerialTransport Transport { get; }

		bool ReturnQueryData(byte slaveAddress, ushort data);
	}
}

namespace Modbus.Message
{
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public interface IModbusRequest : IModbusMessage
	{
		void ValidateResponse(IModbusMessage response);
	}
}
