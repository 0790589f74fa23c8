/*
 * Drives OscilloscopeControl from code: channels are added, the window size is set, data is fed
 * and the visible window is read back through Channel.GetData. The control takes data only after
 * Continue, and CalculateParameter has to follow a change of WindowRawPoints. Tests that need the
 * channel controls or painting show the control on a form through UITests.ShowOnForm. The last
 * test also reaches the private drawing panel through reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Net.UI.View.Oscilloscope;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The shared collection keeps these tests from running alongside other tests in it.
    /// </summary>
    [Collection("WinForms")]
    public class OscilloscopeTests
    {
        /// <summary>
        /// GetData gives the buffer and how many entries are valid; only those are returned.
        /// </summary>
        private static int[] Window(Channel channel)
        {
            int[] data;
            int length;
            channel.GetData(out data, out length);
            return data.Take(length).ToArray();
        }

        [Fact]
        public void DataLandsInTheWindowOnlyWhileRunning()
        {
            OscilloscopeControl scope = new OscilloscopeControl();
            scope.AddChannel(new Channel());
            scope.Parameter.WindowRawPoints = 10;
            // Recalculated after WindowRawPoints is set, so the window holds 10 points.
            scope.CalculateParameter();

            scope.AddData(0, new[] { 1, 2, 3 });
            // Before Continue, added data is dropped and the window stays ten zeros.
            Assert.Equal(new int[10], Window(scope.GetChannel(0)));

            scope.Continue();
            scope.AddData(0, new[] { 1, 2, 3, 4 });
            // New points fill from the right end: four points leave six zeros in front.
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0, 1, 2, 3, 4 }, Window(scope.GetChannel(0)));
            Assert.False(scope.GetChannel(0).IsFullScreen);
            scope.AddData(0, new[] { 5, 6, 7, 8, 9 });
            scope.AddData(0, new[] { 10, 11, 12 });
            // 4 + 5 + 3 = 12 points in a 10-point window: the oldest two drop out and 3 to 12
            // remain, and the window now counts as full.
            Assert.Equal(Enumerable.Range(3, 10), Window(scope.GetChannel(0)));
            Assert.True(scope.GetChannel(0).IsFullScreen);
        }

        [Fact]
        public void SavedTracesLoadIntoAFreshControl()
        {
            string file = Path.GetTempFileName();
            OscilloscopeControl saved = new OscilloscopeControl();
            saved.AddChannel(new[] { new Channel(), new Channel() });
            saved.Parameter.WindowRawPoints = 8;
            saved.CalculateParameter();
            saved.Continue();
            saved.AddData(0, new[] { 5, 6, 7 });
            saved.AddData(1, new[] { 9, 8, 7, 6, 5, 4, 3, 2 });
            // Channel 1 gets baseline 40, scale 0.5, gain 2 and visible.
            saved.SetChannel(1, 40, 0.5F, 2F, true);
            saved.SaveTo(file);

            OscilloscopeControl loaded = new OscilloscopeControl();
            loaded.AddChannel(new[] { new Channel(), new Channel() });
            loaded.Parameter.WindowRawPoints = 8;
            loaded.CalculateParameter();
            // The loaded control is shown on a form, so its channel controls exist when the load
            // fills them.
            using (Form form = UITests.ShowOnForm(loaded))
            {
                loaded.LoadFrom(file);
                Assert.Equal(Window(saved.GetChannel(0)), Window(loaded.GetChannel(0)));
                // Channel 1 filled its 8-point window exactly, so its data comes back unchanged.
                Assert.Equal(new[] { 9, 8, 7, 6, 5, 4, 3, 2 }, Window(loaded.GetChannel(1)));
                Assert.Equal(40, loaded.GetChannel(1).Baseline);
                Assert.Equal(0.5F, loaded.GetChannel(1).Scale);
                // AfterLoad shows the loaded offset and scale in the channel's controls.
                ChannelControl second = loaded.Controls.OfType<ChannelControl>().ElementAt(1);
                // A channel control's first NumericUpDown shows the baseline and the second the
                // scale.
                Assert.Equal(new[] { 40M, 0.5M }, second.Controls.OfType<NumericUpDown>().Select(box => box.Value));

                File.WriteAllText(file, string.Empty);
                // Loading an empty file leaves the earlier settings as they were.
                loaded.LoadFrom(file);
                Assert.Equal(40, loaded.GetChannel(1).Baseline);
            }
            File.Delete(file);
        }

        [Fact]
        public void ChannelSettingsReachTheChannelAndPaintingRaisesNoError()
        {
            // A given size, so painting has an area to draw into.
            OscilloscopeControl scope = new OscilloscopeControl { Size = new System.Drawing.Size(600, 350) };
            scope.AddChannel(new[] { new Channel(), new Channel() });
            List<string> errors = new List<string>();
            scope.ExceptionThrown += (sender, message) => errors.Add(message);
            using (Form form = UITests.ShowOnForm(scope))
            {
                scope.CalculateParameter();
                scope.SetChannel(0, 100, 2F, 3F, false);
                // SetChannel's arguments come back as Baseline, Scale, Gain and Visible, in that
                // order.
                Assert.Equal(new object[] { 100, 2F, 3F, false },
                    new object[] { scope.GetChannel(0).Baseline, scope.GetChannel(0).Scale, scope.GetChannel(0).Gain, scope.GetChannel(0).Visible });

                ChannelControl second = scope.Controls.OfType<ChannelControl>().ElementAt(1);
                // Changing the scale box sets both Scale and Gain of the channel.
                second.Controls.OfType<NumericUpDown>().ElementAt(1).Value = 2.5M;
                second.Controls.OfType<NumericUpDown>().ElementAt(0).Value = -20;
                Assert.Equal(2.5F, scope.GetChannel(1).Scale);
                Assert.Equal(2.5F, scope.GetChannel(1).Gain);
                Assert.Equal(-20, scope.GetChannel(1).Baseline);

                scope.SetChannel(0, 0, 1F, 1F, true);
                scope.Refresh();
                Application.DoEvents();
                scope.Continue();
                for (int i = 0; i < 5; i++)
                {
                    // Channel 0 gets a sawtooth from 0 to 999, channel 1 a flat 400, 300 points a
                    // round over five rounds.
                    scope.AddData(0, Enumerable.Range(i * 300, 300).Select(x => x % 1000).ToArray());
                    scope.AddData(1, Enumerable.Repeat(400, 300).ToArray());
                    scope.Refresh();
                    Application.DoEvents();
                }
                scope.Pause();
                scope.Refresh();
                Application.DoEvents();
                // Any exception during painting would come through ExceptionThrown.
                Assert.Empty(errors);

                // A trace drawn with fewer resampled points than the buffer holds ends at its last.
                object panel = typeof(OscilloscopeControl).GetField("oscilloscopePanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(scope);
                // The panel field and the method are private, so renaming either breaks this test
                // only when it runs.
                System.Drawing.Point[] points = (System.Drawing.Point[])panel.GetType().GetMethod("ConvertResampleToPoint", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(panel, new object[] { new[] { 400, 400 }, 2, false });
                Assert.Equal(2, points.Length);
            }
        }
    }
}
