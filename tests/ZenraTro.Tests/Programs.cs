using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SkiaSharp;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenraTro.Tests
{
    /// <summary>
    /// A built program of this solution run as its own process, with what it prints.
    /// </summary>
    abstract class BuiltProgram : IDisposable
    {
        static readonly string Root = FindRoot(AppContext.BaseDirectory);
        static readonly string Configuration = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        int _mark;

        protected BuiltProgram(string project, string arguments, string home, string baseUrl)
        {
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(Root, "stubs", project, "bin", Configuration, "net10.0", project + ".dll")}\" {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            start.Environment["HOME"] = home;
            start.Environment["ZENRATRO_BASE_URL"] = baseUrl;
            _process = Process.Start(start);
            _process.OutputDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.ErrorDataReceived += (s, e) => { lock (_output) _output.AppendLine(e.Data); };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        public string Output
        {
            get { lock (_output) return _output.ToString(); }
        }

        protected Process Process => _process;

        /// <summary>
        /// Waits until the program prints the text after what was waited for before.
        /// </summary>
        public string WaitFor(string text)
        {
            for (var waited = Stopwatch.StartNew(); waited.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(50))
            {
                var output = Output;
                var at = output.IndexOf(text, _mark, StringComparison.Ordinal);
                if (at >= 0)
                {
                    _mark = at + text.Length;
                    return output;
                }
                if (_process.HasExited)
                    break;
            }
            throw new TimeoutException($"'{text}' was not printed:\n{Output}");
        }

        public void Dispose()
        {
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }

        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "zenratro-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// A loopback address where nothing listens.
        /// </summary>
        public static string ClosedUrl => $"http://127.0.0.1:{FreePort()}/api";

        protected static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRoot(string folder) =>
            File.Exists(Path.Combine(folder, "ZenraTro.sln")) ? folder : FindRoot(Path.GetDirectoryName(folder));
    }

    /// <summary>
    /// The stand-in phone running the app, with a personal folder of its own.
    /// </summary>
    sealed class Phone : BuiltProgram
    {
        public Phone(string baseUrl, string home = null) : base("Device", string.Empty, home ?? NewFolder(), baseUrl)
        {
            Home = Process.StartInfo.Environment["HOME"];
        }

        public string Home { get; }

        public string Documents => Path.Combine(Home, "Documents");

        public void Send(params string[] lines)
        {
            foreach (var line in lines)
                Process.StandardInput.WriteLine(line);
            Process.StandardInput.Flush();
        }

        /// <summary>
        /// Types the lines, leaves the app and returns all that the screen printed.
        /// </summary>
        public string Run(params string[] lines)
        {
            Send(lines.Append("quit").ToArray());
            Process.StandardInput.Close();
            Assert.True(Process.WaitForExit(120000), Output);
            Process.WaitForExit();
            return Output;
        }

        public static string Run(string baseUrl, params string[] lines)
        {
            using (var phone = new Phone(baseUrl))
                return phone.Run(lines);
        }
    }

    /// <summary>
    /// The registration server stand-in on a loopback port of its own.
    /// </summary>
    sealed class Server : BuiltProgram
    {
        static readonly HttpClient Client = new HttpClient();

        Server(string url) : base("Server", $"--urls {url}", NewFolder(), string.Empty)
        {
            Url = url;
            WaitFor("Now listening");
        }

        public Server() : this($"http://127.0.0.1:{FreePort()}")
        {
        }

        public string Url { get; }

        public string ApiUrl => Url + "/api";

        public string Post(string path, string json) =>
            Client.PostAsync(Url + path, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;

        public string Get(string path) => Client.GetStringAsync(Url + path).Result;

        /// <summary>
        /// Device 1 and registration 1 (alice) on the server, as App() sets them.
        /// </summary>
        public static Server WithRegistration(string status = "REGISTERED", string message = null)
        {
            var server = new Server();
            server.Post("/api/v1/devices", "{}");
            server.Post("/api/v1/registrations", "{\"deviceId\":1,\"userName\":\"alice\",\"userPassword\":\"secret\",\"userEmail\":\"alice@example.org\"}");
            server.SetStatus(status, message);
            return server;
        }

        public void SetStatus(string status, string message = null) =>
            Post("/api/v1/registrations/1/status", $"{{\"status\":\"{status}\",\"statusMessage\":\"{message}\"}}");
    }

    /// <summary>
    /// Files that the camera, the gallery and the recorder hand over.
    /// </summary>
    static class Media
    {
        public static string Photo(string folder, string name = "photo.png")
        {
            var path = Path.Combine(folder, name);
            using (var bitmap = new SKBitmap(800, 600))
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Red);
                using (var data = SKImage.FromBitmap(bitmap).Encode(SKEncodedImageFormat.Png, 90))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }

        /// <summary>
        /// A silent mono 16-bit WAV of 8 kHz that lasts the given milliseconds.
        /// </summary>
        public static string Wav(string folder, int milliseconds, string name = "recording.wav")
        {
            var path = Path.Combine(folder, name);
            var data = milliseconds * 16;
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                writer.Write(Encoding.ASCII.GetBytes("RIFF"));
                writer.Write(36 + data);
                writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write(Encoding.ASCII.GetBytes("data"));
                writer.Write(data);
                writer.Write(new byte[data]);
            }
            return path;
        }
    }

    static class Screen
    {
        /// <summary>
        /// What the screen printed after the last time the marker was printed.
        /// </summary>
        public static string After(this string output, string marker)
        {
            var at = output.LastIndexOf(marker, StringComparison.Ordinal);
            Assert.True(at >= 0, $"'{marker}' not in:\n{output}");
            return output.Substring(at + marker.Length);
        }

        /// <summary>
        /// What the screen printed after the last time this input line was typed, up to the next
        /// input; with no line, what it printed before the first input.
        /// </summary>
        public static string Page(this string output, string line = null)
        {
            var after = line == null ? output : output.Replace("\r", "").After($"\n> {line}\n");
            var end = after.IndexOf("\n> ", StringComparison.Ordinal);
            return end < 0 ? after : after.Substring(0, end);
        }
    }
}

namespace ZenraTro.Tests
{
    /// <summary>
    /// The phone run in this process, for tests that reach into the app's own classes: the
    /// script's strings are typed, its actions run on the app's main thread when reached and its
    /// times pass while the app waits for input.
    /// </summary>
    static class InProcessPhone
    {
        /// <summary>
        /// Xamarin.Forms set up as the launcher activity does, without the screen, with the
        /// personal folder in this home; then the action, on that same thread.
        /// </summary>
        public static void InitForms(string home, Action then = null)
        {
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("ZENRATRO_BASE_URL", BuiltProgram.ClosedUrl);
            var start = new Thread(() =>
            {
                Xamarin.Forms.Forms.Init(new ZenraTro.Droid.MainActivity(), null);
                then?.Invoke();
            });
            start.Start();
            start.Join();
        }

        public static string Run(string home, params object[] script)
        {
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("ZENRATRO_BASE_URL", BuiltProgram.ClosedUrl);
            var output = new StringWriter();
            var (stdin, stdout) = (Console.In, Console.Out);
            Exception error = null;
            var phone = new Thread(() =>
            {
                try { global::Device.Phone.Launch("ZenraTroDroid"); }
                catch (Exception e) { error = e; }
            });
            Console.SetIn(new ScriptReader(script.Append("quit")));
            Console.SetOut(output);
            try
            {
                phone.Start();
                Assert.True(phone.Join(TimeSpan.FromMinutes(2)), output.ToString());
            }
            finally
            {
                Console.SetIn(stdin);
                Console.SetOut(stdout);
            }
            Assert.True(error == null, $"{error}\n{output}");
            return output.ToString();
        }

        class ScriptReader : TextReader
        {
            readonly System.Collections.Generic.Queue<object> _script;

            public ScriptReader(System.Collections.Generic.IEnumerable<object> script) => _script = new System.Collections.Generic.Queue<object>(script);

            public override string ReadLine()
            {
                while (_script.Count > 0)
                {
                    switch (_script.Dequeue())
                    {
                        case string line: return line;
                        case Action action: action(); break;
                        case TimeSpan time: Thread.Sleep(time); break;
                    }
                }
                return null;
            }
        }
    }
}
