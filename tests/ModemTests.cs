/*
 * Plays the receiver's side of XModem and YModem uploads against the senders. Attach hooks a
 * handler's TransmitData, StateUpdated and ProgressChanged events into blocking queues, because
 * the handler raises them from its own worker thread. Each test opens a temp file, starts Upload,
 * waits for IsUploading and then pushes control bytes with PushReceivedData, taking each sent
 * packet and state from the queues. Payload checks a block's header, number, complement and CRC
 * and hands back its data, so the tests compare the received bytes with the file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MELSAVEL.CSU3.FCT.Controller.XModem;
using MELSAVEL.CSU3.FCT.Controller.XModem.Mode;
using MELSAVEL.CSU3.FCT.Controller.YModem;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The XModem and YModem senders against a receiver played by the test.
    /// </summary>
    public class ModemTests
    {
        /// <summary>
        /// Protocol control bytes: SOH heads a 128-byte block, STX a 1024-byte block, EOT ends the
        /// file, ACK and NAK accept or reject, CAN cancels and 'C' asks for CRC blocks.
        /// </summary>
        private const byte SOH = 0x01, STX = 0x02, EOT = 0x04, ACK = 0x06, NAK = 0x15, CAN = 0x18, C = 0x43;

        /// <summary>
        /// Random is seeded with the length, so files of one length hold the same bytes; each call
        /// makes its own folder.
        /// </summary>
        internal static string TempFile(string name, int length)
        {
            string folder = Path.Combine(Path.GetTempPath(), "fct-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            byte[] data = new byte[length];
            new Random(length).NextBytes(data);
            File.WriteAllBytes(Path.Combine(folder, name), data);
            return Path.Combine(folder, name);
        }

        /// <summary>Checks one block: header, number and its complement, payload and CRC.</summary>
        private static byte[] Payload(byte[] packet, byte header, byte number)
        {
            // SOH means a 128-byte payload, any other header 1024; with header, number, complement
            // and two CRC bytes a packet is payload plus 5.
            int length = header == SOH ? 128 : 1024;
            Assert.Equal(length + 5, packet.Length);
            // The third byte is the block number's complement, 0xFF minus the number; block 1
            // carries 0xFE.
            Assert.Equal(new[] { header, number, (byte)(0xFF - number) }, packet.Take(3));
            ushort crc = AM335xBoard.Board.Crc16(packet, 3, length);
            // The CRC covers only the payload and is sent high byte first.
            Assert.Equal(new[] { (byte)(crc >> 8), (byte)crc }, packet.Skip(3 + length));
            return packet.Skip(3).Take(length).ToArray();
        }

        /// <summary>
        /// Queues what the handler raises on its worker thread, so the test thread can wait for
        /// each item in turn.
        /// </summary>
        private class Receiver
        {
            public readonly BlockingCollection<byte[]> Packets = new BlockingCollection<byte[]>();
            public readonly BlockingCollection<XModemUploadState> States = new BlockingCollection<XModemUploadState>();
            public readonly List<int> Progress = new List<int>();

            /// <summary>
            /// Waits 5 seconds at most and fails with a message instead of hanging the run.
            /// </summary>
            public byte[] Next()
            {
                byte[] packet;
                Assert.True(Packets.TryTake(out packet, 5000), "no packet sent");
                return packet;
            }

            public XModemUploadState State()
            {
                XModemUploadState state;
                Assert.True(States.TryTake(out state, 5000), "no state reported");
                return state;
            }
        }

        private static Receiver Attach(XModemProtocolHandler handler)
        {
            Receiver receiver = new Receiver();
            // ToArray keeps a copy of each packet, so a later change to the buffer cannot alter
            // one already queued.
            handler.TransmitData += data => receiver.Packets.Add(data.ToArray());
            handler.StateUpdated += receiver.States.Add;
            handler.ProgressChanged += receiver.Progress.Add;
            return receiver;
        }

        /// <summary>
        /// The same wiring for the YModem handler's own events.
        /// </summary>
        private static Receiver Attach(YModemProtocolHandler handler)
        {
            Receiver receiver = new Receiver();
            handler.TransmitData += data => receiver.Packets.Add(data.ToArray());
            handler.StateUpdated += receiver.States.Add;
            handler.ProgressChanged += receiver.Progress.Add;
            return receiver;
        }

        [Fact]
        public void XModemSendsAFileInCrcBlocks()
        {
            string file = TempFile("u-boot-spl.bin", 300);
            byte[] data = File.ReadAllBytes(file);
            XModemProtocolHandler handler = new XModemProtocolHandler(XModemMode.CRC);
            Receiver receiver = Attach(handler);
            Assert.True(handler.OpenFile(file));
            // A missing file is refused.
            Assert.False(handler.OpenFile(file + ".missing"));
            Assert.True(handler.Upload());
            // The handler takes a request once its worker waits for one.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => handler.IsUploading, 15000));
            System.Threading.Thread.Sleep(100);

            // The receiver's 'C' asks for CRC blocks and starts the upload, reported as Uploading.
            handler.PushReceivedData(new[] { C });
            Assert.Equal(XModemUploadState.Uploading, receiver.State());
            List<byte> received = new List<byte>();
            // 300 bytes need three 128-byte blocks, numbered from 1.
            for (byte block = 1; block <= 3; block++)
            {
                received.AddRange(Payload(receiver.Next(), SOH, block));
                handler.PushReceivedData(new[] { ACK });
            }
            Assert.Equal(data, received.Take(300));
            // The last block holds 44 file bytes; its other 84 are padded with 0x1A.
            Assert.All(received.Skip(300), b => Assert.Equal(0x1A, b));
            Assert.Equal(new byte[] { EOT }, receiver.Next());
            // A receiver that NAKs the EOT gets the EOT again.
            handler.PushReceivedData(new[] { NAK });
            Assert.Equal(new byte[] { EOT }, receiver.Next());
            handler.PushReceivedData(new[] { ACK });
            Assert.Equal(XModemUploadState.EOT, receiver.State());
            // Two reports for three blocks; 42 and 85 are 128 and 256 bytes as whole percents of
            // 300, rounded down.
            Assert.Equal(new[] { 42, 85 }, receiver.Progress);
        }

        [Fact]
        public void XModemResendsOnNakAndEndsOnCancel()
        {
            XModemProtocolHandler handler = new XModemProtocolHandler(XModemMode.CRC);
            Receiver receiver = Attach(handler);
            handler.OpenFile(TempFile("u-boot-spl.bin", 1000));
            handler.Upload();
            // The handler takes a request once its worker waits for one.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => handler.IsUploading, 15000));
            System.Threading.Thread.Sleep(100);
            handler.PushReceivedData(new[] { C });
            byte[] first = receiver.Next();
            // 0x15 is NAK: the same first block must come again, byte for byte.
            handler.PushReceivedData(new byte[] { 0x15 });
            Assert.Equal(first, receiver.Next());
            handler.PushReceivedData(new[] { CAN });
            // CAN ends the upload; Cancel follows the earlier Uploading report.
            Assert.Equal(XModemUploadState.Uploading, receiver.State());
            Assert.Equal(XModemUploadState.Cancel, receiver.State());
        }

        [Fact]
        public void YModemSendsNameSizeBlocksAndTheClosingBlockResendingANakedBlock()
        {
            string file = TempFile("u-boot.img", 2500);
            byte[] data = File.ReadAllBytes(file);
            YModemProtocolHandler handler = new YModemProtocolHandler();
            Receiver receiver = Attach(handler);
            Assert.True(handler.OpenFile(file));
            Assert.True(handler.Upload());
            // The handler takes a request once its worker waits for one.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => handler.IsUploading, 15000));
            System.Threading.Thread.Sleep(100);

            Assert.True(handler.PushReceivedData(new[] { C }));
            Assert.Equal(XModemUploadState.Uploading, receiver.State());
            // Block 0 comes first, a 128-byte SOH block carrying the file's name and size.
            byte[] pathName = Payload(receiver.Next(), SOH, 0);
            // The name, a zero, the size as decimal text and a zero: 11 plus 5 gives the 16 bytes
            // checked.
            Assert.Equal("u-boot.img\02500\0", Encoding.ASCII.GetString(pathName, 0, 16));
            Assert.All(pathName.Skip(16), b => Assert.Equal(0, b));
            handler.PushReceivedData(new[] { ACK });

            List<byte> received = new List<byte>();
            for (byte block = 1; block <= 3; block++)
            {
                byte[] packet = receiver.Next();
                // The receiver's 'C' after block 0 comes while block 1 waits for its ACK, and
                // changes nothing.
                if (block == 1)
                    Assert.False(handler.PushReceivedData(new[] { C }));
                if (block == 2)
                {
                    // A NAK brings the same block again, and its ACK moves the upload on.
                    handler.PushReceivedData(new[] { NAK });
                    // The resent packet must equal the one the NAK answered; the loop then checks
                    // it and ACKs it.
                    Assert.Equal(packet, receiver.Next());
                }
                received.AddRange(Payload(packet, STX, block));
                handler.PushReceivedData(new[] { ACK });
            }
            // 2500 bytes fill three 1024-byte blocks, 3072 in all, so 572 padding bytes follow the
            // file.
            Assert.Equal(data, received.Take(2500));
            Assert.All(received.Skip(2500), b => Assert.Equal(0x1A, b));
            Assert.Equal(new byte[] { EOT }, receiver.Next());
            handler.PushReceivedData(new[] { ACK });
            // After the EOT is ACKed, an all-zero block 0 closes the session.
            Assert.All(Payload(receiver.Next(), SOH, 0), b => Assert.Equal(0, b));
            handler.PushReceivedData(new[] { ACK });
            Assert.Equal(XModemUploadState.Finish, receiver.State());
            // The test expects exactly these three progress values.
            Assert.Equal(new[] { 0, 41, 81 }, receiver.Progress);
        }

        [Fact]
        public void ModemsReportASendThatThrowsAsCancel()
        {
            XModemProtocolHandler xModem = new XModemProtocolHandler(XModemMode.CRC);
            YModemProtocolHandler yModem = new YModemProtocolHandler();
            Receiver xReceiver = Attach(xModem), yReceiver = Attach(yModem);
            // A TransmitData handler that throws, as one writing to a closed port does.
            xModem.TransmitData += data => { throw new IOException("The port is closed."); };
            yModem.TransmitData += data => { throw new IOException("The port is closed."); };
            xModem.OpenFile(TempFile("u-boot-spl.bin", 300));
            yModem.OpenFile(TempFile("u-boot.img", 300));
            xModem.Upload();
            yModem.Upload();
            // Both workers must be waiting before either receiver sends its 'C'.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => xModem.IsUploading && yModem.IsUploading, 15000));
            System.Threading.Thread.Sleep(100);

            xModem.PushReceivedData(new[] { C });
            yModem.PushReceivedData(new[] { C });
            foreach (Receiver receiver in new[] { xReceiver, yReceiver })
            {
                Assert.Equal(XModemUploadState.Uploading, receiver.State());
                Assert.Equal(XModemUploadState.Cancel, receiver.State());
            }
            // After the cancel neither handler is uploading.
            Assert.False(xModem.IsUploading || yModem.IsUploading);
        }

        [Fact]
        public void YModemEndsOnCancel()
        {
            YModemProtocolHandler handler = new YModemProtocolHandler();
            Receiver receiver = Attach(handler);
            handler.OpenFile(TempFile("u-boot.img", 100));
            handler.Upload();
            // The handler takes a request once its worker waits for one.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => handler.IsUploading, 15000));
            System.Threading.Thread.Sleep(100);
            // An ACK before any 'C' is refused and starts nothing.
            Assert.False(handler.PushReceivedData(new[] { ACK }));
            handler.PushReceivedData(new[] { C });
            receiver.Next();
            // CAN after block 0 ends the YModem upload, reported after Uploading.
            handler.PushReceivedData(new[] { CAN });
            Assert.Equal(XModemUploadState.Uploading, receiver.State());
            Assert.Equal(XModemUploadState.Cancel, receiver.State());
        }
    }

    /// <summary>Apart from ModemTests, so that its wait runs beside the others.</summary>
    public class ModemTimeoutTests
    {
        /// <summary>
        /// No 'C' is ever pushed; the first state reported, within 35 seconds, must be the request
        /// timeout.
        /// </summary>
        [Fact]
        public void XModemGivesUpWithoutARequest()
        {
            XModemProtocolHandler handler = new XModemProtocolHandler(XModemMode.CRC);
            BlockingCollection<XModemUploadState> states = new BlockingCollection<XModemUploadState>();
            handler.StateUpdated += states.Add;
            handler.OpenFile(ModemTests.TempFile("u-boot-spl.bin", 10));
            handler.Upload();
            XModemUploadState state;
            Assert.True(states.TryTake(out state, 35000));
            Assert.Equal(XModemUploadState.WaitForRequestTimeout, state);
        }
    }
}
