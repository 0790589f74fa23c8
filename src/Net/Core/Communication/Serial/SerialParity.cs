/*
 * Wraps each System.IO.Ports.Parity value in a named instance with display text, so a parity can
 * be listed as text and turned back into the enum value. List and ListText yield None, Even, Odd,
 * Mark and Space in the same order, and Parse finds the entry whose Text equals the given string.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;


namespace Net.Core.Communication.Serial
{
    /// <summary>
    /// 序列通訊設定 - 奇偶檢查位
    /// </summary>
    public class SerialParity
    {
        public Parity Value { get; internal set; }
        public string Text { get; internal set; }

        public SerialParity(string text, Parity value)
        {
            Value = value;
            Text = text;
        }

        #region 定義

        /// <summary>
        /// Each Text is spelled the same as its Parity enum member.
        /// </summary>
        public static SerialParity None = new SerialParity("None", Parity.None);
        public static SerialParity Even = new SerialParity("Even", Parity.Even);
        public static SerialParity Odd = new SerialParity("Odd", Parity.Odd);
        public static SerialParity Mark = new SerialParity("Mark", Parity.Mark);
        public static SerialParity Space = new SerialParity("Space", Parity.Space);

        #endregion

        #region 函數

        public static IEnumerable<SerialParity> List
        {
            get
            {
                yield return None;
                yield return Even;
                yield return Odd;
                yield return Mark;
                yield return Space;
            }
        }

        public static IEnumerable<string> ListText
        {
            get
            {
                yield return None.Text;
                yield return Even.Text;
                yield return Odd.Text;
                yield return Mark.Text;
                yield return Space.Text;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Even" returns Even with Value Parity.Even, but
        /// "even" or null throws a plain Exception.
        /// </summary>
        public static SerialParity Parse(string text)
        {
            foreach (var value in List)
                if (string.Equals(value.Text, text))
                    return value;

            throw new Exception("[Net.Core] Parity Parsing Failed.");
        }

        #endregion
    }
}
