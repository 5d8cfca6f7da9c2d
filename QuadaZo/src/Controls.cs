/*
 * Provides three theme-aware WinForms pieces that take their colours and fonts from Theme: a
 * rounded owner-drawn button, an owner-drawn combo box, and a short animated outline that a host
 * control paints on request. The button and the combo paint themselves in their own OnPaint and
 * OnDrawItem overrides. The pulse has no window of its own. The owner must call Draw from its own
 * painting, and the pulse's timer only invalidates the owner until the animation time has passed.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace QuadaZo
{
    /// <summary>
    /// An owner-drawn rounded button. Primary fills it with the accent; disabled greys it out.
    /// </summary>
    internal sealed class FlatButton : Button
    {
        /// <summary>
        /// Public and mutable; changing it does not repaint, so callers must Invalidate afterwards,
        /// as the menu highlighting does.
        /// </summary>
        public bool Primary;
        /// <summary>
        /// Set by mouse enter and leave; it only affects the fill of non-primary buttons.
        /// </summary>
        private bool hover;
        public FlatButton(string text, bool primary)
        {
            Text = text; Primary = primary; DoubleBuffered = true; Cursor = Cursors.Hand;
            FlatStyle = FlatStyle.Flat; FlatAppearance.BorderSize = 0; Font = Theme.Font(9.5F, true);
        }
        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
            // Clears with the parent's background, or Theme.Card without a parent, so the corners
            // outside the rounded shape blend in.
            g.Clear(Parent != null ? Parent.BackColor : Theme.Card);
            // A primary button is always Theme.Blue whether hovered or not; otherwise hover picks
            // a .25 tint and rest picks CardLift.
            Color fill = Primary ? Theme.Blue : hover ? Theme.Tint(.25F) : Theme.CardLift;
            // Disabled buttons blend their chosen fill toward Theme.Bg by .55 and draw their text
            // in Theme.Muted.
            if (!Enabled) fill = Theme.Mix(fill, Theme.Bg, .55F);
            // The shape is inset by 1 and shrunk by 3 so the outline pen stays inside the client
            // area; corner radius 9.
            using (var path = Theme.Round(new Rectangle(1, 1, Width - 3, Height - 3), 9))
            using (var brush = new SolidBrush(fill))
            using (var pen = new Pen(Primary ? fill : Theme.Border)) { g.FillPath(brush, path); g.DrawPath(pen, path); }
            // The text is centred over the whole client area and cut with an ellipsis when too
            // wide.
            TextRenderer.DrawText(g, Text, Font, ClientRectangle, Enabled ? Color.White : Theme.Muted,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// A combo box whose items are drawn in the theme colours.
    /// </summary>
    internal sealed class StyledCombo : ComboBox
    {
        /// <summary>
        /// OwnerDrawFixed is what makes OnDrawItem run for every item, each 26 pixels high.
        /// </summary>
        public StyledCombo()
        { DrawMode = DrawMode.OwnerDrawFixed; FlatStyle = FlatStyle.Flat; ItemHeight = 26; Font = Theme.Font(10); }
        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // The selected item gets a .35 tint; the others use the box's own BackColor.
            using (var back = new SolidBrush((e.State & DrawItemState.Selected) != 0 ? Theme.Tint(.35F) : BackColor))
                e.Graphics.FillRectangle(back, e.Bounds);
            // Index is -1 when the box paints with no item, so then only the background is filled.
            if (e.Index >= 0) TextRenderer.DrawText(e.Graphics, GetItemText(Items[e.Index]), Font, e.Bounds, ForeColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }
    }

    /// <summary>
    /// A short accent pulse over its owner: Fire starts it, Draw paints it while it runs and a
    /// timer repaints the owner until it ends. Nothing moves while Theme.Motion is off.
    /// </summary>
    internal sealed class UiBulletPulse : IDisposable
    {
        /// <summary>
        /// Duration of one pulse in milliseconds.
        /// </summary>
        const int Length = 300;
        private readonly Control owner;
        /// <summary>
        /// 16 ms ticks give roughly 60 repaints a second; a WinForms timer ticks on the UI thread.
        /// </summary>
        private readonly Timer timer = new Timer { Interval = 16 };
        private readonly Stopwatch clock = new Stopwatch();
        public UiBulletPulse(Control owner)
        {
            this.owner = owner;
            // After the time is up the tick stops and resets the clock but still invalidates once
            // more, so the final repaint finds the clock stopped and erases the outline.
            timer.Tick += delegate { if (clock.ElapsedMilliseconds >= Length) { timer.Stop(); clock.Reset(); } owner.Invalidate(); };
        }
        public void Fire()
        {
            // With motion off neither the clock nor the timer starts, so Draw always returns
            // without painting.
            if (!Theme.Motion) return;
            // Restart begins a running pulse again from zero.
            clock.Restart(); timer.Start();
        }
        public void Draw(Graphics g, Rectangle bounds)
        {
            // Nothing is drawn once the clock is stopped or the pulse time has passed.
            if (!clock.IsRunning || clock.ElapsedMilliseconds >= Length) return;
            // t runs from 0 to 1 over the pulse: alpha fades from 140 to 0 while the pen widens
            // from 1 to 4, so at 150 ms t is .5, alpha 70 and width 2.5.
            float t = clock.ElapsedMilliseconds / (float)Length;
            // The caller's smoothing mode is saved and restored, so its later drawing is
            // unchanged.
            SmoothingMode smoothing = g.SmoothingMode; g.SmoothingMode = SmoothingMode.AntiAlias;
            // A radius of half the height makes the outline a pill around the bounds, inset by one
            // pixel.
            using (var path = Theme.Round(Rectangle.Inflate(bounds, -1, -1), bounds.Height / 2))
            using (var pen = new Pen(Color.FromArgb((int)(140 * (1 - t)), Theme.Blue), 1 + 3 * t)) g.DrawPath(pen, path);
            g.SmoothingMode = smoothing;
        }
        /// <summary>
        /// Only the timer holds resources; the stopwatch needs no disposal.
        /// </summary>
        public void Dispose() { timer.Dispose(); }
    }
}
