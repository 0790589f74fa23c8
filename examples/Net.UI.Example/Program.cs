/*
 * Builds one form holding Net.UI's controls. The serial setting's change is fed back to its own
 * status display, and the switch state is shown in a balloon message. Two oscilloscope channels
 * are fed from a 50 ms timer. The scope calculates its parameters and continues once the form is
 * shown, and each tick then appends 50 samples per channel and repaints.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Net.UI.Option;
using Net.UI.Properties;
using Net.UI.Text;
using Net.UI.View.Oscilloscope;

namespace Net.UI.Example
{
    /// <summary>
    /// Net.UI's controls on one form, with a live trace on the oscilloscope. The title (also
    /// printed on start) is the version text.
    /// </summary>
    internal class Program
    {
        [STAThread]
        private static void Main()
        {
            string title = "Net.UI example " + VersionAttribute.Get(VersionType.Release);
            Console.WriteLine(title);

            Form form = new Form { Text = title, Size = new Size(760, 560), BackColor = Color.FromArgb(64, 64, 64) };
            SerialPortParamSetting setting = new SerialPortParamSetting { Location = new Point(5, 5) };
            SerialPortOption option = new SerialPortOption { Location = new Point(600, 5), Width = 140 };
            SinglePoleSwitch pole = new SinglePoleSwitch { Location = new Point(5, 75) };
            RuleTextBox number = new RuleTextBox { Location = new Point(160, 75), Width = 120, InputType = TextInputType.Decimal };
            BalloonInformation balloon = new BalloonInformation { Location = new Point(300, 75), AutoSize = true, ForeColor = Color.White, Text = "Balloon" };
            BulletinBoard board = new BulletinBoard { Location = new Point(420, 70), Size = new Size(320, 60) };
            board.Controls.Add(new Label { Text = "Bulletin board", ForeColor = Color.White, AutoSize = true, Location = new Point(5, 5) });
            OscilloscopeControl scope = new OscilloscopeControl { Location = new Point(5, 140), Size = new Size(735, 370) };

            balloon.TargetControl = form;
            // Echoes the requested open state straight back, so the setting shows open or closed
            // without any port being touched.
            setting.SettingChanged += (isOpen, param) => setting.SetCommStatus(isOpen);
            pole.StateChanged += (sender, isON) => balloon.Show(isON ? "Switch on" : "Switch off");

            scope.AddChannel(new[] { new Channel(), new Channel() });
            form.Controls.AddRange(new Control[] { setting, option, pole, number, balloon, board, scope });
            form.Shown += (sender, e) =>
            {
                scope.CalculateParameter();
                scope.Continue();
            };

            // A live trace: a sine and a saw, 50 samples each 50 ms.
            int t = 0;
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                // Sample i is 500 + 400 sin(2πi/250), which swings between 100 and 900 with a
                // period of 250 samples, or five ticks; t carries the phase from tick to tick.
                int[] sine = Enumerable.Range(t, 50).Select(i => (int)(500 + 400 * Math.Sin(i * 2 * Math.PI / 250))).ToArray();
                // i % 200 * 2 is (i % 200) * 2, so the saw climbs from 0 to 398 over 200 samples
                // and restarts; at t = 150 the tick covers i = 150..199, values 300..398.
                int[] saw = Enumerable.Range(t, 50).Select(i => i % 200 * 2).ToArray();
                t += 50;
                scope.AddData(0, sine);
                scope.AddData(1, saw);
                scope.Refresh();
            };
            timer.Start();

            Application.Run(form);
        }
    }
}
