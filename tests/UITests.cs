/*
 * Tests that put the Net.UI controls on a real WinForms form, drive them through clicks, direct
 * property changes and reflective calls to protected event handlers, and then assert on the events
 * each control raised. The shared helpers show a form, pump its message loop, and find nested
 * child controls by name. Each serial test runs inside a PtyPair scope made for a device path and
 * expects that path among the listed port names. The last test starts the example program as a
 * separate process and reads its output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Net.UI.Option;
using Net.UI.Properties;
using Net.UI.Text;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// Tests in this collection never run in parallel, so the forms of different tests and their
    /// message pumping do not interleave.
    /// </summary>
    [CollectionDefinition("WinForms", DisableParallelization = true)]
    public class WinFormsCollection { }

    /// <summary>
    /// Net.UI's controls on a form under Xvfb.
    /// </summary>
    [Collection("WinForms")]
    public class UITests
    {
        internal static Form ShowOnForm(params Control[] controls)
        {
            Form form = new Form { Width = 700, Height = 500 };
            form.Controls.AddRange(controls);
            form.Show();
            // Pending messages are processed before the form is returned, so handles and layout
            // exist before the first assertion.
            Application.DoEvents();
            return form;
        }

        internal static void Pump(int milliseconds)
        {
            // Calling DoEvents every 10 ms lets timers fire on the test thread, so Pump(3500)
            // gives timers about 350 chances to run.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < milliseconds)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }

        internal static T Find<T>(Control parent, string name) where T : Control
        {
            // The search includes nested children, and Single throws if no control or more than
            // one control has the name.
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>Opens the box's list, as a click on its arrow does.</summary>
        private static void DropDown(ComboBox box)
        {
            // Calling the protected OnDropDown raises the DropDown event without a real mouse
            // click.
            typeof(ComboBox).GetMethod("OnDropDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void SerialPortOptionListsPortsAfterOff()
        {
            using (PtyPair pty = new PtyPair("/dev/ttyUSB7"))
            {
                SerialPortOption option = new SerialPortOption();
                using (Form form = ShowOnForm(option))
                {
                    // The items are "OFF" followed by the port names in the order GetPortNames
                    // returns them.
                    Assert.Equal(new[] { "OFF" }.Concat(SerialPort.GetPortNames()), option.Items.Cast<string>());
                    Assert.Contains("/dev/ttyUSB7", option.Items.Cast<string>());
                    List<string> changes = new List<string>();
                    option.CommPortOptionChanged += (name, isOpen) => changes.Add(name + " " + isOpen);
                    option.SelectedItem = "/dev/ttyUSB7";
                    // The list is refilled as it opens, and the open port stays selected.
                    DropDown(option);
                    Assert.Equal("/dev/ttyUSB7", option.SelectedItem);
                    option.SelectedIndex = 0;
                    // Opening the list raised no change, and going back to index 0 reports "OFF"
                    // as closed.
                    Assert.Equal(new[] { "/dev/ttyUSB7 True", "OFF False" }, changes);
                }
            }
        }

        [Fact]
        public void SerialPortParamSettingAsksToOpenThenToClose()
        {
            using (PtyPair pty = new PtyPair("/dev/ttyUSB6"))
            {
                SerialPortParamSetting setting = new SerialPortParamSetting();
                using (Form form = ShowOnForm(setting))
                {
                    List<Tuple<bool, SerialPortParam>> changes = new List<Tuple<bool, SerialPortParam>>();
                    setting.SettingChanged += (isOpen, param) => changes.Add(Tuple.Create(isOpen, param));
                    Button button = Find<Button>(setting, "btnOpenClose");

                    // The first click with default settings asks to open the first listed port at
                    // 115200 baud, 8 data bits, no parity and one stop bit.
                    button.PerformClick();
                    SerialPortParam opened = Assert.Single(changes).Item2;
                    Assert.True(changes[0].Item1);
                    Assert.Equal(SerialPort.GetPortNames()[0], opened.Name);
                    Assert.Equal(115200, opened.BaudRate.Value);
                    Assert.Equal(8, opened.DataBits.Value);
                    Assert.Equal(Parity.None, opened.Parity.Value);
                    Assert.Equal(StopBits.One, opened.StopBits.Value);

                    // The control only shows the port as open after SetCommStatus reports it,
                    // which turns the button text to "Close" and the status panel green.
                    setting.SetCommStatus(true);
                    Assert.Equal("Close", button.Text);
                    Assert.Equal(Color.Green, Find<Panel>(setting, "lbStatus").BackColor);
                    // The name list is refilled as it opens, and the open port stays selected.
                    DropDown(Find<ComboBox>(setting, "optComName"));
                    Assert.Equal(opened.Name, Find<ComboBox>(setting, "optComName").SelectedItem);
                    // With the port marked open, the next click asks to close that same port.
                    button.PerformClick();
                    Assert.False(changes[1].Item1);
                    Assert.Equal(opened.Name, changes[1].Item2.Name);
                    setting.SetCommStatus(false);
                    Assert.Equal("Open", button.Text);
                }
            }
        }

        [Fact]
        public void SinglePoleSwitchTogglesAndSwapsItsImage()
        {
            SinglePoleSwitch pole = new SinglePoleSwitch();
            using (Form form = ShowOnForm(pole))
            {
                List<bool> states = new List<bool>();
                pole.StateChanged += (sender, isON) => states.Add(isON);
                PictureBox picture = Find<PictureBox>(pole, "pictureBox1");
                // The pixel at (5,5) serves as a fingerprint of the current image, so the off and
                // on images must differ there.
                Color off = ((Bitmap)picture.Image).GetPixel(5, 5);

                pole.PerformClick();
                Assert.True(pole.GetStatus());
                Color on = ((Bitmap)picture.Image).GetPixel(5, 5);
                Assert.NotEqual(off, on);
                pole.PerformClick();
                Assert.Equal(off, ((Bitmap)picture.Image).GetPixel(5, 5));
                pole.SetStatus(true);
                Assert.Equal(on, ((Bitmap)picture.Image).GetPixel(5, 5));
                // SetStatus raises StateChanged just as a click does.
                Assert.Equal(new[] { true, false, true }, states);
            }
        }

        private static string Type(RuleTextBox box, string keys)
        {
            // Invoking OnKeyPress only lets the box's handler mark the key as Handled, so
            // unhandled keys are applied by hand below. A backspace drops the last character, and
            // Math.Max keeps an empty text empty.
            MethodInfo onKeyPress = typeof(TextBox).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (char key in keys)
            {
                KeyPressEventArgs e = new KeyPressEventArgs(key);
                onKeyPress.Invoke(box, new object[] { e });
                if (!e.Handled)
                    box.Text = key == '\b' ? box.Text.Substring(0, Math.Max(0, box.Text.Length - 1)) : box.Text + key;
            }
            return box.Text;
        }

        [Fact]
        public void RuleTextBoxFiltersKeysByItsRules()
        {
            RuleTextBox box = new RuleTextBox { InputType = TextInputType.Integer };
            Assert.False(box.CheckValidEmpty());
            // 1 is kept, a, - and . are rejected, 2 and 3 are kept, and the backspace removes the
            // 3, which leaves "12".
            Assert.Equal("12", Type(box, "1a-2.3\b"));
            int integer;
            Assert.True(box.GetInteger(out integer));
            Assert.Equal(12, integer);

            box = new RuleTextBox { InputType = TextInputType.Decimal };
            // The second dot and the x are rejected, which gives "3.14".
            Assert.Equal("3.14", Type(box, "3.1.x4"));
            double value;
            Assert.True(box.GetDecimalr(out value));
            Assert.Equal(3.14, value);

            box = new RuleTextBox { InputType = TextInputType.Character, HasLengthLimitation = true, MaxLength = 3, CanEmpty = true };
            Assert.True(box.CheckValidEmpty());
            // With a limit of 3, d is rejected after "abc", and the backspace then removes the c.
            Assert.Equal("ab", Type(box, "abcd\b"));
            Assert.False(box.GetInteger(out integer));
        }

        [Fact]
        public void BalloonInformationQueuesTextsAndDropsRepeats()
        {
            BalloonInformation balloon = new BalloonInformation { Location = new Point(10, 10) };
            using (Form form = ShowOnForm(balloon))
            {
                balloon.TargetControl = form;
                List<bool> states = new List<bool>();
                balloon.StateChanged += states.Add;

                // The first text shows at once and raises true.
                balloon.Show("first");
                Assert.Equal(new[] { true }, states);
                balloon.Show("second");
                // The second text is queued, and its repeat is dropped, so no new event appears
                // yet.
                balloon.Show("second");
                Assert.Equal(new[] { true }, states);
                Pump(3500);
                // Within 3.5 s the first text hides (false) and the queued one shows (true).
                Assert.Equal(new[] { true, false, true }, states);
                Pump(3500);
                Assert.Equal(new[] { true, false, true, false }, states);
            }
        }

        [Fact]
        public void BulletinBoardShowsWhatLiesBehindIt()
        {
            BulletinBoard board = new BulletinBoard { Size = new Size(100, 50) };
            using (Form form = ShowOnForm(board))
            {
                // The board keeps a transparent background, so the form behind it stays visible.
                Assert.Equal(Color.Transparent, board.BackColor);
                Assert.True(board.Visible);
            }
        }

        [Fact]
        public void VersionAttributePrefixesTheEntryVersion()
        {
            // The version is the entry assembly's, so the example program shows it.
            string example = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "../../../../examples/Net.UI.Example/bin/Debug/net48/Net.UI.Example.exe");
            // The example program runs under mono with its output redirected, so its first printed
            // line can be read back.
            using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + example + "\"") { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string title = process.StandardOutput.ReadLine();
                // The program keeps running after printing, so it is killed once the line is read.
                process.Kill();
                Assert.Equal("Net.UI example V1.0.0.0", title);
            }
        }
    }
}
