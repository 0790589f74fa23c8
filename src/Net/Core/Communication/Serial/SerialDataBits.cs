/*
 * Offers the four data-bit sizes, 5 through 8, as named instances pairing text with the integer
 * count. List and ListText give them in the same ascending order, and Parse maps a text back to
 * its instance.
 */
using System;
using System.Collections.Generic;

namespace Net.Core.Communication.Serial
{
    public class SerialDataBits
    {
        public int Value { get; internal set; }
        public string Text { get; internal set; }

        public SerialDataBits(string text, int value)
        {
            Text = text;
            Value = value;
        }

        #region 定義
        public static SerialDataBits Five = new SerialDataBits("5", 5);
        public static SerialDataBits Six = new SerialDataBits("6", 6);
        public static SerialDataBits Seven = new SerialDataBits("7", 7);
        public static SerialDataBits Eight = new SerialDataBits("8", 8);

        #endregion

        #region 函數

        /// <summary>
        /// Each enumeration reruns the iterator and returns the four static instances, so a parsed
        /// value is reference-equal to its field.
        /// </summary>
        public static IEnumerable<SerialDataBits> List
        {
            get
            {
                yield return Five;
                yield return Six;
                yield return Seven;
                yield return Eight;
            }
        }

        public static IEnumerable<string> ListText
        {
            get
            {
                yield return Five.Text;
                yield return Six.Text;
                yield return Seven.Text;
                yield return Eight.Text;
            }
        }

        /// <summary>
        /// Exact ordinal comparison: "8" returns Eight with Value 8, while "8 " or null finds no
        /// match and throws a plain Exception.
        /// </summary>
        public static SerialDataBits Parse(string text)
        {
            foreach (var value in List)
                if (string.Equals(value.Text, text))
                    return value;

            throw new Exception("[Net.Core] Data Bits Parsing Failed.");
        }

        #endregion
    }
}
