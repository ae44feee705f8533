/*
 * Starts the device program as a child dotnet process, writes commands to its standard input and
 * reads the screens it prints between "--- screen ---" and "--- end ---" lines. The constructor
 * reads the first screen; each Send writes one line and waits for the next screen; Line, Video and
 * Position pick fields out of the last screen kept in Screen. Dispose closes input, waits for exit
 * or kills the process tree, and deletes the data folder only if the session made it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Gestures.Tests
{
    /// <summary>
    /// Runs the stand-in device (stubs/Device) with the app, feeds it commands and reads its
    /// screens. The servers come from the environment's http_proxy (stubs/servers/with-servers).
    /// </summary>
    sealed class DeviceSession : IDisposable
    {
        /// <summary>
        /// The child process; its standard output is read only by ReadScreen, one screen at a time.
        /// </summary>
        readonly Process process;

        /// <summary>
        /// True when the constructor made a temporary data folder. A folder passed in by the caller
        /// is kept, so a later session can start from the files the app wrote.
        /// </summary>
        readonly bool ownData;

        public string Data { get; }

        public string Screen { get; private set; }

        public DeviceSession(string data = null, bool phone = false, string proxy = null)
        {
            ownData = data == null;
            Data = data ?? Directory.CreateTempSubdirectory("gestures-test-").FullName;
            var dir = AppContext.BaseDirectory;
            // Walks up from the test output folder until it finds the one holding Gestures.sln. At
            // the root GetDirectoryName returns null, and Path.Combine then throws instead of
            // looping forever.
            while (!File.Exists(Path.Combine(dir, "Gestures.sln")))
                dir = Path.GetDirectoryName(dir);
            // The test build's path relative to tests, for example bin/Debug followed by the
            // framework folder, is reused under stubs/Device to pick the matching device build.
            var build = Path.GetRelativePath(Path.Combine(dir, "tests"), AppContext.BaseDirectory);
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            info.ArgumentList.Add(Path.Combine(dir, "stubs", "Device", build, "Gestures.Device.dll"));
            info.ArgumentList.Add("--data");
            info.ArgumentList.Add(Data);
            if (phone)
                info.ArgumentList.Add("--phone");
            // Both spellings are set, so a reader of either case gets the proxy. Without a proxy
            // argument the child inherits the test run's own variables.
            if (proxy != null)
                info.Environment["http_proxy"] = info.Environment["HTTP_PROXY"] = proxy;
            process = Process.Start(info);
            // The empty handler plus BeginErrorReadLine keep draining standard error, so the child
            // does not stall once that pipe's buffer is full.
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            // The device prints a screen on start, so one is read before any command is sent.
            Screen = ReadScreen();
        }

        /// <summary>Sends one command and returns the screen that follows it.</summary>
        public string Send(string command)
        {
            process.StandardInput.WriteLine(command);
            // Without the flush the line could sit in the buffer while both sides wait.
            process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        /// <summary>
        /// Sends in order, reading a screen after each command; only the last screen is returned.
        /// </summary>
        public string Send(params string[] commands)
        {
            foreach (var command in commands)
                Send(command);
            return Screen;
        }

        /// <summary>
        /// Trimmed, so a trailing newline written by the app does not break Equal checks.
        /// </summary>
        public string DataFile(string name) => System.IO.File.ReadAllText(Path.Combine(Data, name)).Trim();

        /// <summary>The printed line of the screen that starts with the given text.</summary>
        public string Line(string start) =>
            Screen.Split('\n').FirstOrDefault(l => l.StartsWith(start)) ?? "";

        /// <summary>The video line's media and state, without the position.</summary>
        public string Video => string.Join(" ", Line("video: ").Split(' ').Skip(1).Take(2));

        /// <summary>
        /// Takes the last word of the video line and parses it with the invariant culture, so the
        /// decimal point reads the same under any locale. With no video line the text is empty and
        /// double.Parse throws.
        /// </summary>
        public double Position => double.Parse(Line("video: ").Split(' ').Last(), System.Globalization.CultureInfo.InvariantCulture);

        string ReadScreen()
        {
            // The reading runs on a task so the 90-second Wait below can fail the test instead of
            // hanging on a ReadLine that never returns.
            var read = Task.Run(() =>
            {
                var text = new StringBuilder();
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null && line != "--- screen ---") { }
                // If output closes before "--- end ---", line is null and the method reports that
                // the device ended.
                while ((line = process.StandardOutput.ReadLine()) != null && line != "--- end ---")
                    text.AppendLine(line);
                // Carriage returns are removed so expectations written with \n alone match.
                return line == null ? null : text.ToString().Replace("\r", "");
            });
            Assert.True(read.Wait(TimeSpan.FromSeconds(90)), "the device printed no screen");
            Assert.True(read.Result != null, "the device ended");
            return read.Result;
        }

        public void Dispose()
        {
            process.StandardInput.Close();
            // Closing input first lets the device exit by itself. After 30 seconds Kill(true) ends
            // it and its child processes.
            if (!process.WaitForExit(30000))
                process.Kill(true);
            process.Dispose();
            if (ownData)
                Directory.Delete(Data, true);
        }
    }
}
