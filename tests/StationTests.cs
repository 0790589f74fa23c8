/*
 * Tests the station's script list and its scripts from the outside. It covers the procedure view's
 * rows and execute checkboxes, the quick exits of scripts that are disabled or lack their files,
 * the erase script stepped by hand while a Board runs at the other end of a pty pair, and a whole
 * run started from MainForm's buttons. Each board-facing test powers the board on and then polls
 * or pumps until a result or a timeout. It then powers the board off, joins its thread and
 * compares the board's nand and uart folders with the files sent.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AM335xBoard;
using MELSAVEL.CSU3.FCT.Controller.Script;
using MELSAVEL.CSU3.FCT.View;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The FCT station's scripts and its run, against the board stand-in over a pty pair.
    /// </summary>
    [Collection("WinForms")]
    public class StationTests
    {
        /// <summary>
        /// Makes a fresh temp folder that holds the named files filled with random bytes. Seeding
        /// Random with the file count gives the same contents for the same count. Each size is 128
        /// times 4 to 39, which is 512 to 4992 bytes. With no names it returns an empty folder.
        /// </summary>
        private static string Folder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "fct-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Random random = new Random(files.Length);
            foreach (string file in files)
            {
                // Sizes are whole XModem blocks, as XModem pads the last one.
                byte[] data = new byte[128 * random.Next(4, 40)];
                random.NextBytes(data);
                File.WriteAllBytes(Path.Combine(folder, file), data);
            }
            return folder;
        }

        /// <summary>
        /// Board.Run blocks, so it gets its own background thread, which cannot keep the test
        /// process alive. Callers end it with PowerOff and then Join.
        /// </summary>
        private static Thread PowerOn(Board board)
        {
            Thread thread = new Thread(board.Run) { IsBackground = true };
            thread.Start();
            return thread;
        }

        [Fact]
        public void TestProcedureViewListsScriptsInAddOrder()
        {
            TestProcedureView view = new TestProcedureView();
            using (Form form = UITests.ShowOnForm(view))
            {
                UploadUBootSpl spl = new UploadUBootSpl();
                EraseChip erase = new EraseChip();
                view.AddTestProcedure(spl);
                view.AddTestProcedure(erase);
                // A second UploadUBootSpl instance adds no row, and GetTestProcedures below still
                // returns the first one.
                view.AddTestProcedure(new UploadUBootSpl());
                DataGridView grid = UITests.Find<DataGridView>(view, "gvTestProcedure");
                Assert.Equal(new object[] { "U boot spl", "Erase chip memory" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
                Assert.Equal(new IScript[] { spl, erase }, view.GetTestProcedures());

                // Column 2 holds the execute checkbox, and setting its cell value updates the
                // script's AllowExecute.
                grid.Rows[1].Cells[2].Value = true;
                Assert.True(erase.AllowExecute);
                grid.Rows[0].Cells[2].Value = false;
                Assert.False(spl.AllowExecute);
            }
        }

        [Fact]
        public void ScriptsEndAtOnceWhenDisabledOrWithoutTheirFiles()
        {
            string empty = Folder();
            foreach (IScript script in new IScript[] { new UploadUBootSpl(), new UploadUBootImage(), new EraseChip(), new UploadAM3352Image() })
            {
                // With AllowExecute false, StepOver returns Finished without any Initialize.
                script.AllowExecute = false;
                Assert.Equal(ScriptResult.Finished, script.StepOver());
            }
            foreach (IScript script in new IScript[] { new UploadUBootSpl(), new UploadUBootImage(), new UploadAM3352Image() })
            {
                // The image script gets no folder at all and the others get an empty one. Either
                // way, their first step after Initialize reports Terminated.
                script.TargetDir = script is UploadAM3352Image ? null : empty;
                script.Initialize();
                Assert.Equal(ScriptResult.Terminated, script.StepOver());
            }
        }

        [Fact]
        public void EraseChipStopsAutobootAndReportsTheErase()
        {
            // The nand folder starts with an MLO file so the test can see the erase remove it.
            string nand = Folder("MLO"), uart = Folder();
            using (PtyPair pty = new PtyPair())
            {
                Board board = new Board(pty.Near, nand, uart);
                Thread power = PowerOn(board);
                IScript erase = new EraseChip { AllowExecute = true };
                List<int> progress = new List<int>();
                erase.ProgressChanged += (script, percentage) => progress.Add(percentage);
                erase.TransmitData += (script, data) => pty.Far.Write(data, 0, data.Length);
                erase.Initialize();

                // Each pass hands the script whatever bytes the board has sent, steps it once and
                // sleeps 10 ms. This repeats until the step returns something other than NextStep
                // or 20 seconds pass.
                ScriptResult result = ScriptResult.NextStep;
                Stopwatch watch = Stopwatch.StartNew();
                while (result == ScriptResult.NextStep && watch.ElapsedMilliseconds < 20000)
                {
                    if (pty.Far.BytesToRead > 0)
                    {
                        byte[] data = new byte[pty.Far.BytesToRead];
                        // Read can return fewer bytes than BytesToRead reported, so only the count
                        // actually read is passed on.
                        erase.PushReceivedData(data.Take(pty.Far.Read(data, 0, data.Length)).ToArray());
                    }
                    result = erase.StepOver();
                    Thread.Sleep(10);
                }
                board.PowerOff();
                power.Join();

                Assert.Equal(ScriptResult.Finished, result);
                Assert.Equal(100, progress.Last());
                Assert.Contains(30, progress);
                // The progress values must come in non-decreasing order, include 30 and end at
                // 100.
                Assert.Equal(progress.OrderBy(p => p), progress);
                Assert.Empty(Directory.GetFiles(nand));
            }
        }

        [Fact]
        public void StationRunsTheSequenceAgainstTheBoard()
        {
            string images = Folder("u-boot-spl.bin", "u-boot.img", "MLO", "am335x-evm.dtb", "zimage", "ramdisk.gz", "FactoryConfig.bin");
            string nand = Folder(), uart = Folder();
            // The name given here is the one selected in the station's port box below, while the
            // board opens the pair by FarName.
            using (PtyPair pty = new PtyPair("/dev/ttyUSB5"))
            using (MainForm station = new MainForm())
            {
                station.Show();
                // DoEvents lets the form finish loading before its controls are searched.
                Application.DoEvents();
                // The grid lists the scripts in ScriptType's order.
                DataGridView grid = UITests.Find<DataGridView>(station, "gvTestProcedure");
                Assert.Equal(new object[] { "Erase chip memory", "U boot spl", "U boot image", "TI AM3352 image" }, grid.Rows.Cast<DataGridViewRow>().Select(row => row.Cells[0].Value));
                UITests.Find<ComboBox>(station, "optComName").SelectedItem = "/dev/ttyUSB5";
                UITests.Find<Button>(station, "btnOpenClose").PerformClick();
                Assert.Equal("Close", UITests.Find<Button>(station, "btnOpenClose").Text);
                UITests.Find<TextBox>(station, "txtTargetDir").Text = images;

                Board board = new Board(pty.FarName, nand, uart);
                Thread power = PowerOn(board);
                UITests.Find<Button>(station, "btnStart").PerformClick();
                TextBox log = UITests.Find<TextBox>(station, "txtLog");
                Stopwatch watch = Stopwatch.StartNew();
                // Start stays disabled until the run ends.
                while (!UITests.Find<Button>(station, "btnStart").Enabled && watch.ElapsedMilliseconds < 90000)
                    UITests.Pump(50);
                board.PowerOff();
                power.Join();

                Assert.Contains("Sequence passed.", log.Text);
                // The image script has closed its TFTP server's port.
                Assert.True(TftpServerTests.IsClosed(69));
                // Files sent over the serial line land in the board's uart folder and files
                // flashed to NAND land in its nand folder. Each must match its source byte for
                // byte.
                foreach (string file in new[] { "u-boot-spl.bin", "u-boot.img" })
                    Assert.Equal(File.ReadAllBytes(Path.Combine(images, file)), File.ReadAllBytes(Path.Combine(uart, file)));
                foreach (string file in new[] { "MLO", "u-boot.img", "am335x-evm.dtb", "zimage", "ramdisk.gz", "FactoryConfig.bin" })
                    Assert.Equal(File.ReadAllBytes(Path.Combine(images, file)), File.ReadAllBytes(Path.Combine(nand, file)));
            }
        }
    }
}
