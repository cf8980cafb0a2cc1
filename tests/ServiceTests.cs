/*
 * Runs the built service as a real process under mono-service in a throwaway folder. Tests control
 * it with Unix signals and poll its log files for expected entries. ServiceRun owns the process
 * and folder. Each test creates one in a using block, so Dispose kills any surviving process and
 * deletes the folder even when an assertion fails.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Xunit;

namespace SimpleWinService.Tests
{
    // Runs the built exe under mono-service, as the README starts it, in a folder of its own.
    sealed class ServiceRun : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sls-" + Guid.NewGuid().ToString("N"));
        readonly Process process;

        public ServiceRun()
        {
            Directory.CreateDirectory(dir);
            // The exe is copied so the service's log folder ends up under dir, which is where Log
            // reads it.
            string exe = typeof(SimpleLogService).Assembly.Location;
            File.Copy(exe, Path.Combine(dir, Path.GetFileName(exe)));
            // --no-daemon keeps the service in this process, so process.Id is the target for kill
            // and WaitForExit.
            process = Process.Start(new ProcessStartInfo("mono-service",
                string.Format("--no-daemon -d:{0} -l:{0}/service.lock {0}/SimpleWinService.exe", dir)) { UseShellExecute = false });
        }

        public string Log()
        {
            string logDir = Path.Combine(dir, "log");
            // Before the service creates its log folder this returns an empty string, so WaitFor
            // keeps polling instead of failing.
            return Directory.Exists(logDir) ? string.Concat(Directory.GetFiles(logDir).Select(File.ReadAllText)) : "";
        }

        public string WaitFor(string text, int seconds = 12)
        {
            // Polls every 100 ms; with the default 12 seconds that is about 120 reads of the log
            // before giving up.
            for (var watch = Stopwatch.StartNew(); watch.Elapsed.TotalSeconds < seconds; Thread.Sleep(100))
            {
                string log = Log();
                if (log.Contains(text)) return log;
            }
            throw new System.TimeoutException("no \"" + text + "\" in log:\n" + Log());
        }

        public void Signal(string name)
        {
            // Only the kill command is awaited; the service handles the signal asynchronously, so
            // callers follow up with WaitFor.
            Process.Start("kill", "-" + name + " " + process.Id).WaitForExit();
        }

        public bool WaitForExit(int seconds) { return process.WaitForExit(seconds * 1000); }

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            Directory.Delete(dir, true);
        }
    }

    public class ServiceTests
    {
        [Fact]
        public void StartWritesStartEntryThenNumberedRecordsWithTime()
        {
            using (var run = new ServiceRun())
            {
                // Expected layout: start entry, record 1 header, its time, record 2 header, then
                // its time at index 4.
                string[] lines = run.WaitFor("第2次记录时间:").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                Assert.Equal(new[] { "服务启动", "第1次记录时间:" }, lines.Take(2));
                Assert.Equal("第2次记录时间:", lines[3]);
                Assert.True((DateTime.Now - DateTime.Parse(lines[4])).TotalSeconds < 10, lines[4]);
            }
        }

        [Fact]
        public void PauseStopsRecordsAndContinueGoesOnWithNextNumber()
        {
            using (var run = new ServiceRun())
            {
                run.WaitFor("第1次记录时间:");
                Thread.Sleep(500); // lets the worker finish the record's time line before it is suspended
                run.Signal("USR1");
                run.WaitFor("logger_worker_thread线程已经暂停工作");
                // Six seconds with no second record shows the worker stayed suspended.
                Thread.Sleep(6000);
                Assert.DoesNotContain("第2次", run.Log());

                run.Signal("USR1");
                // A second USR1 while already paused must produce its own log entry.
                run.WaitFor("线程暂停!");

                run.Signal("USR2");
                run.WaitFor("logger_worker_thread线程已经开始继续工作");
                // Numbering continues at 2 after the resume rather than restarting.
                run.WaitFor("第2次记录时间:");
            }
        }

        [Fact]
        public void StopAbortsTheWorkerAndEndsTheProcess()
        {
            using (var run = new ServiceRun())
            {
                run.WaitFor("第1次记录时间:");
                run.Signal("TERM");
                Assert.True(run.WaitForExit(10));
                // The termination message must be the last line, so nothing is written after TERM.
                Assert.EndsWith("logger_worker_thread线程已经终止" + Environment.NewLine, run.Log());
            }
        }

        [Fact]
        public void InstallerFoundByInstallUtilInstallsTheServiceUnderItsOwnName()
        {
            // Finds the one type marked RunInstaller(true), the same marker the installer tool
            // uses to pick installers.
            Type type = typeof(SimpleLogService).Assembly.GetTypes()
                .Single(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
            var installer = (System.Configuration.Install.Installer)Activator.CreateInstance(type);

            Assert.Single(installer.Installers.OfType<ServiceProcessInstaller>());
            Assert.Equal(new SimpleLogService().ServiceName, installer.Installers.OfType<ServiceInstaller>().Single().ServiceName);
        }
    }
}
