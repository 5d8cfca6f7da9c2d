/*
 * The program either runs a headless self-test or starts the Windows Forms app, and it defines the
 * custom-painted controls that the window builds on. In self-test mode, `Inference.BufferTests`
 * collects result lines, which are written to the path given on the command line.
 * `NumericValueBox` and `AdjustmentRow` take their value from a `NumericUpDown`: they edit it
 * through clamped writes and repaint from its `ValueChanged` event. `StartupBanner` is driven by
 * awaited `Step` calls, `MetricTile` restyles a label the caller keeps updating, and `PcSummary`
 * and `WelcomeLabel` draw system details and a greeting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
namespace QuadaZo
{
    internal static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            // Self-test mode needs exactly two arguments, the flag and an output path; any other
            // argument list opens the window instead.
            if (args.Length == 2 && args[0] == "--self-test")
            {
                try
                {
                    var lines = new List<string>();
                    // The lines are written only after `BufferTests` returns, so an exception
                    // skips the list write and leaves only the FAIL text.
                    Inference.BufferTests(lines);
                    System.IO.File.WriteAllLines(args[1], lines);
                    return 0;
                }
                catch (Exception ex)
                {
                    // As in the launcher, a failed write of the FAIL line still returns 1.
                    try { System.IO.File.WriteAllText(args[1], "FAIL: " + ex); } catch { }
                    return 1;
                }
            }
            // Both calls must come before the first window is created, which is why they precede
            // `Application.Run`.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
            return 0;
        }
    }
    /// <summary>
    /// The wrapped `NumericUpDown` holds the value, and this control only shows and edits it. A
    /// borderless `TextBox` sits in the middle, with 40-pixel click zones at the left edge (minus)
    /// and the right edge (plus).
    /// </summary>
    internal sealed class NumericValueBox : UserControl
    {
        private readonly NumericUpDown source;
        private readonly TextBox editor = new TextBox
        {
            BorderStyle = BorderStyle.None,
            TextAlign = HorizontalAlignment.Center
        };
        private readonly string unit;
        /// <summary>
        /// True only while `RefreshValue` rewrites the editor text, and `Commit` returns early
        /// during that time.
        /// </summary>
        private bool updating;
        /// <summary>
        /// -1 means the pointer is over the left zone, 1 the right zone and 0 the middle; `OnPaint`
        /// highlights the matching zone.
        /// </summary>
        private int hoverSide;
        public NumericValueBox(NumericUpDown number, string suffix)
        {
            source = number; unit = suffix;
            DoubleBuffered = true; BackColor = Theme.Card;
            editor.BackColor = Theme.CardLift; editor.ForeColor = Color.White; editor.Font = Theme.Font(10, true);
            editor.AccessibleName = number.AccessibleName;
            Controls.Add(editor);
            // Return commits the typed text and Up/Down step by `Increment`; suppressing the key
            // press stops the `TextBox` from also handling those keys.
            editor.KeyDown += delegate(object s, KeyEventArgs e)
            { if (e.KeyCode == Keys.Return) { Commit(); e.SuppressKeyPress = true; } if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down) { Step(e.KeyCode == Keys.Up ? 1 : -1); e.SuppressKeyPress = true; } };
            editor.Leave += delegate { Commit(); };
            // Changes made elsewhere, such as by the slider sharing this `NumericUpDown`, reach
            // the text through this handler. `Dispose` detaches it again.
            source.ValueChanged += RefreshValue;
            RefreshValue(this, EventArgs.Empty);
            Cursor = Cursors.Hand; TabStop = false;
            MouseMove += delegate(object s, MouseEventArgs e)
            {
                // With `Width` 189, X below 40 gives -1, X of 149 or more gives 1 and anything
                // between gives 0. The control repaints only when the side changes.
                int side = e.X < 40 ? -1 : e.X >= Width - 40 ? 1 : 0;
                if (side != hoverSide) { hoverSide = side; Invalidate(); }
            };
            MouseLeave += delegate { hoverSide = 0; Invalidate(); };
        }
        private void RefreshValue(object s, EventArgs e)
        {
            // The source can still raise `ValueChanged` after this control is disposed, so the
            // handler ignores it then.
            if (IsDisposed) return;
            updating = true; editor.Text = source.Value.ToString("0"); updating = false; Invalidate();
        }
        /// <summary>
        /// Text that fails to parse leaves the source untouched, and the closing `RefreshValue`
        /// puts the current value back into the box, so invalid input simply reverts. Valid input
        /// is rounded with `Math.Round`'s default to-even rule (2.5 becomes 2) and clamped, because
        /// an out-of-range `Value` would throw. With limits 0–100, "150" becomes 100.
        /// </summary>
        private void Commit()
        {
            if (updating) return;
            decimal value;
            if (decimal.TryParse(editor.Text, out value))
                source.Value = Math.Max(source.Minimum, Math.Min(source.Maximum, Math.Round(value)));
            RefreshValue(this, EventArgs.Empty);
        }
        /// <summary>
        /// Committing first makes any half-typed number the base of the step. Example: Value 99,
        /// Increment 5, Maximum 100 gives 100 rather than 104.
        /// </summary>
        internal void Step(int direction)
        {
            Commit();
            source.Value = Math.Max(source.Minimum, Math.Min(source.Maximum, source.Value + direction * source.Increment));
        }
        protected override void OnLayout(LayoutEventArgs e)
        {
            // The editor starts at x 44, just past the left zone. Its width `Width-120` ends at
            // `Width-76`, which leaves room for the unit text and the right zone; at `Width` 189
            // it is 69 pixels wide.
            base.OnLayout(e); editor.SetBounds(44, 11, Math.Max(20, Width - 120), 23);
        }
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            // A click in the middle focuses the editor with all text selected, so typing replaces
            // the value.
            if (e.X < 40) Step(-1); else if (e.X >= Width - 40) Step(1); else { editor.Focus(); editor.SelectAll(); }
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e); Graphics g = e.Graphics; g.Clear(Theme.Card);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // `ContainsFocus` is true while the inner editor has focus, which switches the border
            // to the blue mix.
            using (var p = Theme.Round(new Rectangle(1, 1, Width - 3, Height - 3), 11))
            using (var fill = new SolidBrush(Theme.CardLift))
            using (var border = new Pen(ContainsFocus ? Theme.Mix(Theme.Blue, Theme.Border, .4F) : Theme.Mix(Theme.Border, Theme.CardLift, .3F)))
            { g.FillPath(fill, p); g.DrawPath(border, p); }
            // n = 0 paints the left minus zone at x 3 and n = 1 the right plus zone at `Width-39`.
            // Both get the same horizontal stroke, and only the plus zone adds the vertical one.
            for (int n = 0; n < 2; n++)
            {
                int direction = n == 0 ? -1 : 1;
                Rectangle zone = new Rectangle(direction < 0 ? 3 : Width - 39, 3, 36, Height - 7);
                using (var p = Theme.Round(zone, 7))
                using (var fill = new SolidBrush(hoverSide == direction ? Theme.Tint(.32F) : Theme.Card)) g.FillPath(fill, p);
                int middle = zone.Left + zone.Width / 2;
                using (var pen = new Pen(hoverSide == direction ? Color.White : Theme.Mix(Theme.Muted, Color.White, .5F), 2F))
                {
                    g.DrawLine(pen, middle - 6, Height / 2, middle + 6, Height / 2);
                    if (direction > 0) g.DrawLine(pen, middle, Height / 2 - 6, middle, Height / 2 + 6);
                }
            }
            // The unit sits between `Width-74` and `Width-44`, after the editor's end at
            // `Width-76` and before the plus zone.
            using (var f = Theme.Font(8)) TextRenderer.DrawText(g, unit, f, new Rectangle(Width - 74, 12, 30, 20), Theme.Muted, TextFormatFlags.HorizontalCenter);
        }
        protected override void Dispose(bool disposing)
        { if (disposing) source.ValueChanged -= RefreshValue; base.Dispose(disposing); }
    }
    /// <summary>
    /// The caption sits top-left and a 189-pixel `NumericValueBox` top-right, with the slider
    /// spanning the full width below. The box and the slider get the same `NumericUpDown`, so each
    /// change to it reaches both.
    /// </summary>
    internal sealed class AdjustmentRow : UserControl
    {
        private readonly ReadableLabel caption;
        private readonly NumericValueBox value;
        private readonly ValueSlider slider;
        public AdjustmentRow(NumericUpDown source, string title, string unit)
        {
            BackColor = Theme.Card; DoubleBuffered = true;
            caption = new ReadableLabel
            { BackColor = Color.Transparent, Text = title, ForeColor = Theme.Muted, Font = Theme.Font(9.5F), AutoEllipsis = true };
            value = new NumericValueBox(source, unit);
            slider = new ValueSlider(source);
            Controls.Add(caption); Controls.Add(value); Controls.Add(slider);
        }
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            // Layout can be requested before the constructor has created all three children, so
            // positioning waits until they exist.
            if (caption == null || value == null || slider == null) return;
            // Caption width `Width-207` leaves room for the value box plus a gap. At `Width` 400
            // the caption is 193 wide and the box starts at x 207.
            caption.SetBounds(4, 9, Math.Max(30, Width - 207), 24);
            value.SetBounds(Math.Max(0, Width - 193), 0, 189, 42);
            slider.SetBounds(0, 43, Width, 25);
        }
    }
    /// <summary>
    /// Enabled labels paint as a normal `Label`. Disabled ones are drawn with `TextRenderer` in
    /// their own `ForeColor`, so they keep their colour instead of the system's greyed look.
    /// </summary>
    internal class ReadableLabel : Label
    {
        protected override void OnPaint(PaintEventArgs e)
        {
            if (Enabled) { base.OnPaint(e); return; }
            TextFormatFlags flags = TextFormatFlags.NoPrefix | TextFormatFlags.WordBreak;
            // Only these four alignments add flags, and any other `TextAlign` leaves the text
            // drawn from the top-left.
            switch (TextAlign)
            {
                case ContentAlignment.MiddleLeft: flags |= TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.MiddleCenter: flags |= TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter; break;
                case ContentAlignment.TopCenter: flags |= TextFormatFlags.HorizontalCenter; break;
                case ContentAlignment.MiddleRight: flags |= TextFormatFlags.Right | TextFormatFlags.VerticalCenter; break;
            }
            if (AutoEllipsis) flags |= TextFormatFlags.EndEllipsis;
            // The text box is inset by `Padding` and kept at least 1 pixel on each side.
            Rectangle box = new Rectangle(Padding.Left, Padding.Top,
                Math.Max(1, Width - Padding.Horizontal), Math.Max(1, Height - Padding.Vertical));
            TextRenderer.DrawText(e.Graphics, Text, Font, box, ForeColor, flags);
        }
    }
    /// <summary>
    /// The heading "RESPOSTA" selects the response-time variant, and any other heading gives the
    /// FPS variant. The caller owns the number label and sets its text, while this tile positions
    /// it and resizes its font.
    /// </summary>
    internal sealed class MetricTile : Surface
    {
        private readonly bool fps;
        private readonly ReadableLabel value;
        private readonly ReadableLabel title = new ReadableLabel();
        private readonly ReadableLabel note = new ReadableLabel();
        public MetricTile(string heading, ReadableLabel number)
        {
            fps = heading != "RESPOSTA";
            value = number; BackColor = Theme.Bg;
            title.Text = fps ? "FPS MÁXIMO" : "TEMPO DE RESPOSTA";
            title.Font = Theme.Font(9, true); title.ForeColor = Theme.Muted;
            value.Font = Theme.Font(24, true);
            // Text starting with a digit uses 24-point type and other text 12-point, so "120" is
            // drawn large and a word is drawn small. A font is replaced, and the old one disposed,
            // only when the size really changes.
            value.TextChanged += delegate
            {
                float size = StartsWithDigit(value.Text) ? 24 : 12;
                if (Math.Abs(value.Font.Size - size) > 0.1F)
                { Font old = value.Font; value.Font = Theme.Font(size, true); old.Dispose(); }
            };
            value.ForeColor = Color.White;
            note.Text = fps ? "Pico real do jogo" : "Captura e processamento";
            note.Font = Theme.Font(8); note.ForeColor = Theme.Muted;
            title.BackColor = value.BackColor = note.BackColor = Color.Transparent;
            Controls.Add(title); Controls.Add(value); Controls.Add(note);
            Resize += delegate { Arrange(); };
            Arrange();
        }
        private static bool StartsWithDigit(string text)
        { return !string.IsNullOrEmpty(text) && char.IsDigit(text[0]); }
        private void Arrange()
        {
            // The labels start near x 70 to clear the icon drawn between x 16 and 54.
            title.SetBounds(69, 12, Math.Max(20, Width - 84), 18);
            value.SetBounds(67, 31, Math.Max(20, Width - 82), 40);
            note.SetBounds(70, 73, Math.Max(20, Width - 85), 18);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Below 4 pixels the rounded bounds `Width-3` by `Height-3` would have no usable size,
            // so nothing is drawn.
            if (Width < 4 || Height < 4) return;
            Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias; g.Clear(Theme.Bg);
            Rectangle bounds = new Rectangle(1, 1, Width - 3, Height - 3);
            using (var p = Theme.Round(bounds, 13))
            using (var b = new LinearGradientBrush(bounds, Theme.CardLift, Theme.Card, 75F))
            using (var border = new Pen(Theme.Border)) { g.FillPath(b, p); g.DrawPath(border, p); }
            using (var halo = new SolidBrush(Theme.Tint(.13F))) g.FillEllipse(halo, 16, 27, 38, 38);
            using (var pen = new Pen(Theme.Mix(Theme.Blue, Color.White, .35F), 1.6F))
            {
                // The FPS icon is a small monitor with a rising line. The response icon is a clock
                // face with two hands.
                if (fps)
                {
                    g.DrawRectangle(pen, 25, 37, 20, 14);
                    g.DrawLine(pen, 31, 55, 39, 55);
                    g.DrawLine(pen, 35, 51, 35, 55);
                    g.DrawLines(pen, new Point[] { new Point(28, 47), new Point(32, 43), new Point(36, 45), new Point(42, 39) });
                }
                else
                {
                    g.DrawEllipse(pen, 25, 36, 20, 20);
                    g.DrawLine(pen, 35, 40, 35, 46);
                    g.DrawLine(pen, 35, 46, 40, 49);
                }
            }
        }
    }
    /// <summary>
    /// The display name is read once, when the class is first used. If the call fails, throws or
    /// returns only whitespace, `Environment.UserName` is used instead.
    /// </summary>
    internal static class WindowsPerson
    {
        [DllImport("secur32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool GetUserNameEx(int format, System.Text.StringBuilder text, ref uint size);
        static string Read()
        {
            // The buffer holds 256 characters, and the result is taken only when the call
            // succeeds.
            try { uint size = 256; var sb = new System.Text.StringBuilder((int)size);
                if (GetUserNameEx(3, sb, ref size) && !string.IsNullOrWhiteSpace(sb.ToString())) return sb.ToString().Trim(); }
            catch { }
            return Environment.UserName;
        }
        public static readonly string Name = Read();
    }
    /// <summary>
    /// The banner fills its parent, and callers await `Step` to advance both the message and the
    /// progress bar.
    /// </summary>
    internal sealed class StartupBanner : Control
    {
        private double progress;
        private string message = "Preparando seu painel…";
        public StartupBanner()
        {
            DoubleBuffered = true; Dock = DockStyle.Fill; BackColor = Theme.Bg;
            AccessibleName = "Inicialização do Control X";
        }
        public async Task Step(string text, double value)
        {
            // Progress is clamped to 0–1, so 1.4 draws a full bar and -0.2 draws none.
            progress = Math.Max(0, Math.Min(1D, value));
            // Without motion, the text appears at once and a single yield lets the banner repaint
            // before the caller continues.
            if (!Theme.Motion) { message = text; Invalidate(); await Task.Yield(); return; }
            // A typewriter effect reveals two more characters every 12 ms. A 5-character text
            // shows 0, 2 and 4 characters, and the assignment after the loop shows all 5. The loop
            // stops if the control is disposed during a delay.
            for (int i = 0; i <= text.Length; i += 2)
            {
                if (IsDisposed) return;
                message = text.Substring(0, Math.Min(i, text.Length)); Invalidate(); await Task.Delay(12);
            }
            message = text; Invalidate();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Graphics g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(Theme.Bg);
            // The card is at most 640 pixels wide with a 48-pixel margin, 310 pixels tall and
            // centred.
            int w = Math.Min(640, Width - 48), h = 310;
            Rectangle card = new Rectangle((Width - w) / 2, (Height - h) / 2, w, h);
            using (var p = Theme.Round(card, 22))
            using (var fill = new LinearGradientBrush(card, Theme.Tint(.13F), Theme.Card, 65F))
            using (var border = new Pen(Theme.Mix(Theme.Border, Theme.Blue, .3F)))
            { g.FillPath(fill, p); g.DrawPath(border, p); }
            Rectangle badge = new Rectangle(card.X + 28, card.Y + 26, 124, 27);
            using (var p = Theme.Round(badge, 8)) using (var b = new SolidBrush(Theme.Tint(.2F))) g.FillPath(b, p);
            using (var f = Theme.Font(9f, true))
                TextRenderer.DrawText(g, "#NÚMERO 1", f, badge, Theme.Mix(Theme.Blue, Color.White, .6F),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            using (var f = Theme.Font(30, true))
                TextRenderer.DrawText(g, "CONTROL X", f, new Rectangle(card.X + 27, card.Y + 77, w - 54, 58), Color.White, TextFormatFlags.NoPadding);
            using (var f = Theme.Font(10))
                TextRenderer.DrawText(g, "Seu painel está quase pronto.", f, new Rectangle(card.X + 30, card.Y + 143, w - 60, 27), Theme.Muted, TextFormatFlags.NoPadding);
            using (var f = Theme.Font(11, true))
                TextRenderer.DrawText(g, message, f, new Rectangle(card.X + 30, card.Y + 204, w - 60, 27), Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding);
            using (var track = new Pen(Theme.Border, 5)) { track.StartCap = track.EndCap = LineCap.Round;
                g.DrawLine(track, card.X + 31, card.Bottom - 38, card.Right - 31, card.Bottom - 38); }
            // The track runs 31 pixels in from each card edge, so its length is `w-62`. At w = 640
            // and progress 0.5 the blue fill is 289 pixels long.
            if (progress > 0) using (var fill = new Pen(Theme.Blue, 5)) { fill.StartCap = fill.EndCap = LineCap.Round;
                g.DrawLine(fill, card.X + 31, card.Bottom - 38, card.X + 31 + (int)((w - 62) * progress), card.Bottom - 38); }
        }
    }
    /// <summary>
    /// Spec strings are pulled through the delegate on every paint, while RAM is measured once at
    /// construction. Index 0 is the PC name, with the machine name used when blank; 1 and 2 fill
    /// the processor and video rows.
    /// </summary>
    internal sealed class PcSummary : Control
    {
        private readonly Func<string[]> specs;
        private readonly string ram;
        public PcSummary(Func<string[]> read)
        {
            specs = read; DoubleBuffered = true;
            // `GlobalMemoryStatusEx` requires the length field to hold the struct size before the
            // call.
            Memory memory = new Memory { length = (uint)Marshal.SizeOf(typeof(Memory)) };
            // `total` is physical memory in bytes divided by 2^30, so 17179869184 bytes shows "16
            // GB". If the call fails, the fixed text shown is "Não identificada".
            ram = GlobalMemoryStatusEx(ref memory) ? (memory.total / 1073741824D).ToString("0.#") + " GB" : "Não identificada";
            AccessibleName = "Informações do PC";
        }
        /// <summary>
        /// Field order and widths follow `MEMORYSTATUSEX`: two 32-bit fields followed by seven
        /// 64-bit counters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Memory
        {
            public uint length, load;
            public ulong total, available, page, availablePage, virtualTotal, availableVirtual, extended;
        }
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalMemoryStatusEx(ref Memory memory);
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; g.Clear(Theme.Card);
            string[] values = specs();
            string[] labels = new string[] { "PC", "PROCESSADOR", "PLACA DE VÍDEO", "MEMÓRIA RAM" };
            string[] items = new string[] { string.IsNullOrWhiteSpace(values[0]) ? Environment.MachineName : values[0],
                values[1], values[2], ram };
            // The rows are 27 pixels apart, with a 112-pixel label column and the value column
            // starting at x 115.
            for (int i = 0; i < 4; i++)
            {
                using (var f = Theme.Font(8, true)) TextRenderer.DrawText(g, UiLanguage.T(labels[i]), f,
                    new Rectangle(0, i * 27, 112, 24), Theme.Muted, TextFormatFlags.VerticalCenter);
                using (var f = Theme.Font(9, true)) TextRenderer.DrawText(g, items[i], f,
                    new Rectangle(115, i * 27, Math.Max(10, Width - 118), 24), Color.White,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter);
            }
        }
    }
    /// <summary>
    /// Text holding ", " is split there: the part up to and including the separator is drawn white,
    /// and the rest bold in a blue tint, underlined while hovered. Text without ", " paints as a
    /// `ReadableLabel`.
    /// </summary>
    internal sealed class WelcomeLabel : ReadableLabel
    {
        private readonly ToolTip tip = new ToolTip
        { InitialDelay = 250, ReshowDelay = 100, AutoPopDelay = 5000 };
        private bool hover;
        public WelcomeLabel()
        {
            DoubleBuffered = true;
            MouseEnter += delegate { hover = true;
                // The tooltip is set only for split texts, and an empty string clears it for
                // others.
                tip.SetToolTip(this, Text.Contains(", ") ? UiLanguage.T("Ver meu perfil") : ""); Invalidate(); };
            MouseLeave += delegate { hover = false; Invalidate(); };
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            int split = Text.IndexOf(", ", StringComparison.Ordinal);
            if (split < 0) { base.OnPaint(e); return; }
            // For "Olá, X", split is 3, the greeting is "Olá, " and the name is "X".
            string greeting = Text.Substring(0, split + 2), name = Text.Substring(split + 2);
            TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding;
            // The greeting is measured with the same `NoPadding` rule used to draw it, so the name
            // starts right where the greeting ends.
            Size first = TextRenderer.MeasureText(e.Graphics, greeting, Font, Size.Empty,
                TextFormatFlags.SingleLine | TextFormatFlags.NoPadding);
            TextRenderer.DrawText(e.Graphics, greeting, Font, new Rectangle(0, 0, Width, Height), Color.White, flags);
            using (var bold = new Font(Font, hover ? FontStyle.Bold | FontStyle.Underline : FontStyle.Bold))
                TextRenderer.DrawText(e.Graphics, name, bold,
                    new Rectangle(first.Width, 0, Math.Max(1, Width - first.Width), Height),
                    Theme.Mix(Theme.Blue, Color.White, .4F), flags | TextFormatFlags.EndEllipsis);
        }
        /// <summary>
        /// The tooltip is owned by this label and is disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        { if (disposing) tip.Dispose(); base.Dispose(disposing); }
    }
}
