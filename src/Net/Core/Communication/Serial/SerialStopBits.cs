/*
 * Holds the named StopBits choices as shared static instances, and lets text chosen from ListText
 * be turned back into its value.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace Net.Core.Communication.Serial
{
    /// <summary>
    /// Pairs a display text with a StopBits value so a UI list can show the text and map it back
    /// through Parse. None, which a SerialPort refuses, is not listed.
    /// </summary>
    public class SerialStopBits
    {
        public System.IO.Ports.StopBits Value { internal set; get; }
        public string Text { internal set; get; }

        public SerialStopBits(string text, System.IO.Ports.StopBits value)
        {
            Value = value;
            Text = text;
        }

        /// <summary>
        /// Yields the same static instances on every enumeration, in the order 1, 1.5, 2.
        /// </summary>
        public static IEnumerable<SerialStopBits> List
        {
            get
            {
                yield return One;
                yield return OnePointFive;
                yield return Two;
            }
        }

        public static IEnumerable<string> ListText
        {
            get
            {
                yield return One.Text;
                yield return OnePointFive.Text;
                yield return Two.Text;
            }
        }

        public static SerialStopBits Parse(string text)
        {
            // Matching is exact and case-sensitive. "None" is not in List, so it ends in the
            // exception, as does " 1".
            foreach (SerialStopBits data in List)
            {
                if (string.Equals(data.Text, text))
                {
                    return data;
                }
            }
            throw new Exception("[Net.Core] Stop Bits Parsing Failed.");
        }

        /// <summary>
        /// Can be used directly, but Parse never returns it.
        /// </summary>
        public static SerialStopBits None = new SerialStopBits("None", StopBits.None);
        public static SerialStopBits One = new SerialStopBits("1", StopBits.One);
        public static SerialStopBits OnePointFive = new SerialStopBits("1.5", StopBits.OnePointFive);
        public static SerialStopBits Two = new SerialStopBits("2", StopBits.Two);
    }
}
