/*
 * Draws a brand mark, the word CONTROL over scaled artwork, and holds the program entry point.
 * Main chooses a mode from its arguments: package verification, rendering a window preview to a
 * PNG, extraction only, or a normal run. The normal run is guarded by a named mutex so a second
 * launch only shows a notice. Command-line modes report their result or failure to a file, while
 * the normal mode shows failures in a message box.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace ControlXBranding
{
    public static class BrandMark
    {
        public static void Draw(Graphics graphics, Image artwork, RectangleF bounds)
        {
            // Saving here and restoring at the end keeps the smoothing and interpolation changes
            // from leaking into the caller's later drawing.
            GraphicsState state = graphics.Save();
            graphics.SmoothingMode = SmoothingMode.AntiAlias;
            graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
            // The word takes the top 24% of the bounds. Its font size is 16.5% of the height,
            // capped at 34 px: a height of 100 gives a 24 px band and 16.5 px text, while a height
            // of 300 gives 34 px text.
            float wordHeight = bounds.Height * 0.24f;
            float fontSize = Math.Min(34, bounds.Height * 0.165f);
            using (Font wordFont = new Font("Segoe UI Variable Display", fontSize, FontStyle.Bold, GraphicsUnit.Pixel))
            using (SolidBrush wordBrush = new SolidBrush(Color.FromArgb(235, 242, 252)))
            using (StringFormat centered = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
            {
                graphics.DrawString("CONTROL", wordFont, wordBrush, new RectangleF(bounds.Left, bounds.Top, bounds.Width, wordHeight), centered);
            }
            if (artwork != null)
            {
                float maxHeight = bounds.Height - wordHeight;
                // The artwork is fitted into 90% of the width and the height left below the word,
                // keeping its aspect ratio. For 200x100 bounds and 400x400 artwork, maxHeight is
                // 76, the scale is min(0.45, 0.19) = 0.19, and the image is drawn at 76x76.
                float scale = Math.Min(bounds.Width * .9f / artwork.Width, maxHeight / artwork.Height);
                float width = artwork.Width * scale, height = artwork.Height * scale;
                // Centres the artwork horizontally and within the band below the word.
                graphics.DrawImage(artwork, bounds.Left + (bounds.Width - width) / 2, bounds.Top + wordHeight + (maxHeight - height) / 2, width, height);
            }
            graphics.Restore(state);
        }
    }
}

internal static class Launcher
{
    [STAThread]
    static int Main(string[] args)
    {
        try
        {
            // These switches are set before any path work, so the later file calls are not held to
            // legacy path handling or the long-path block.
            AppContext.SetSwitch("Switch.System.IO.UseLegacyPathHandling", false);
            AppContext.SetSwitch("Switch.System.IO.BlockLongPaths", false);
            if (args.Length == 2 && args[0] == "--verify-package")
            {
                // The progress callback does nothing. The PASS line is written only if
                // VerifyArchive returns without throwing.
                Package.VerifyArchive(delegate { });
                File.WriteAllText(args[1], "PASS: todos os arquivos do pacote conferidos por SHA-256.\r\n");
                return 0;
            }
            if (args.Length >= 2 && args[0] == "--preview-launcher")
            {
                Application.EnableVisualStyles();
                using (LaunchWindow window = new LaunchWindow())
                using (Bitmap bitmap = new Bitmap(window.Width, window.Height))
                {
                    // The optional integers in args[2] to args[4] default to 78, 0 and 0. A
                    // non-numeric value makes int.Parse throw, and the catch writes that failure
                    // to args[1].
                    window.Preview(args.Length > 2 ? int.Parse(args[2]) : 78, args.Length > 3 ? int.Parse(args[3]) : 0, args.Length > 4 ? int.Parse(args[4]) : 0);
                    window.DrawToBitmap(bitmap, window.ClientRectangle);
                    bitmap.Save(args[1], System.Drawing.Imaging.ImageFormat.Png);
                }
                return 0;
            }
            if (args.Length == 3 && args[0] == "--extract-only")
            {
                string result = Package.Install(delegate { }, args[1]);
                File.WriteAllText(args[2], result + Environment.NewLine);
                return 0;
            }
            bool created;
            // The Local\ prefix scopes the mutex to the current session. If created is false,
            // another instance already owns it.
            using (Mutex single = new Mutex(true, @"Local\ControlX.Portable.Launcher", out created))
            {
                if (!created)
                {
                    MessageBox.Show("O Control X já está aberto. Verifique a barra de tarefas.", "Control X", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return 0;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new LaunchWindow());
                // Runs after Application.Run returns, once the window has closed.
                single.ReleaseMutex();
            }
            return 0;
        }
        catch (Exception ex)
        {
            if (args.Length > 1)
            {
                // In the command-line modes the failure goes to the output file: the second
                // argument for the preview, else the last. A failed write is ignored so the exit
                // code is still 1.
                try { File.WriteAllText(args[args[0] == "--preview-launcher" ? 1 : args.Length - 1], "FAIL: " + ex); } catch { }
            }
            else MessageBox.Show("Não foi possível preparar o aplicativo.\n\n" + ex.Message, "Control X", MessageBoxButtons.OK, MessageBoxIcon.Error);
            // Exit code 1 marks a failure in every mode.
            return 1;
        }
    }
}
