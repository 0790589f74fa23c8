/*
 * Contract for a buffered writer that takes raw bytes or strings, formats whole arrays
 * printf-style and writes line endings, with Flush to push out what is buffered.
 */
using System;

namespace NationalInstruments.VisaNS.Internal
{
	internal interface IBufferedWriter
	{
		int Write(byte[] data);
		int Write(string data);
		void Flush();
		/// <summary>
		/// Unlike the array overloads, this Print takes a raw pointer to unmanaged data and a
		/// separate element count.
		/// </summary>
		void Print(string format, int count, IntPtr data);
		void Print(string format, byte[] data);
		void Print(string format, sbyte[] data);
		void Print(string format, short[] data);
		void Print(string format, ushort[] data);
		void Print(string format, int[] data);
		void Print(string format, uint[] data);
		void Print(string format, float[] data);
		void Print(string format, double[] data);
		void WriteLine();
		void WriteLine(byte[] data);
		void WriteLine(string data);
	}
}
