/*
 * Defines a fixed set of named baud rates, each pairing display text with the integer rate, and
 * lets code list them or look one up by text. List and ListText yield the same twelve entries in
 * the same ascending order, so a position in one matches the same rate in the other. Parse walks
 * List to map a chosen text back to its static instance.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;


namespace Net.Core.Communication.Serial
{
    /// <summary>
    /// 序列通訊設定 - 傳輸率（單位:BPS）
    /// </summary>
    public class SerialBaudRate
    {
        public int Value { get; internal set; }
        public string Text { get; internal set; }

        public SerialBaudRate(string text, int value)
        {
            Text = text;
            Value = value;
        }

        #region 定義

        /// <summary>
        /// List and Parse hand out these field objects, so a parsed value is the same reference as
        /// the matching field.
        /// </summary>
        public static SerialBaudRate _2400 = new SerialBaudRate("2400", 2400);
        public static SerialBaudRate _4800 = new SerialBaudRate("4800 ", 4800);
        public static SerialBaudRate _9600 = new SerialBaudRate("9600", 9600);
        public static SerialBaudRate _14400 = new SerialBaudRate("14400 ", 14400);
        public static SerialBaudRate _19200 = new SerialBaudRate("19200 ", 19200);
        public static SerialBaudRate _28800 = new SerialBaudRate("28800", 28800);
        public static SerialBaudRate _38400 = new SerialBaudRate("38400 ", 38400);
        public static SerialBaudRate _57600 = new SerialBaudRate("57600", 57600);
        public static SerialBaudRate _115200 = new SerialBaudRate("115200", 115200);
        public static SerialBaudRate _128000 = new SerialBaudRate("128000 ", 128000);
        public static SerialBaudRate _230400 = new SerialBaudRate("230400", 230400);
        public static SerialBaudRate _921600 = new SerialBaudRate("921600", 921600);

        #endregion

        #region 函數

        /// <summary>
        /// The iterator runs afresh on each enumeration and reads the fields at that moment; rates
        /// come in ascending order.
        /// </summary>
        public static IEnumerable<SerialBaudRate> List
        {
            get
            {
                yield return _2400;
                yield return _4800;
                yield return _9600;
                yield return _14400;
                yield return _19200;
                yield return _28800;
                yield return _38400;
                yield return _57600;
                yield return _115200;
                yield return _128000;
                yield return _230400;
                yield return _921600;
              
            }
        }

        /// <summary>
        /// Same order as List, so the text at index i names the rate at index i of List.
        /// </summary>
        public static IEnumerable<string> ListText
        {
            get
            {
                yield return _2400.Text;
                yield return _4800.Text;
                yield return _9600.Text;
                yield return _14400.Text;
                yield return _19200.Text;
                yield return _28800.Text;
                yield return _38400.Text;
                yield return _57600.Text;
                yield return _115200.Text;
                yield return _128000.Text;
                yield return _230400.Text;
                yield return _921600.Text;
            }
        }

        /// <summary>
        /// Matching uses string.Equals, which is ordinal and case-sensitive with no trimming, so
        /// the text should be one of the values from ListText. For example, Parse("9600") returns
        /// _9600 with Value 9600, while Parse("9601") or null finds no match and throws a plain
        /// Exception.
        /// </summary>
        public static SerialBaudRate Parse(string text)
        {
            foreach (var value in List)
                if (string.Equals(value.Text, text))
                    return value;

            throw new Exception("[Net.Core] Baud Rate Parsing Failed.");
        }

        #endregion
    }
}
