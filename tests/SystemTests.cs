/*
 * Checks four system helpers. PrecisionTimer is tested in periodic and one-shot mode, including
 * that Stop and Dispose end its ticks. CommandPromptHandler.Execute runs a plain command and one
 * that floods standard error. EventLogHandler runs against a Mono local event log in a fresh temp
 * folder, and RegistryHelper works on a new random subkey.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Net.Core.SystemEx;
using Net.Core.Time;
using Xunit;

namespace Embedded.Tests
{
    public class SystemTests
    {
        [Fact]
        public void PrecisionTimerTicksPeriodicallyUntilStopped()
        {
            PrecisionTimer timer = new PrecisionTimer { Period = 10 };
            int ticks = 0;
            // Ticks arrive on the timer's thread, so the count is raised with Interlocked.
            timer.Tick += (sender, e) => Interlocked.Increment(ref ticks);
            timer.Start();
            Thread.Sleep(300);
            timer.Stop();
            int stoppedAt = ticks;
            // 300 ms at a 10 ms period is about 30 ticks, and the range of 15 to 40 leaves room
            // for scheduling delay.
            Assert.InRange(stoppedAt, 15, 40);
            Thread.Sleep(100);
            // No tick in the next 100 ms shows that Stop halted the timer.
            Assert.Equal(stoppedAt, ticks);

            // Disposing it as an IDisposable, as a using block or a container does, stops it too.
            timer.Start();
            ((IDisposable)timer).Dispose();
            stoppedAt = ticks;
            Thread.Sleep(100);
            int disposedAt = ticks;
            timer.Stop(); // a timer left running would outlive the test run
            Assert.Equal(stoppedAt, disposedAt);
        }

        [Fact]
        public void PrecisionTimerOneShotTicksOnce()
        {
            PrecisionTimer timer = new PrecisionTimer { Mode = TimerMode.OneShot, Period = 20 };
            int ticks = 0;
            timer.Tick += (sender, e) => Interlocked.Increment(ref ticks);
            timer.Start();
            Thread.Sleep(200);
            // After 200 ms, a 20 ms one-shot timer has ticked exactly once and no longer reports
            // running.
            Assert.Equal(1, ticks);
            Assert.False(timer.IsRunning);
        }

        [Fact]
        public void CommandPromptRunsACommand()
        {
            Assert.Contains("hello prompt", CommandPromptHandler.Execute("echo hello prompt"));

            // A command that writes more to standard error than a pipe holds still ends.
            System.Threading.Tasks.Task<string> noisy = System.Threading.Tasks.Task.Run(() =>
                CommandPromptHandler.Execute("head -c 200000 /dev/zero | tr '\\0' x >&2; echo done"));
            Assert.True(noisy.Wait(10000));
            Assert.Contains("done", noisy.Result);
        }

        [Fact]
        public void EventLogCreatesWritesClearsAndDeletes()
        {
            // A local: path in MONO_EVENTLOG_TYPE sends Mono's EventLog to files in a new folder,
            // so the log starts out absent.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), "eventlog-" + Guid.NewGuid().ToString("N")));
            EventLogHandler handler = new EventLogHandler { LogName = "FctLog", SourceName = "FctSource" };
            Assert.False(handler.CheckExist());
            Assert.True(handler.Create());
            Assert.True(handler.CheckExist());
            // A second Create returns false once the log exists.
            Assert.False(handler.Create());

            handler.Write("board passed", EventLogEntryType.Information, 7);
            EventLog log = new EventLog("FctLog");
            Assert.Equal("board passed", log.Entries[0].Message);
            handler.Clear();
            Assert.Equal(0, new EventLog("FctLog").Entries.Count);

            handler.Delete();
            Assert.False(EventLog.Exists("FctLog"));
        }

        [Fact]
        public void RegistryWritesReadsCountsAndDeletes()
        {
            RegistryHelper registry = new RegistryHelper { SubKey = "SOFTWARE\\EmbeddedTests\\" + Guid.NewGuid().ToString("N") };
            Assert.Null(registry.Read("Station"));
            // Counting the subkeys of a key that does not exist yet creates no key.
            Assert.Equal(0, registry.GetSubKeyCount());
            Assert.Null(registry.BaseRegistryKey.OpenSubKey(registry.SubKey));
            Assert.True(registry.Write("Station", "FCT-3"));
            // Value names are matched without regard to case, as the registry does.
            Assert.Equal("FCT-3", registry.Read("station"));
            // Write stores a value, not a subkey, so the count stays zero.
            Assert.Equal(0, registry.GetSubKeyCount());
            Assert.True(registry.DeleteKey("Station"));
            // Once the value is deleted, Read gives an empty string, unlike the null it gave
            // before the subkey existed.
            Assert.Equal(string.Empty, registry.Read("Station"));
            Assert.True(registry.DeleteSubKeyTree());
            Assert.Null(registry.BaseRegistryKey.OpenSubKey(registry.SubKey));
        }
    }
}
