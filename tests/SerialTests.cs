/*
 * Tests the serial classes against a socat pty pair: the code under test opens the near end, and
 * the test or a thread it starts plays the device on the far end. SyncCommProvider is checked for
 * request and reply lengths and for its transmit silence, HalfSyncCommHandler for delivering data
 * through a BackgroundWorker, AtCommandHandler for sending text and joining lines, and both Modbus
 * masters against ModbusSlave. Hooks the code under test gives no public way to reach are reached
 * by reflection. Each test disposes its pty pair, which ends socat and deletes its links.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Net.Core.Communication.Modbus;
using Net.Core.Communication.Modbus.ASCII;
using Net.Core.Communication.Modbus.RTU;
using Net.Core.Communication.Serial.Async;
using Net.Core.Communication.Serial.Async.Terminal;
using Net.Core.Communication.Serial.Sync;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// Serial jobs over a pty pair, the far end played by the test.
    /// </summary>
    public class SerialTests
    {
        [Fact]
        public void SyncCommProviderExchangesAndFallsSilent()
        {
            using (PtyPair pty = new PtyPair())
            {
                // The constructor's 300 is the provider's wait for a reply, in milliseconds.
                SyncCommProvider provider = new SyncCommProvider(300);
                List<SyncCommStatus> status = new List<SyncCommStatus>();
                provider.StatusChanged += status.Add;
                provider.Open(pty.Near, 115200);
                // Open reports Opened once, at once.
                Assert.Equal(SyncCommStatus.Opened, Assert.Single(status));

                byte[] received;
                // The far end answers on a thread of its own, which a busy thread pool cannot make
                // later than the provider's 300 ms wait.
                Func<Action, Task> farEnd = answer => Task.Factory.StartNew(answer, TaskCreationOptions.LongRunning);
                // The far end first reads the two request bytes, so its reply comes only after the
                // request went out.
                Task reply = farEnd(() => { pty.ReadFar(2); pty.Far.Write(new byte[] { 9, 8, 7, 6 }, 0, 4); });
                // Sends two bytes and expects four back; all four arrive, so the call succeeds.
                Assert.True(provider.SendExpectedLengthReceive(new byte[] { 1, 2 }, 2, 4, out received));
                reply.Wait();
                Assert.Equal(new byte[] { 9, 8, 7, 6 }, received);

                reply = farEnd(() => { pty.ReadFar(2); pty.Far.Write(new byte[] { 9, 8 }, 0, 2); });
                // Only two of the four expected bytes come, so the call fails.
                Assert.False(provider.SendExpectedLengthReceive(new byte[] { 1, 2 }, 2, 4, out received));
                reply.Wait();
                reply = farEnd(() => { pty.ReadFar(2); pty.Far.Write(new byte[] { 9, 8 }, 0, 2); });
                // With the last argument true, the two bytes that came count as success.
                Assert.True(provider.SendExpectedLengthReceive(new byte[] { 1, 2 }, 2, 4, out received, true));
                reply.Wait();
                Assert.Equal(new byte[] { 9, 8 }, received);

                provider.TxSilenceEnable = true;
                provider.SetSyncTime(5);
                // Nothing answers these sends, so all fifty fail.
                for (int i = 0; i < 50; i++)
                    Assert.False(provider.SendExpectedLengthReceive(new byte[] { 3 }, 1, 4, out received));
                Thread.Sleep(100);
                // Whatever those sends wrote is thrown away, so only bytes from the next send can
                // show up.
                pty.Far.DiscardInBuffer();
                Assert.False(provider.SendExpectedLengthReceive(new byte[] { 4 }, 1, 4, out received));
                Thread.Sleep(100);
                // The send of 4 must not reach the far end: the provider has gone silent.
                Assert.Equal(0, pty.Far.BytesToRead);

                // Close succeeds and reports Closed last.
                Assert.True(provider.Close());
                Assert.Equal(SyncCommStatus.Closed, status.Last());

                // Silence reached through the wait-time sends ends after its period too.
                SyncCommProvider quiet = new SyncCommProvider(5) { TxSilenceEnable = true };
                quiet.Open(pty.Near, 115200);
                // Fifty unanswered SendWaitTimeReceive calls with a 5 ms wait bring the silence
                // on.
                for (int i = 0; i < 50; i++)
                    Assert.False(quiet.SendWaitTimeReceive(new byte[] { 5 }, 1, out received));
                // 1100 ms lets the silence period pass before the next sends.
                Thread.Sleep(1100);
                pty.Far.DiscardInBuffer();
                Assert.False(quiet.SendWaitTimeReceive(new byte[] { 6 }, 1, out received));
                Assert.False(quiet.SendWaitTimeReceive(new byte[] { 7 }, 1, out received));
                // Reading one byte and getting 7 means byte 6 was not written after the discard,
                // while 7 was.
                Assert.Equal(new byte[] { 7 }, pty.ReadFar(1));
                quiet.Close();
            }
        }

        /// <summary>
        /// A queue of posts, as a window's thread has: a BackgroundWorker's completion waits in it
        /// until Run.
        /// </summary>
        private class QueuedContext : SynchronizationContext
        {
            /// <summary>
            /// Posted callbacks wait here until Run; Send is not overridden and so runs at once.
            /// </summary>
            private readonly BlockingCollection<Action> posts = new BlockingCollection<Action>();

            public override void Post(SendOrPostCallback d, object state) { posts.Add(() => d(state)); }

            /// <summary>
            /// Runs posts until none arrives for 500 ms, including those posted by earlier posts.
            /// </summary>
            public void Run()
            {
                Action post;
                while (posts.TryTake(out post, 500)) post();
            }
        }

        [Fact]
        public void HalfSyncCommHandlerDeliversWhatTheFarEndWrites()
        {
            // Installed on this thread before the handler is made, so the BackgroundWorker's
            // completion posts land in the queue.
            QueuedContext context = new QueuedContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            using (PtyPair pty = new PtyPair())
            try
            {
                HalfSyncCommHandler handler = new HalfSyncCommHandler();
                BlockingCollection<SyncCommStatus> status = new BlockingCollection<SyncCommStatus>();
                BlockingCollection<string> data = new BlockingCollection<string>();
                handler.StatusChanged += status.Add;
                handler.DataReceived += (buffer, length) => data.Add(Encoding.ASCII.GetString(buffer, 0, length));
                SyncCommStatus state;
                string text;

                // Open reports Opened and starts the reader.
                handler.Open(pty.Near, 115200);
                Assert.True(status.TryTake(out state, 3000)); Assert.Equal(SyncCommStatus.Opened, state);
                // The text may come in several chunks, so they are joined until four characters
                // have come.
                pty.Far.Write("ping");
                StringBuilder all = new StringBuilder();
                while (all.Length < 4 && data.TryTake(out text, 3000)) all.Append(text);
                Assert.Equal("ping", all.ToString());

                // Opening it again, as with other settings, closes and opens the port before the
                // cancelled reader's completion has run; the new session still gets a reader.
                handler.Open(pty.Near, 115200);
                // Runs the cancelled reader's completion only now, after the second Open has
                // already started a new one.
                context.Run();
                Assert.True(status.TryTake(out state, 3000)); Assert.Equal(SyncCommStatus.Closed, state);
                Assert.True(status.TryTake(out state, 3000)); Assert.Equal(SyncCommStatus.Opened, state);
                pty.Far.Write("pong");
                all.Clear();
                while (all.Length < 4 && data.TryTake(out text, 3000)) all.Append(text);
                Assert.Equal("pong", all.ToString());

                handler.Close();
                // Running the queue lets the completion after Close report Closed.
                context.Run();
                Assert.True(status.TryTake(out state, 3000)); Assert.Equal(SyncCommStatus.Closed, state);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        [Fact]
        public void AtCommandHandlerSendsAndRaisesEachWholeLine()
        {
            using (PtyPair pty = new PtyPair())
            {
                // The handler keeps its terminal in a private field, taken below by reflection.
                AtCommandHandler handler = new AtCommandHandler();
                List<string> responses = new List<string>();
                handler.TerminalResponsed += responses.Add;
                // Opening succeeds only if IsCommReady turns true.
                handler.OpenTerminal(pty.Near, 115200);
                Assert.True(handler.IsCommReady);

                // The command goes out exactly as given, carriage return included.
                handler.AT("AT\r");
                Assert.Equal("AT\r", Encoding.ASCII.GetString(pty.ReadFar(3)));

                // Mono never raises SerialPort.DataReceived: the test does the host's part.
                AsynCommTerminal terminal = (AsynCommTerminal)typeof(AtCommandHandler)
                    .GetField("asynComProvider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(handler);
                // A chunk that leaves no text and no line break is no response.
                pty.Far.Write("\r");
                // The pause lets the byte cross the pty before the handler reads it.
                Thread.Sleep(100);
                // Null sender and arguments: the call takes what is waiting on the port itself.
                terminal.OnDataReceived(null, null);
                pty.Far.Write("O");
                Thread.Sleep(100);
                terminal.OnDataReceived(null, null);
                // Neither "\r" alone nor "O" without a line end makes a response.
                Assert.Empty(responses);
                // A longer receive buffer asked for while the port is open loses no data.
                terminal.RxBufferLength = 4096;
                // The rest of the line arrives after the buffer was resized.
                pty.Far.Write("K\r\n");
                Thread.Sleep(100);
                terminal.OnDataReceived(null, null);
                // Chunks from separate calls are joined, and the line is raised once with
                // Environment.NewLine at its end.
                Assert.Equal(new[] { "OK" + Environment.NewLine }, responses);

                // Bytes go out as given, those above 0x7F too.
                terminal.Send(new byte[] { 0xA5, 0x0D }, 2);
                // Written as ASCII text, 0xA5 would go out as '?' (0x3F); this comparison catches
                // that.
                Assert.Equal(new byte[] { 0xA5, 0x0D }, pty.ReadFar(2));

                // Closing the terminal makes IsCommReady false.
                handler.CloseTerminal();
                Assert.False(handler.IsCommReady);
            }
        }

        /// <summary>
        /// Two holding registers from 0x10; Parse keeps what the master read and ToArray gives what
        /// it writes.
        /// </summary>
        private class Registers : IReadWriteRegister
        {
            public ushort ADDRESS { get { return 0x10; } }
            public ushort QUANTITY { get { return 2; } }
            public ushort[] Values = new ushort[2];
            public bool EqualTo(object cmd) { return false; }
            public ushort[] ToArray() { return Values; }
            public bool Parse(ushort[] dataArray) { Values = dataArray; return true; }
            public void Copy(object param) { }
        }

        /// <summary>
        /// Ten coils from address 3, kept the same way as the registers.
        /// </summary>
        private class Coils : IReadWriteCoil
        {
            public ushort ADDRESS { get { return 3; } }
            public ushort QUANTITY { get { return 10; } }
            public bool[] Values = new bool[10];
            public bool EqualTo(object cmd) { return false; }
            public bool[] ToArray() { return Values; }
            public bool Parse(bool[] dataArray) { Values = dataArray; return true; }
            public void Copy(object param) { }
        }

        [Fact]
        public void ModbusRtuMasterReadsAndWritesASlave()
        {
            ModbusReadsAndWrites(new ModbusRTUMaster(), false);
        }

        [Fact]
        public void ModbusAsciiMasterReadsAndWritesASlave()
        {
            ModbusReadsAndWrites(new ModbusASCIIMaster(), true);
        }

        /// <summary>
        /// The same exchange runs for RTU and ASCII; ascii tells the slave which framing to read
        /// and write.
        /// </summary>
        private static void ModbusReadsAndWrites(ModbusSerialBase master, bool ascii)
        {
            using (PtyPair pty = new PtyPair())
            {
                // The slave starts serving on the far end before the master opens.
                ModbusSlave slave = new ModbusSlave(pty, ascii);
                Assert.True(master.Open(pty.Near, 115200, 8, Parity.None, StopBits.One, 0, 1000));

                Registers registers = new Registers { Values = new ushort[] { 0x1234, 0xABCD } };
                Assert.True(master.Write(7, registers));
                // The write must land at registers 0x10 and 0x11 of the slave.
                Assert.Equal(new ushort[] { 0x1234, 0xABCD }, slave.Registers.Skip(0x10).Take(2));
                // Changing one slave register shows that the next read really goes to the slave.
                slave.Registers[0x11] = 42;
                Registers read = new Registers();
                Assert.True(master.Read(7, read));
                Assert.Equal(new ushort[] { 0x1234, 42 }, read.Values);

                Coils coils = new Coils { Values = new[] { true, false, true, true, false, false, false, false, false, true } };
                Assert.True(master.Write(7, coils));
                Assert.Equal(coils.Values, slave.Coils.Skip(3).Take(10));
                // Coil 4 is the second of the ten from address 3, so the read sees true in second
                // place.
                slave.Coils[4] = true;
                Coils readCoils = new Coils();
                Assert.True(master.Read(7, readCoils));
                Assert.Equal(new[] { true, true, true, true, false, false, false, false, false, true }, readCoils.Values);

                // Another slave address gets no reply.
                Assert.False(master.Read(8, new Registers()));
                // A function the slave does not serve gets an exception reply.
                slave.Refuse = true;
                // The slave answers with function | 0x80 and code 1, and the read must fail on it;
                // after address 8 got no reply the master failed there as well.
                Assert.False(master.Read(7, new Registers()));
                // The slave thread stops before the master closes, so it no longer reads the far
                // end.
                slave.Stop();
                Assert.True(master.Close());
            }
        }

        /// <summary>
        /// A Modbus slave with address 7 on the far end, serving functions 1, 3, 15 and 16.
        /// </summary>
        private class ModbusSlave
        {
            /// <summary>
            /// 64 registers and 64 coils; start plus count must stay below that.
            /// </summary>
            public readonly ushort[] Registers = new ushort[64];
            public readonly bool[] Coils = new bool[64];
            /// <summary>
            /// Volatile because the test thread sets it while the serving thread reads it.
            /// </summary>
            public volatile bool Refuse;
            private readonly PtyPair pty;
            private readonly bool ascii;
            /// <summary>
            /// Volatile so Stop's change reaches the serving loop.
            /// </summary>
            private volatile bool running = true;
            private readonly Thread thread;

            public ModbusSlave(PtyPair pty, bool ascii)
            {
                this.pty = pty;
                this.ascii = ascii;
                // A 200 ms read timeout lets the loop check running at least that often while
                // nothing comes.
                pty.Far.ReadTimeout = 200;
                thread = new Thread(Serve) { IsBackground = true };
                thread.Start();
            }

            public void Stop() { running = false; thread.Join(); }

            private void Serve()
            {
                while (running)
                {
                    byte[] request;
                    // A timeout just means no request yet; the loop checks running and tries
                    // again.
                    try { request = ascii ? ReadAscii() : ReadRtu(); }
                    catch (TimeoutException) { continue; }
                    // A frame for another address was read whole and gets no reply, so the stream
                    // stays in step.
                    if (request[0] != 7) continue;
                    byte[] reply = Refuse ? new byte[] { 7, (byte)(request[1] | 0x80), 1 } : Answer(request);
                    if (ascii)
                    {
                        // ASCII frame: ':' then each byte and the LRC as two hex digits, ended by
                        // CR LF.
                        string text = ":" + string.Concat(reply.Concat(new[] { Lrc(reply) }).Select(b => b.ToString("X2"))) + "\r\n";
                        pty.Far.Write(text);
                    }
                    else
                    {
                        // RTU frame: the reply followed by its CRC, low byte first.
                        ushort crc = Crc(reply);
                        byte[] frame = reply.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
                        pty.Far.Write(frame, 0, frame.Length);
                    }
                }
            }

            private byte[] Answer(byte[] request)
            {
                // Start address and count are big-endian, in bytes 2-3 and 4-5 of the request.
                int start = request[2] << 8 | request[3], count = request[4] << 8 | request[5];
                List<byte> reply = new List<byte> { request[0], request[1] };
                switch (request[1])
                {
                    case 3:
                        // Function 3: a byte count, then each register high byte first.
                        reply.Add((byte)(count * 2));
                        for (int i = 0; i < count; i++) reply.AddRange(new[] { (byte)(Registers[start + i] >> 8), (byte)Registers[start + i] });
                        break;
                    case 1:
                        // Function 1: coils packed low bit first into (count + 7) / 8 bytes; coils
                        // 3 to 12 read as T,T,T,T,F,F,F,F,F,T give 0x0F and 0x02.
                        byte[] packed = new byte[(count + 7) / 8];
                        for (int i = 0; i < count; i++) if (Coils[start + i]) packed[i / 8] |= (byte)(1 << (i % 8));
                        reply.Add((byte)packed.Length);
                        reply.AddRange(packed);
                        break;
                    case 16:
                        // Function 16: byte 6 holds the byte count, so the values start at byte 7.
                        for (int i = 0; i < count; i++) Registers[start + i] = (ushort)(request[7 + 2 * i] << 8 | request[8 + 2 * i]);
                        // The write reply echoes start and count.
                        reply.AddRange(request.Skip(2).Take(4));
                        break;
                    case 15:
                        // Function 15: coil bits start at byte 7, low bit first within each byte.
                        for (int i = 0; i < count; i++) Coils[start + i] = (request[7 + i / 8] & (1 << (i % 8))) != 0;
                        reply.AddRange(request.Skip(2).Take(4));
                        break;
                }
                // Any other function gets back only the address and function bytes.
                return reply.ToArray();
            }

            private byte[] ReadRtu()
            {
                // Address, function, start and count come first: six bytes.
                List<byte> frame = pty.ReadFar(6).ToList();
                if (frame[1] == 15 || frame[1] == 16)
                {
                    frame.AddRange(pty.ReadFar(1));
                    // The write functions add a byte count and then that many data bytes.
                    frame.AddRange(pty.ReadFar(frame[6]));
                }
                // The CRC follows low byte first; a mismatch fails the assertion.
                byte[] crc = pty.ReadFar(2);
                Assert.Equal(Crc(frame), (ushort)(crc[0] | crc[1] << 8));
                return frame.ToArray();
            }

            private byte[] ReadAscii()
            {
                // ReadTo leaves the CR LF out of the returned line.
                string line = pty.Far.ReadTo("\r\n");
                Assert.StartsWith(":", line);
                // The line is ':' plus 2n hex digits, so Length / 2 gives the n bytes, read from
                // index 1.
                byte[] frame = Enumerable.Range(0, line.Length / 2).Select(i => Convert.ToByte(line.Substring(1 + 2 * i, 2), 16)).ToArray();
                // The last byte is the LRC of the bytes before it.
                Assert.Equal(Lrc(frame.Take(frame.Length - 1)), frame.Last());
                return frame.Take(frame.Length - 1).ToArray();
            }

            /// <summary>
            /// The two's complement of the byte sum; bytes 7 and 3 sum to 10, giving 0xF6.
            /// </summary>
            private static byte Lrc(IEnumerable<byte> bytes) { return (byte)(-bytes.Sum(b => b)); }

            private static ushort Crc(IEnumerable<byte> bytes)
            {
                // Modbus RTU CRC-16: start at 0xFFFF, and for each bit shift right, xoring 0xA001
                // whenever the bit shifted out was 1.
                ushort crc = 0xFFFF;
                foreach (byte b in bytes)
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++) crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
                }
                return crc;
            }
        }
    }
}
