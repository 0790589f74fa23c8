/*
 * Groups a network stream with a byte buffer, a port number and an IP address.
 */
namespace EasyModbus
{
	internal struct NetworkConnectionParameter
	{
		public global::System.Net.Sockets.NetworkStream stream;
		public byte[] bytes;
		public int portIn;
		public global::System.Net.IPAddress ipAddressIn;
	}
}
