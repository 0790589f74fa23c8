/*
 * Converts between DateTime and a seven-byte time layout. Bytes 0 and 1 hold the milliseconds
 * within the minute in low-then-high order. Bytes 2 to 6 hold the minute, hour, day, month and
 * year minus 2000, each masked to its bit width. Create builds the bytes. Parse masks them back,
 * formats month-first text and parses it with the invariant culture, returning an instance only
 * for a valid date.
 */
using System;
using System.Globalization;

namespace Net.Core.Time
{
    public class CP56Time2a
    {
        #region Public Fields

        /// <summary>
        /// Text held by an instance made without parsing.
        /// </summary>
        public static readonly string DEFAULT = "00/00/0000 00:00:00.000";

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Parse rejects any length other than this.
        /// </summary>
        private const int LENGTH = 7;
        private const int MILLISECOND_LOW_BYTE_INDEX = 0;
        private const int MILLISECOND_HIGH_BYTE_INDEX = 1;
        private const int MINUTE_INDEX = 2;
        private const int HOUR_INDEX = 3;
        private const int DAY_INDEX = 4;
        private const int MONTH_INDEX = 5;
        private const int YEAR_INDEX = 6;

        #endregion Private Fields

        #region Public Constructors

        public CP56Time2a()
        {
            this.DateTimeText = DEFAULT;
        }

        #endregion Public Constructors

        #region Public Properties

        public DateTime DateTime { get; private set; }
        public string DateTimeText { get; private set; }

        #endregion Public Properties

        #region Public Methods

        public static byte[] Create(DateTime dateTime)
        {
            byte[] outByteArray = new byte[LENGTH];
            // Seconds and milliseconds share one count: 12.345 s gives 12345, which is 0x3039.
            int milliSeconds = dateTime.Second * 1000 + dateTime.Millisecond;
            outByteArray[MILLISECOND_LOW_BYTE_INDEX] = (byte)(milliSeconds & 0xFF);
            // 12345 gives 0x39 in the low byte and 0x30 in the high byte.
            outByteArray[MILLISECOND_HIGH_BYTE_INDEX] = (byte)(milliSeconds >> 8);
            outByteArray[MINUTE_INDEX] = (byte)(dateTime.Minute & 0x3F);
            outByteArray[HOUR_INDEX] = (byte)(dateTime.Hour & 0x7F);
            outByteArray[DAY_INDEX] = (byte)(dateTime.Day & 0x1F);
            outByteArray[MONTH_INDEX] = (byte)(dateTime.Month & 0x0F);
            // Subtraction binds tighter than &, so 2024 gives 24; years outside 2000 to 2127 wrap
            // within seven bits.
            outByteArray[YEAR_INDEX] = (byte)(dateTime.Year - 2000 & 0x7F);
            return outByteArray;
        }

        public static bool Parse(byte[] dataArray, int index, int length, out CP56Time2a outCp56Time2a)
        {
            outCp56Time2a = null;
            if (length != LENGTH)
                return false;

            byte[] temp = new byte[length];
            // A source with fewer than index plus 7 bytes makes Array.Copy throw.
            Array.Copy(dataArray, index, temp, 0, length);

            // Reverses Create: 0x30 << 8 plus 0x39 is 12345, giving second 12 and millisecond 345.
            int milliSeconds = temp[MILLISECOND_HIGH_BYTE_INDEX] << 8;
            milliSeconds += temp[MILLISECOND_LOW_BYTE_INDEX] & 0xFF;
            int millisecond = milliSeconds % 1000;
            int second = milliSeconds / 1000;
            int minute = temp[MINUTE_INDEX] & 0x3F;
            int hour = temp[HOUR_INDEX] & 0x7F;
            int day = temp[DAY_INDEX] & 0x1F;
            int month = temp[MONTH_INDEX] & 0x0F;
            int year = (temp[YEAR_INDEX] & 0x7F) + 2000;

            // For example, this gives "03/05/2024 10:20:12.345" for 5 March 2024.
            string text = string.Format("{0:00}/{1:00}/{2:0000} {3:00}:{4:00}:{5:00}.{6:000}",
                month,
                day,
                year,
                hour,
                minute,
                second,
                millisecond);

            DateTime parseDateTime;
            // The text is month first whatever the machine's culture, so it is read as such.
            bool result = DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out parseDateTime);
            // A zero day or month, or a seconds value of 60 or more, fails to parse and leaves the
            // output null.
            if (result)
            {
                outCp56Time2a = new CP56Time2a();
                outCp56Time2a.DateTimeText = text;
                outCp56Time2a.DateTime = parseDateTime;
            }
            return result;
        }

        #endregion Public Methods
    }
}
