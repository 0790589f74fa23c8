/*
 * Converts data between byte arrays, strings, bitmaps, ushort arrays and enum values through
 * static methods that share no state and do not call one another, except that one
 * BytesToCharString overload hands off to the other. Each call builds its result from its own
 * arguments, so the methods can be used alone and in any order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace Net.Core.Data
{
    public class DataConverter
    {
        /// <summary>
        /// Copies first and then reverses the copy, so the caller's array is left as it was.
        /// </summary>
        public static byte[] ReverseArray(byte[] dataArray)
        {
            byte[] reverseArray = new byte[dataArray.Length];
            Array.Copy(dataArray, reverseArray, dataArray.Length);
            Array.Reverse(reverseArray);
            return reverseArray;
        }

        /// <summary>
        /// Reverses only the first length bytes; a length larger than the array makes Array.Copy
        /// throw.
        /// </summary>
        public static byte[] ReverseArray(byte[] dataArray, int length)
        {
            byte[] reverseArray = new byte[length];
            Array.Copy(dataArray, reverseArray, length);
            Array.Reverse(reverseArray);
            return reverseArray;
        }

        /// <summary>
        /// Rounds to the chosen number of decimals using the current culture's decimal mark, so
        /// 3.14159 with Two gives "3.14"; a type outside the four cases gives an empty string.
        /// </summary>
        public static string DoubleToString(double value, DecimalPointType pointType)
        {
            switch (pointType)
            {
                case DecimalPointType.Zero:
                    return string.Format("{0:0}", value);
                case DecimalPointType.One:
                    return string.Format("{0:0.0}", value);
                case DecimalPointType.Two:
                    return string.Format("{0:0.00}", value);
                case DecimalPointType.Three:
                    return string.Format("{0:0.000}", value);
            }
            return string.Empty;
        }

        public static string BytesToCharString(byte[] dataArray, int length)
        {
            return BytesToCharString(dataArray, 0, length);
        }

        /// <summary>
        /// Each byte is cast straight to a char, so byte values map one to one onto U+0000 to
        /// U+00FF and multibyte text is not decoded.
        /// </summary>
        public static string BytesToCharString(byte[] dataArray, int index, int length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = index; i < (index + length); i++)
            {
                builder.Append(((char)dataArray[i]).ToString());
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes two uppercase hex digits per byte with no separator, so {0x0A, 0xFF} gives
        /// "0AFF".
        /// </summary>
        public static string BytesToHexString(byte[] dataArray, int length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < length; i++)
            {
                builder.Append(dataArray[i].ToString("X2"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Uses the same byte-to-char mapping over the whole buffer; any exception, such as one
        /// from a null buffer, yields the fixed error text instead.
        /// </summary>
        public static string BytesToAsciiString(byte[] buffer)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int j = 0; j < buffer.Length; j++)
                {
                    sb.Append(Convert.ToString((char)buffer[j]));
                }
                return sb.ToString();
            }
            catch (Exception)
            {
                return "HMI.Core DataConvert Error";
            }
        }

        /// <summary>
        /// Reads two characters from each even position, so "0AFF" gives {0x0A, 0xFF}; an odd
        /// length makes the last Substring throw.
        /// </summary>
        public static byte[] StringToHexBytes(string hexString)
        {
            return Enumerable.Range(0, hexString.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hexString.Substring(x, 2), 16))
                             .ToArray();
        }

        public static string BitArrayToString(BitArray bitArray, int length)
        {
            StringBuilder builder = new StringBuilder();
            // Starts from the highest index, so bit 0 ends up rightmost: bits 0 and 2 set with
            // length 4 give "0101".
            for (int i = length - 1; i >= 0; i--)
            {
                builder.Append(bitArray.Get(i) ? "1" : "0");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Gives the same result as ReverseArray, a new array with the bytes in reverse order.
        /// </summary>
        public static byte[] ExchangeHighByteToLowByte(byte[] dataArray)
        {
            List<byte> sourceList = new List<byte>();
            List<byte> resultList = new List<byte>();
            sourceList.AddRange(dataArray);
            for (int i = 0; i < sourceList.Count; i++)
            {
                int importIndex = sourceList.Count - i - 1; //倒轉陣列取得位置
                resultList.Add(sourceList[importIndex]);
            }
            return resultList.ToArray();
        }

        public static byte[] BitmapToByteArray(Bitmap bitmap)
        {
            // A null bitmap returns null rather than throwing.
            byte[] bitmapByteArray = null;
            if (bitmap != null)
            {
                MemoryStream ms = new MemoryStream();
                // A bitmap made in memory has no encoder of its own format, so it is saved as PNG.
                bitmap.Save(ms, bitmap.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : bitmap.RawFormat);
                bitmapByteArray = ms.ToArray();
            }
            return bitmapByteArray;
        }

        public static System.Drawing.Image ByteArrayToImage(byte[] imageArray)
        {
            // The stream is left open because an image made by Image.FromStream needs its stream
            // for as long as the image is used.
            MemoryStream ms = new MemoryStream(imageArray);
            return Image.FromStream(ms);
        }

        public static byte[] UshortArrayToByteArray(ushort[] dataArray)
        {
            List<byte> workArray = new List<byte>();
            foreach (ushort element in dataArray)
            {
                // BitConverter uses the machine's byte order, so on a little-endian machine 0x1234
                // becomes {0x34, 0x12}.
                workArray.AddRange(BitConverter.GetBytes(element));
            }
            return workArray.ToArray();
        }

        public static ushort[] ByteArrayToUshortArray(byte[] byteArray)
        {
            // Buffer.BlockCopy also uses the machine's byte order, so this undoes
            // UshortArrayToByteArray: {0x34, 0x12} gives 0x1234 on a little-endian machine.
            if (byteArray.Length % 2 == 0)
            {
                ushort[] reverseArray = new ushort[byteArray.Length / 2];
                Buffer.BlockCopy(byteArray, 0, reverseArray, 0, byteArray.Length);
                return reverseArray;
            }
            else
            {
                // An odd-length input gets a zero byte added, so on a little-endian machine {0x01,
                // 0x02, 0x03} gives {0x0201, 0x0003}.
                List<byte> workArray = new List<byte>();
                workArray.AddRange(byteArray);
                workArray.Add((byte)0);
                byte[] cover = workArray.ToArray();
                ushort[] reverseArray = new ushort[cover.Length / 2];
                Buffer.BlockCopy(cover, 0, reverseArray, 0, byteArray.Length);
                return reverseArray;
            }
        }

        public static bool ParseToEnum<T>(object val, out T result)
        {
            Type type = typeof(T);
            // Enum.ToObject accepts any integral value, even one naming no member, so result is
            // always set; the return value tells whether it names a defined member.
            result = (T)Enum.ToObject(type, val);
            return Enum.IsDefined(type, result);
        }


    }
}
