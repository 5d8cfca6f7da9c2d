/*
 * Shows a borderless splash that runs Package.Install on a worker thread, passes its progress back
 * to the UI thread through a Progress object, then starts the unpacked executable from the
 * returned folder and closes. Painting reads only three fields: percent, status and failure.
 * OnShown, Fail and Preview change the picture by setting those fields and calling Invalidate. A
 * non-null failure switches the status line, the bar colour and the detail text to the error look.
 * It also reveals the close button, the only way out of a failed launch.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using ControlXBranding;

/// <summary>
/// The launcher's window: the brand mark, a status line and a progress bar. When shown it unpacks
/// the app, starts it and closes; a failure stays on screen with its message.
/// </summary>
internal sealed class LaunchWindow : Form
{
    /// <summary>
    /// Status lines indexed by Preview's step argument; status starts at index 0 before any
    /// progress arrives.
    /// </summary>
    static readonly string[] Steps = { "Preparando Control X...", "Verificando arquivos do aplicativo...", "Verificando pacote..." };
    static readonly Color Back = Color.FromArgb(8, 12, 24), Track = Color.FromArgb(38, 52, 86), Accent = Color.FromArgb(59, 130, 246);
    /// <summary>
    /// Hidden until Fail runs; with FormBorderStyle.None the window has no title bar to close it
    /// by.
    /// </summary>
    private readonly Button close = new Button { Text = "Fechar", Visible = false, FlatStyle = FlatStyle.Flat, ForeColor = Color.White };
    private int percent;
    /// <summary>
    /// failure stays null until a failure occurs; painting tests it against null, so even an empty
    /// string switches to the failure look.
    /// </summary>
    private string status = Steps[0], failure;

    public LaunchWindow()
    {
        Text = "Control X"; FormBorderStyle = FormBorderStyle.None; StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(480, 300); BackColor = Back; DoubleBuffered = true;
        close.SetBounds(370, 250, 90, 32);
        close.Click += delegate { Close(); };
        Controls.Add(close);
    }

    /// <summary>
    /// Sets what is drawn, without running anything: step 0, 1 or 2 picks the status line, and
    /// failed 1 draws the failure state.
    /// </summary>
    public void Preview(int percent, int step, int failed)
    {
        // Steps[step] throws for a step outside 0 to 2; percent is not range-checked here because
        // painting clamps it.
        this.percent = percent; status = Steps[step];
        // An empty message is enough to draw the failure state, because painting checks failure
        // for null rather than for text.
        if (failed == 1) Fail(""); else Invalidate();
    }

    private void Fail(string message)
    {
        failure = message; close.Visible = true; Invalidate();
    }

    /// <summary>
    /// Any exception from installing or starting the process is caught below and shown with Fail,
    /// so the async void handler never lets one escape.
    /// </summary>
    protected override async void OnShown(EventArgs e)
    {
        base.OnShown(e);
        try
        {
            // Created on the UI thread, so each Report is posted back to it and the lambda can set
            // fields and Invalidate without touching the form from the worker.
            var progress = new Progress<Tuple<int, string>>(report => { percent = report.Item1; status = report.Item2; Invalidate(); });
            // Report is called through IProgress because Progress<T> implements it explicitly;
            // Install runs on the thread pool and its returned folder is awaited here.
            string folder = await Task.Run(() => Package.Install((value, text) => ((IProgress<Tuple<int, string>>)progress).Report(Tuple.Create(value, text)), null));
            // The executable is started directly, not through the shell, with its own folder as
            // the working directory so relative paths resolve there.
            Process.Start(new ProcessStartInfo(Path.Combine(folder, "QuadaZo.exe")) { WorkingDirectory = folder, UseShellExecute = false });
            // Close only follows a successful Process.Start; if starting throws, the window stays
            // and shows the error instead.
            Close();
        }
        catch (Exception ex) { Fail(ex.Message); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        Graphics g = e.Graphics;
        g.Clear(Back);
        // The brand mark takes a 120-pixel band with 40-pixel margins; the status line below
        // begins at y 150.
        BrandMark.Draw(g, null, new RectangleF(40, 40, ClientSize.Width - 80, 120));
        // The fixed failure heading replaces the status text once failure is set; the actual
        // message is drawn lower down.
        using (var font = new Font("Segoe UI", 10))
            TextRenderer.DrawText(g, failure == null ? status : "Não foi possível preparar o aplicativo.", font, new Rectangle(40, 150, ClientSize.Width - 80, 24),
                failure == null ? Color.FromArgb(190, 204, 229) : Color.FromArgb(255, 137, 146), TextFormatFlags.HorizontalCenter);
        // Track and fill share this rectangle: 8 pixels high, inset 40 on each side.
        Rectangle bar = new Rectangle(40, 190, ClientSize.Width - 80, 8);
        using (var track = new SolidBrush(Track)) g.FillRectangle(track, bar);
        // The fill width is the bar width times percent clamped to 0 through 100, divided as
        // integers: at 480 wide the bar is 400, so 37 percent fills 400*37/100 = 148 pixels.
        using (var fill = new SolidBrush(failure == null ? Accent : Color.FromArgb(185, 25, 42)))
            g.FillRectangle(fill, bar.X, bar.Y, bar.Width * Math.Max(0, Math.Min(100, percent)) / 100, bar.Height);
        // The message wraps within a 36-pixel box above the close button and is cut with an
        // ellipsis if longer.
        if (failure != null)
            using (var font = new Font("Segoe UI", 9))
                TextRenderer.DrawText(g, failure, font, new Rectangle(40, 210, ClientSize.Width - 80, 36), Color.FromArgb(136, 150, 182),
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis);
    }
}
