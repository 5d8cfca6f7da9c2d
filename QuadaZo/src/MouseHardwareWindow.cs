/*
 * Listens to raw mouse input through a hidden window and estimates how many movement reports per
 * second the active mouse sends. The constructor allocates a native buffer and registers the
 * window. WndProc copies each report into that buffer and calls Identify when the source device
 * changes. It then updates Rate and Peak from report counts over windows of at least one second.
 * Identify resets the counters and looks up a product name and KnownMaximum for the new device.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace QuadaZo
{
    /// <summary>
    /// Counts only real HID mouse movement.
    /// </summary>
    internal sealed class MouseHardwareWindow : NativeWindow, IDisposable
    {
        private struct Device
        {
            public ushort Page;
            public ushort Usage;
            public uint Flags;
            public IntPtr Window;
        }

        /// <summary>
        /// Leading header of each raw input record; its marshalled size is where the movement
        /// values begin in WndProc.
        /// </summary>
        private struct Header
        {
            public uint Type;
            public uint Size;
            public IntPtr Device;
            public IntPtr Parameter;
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterRawInputDevices(Device[] devices, uint count, uint size);

        [DllImport("user32.dll")]
        private static extern uint GetRawInputData(IntPtr handle, uint command, IntPtr data, ref uint size, uint headerSize);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint GetRawInputDeviceInfo(IntPtr device, uint command, StringBuilder data, ref uint size);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern Microsoft.Win32.SafeHandles.SafeFileHandle CreateFile(
            string path, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

        [DllImport("hid.dll")]
        private static extern bool HidD_GetProductString(
            Microsoft.Win32.SafeHandles.SafeFileHandle device, byte[] buffer, uint length);

        private readonly Stopwatch elapsed = Stopwatch.StartNew();
        /// <summary>
        /// The 256-byte native buffer every record is copied into; zero after Dispose, which
        /// WndProc checks before reading.
        /// </summary>
        private IntPtr buffer;
        private IntPtr current;
        /// <summary>
        /// Seconds on the stopwatch: start opens the counting window, and last is the time of the
        /// latest counted report.
        /// </summary>
        private double start;
        private double last;
        private int reports;
        /// <summary>
        /// Shown until the first movement report, after which Identify replaces it.
        /// </summary>
        public string Name = "Movimente o mouse";
        public double Rate { get; private set; }
        public double Peak { get; private set; }

        public int KnownMaximum;

        public static int MaximumFor(string product)
        {
            // Null counts as empty, and spaces and letter case are ignored; any unmatched name
            // gives 0.
            string normal = (product ?? "").Replace(" ", "").ToUpperInvariant();
            if (normal.Contains("SUPERLIGHT2")) return 8000;
            return 0;
        }

        public MouseHardwareWindow()
        {
            CreateHandle(new CreateParams
            {
                Caption = "Control X mouse reports",
                Parent = new IntPtr(-3)
            });
            // Allocated before registration so it exists once input messages arrive; 256 is also
            // the size WndProc passes to GetRawInputData.
            buffer = Marshal.AllocHGlobal(256);
            Device[] devices = { new Device {
                Page = 0x01,
                Usage = 0x02,
                Flags = 0x00000100,
                Window = Handle
            } };
            // On failure, the handle and buffer are released through Dispose before the Win32
            // error is thrown.
            if (!RegisterRawInputDevices(devices, 1, (uint)Marshal.SizeOf(typeof(Device))))
            {
                Dispose();
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        private void Identify(IntPtr device)
        {
            current = device;
            Rate = Peak = 0;
            reports = 0;
            KnownMaximum = 0;
            uint size = 0;
            // The first call, with a null buffer, only reports the path length; the second call
            // fills the path.
            GetRawInputDeviceInfo(device, 0x20000007, null, ref size);
            Name = "Mouse HID";
            // A length of zero or over 32768 skips the lookup, leaving the generic name and
            // KnownMaximum at 0.
            if (size > 0 && size <= 32768)
            {
                StringBuilder path = new StringBuilder((int)size + 1);
                GetRawInputDeviceInfo(device, 0x20000007, path, ref size);
                try
                {
                    using (Microsoft.Win32.SafeHandles.SafeFileHandle handle = CreateFile(
                        path.ToString(), 0, 3, IntPtr.Zero, 3, 0, IntPtr.Zero))
                    {
                        if (!handle.IsInvalid)
                        {
                            byte[] bytes = new byte[512];
                            if (HidD_GetProductString(handle, bytes, (uint)bytes.Length))
                            {
                                // The product string is UTF-16 in a zero-filled buffer, so
                                // trailing nulls are trimmed; a blank result keeps the generic
                                // name.
                                string value = Encoding.Unicode.GetString(bytes).TrimEnd('\0');
                                if (!String.IsNullOrWhiteSpace(value)) Name = value;
                            }
                        }
                    }
                }
                catch { }
                KnownMaximum = MaximumFor(Name);
            }
        }

        protected override void WndProc(ref Message message)
        {
            if (message.Msg == 0x00FF && buffer != IntPtr.Zero)
            {
                uint size = 256;
                uint headerSize = (uint)Marshal.SizeOf(typeof(Header));
                uint result = GetRawInputData(message.LParam, 0x10000003, buffer, ref size, headerSize);
                // A failed call returns UInt32.MaxValue; the record must also extend 24 bytes past
                // the header so the reads at offsets 12 and 16 stay inside copied data.
                if (result != UInt32.MaxValue && result >= headerSize + 24)
                {
                    Header header = (Header)Marshal.PtrToStructure(buffer, typeof(Header));
                    int x = Marshal.ReadInt32(buffer, (int)headerSize + 12);
                    int y = Marshal.ReadInt32(buffer, (int)headerSize + 16);
                    if (header.Type == 0 && (x != 0 || y != 0))
                    {
                        if (current != header.Device) Identify(header.Device);
                        double now = elapsed.Elapsed.TotalSeconds;
                        // A fresh start, or a gap of over 0.2 s, restarts the window so pauses in
                        // movement do not drag the rate down.
                        if (reports == 0 || now - last > 0.2)
                        {
                            start = now;
                            reports = 0;
                        }
                        reports++;
                        last = now;
                        double window = now - start;
                        if (window >= 1)
                        {
                            // reports minus one counts intervals between reports: 1001 reports
                            // over 1.0 s give 1000 per second, capped at 8000.
                            Rate = Math.Min(8000, (reports - 1) / window);
                            Peak = Math.Max(Peak, Rate);
                            // The report that closes this window also opens the next one, hence a
                            // count of 1.
                            start = now;
                            reports = 1;
                        }
                    }
                }
            }
            base.WndProc(ref message);
        }

        public void Dispose()
        {
            // Registering again with a zero window and a different flag undoes the constructor's
            // registration before the window is destroyed.
            if (Handle != IntPtr.Zero)
            {
                Device[] devices = { new Device {
                    Page = 0x01,
                    Usage = 0x02,
                    Flags = 0x00000001,
                    Window = IntPtr.Zero
                } };
                RegisterRawInputDevices(devices, 1, (uint)Marshal.SizeOf(typeof(Device)));
                DestroyHandle();
            }
            if (buffer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(buffer);
                // Zeroing the pointer makes a repeated Dispose skip the free and stops WndProc
                // from reading it.
                buffer = IntPtr.Zero;
            }
        }
    }
}
