/*
 * Sends AT command text through an AsynCommTerminal it owns and turns the received bytes into
 * whole text responses. Status changes and error messages from the terminal are passed on
 * unchanged through this class's own events. Received bytes are appended to one StringBuilder, and
 * TerminalResponsed fires with all the collected text once that text ends in a line break. The
 * collector is then emptied.
 */
using System;
using System.Linq;
using System.Text;

namespace Net.Core.Communication.Serial.Async.Terminal
{
    public class AtCommandHandler
    {
        public event CommStatusChangedEventHandler CommStatusChanged;
        public event TerminalResponsedEventHandler TerminalResponsed;
        public event ExceptionThrownEventHandler ExceptionThrown;

        private AsynCommTerminal asynComProvider;
        /// <summary>
        /// Carries partial text from one DataReceived call to the next until a response ends in a
        /// line break.
        /// </summary>
        private StringBuilder messageCollector;

        public bool IsCommReady
        {
            get
            {
                return asynComProvider.IsOpen;
            }
        }

        public AtCommandHandler()
        {
            asynComProvider = new AsynCommTerminal();
            asynComProvider.StatusChanged += new CommStatusChangedEventHandler(OnStatusChanged);
            asynComProvider.DataReceived += new DataReceivedEventHandler(OnDataReceived);
            asynComProvider.ExceptionThrown += new ExceptionThrownEventHandler(OnExceptionThrown);
            messageCollector = new StringBuilder();
        }

        public void OpenTerminal(string commName, int baudRate)
        {
            // The terminal takes the baud rate first, so the arguments are swapped here.
            asynComProvider.Open(baudRate, commName);
        }

        public void CloseTerminal()
        {
            asynComProvider.Close();
        }

        public void AT(string atCmd)
        {
            // The text is sent as given; no line ending is added.
            asynComProvider.Send(atCmd);
        }

        private void OnStatusChanged(bool isOpen)
        {
            if (CommStatusChanged != null)
            {
                CommStatusChanged(isOpen);
            }
        }

        private void OnDataReceived(byte[] buffer, int length)
        {
            for (int i = 0; i < length; i ++ )
            {
                // Carriage returns are dropped and each line feed becomes Environment.NewLine. For
                // example, "OK\r\n" is collected as "OK" followed by one newline.
                if ((buffer[i] == 0x0A) || (buffer[i] == 0x0D))
                {
                    if (buffer[i] == 0x0A)
                    {
                        messageCollector.Append(Environment.NewLine);
                    }
                }
                else
                {
                    messageCollector.Append(Encoding.ASCII.GetString(new byte[]{buffer[i]}));
                }
            }
            string message = messageCollector.ToString();
            int index = message.LastIndexOf(Environment.NewLine);
            // Holds only when the text ends in a line break; text with none is collected on.
            if (index >= 0 && index + Environment.NewLine.Length == message.Length)
            {
                if (TerminalResponsed != null)
                {
                    TerminalResponsed(messageCollector.ToString());
                }
                // Setting Length and Capacity to 0 empties the builder for the next response.
                messageCollector.Length = 0;
                messageCollector.Capacity = 0;
            }
        }

        private void OnExceptionThrown(string message)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(message);
            }
        }
    }
}
