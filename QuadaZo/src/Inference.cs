/*
 * Runs an external Python detector process (runtime/python.exe with detector.py) and exchanges
 * frames with it over its standard input and output. Start launches the process, waits up to 30 s
 * for a READY line, then sends CXINFO and parses the reply as backend details. Each Detect call
 * writes one ASCII header line (command, width, height, stride, confidence, optional floats)
 * followed by raw pixel bytes, then reads one JSON line of float arrays that become Target
 * objects. A semaphore keeps one request/response pair on the pipes at a time, and any failure
 * disposes the process, so Start must run again before further detection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace QuadaZo
{
    internal sealed class Inference : IDisposable
    {
        /// <summary>
        /// Defaults shown until the detector reports its backend; the whole object is replaced at
        /// once so readers never see provider and device from different reports.
        /// </summary>
        sealed class BackendDetails
        {
            public string Provider = "CPU";
            public string Device = "Processador";
            public string Detector = "Pose corporal";
        }

        /// <summary>
        /// Serializes frame exchanges, because each request is matched to the next line read from
        /// stdout.
        /// </summary>
        readonly SemaphoreSlim exchange = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Reusable pixel buffer that only ever grows.
        /// </summary>
        byte[] pixels;
        /// <summary>
        /// Counts buffer allocations; BufferTests expects exactly one for two reads of the same
        /// bitmap.
        /// </summary>
        int pixelAllocations;
        public string Error = "";
        /// <summary>
        /// Written from the stderr callback thread and read from property getters.
        /// </summary>
        volatile BackendDetails backend = new BackendDetails();
        Process proc;
        volatile bool backendKnown;
        public bool UseGameModel = true;
        public string DetectorDescription { get { return backend.Detector; } }
        public string Backend { get { return backend.Provider; } }
        public string BackendDescription
        {
            get
            {
                // Reads the reference once so provider and device come from the same report.
                var details = backend;
                return (details.Provider == "DirectML" ? "GPU · " : "CPU · ") + details.Device;
            }
        }

        /// <summary>
        /// Returns true for every line with the CXBACKEND prefix, even when the JSON is invalid or
        /// the provider unsupported, so such lines never become Error. Only a dictionary with a
        /// device and a provider of DirectML or CPU replaces backend; Substring(10) skips the
        /// ten-character prefix. Example: a payload with provider CPU, device x and no detector key
        /// keeps the default detector text.
        /// </summary>
        public bool BackendNotice(string data)
        {
            if (data == null || !data.StartsWith("CXBACKEND ", StringComparison.Ordinal)) return false;
            try
            {
                var values = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(data.Substring(10));
                object provider, device;
                if (values != null && values.TryGetValue("provider", out provider) &&
                    values.TryGetValue("device", out device) &&
                    (Convert.ToString(provider) == "DirectML" || Convert.ToString(provider) == "CPU"))
                {
                    backend = new BackendDetails { Provider = Convert.ToString(provider), Device = Convert.ToString(device),
                        Detector = values.ContainsKey("detector") ? Convert.ToString(values["detector"]) : "Pose corporal" };
                    backendKnown = true;
                }
            }
            catch { }
            return true;
        }

        public async Task Start()
        {
            // Kills any earlier worker and clears the error and backend state left by it.
            Dispose(); Error = ""; backend = new BackendDetails(); backendKnown = false;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            var worker = new Process();
            worker.StartInfo = new ProcessStartInfo(Path.Combine(dir, "runtime", "python.exe"),
                "-u \"" + Path.Combine(dir, "detector.py") + "\"") {
                UseShellExecute = false, CreateNoWindow = true,
                RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
                WorkingDirectory = dir };
            // Without the game model, these two variables are dropped from the environment the
            // child inherits.
            if (!UseGameModel)
            {
                worker.StartInfo.EnvironmentVariables.Remove("CONTROL_X_CHARACTER_MODEL");
                worker.StartInfo.EnvironmentVariables.Remove("CONTROL_X_TARGET_CLASS");
            }
            proc = worker;
            // Lines from a worker that has since been replaced are ignored; prefixed lines update
            // backend instead of Error.
            worker.ErrorDataReceived += (s, e) => { if (proc == worker && !string.IsNullOrEmpty(e.Data) && !BackendNotice(e.Data)) Error = e.Data; };
            try
            {
                worker.Start(); worker.BeginErrorReadLine();
                var ready = worker.StandardOutput.ReadLineAsync();
                // The first stdout line must be exactly READY within 30 s, otherwise startup fails
                // with the last stderr line appended.
                if (await Task.WhenAny(ready, Task.Delay(30000)) != ready || await ready != "READY")
                    throw new Exception("Não foi possível carregar o detector. " + Error);
                worker.StandardInput.WriteLine("CXINFO"); worker.StandardInput.Flush();
                var info = worker.StandardOutput.ReadLineAsync();
                if (await Task.WhenAny(info, Task.Delay(4000)) != info) throw new Exception("O detector não informou o processamento em uso.");
                // The prefix is added so the reply goes through the same parser; backendKnown is
                // the only sign it was accepted.
                BackendNotice("CXBACKEND " + await info);
                if (!backendKnown) throw new Exception("Informação de processamento inválida.");
            }
            catch { if (proc == worker) Dispose(); throw; }
        }

        /// <summary>
        /// Copies the bitmap as 24bpp into pixels, rows always top-down, each row stride bytes with
        /// padding, channels in B, G, R order. Example: a 7×5 image has 21 bytes per row, stride
        /// 24, so length is 120. Returns the valid byte count, which may be less than the buffer
        /// length.
        /// </summary>
        int ReadPixels(Bitmap bitmap, out int stride)
        {
            var data = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try
            {
                stride = Math.Abs(data.Stride);
                // checked turns an oversized image into an OverflowException instead of a wrapped
                // length.
                int length = checked(stride * bitmap.Height);
                if (pixels == null || pixels.Length < length)
                {
                    // allocated only when the source grows; normal frames reuse it
                    pixels = new byte[length];
                    pixelAllocations++;
                }
                // A positive stride allows one block copy; a negative (bottom-up) stride needs
                // row-by-row copies to keep top-down order.
                if (data.Stride > 0) Marshal.Copy(data.Scan0, pixels, 0, length);
                else for (int y = 0; y < bitmap.Height; y++) Marshal.Copy(
                    IntPtr.Add(data.Scan0, y * data.Stride), pixels, y * stride, stride);
                return length;
            }
            finally { bitmap.UnlockBits(data); }
        }

        /// <summary>
        /// Plain detection sends CXRGB with no extra values.
        /// </summary>
        public Task<List<Target>> Detect(Bitmap bitmap, float confidence)
            { return DetectFrame(bitmap, confidence, null); }
        public Task<List<Target>> DetectFocused(Bitmap bitmap, float confidence,
            float radius, float association, int point, bool quick, RectangleF? focus)
        {
            // The int point travels as a float; radius 0.5, association 2, point 3, quick true
            // gives "0.5 2 3 1".
            string values = FormatInvariant(radius, association, point, quick ? 1 : 0);
            if (focus.HasValue)
            {
                RectangleF box = focus.Value;
                values += " " + FormatInvariant(box.X, box.Y, box.Width, box.Height);
            }
            return DetectFrame(bitmap, confidence, values, true);
        }
        public Task<List<Target>> DetectLive(Bitmap bitmap, float confidence,
            float radius, float association, RectangleF? previous)
        {
            string values = FormatInvariant(radius, association);
            if (previous.HasValue)
            {
                RectangleF box = previous.Value;
                values += " " + FormatInvariant(box.X, box.Y, box.Width, box.Height);
            }
            return DetectFrame(bitmap, confidence, values);
        }
        /// <summary>
        /// Round-trip format under the invariant culture, so the decimal separator is always a dot
        /// whatever the system locale.
        /// </summary>
        static string FormatInvariant(params float[] values)
        {
            return string.Join(" ", Array.ConvertAll(values,
                value => value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// The command is CXFOCUS when focused, otherwise CXRGB without options or CXLIVE with
        /// them. Example: a 640×480 frame at confidence 0.5 sends "CXRGB 640 480 1920 0.5" and a
        /// newline, then 921600 pixel bytes.
        /// </summary>
        async Task<List<Target>> DetectFrame(Bitmap bitmap, float confidence,
            string options, bool focused = false)
        {
            await exchange.WaitAsync();
            // Captured so the catch disposes only if Start has not replaced the worker meanwhile.
            Process worker = proc;
            try
            {
                if (worker == null || worker.HasExited) throw new Exception("Detector desconectado. Consulte Visão geral.");
                int stride, length = ReadPixels(bitmap, out stride);
                string header = (focused ? "CXFOCUS " : options == null ? "CXRGB " : "CXLIVE ") +
                    bitmap.Width + " " + bitmap.Height + " " + stride + " " +
                    FormatInvariant(confidence);
                byte[] line = Encoding.ASCII.GetBytes(header + (options == null ? "" : " " + options) + "\n");
                var stream = worker.StandardInput.BaseStream;
                await stream.WriteAsync(line, 0, line.Length);
                // Only length bytes go out, not any spare capacity of the buffer.
                await stream.WriteAsync(pixels, 0, length);
                await stream.FlushAsync();
                Task<string> read = worker.StandardOutput.ReadLineAsync();
                // After 4 s without a line the exchange fails, and the catch then disposes the
                // worker.
                if (await Task.WhenAny(read, Task.Delay(4000)) != read)
                    throw new Exception("Detector sem resposta. Consulte Visão geral.");
                string response = await read;
                // A null line means stdout closed, so the last stderr text is reported; a line
                // starting with a brace is the detector's error message, not a result.
                if (response == null || response.StartsWith("{")) throw new Exception(response ?? Error);
                var serializer = new JavaScriptSerializer { MaxJsonLength = 32 * 1024 * 1024 };
                var output = serializer.Deserialize<float[][]>(response);
                if (output == null) throw new Exception("Resposta vazia do detector.");
                var result = new List<Target>();
                // Records for which FromRecord returns null are dropped.
                foreach (var values in output) { var item = Target.FromRecord(values); if (item != null) result.Add(item); }
                return result;
            }
            catch { if (proc == worker) Dispose(); throw; }
            finally { exchange.Release(); }
        }

        /// <summary>
        /// Red at top-left must land at byte 2 (red is the third channel) and blue at bottom-left
        /// at the first byte of the last row, proving channel order and top-down rows; a second
        /// read must reuse the buffer.
        /// </summary>
        public static void BufferTests(List<string> tests)
        {
            using (var detector = new Inference())
            using (var sample = new Bitmap(7, 5, PixelFormat.Format24bppRgb))
            {
                sample.SetPixel(0, 0, Color.Red);
                sample.SetPixel(0, sample.Height - 1, Color.Blue);
                int stride;
                detector.ReadPixels(sample, out stride);
                if (detector.pixels[2] != 255 || detector.pixels[stride * (sample.Height - 1)] != 255)
                    throw new Exception("Raw image orientation or BGR channels changed");
                detector.ReadPixels(sample, out stride);
                if (detector.pixelAllocations != 1) throw new Exception("Raw image buffer reallocates");
            }
            tests.Add("PASS: transporte RGB preserva cores e orientacao reutilizando o buffer sem codificar BMP");
        }
        public void Dispose()
        {
            // proc is cleared before killing so callbacks and catch blocks comparing proc to their
            // worker treat it as gone; repeated calls return early.
            var worker = proc; proc = null;
            if (worker == null) return;
            try { if (!worker.HasExited) worker.Kill(); } catch { }
            worker.Dispose();
        }
    }
}
