/*
 * Base for console-driven scripts: it holds the name, command text and enabled flag returned as
 * row values, turns received bytes into text, and relays messages, progress and outgoing bytes
 * through events that do nothing when no one subscribes.
 */
using System;
using System.Linq;
using System.Text;

namespace MELSAVEL.CSU3.FCT.Controller.Script
{
    public class ScriptBase
    {
        public bool AllowExecute { get; set; }
        public string Content { get; protected set; }
        public string Name { get; protected set; }
        public string TargetDir { get; set; }

        public object[] ToRowValues()
        {
            return (new object[] { this.Name, this.Content, this.AllowExecute });
        }

        /// <summary>
        /// Every '\r' is dropped and each '\n' becomes Environment.NewLine, so "OK\r\n" becomes
        /// "OK" plus one newline. Other bytes are decoded one at a time as ASCII, which maps bytes
        /// above 0x7F to '?'.
        /// </summary>
        protected string ConvertByteToAsciiString(byte[] dataArray, int length)
        {
            StringBuilder text = new StringBuilder();

            for (int i = 0; i < length; i ++)
            {
                if (dataArray[i] == '\n' || dataArray[i] == '\r')
                {
                    if (dataArray[i] == '\n')
                        text.Append(Environment.NewLine);
                }
                else
                    text.Append(Encoding.ASCII.GetString(new byte[] { dataArray[i] }));
            }

            return text.ToString();
        }

        public event PostMessageEventHandler PostMessage;
        public event ProgressChangedEventHandler ProgressChanged;
        public event TransmitDataEventHandler TransmitData;

        protected void PostMessageCallback(IScript script, string message, bool hasNewLine)
        {
            this.PostMessage?.Invoke(script, message, hasNewLine);
        }

        protected void ChangeProgressCallback(IScript script, int percentage)
        {
            this.ProgressChanged?.Invoke(script, percentage);
        }

        protected void TransmitDataCallback(IScript script, byte[] dataArray)
        {
            this.TransmitData?.Invoke(script, dataArray);
        }
    }
}
