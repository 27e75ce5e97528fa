// Drives the app as a user does: starts the stand-in device (the README's start command) in its own process
// with its own data folder, sends it commands and reads the screens it prints.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;

namespace bridavel.Tests
{
    public sealed class DeviceSession : IDisposable
    {
        static readonly Regex Rule = new Regex(@"^(> )?-{40}$");
        readonly Process process;
        readonly List<string> output = new List<string>();

        public string DataDir { get; }
        /// <summary>The lines of the last screen, as "N  text".</summary>
        public IReadOnlyList<string> Lines { get; private set; } = new List<string>();
        /// <summary>Everything the device printed besides its screens (emails, notifications, health data ...).</summary>
        public List<string> Log { get; } = new List<string>();
        public string Screen => string.Join("\n", Lines);

        public DeviceSession(string dataDir = null, IDictionary<string, string> env = null)
        {
            DataDir = dataDir ?? Directory.CreateTempSubdirectory("bridavel-test-").FullName;
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Device.dll"))
            {
                RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false,
                WorkingDirectory = AppContext.BaseDirectory,
            };
            info.Environment["BRIDAVEL_DATA"] = DataDir;
            foreach (var kv in env ?? new Dictionary<string, string>()) info.Environment[kv.Key] = kv.Value;
            process = Process.Start(info);
            ReadScreen();
        }

        void ReadScreen()
        {
            var screen = new List<string>();
            bool inside = false;
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                if (Rule.IsMatch(line))
                {
                    if (inside) { Lines = screen; return; }
                    inside = true;
                    continue;
                }
                if (line.StartsWith("> ")) line = line.Substring(2);
                if (inside) screen.Add(line); else Log.Add(line);
            }
            throw new InvalidOperationException("The device stopped. It printed:\n" + string.Join("\n", Log));
        }

        /// <summary>Sends one command and returns the screen printed after it.</summary>
        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            ReadScreen();
            Assert.DoesNotContain("!! The app stopped", Screen);
            return Screen;
        }

        /// <summary>The number of the first screen line holding the text.</summary>
        public int Line(string text)
        {
            var i = Lines.ToList().FindIndex(l => l.Contains(text));
            Assert.True(i >= 0, "No line holds \"" + text + "\" on the screen:\n" + Screen);
            return Number(Lines[i]);
        }

        /// <summary>A screen line's number.</summary>
        public static int Number(string line) => int.Parse(line.Substring(0, 5).Trim());
        /// <summary>A screen line's text, without its number.</summary>
        public static string Text(string line) => line.Substring(5).Trim();

        public bool Shows(string text) => Lines.Any(l => l.Contains(text));
        public string Tap(string text) => Do("tap " + Line(text));
        public string Type(string text, string value) => Do("type " + Line(text) + " " + value);
        /// <summary>Taps the line "offset" lines from the first line holding the text.</summary>
        public string TapAt(string text, int offset) => Do("tap " + (Line(text) + offset));
        /// <summary>Types into the line "offset" lines from the first line holding the text.</summary>
        public string TypeAt(string text, int offset, string value) => Do("type " + (Line(text) + offset) + " " + value);
        public string Back() => Do("back");

        /// <summary>Closes the first-run help if it shows, so the tabs are on top.</summary>
        public void ToTabs()
        {
            if (!Shows("[tab] Extras")) Back();
            Assert.True(Shows("[tab] Extras"), Screen);
        }

        /// <summary>"Skip for now" on the welcome screen (anonymous sign-in), first-run help closed, the Recipes tab on top.</summary>
        public DeviceSession SkipToTabs()
        {
            Tap("Skip for now");
            ToTabs();
            return this;
        }

        /// <summary>A new device with an email account signed up from the welcome screen, the Recipes tab on top.</summary>
        public static DeviceSession SignedUp()
        {
            var device = new DeviceSession();
            AccountTests.SignUp(device, "cook@example.com", "secret123", newsletter: true);
            return device;
        }

        /// <summary>A fresh copy of a data folder, so each test starts from the same state.</summary>
        public static string CopyData(string dataDir)
        {
            var dir = Directory.CreateTempSubdirectory("bridavel-test-").FullName;
            foreach (var file in Directory.GetFiles(dataDir)) File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            return dir;
        }

        /// <summary>Reads a JSON file of a data folder, lets the caller change it and writes it back.</summary>
        public static void EditJson(string dataDir, string file, Action<JsonNode> edit)
        {
            var path = Path.Combine(dataDir, file);
            var json = JsonNode.Parse(File.ReadAllText(path));
            edit(json);
            File.WriteAllText(path, json.ToJsonString());
        }

        public void Dispose()
        {
            try
            {
                process.StandardInput.WriteLine("quit");
                process.StandardInput.Flush();
                if (!process.WaitForExit(10000)) process.Kill(true);
            }
            catch (Exception) { if (!process.HasExited) process.Kill(true); }
        }
    }
}
