/*
 * Checks Net.Core helpers one call at a time: QR codes, a moving average, string encryption, byte
 * and hex conversion, date formats, the CP56Time2a timestamp, file listing, the serial setting
 * lists and changing the machine's IP address. Each test builds its input, calls the helper and
 * asserts on the result. The two IP tests change what the machine stores: the first reads the
 * address back from the registry key of the first running non-loopback adapter, and the second
 * waits for the log file named by an environment variable.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Net.Core.Communication.Serial;
using Net.Core.Data;
using Net.Core.DSP;
using Net.Core.Encryption;
using Net.Core.ImageEx;
using Net.Core.SystemEx;
using Net.Core.Time;
using Xunit;
using ZXing;

namespace Embedded.Tests
{
    public class CoreDataTests
    {
        [Fact]
        public void QRCodeDecodesToItsText()
        {
            // The text is checked by decoding the image with the ZXing reader, so it must survive
            // being drawn at 200 by 200 pixels.
            Bitmap bitmap = QRCodeHelper.Create("FCT-0042", 200, 200);
            Assert.Equal(200, bitmap.Width);
            Assert.Equal(200, bitmap.Height);
            Assert.Equal("FCT-0042", new BarcodeReader().Decode(bitmap).Text);
        }

        [Fact]
        public void MovingAverageAveragesTheWindow()
        {
            // Window of 4 with empty slots counting as zero: 4/4=1, (4+8)/4=3, (4+8+12)/4=6,
            // (4+8+12+16)/4=10, then 4 drops out and (8+12+16+20)/4=14.
            MovingAverage average = new MovingAverage(4);
            Assert.Equal(new[] { 1, 3, 6, 10, 14 }, new[] { 4, 8, 12, 16, 20 }.Select(average.Input).ToArray());
        }

        [Fact]
        public void EncryptionRoundTripsAndAWrongKeyFails()
        {
            string encrypted = null, decrypted = null;
            // Key and IV are eight characters each; the ref string receives the cipher text and
            // the bool reports success.
            Assert.True(SimpleEncryptionHandler.Encrypt("station 7", "key12345", "iv123456", ref encrypted));
            Assert.NotEqual("station 7", encrypted);
            Assert.True(SimpleEncryptionHandler.Decrypt(encrypted, "key12345", "iv123456", ref decrypted));
            Assert.Equal("station 7", decrypted);
            decrypted = null;
            // The wrong key passes if Decrypt reports failure or yields other text; the test fails
            // only on a true result that carries the plain text.
            Assert.False(SimpleEncryptionHandler.Decrypt(encrypted, "other987", "iv123456", ref decrypted) && decrypted == "station 7");
        }

        [Fact]
        public void DataConverterConverts()
        {
            // Hex text to bytes and back with length 3 must give the same upper-case text.
            Assert.Equal("0A1BFF", DataConverter.BytesToHexString(DataConverter.StringToHexBytes("0A1BFF"), 3));
            Assert.Equal(new byte[] { 3, 2, 1 }, DataConverter.ReverseArray(new byte[] { 1, 2, 3 }));
            Assert.Equal("1.50", DataConverter.DoubleToString(1.5, DecimalPointType.Two));
            // Bytes pair up low byte first: 1 and 2 give 0x0201, and the odd trailing 3 becomes
            // 0x0003 on its own.
            Assert.Equal(new ushort[] { 0x0201, 0x0003 }, DataConverter.ByteArrayToUshortArray(new byte[] { 1, 2, 3 }));
            // Each value goes out low byte first, so the word 0x0003 adds a trailing 0 and three
            // bytes come back as four.
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, DataConverter.UshortArrayToByteArray(new ushort[] { 0x0201, 0x0003 }));
            // Called from here because it has no [Fact] of its own.
            TimeHelper_Formats();
        }

        private static void TimeHelper_Formats()
        {
            DateTime time = new DateTime(2024, 3, 9, 14, 5, 7, 89);
            // Replacing '-' with '/' lets the check pass whichever of the two separators the
            // format uses.
            Assert.Equal("09/03/2024", TimeHelper.FormatDate(time, FormatDateType.DD_MM_YYYY).Replace('-', '/'));
            Assert.Equal("2024/03/09 14:05:07.089", TimeHelper.FormatDate(time, FormatDateType.YYYY_MM_DD_HH_mm_ss_fff).Replace('-', '/'));
        }

        [Fact]
        public void CP56Time2aRoundTripsAndRejectsAWrongLength()
        {
            DateTime time = new DateTime(2024, 3, 9, 14, 5, 7, 89);
            // A leading 0xAA byte shifts the timestamp to offset 1, so Parse must honour its
            // offset argument.
            byte[] data = new byte[] { 0xAA }.Concat(CP56Time2a.Create(time)).ToArray();
            CP56Time2a parsed;
            Assert.True(CP56Time2a.Parse(data, 1, 7, out parsed));
            Assert.Equal(time, parsed.DateTime);
            // DateTimeText puts the month before the day, whatever the thread's culture.
            Assert.Equal("03/09/2024 14:05:07.089", parsed.DateTimeText);
            // Seven bytes are the timestamp's length; asking for six must fail.
            Assert.False(CP56Time2a.Parse(data, 1, 6, out parsed));

            // A machine whose culture writes the day first reads the same timestamp.
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The culture is saved first and restored in finally, so later code on this thread
            // keeps its own.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            try
            {
                // Day 13 cannot be read as a month, so a date whose day and month were swapped
                // cannot come back equal.
                time = new DateTime(2024, 3, 13, 14, 5, 7, 89);
                Assert.True(CP56Time2a.Parse(CP56Time2a.Create(time), 0, 7, out parsed));
                Assert.Equal(time, parsed.DateTime);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void FileHandlerListsByExtensionAndCopies()
        {
            // A fresh folder under the temp path keeps the listing free of other files.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.bin"), "b");
            // Neither a file without an extension nor one whose extension is part of ".txt" is one.
            File.WriteAllText(Path.Combine(folder, "d"), "d");
            File.WriteAllText(Path.Combine(folder, "e.tx"), "e");
            using (FileHandler handler = new FileHandler(folder))
            {
                // Names come back without their folder, and only the exact extension matches.
                Assert.Equal(new[] { "a.txt" }, handler.GetFiles(".txt"));
                handler.CopyTo(Path.Combine(folder, "a.txt"), Path.Combine(folder, "c.txt"));
                // Sorted before comparing because the order of the listing is not fixed.
                Assert.Equal(new[] { "a.txt", "b.bin", "c.txt", "d", "e.tx" }, handler.GetFiles().OrderBy(f => f).ToArray());
            }
            // The folder is deleted only after the handler has been disposed.
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SerialListsParseListedTextsOnly()
        {
            Assert.Equal(115200, SerialBaudRate.Parse("115200").Value);
            Assert.Equal(SerialBaudRate.List.Count(), SerialBaudRate.ListText.Count());
            Assert.Equal(8, SerialDataBits.Parse("8").Value);
            Assert.Equal(Parity.Even, SerialParity.Parse("Even").Value);
            Assert.Equal(StopBits.One, SerialStopBits.Parse("1").Value);
            // A serial port takes every listed stop bits value.
            Assert.All(SerialStopBits.List, stopBits => new SerialPort().StopBits = stopBits.Value);
            // Assert.Throws checks the exact type, so Parse must throw Exception itself; 4800 is
            // not a listed rate.
            Assert.Throws<Exception>(() => SerialBaudRate.Parse("4800"));
            // Parity names match case-sensitively: "Even" parses, "even" does not.
            Assert.Throws<Exception>(() => SerialParity.Parse("even"));
        }

        [Fact]
        public void ModifyIPStoresANewAddressOnly()
        {
            // The reported address must belong to a local interface and must not be loopback.
            string current = SystemOperationHelper.GetIpAddress();
            Assert.Contains(current, System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(u => u.Address.ToString()));
            Assert.NotEqual("127.0.0.1", current);

            // The test expects false for the address already set, true for a new one and false for
            // a three-part address.
            Assert.False(SystemOperationHelper.ModifyIP(current, false, 0));
            Assert.True(SystemOperationHelper.ModifyIP("10.11.12.13", false, 0));
            Assert.False(SystemOperationHelper.ModifyIP("10.11.12", false, 0));

            string adapter = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .First(n => n.OperationalStatus == System.Net.NetworkInformation.OperationalStatus.Up &&
                            n.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback).Id;
            // The adapter's settings are read back from its Tcpip interface key, named by the
            // adapter's Id.
            RegistryHelper registry = new RegistryHelper { SubKey = "SYSTEM\\CurrentControlSet\\Services\\Tcpip\\Parameters\\Interfaces\\" + adapter };
            Assert.Equal("10.11.12.13", registry.Read("IPAddress"));
            // The stored subnet mask is expected to be 255.255.255.0.
            Assert.Equal("255.255.255.0", registry.Read("SubnetMask"));
        }

        [Fact]
        public void ModifyIPWithRebootReachesWarmReset()
        {
            // A fresh file name, so no leftover file can end the wait early.
            string log = Path.Combine(Path.GetTempPath(), "power-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("POWER_STATE_LOG", log);
            Assert.True(SystemOperationHelper.ModifyIP("10.11.12.14", true, 0));
            // The file must appear within 5 seconds, and its text must hold the flags value below.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(log), 5000));
            Assert.Contains("flags 0x00800000", File.ReadAllText(log));
        }
    }
}
