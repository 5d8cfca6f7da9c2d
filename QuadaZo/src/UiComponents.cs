/*
 * Custom-drawn WinForms controls that paint with Theme colors and rounded paths. They are a scroll
 * panel that keeps an inner auto-scrolling surface's native bar out of view and draws its own
 * rail, selectable tiles and color swatches that act as push buttons, a rounded bordered surface,
 * a slider bound to a NumericUpDown, and a card panel with a rounded gradient border. Each control
 * keeps its own hover, focus or selection flags and repaints through Invalidate. Tiles and
 * swatches turn Enter and Space into Click, so callers can handle keyboard and mouse in one Click
 * handler. The slider and its NumericUpDown share one value: the slider writes Number.Value and
 * repaints on ValueChanged.
 */
namespace QuadaZo
{
    using System;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Windows.Forms;

    /// <summary>
    /// Children go into Content. Content is made wider than the viewport by the system scroll bar
    /// width, and the viewport crops that strip, so the native bar stays hidden while DarkRail at
    /// the right edge shows the position.
    /// </summary>
    internal sealed class DarkScrollPanel : Surface
    {
        /// <summary>
        /// Fixed-size parent of content; the part of content that extends past its right edge is
        /// not shown.
        /// </summary>
        private readonly Surface viewport = new Surface();
        private readonly ClippedScrollSurface content = new ClippedScrollSurface();
        private readonly DarkRail rail;
        /// <summary>
        /// Reentrancy guard: Arrange sets bounds and padding and calls PerformLayout, which raises
        /// content.Layout, which calls Arrange again.
        /// </summary>
        private bool arranging;
        /// <summary>
        /// Size last used for content.Region, so a new Region is built only when the viewport size
        /// changes.
        /// </summary>
        private Size clippedSize;
        public Surface Content { get { return content; } }
        /// <summary>
        /// Largest scroll offset, recomputed by SyncRail; 0 means everything fits and the rail is
        /// hidden.
        /// </summary>
        public int Maximum { get; private set; }
        /// <summary>
        /// AutoScrollPosition reports the offset as a negative Y, so it is negated; a position of
        /// (0,-120) gives 120.
        /// </summary>
        public int Value { get { return Math.Max(0, -content.AutoScrollPosition.Y); } }
        public DarkScrollPanel()
        {
            BackColor = Theme.Bg;
            AutoScroll = false; viewport.BackColor = content.BackColor = Theme.Bg;
            content.AutoScroll = true;
            // Arrange and SyncRail skip their work while rail is still null.
            rail = new DarkRail(this);
            viewport.Controls.Add(content);
            Controls.Add(viewport); Controls.Add(rail);
            // A layout of content, such as children being added or resized, re-arranges the panel;
            // native scrolling of content only refreshes the rail.
            content.Layout += (s, e) => Arrange();
            content.Scroll += (s, e) => SyncRail();
        }
        protected override void OnLayout(LayoutEventArgs e) { base.OnLayout(e); Arrange(); }
        private void Arrange()
        {
            if (arranging || rail == null || this.IsDisposed) return; arranging = true;
            try
            {
                const int RailWidth = 12;
                // The viewport gets the client width minus the 12 px rail, never below 1; a
                // 400x300 client gives a 388x300 viewport and a rail at x=388.
                int viewportWidth = Math.Max(1, ClientSize.Width - RailWidth), viewportHeight = Math.Max(1, ClientSize.Height);
                viewport.SetBounds(0, 0, viewportWidth, viewportHeight);
                rail.SetBounds(viewportWidth, 0, RailWidth, viewportHeight);
                // Content is wider by the scroll bar width, so its native vertical bar lies past
                // the viewport's right edge; with a 17 px bar, content is 405 wide inside a 388
                // wide viewport.
                content.SetBounds(0, 0, viewportWidth + SystemInformation.VerticalScrollBarWidth, viewportHeight);
                // The Region clips content to the visible viewport size; the old Region is
                // disposed only after the new one is assigned.
                if (clippedSize != new Size(viewportWidth, viewportHeight)) { clippedSize = new Size(viewportWidth, viewportHeight); var previous = content.Region; content.Region = new Region(new Rectangle(Point.Empty, clippedSize)); if (previous != null) previous.Dispose(); }
                // While the native bar is hidden, right padding of the bar's width keeps the
                // usable width the same as when the bar shows, so children lay out in one width
                // either way. Each layout can show or hide the bar again, so up to three passes
                // let it settle.
                for (int pass = 0; pass < 3; pass++)
                {
                    int right = content.VerticalScroll.Visible ? 0 : SystemInformation.VerticalScrollBarWidth;
                    if (content.Padding.Right != right) content.Padding = new Padding(0, 0, right, 0);
                    content.PerformLayout();
                }
                SyncRail();
            }
            finally { arranging = false; }
        }
        private void SyncRail()
        {
            if (rail == null || this.IsDisposed) return;
            // Scrollable height minus visible height; a 900 px display rectangle in a 300 px
            // client gives 600.
            Maximum = Math.Max(0, content.DisplayRectangle.Height - content.ClientSize.Height);
            rail.Visible = Maximum > 0; rail.Invalidate();
        }
        /// <summary>
        /// The value is clamped to 0..Maximum; AutoScrollPosition is set with a positive offset
        /// even though it reads back negative.
        /// </summary>
        public void ScrollTo(int value) { content.AutoScrollPosition = new Point(0, Math.Max(0, Math.Min(Maximum, value))); SyncRail(); }
        public void ScrollBy(int amount) { ScrollTo(Value + amount); }
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            // Delta/120 counts whole notches by integer division, and each notch moves the
            // system's scroll lines times 16 px; one notch down (-120) with 3 lines scrolls 48 px
            // down.
            ScrollBy(-(e.Delta / 120) * Math.Max(1, SystemInformation.MouseWheelScrollLines) * 16);
            // Marking the event handled stops default wheel handling from also acting on it.
            if (e is HandledMouseEventArgs) ((HandledMouseEventArgs)e).Handled = true;
            base.OnMouseWheel(e);
        }
        protected override bool IsInputKey(Keys keyData)
        {
            // Page Down, Page Up, Home and End are claimed as input keys so they reach OnKeyDown
            // instead of being used for navigation.
            switch (keyData & Keys.KeyCode) { case Keys.Next: case Keys.Prior: case Keys.Home: case Keys.End: return true; default: return base.IsInputKey(keyData); }
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Page keys move four fifths of the panel height, so part of the previous page stays
            // in view; a 300 px panel pages by 240.
            if (e.KeyCode == Keys.Home) ScrollTo(0);
            else if (e.KeyCode == Keys.End) ScrollTo(Maximum);
            else if (e.KeyCode == Keys.Next) ScrollBy(ClientSize.Height * 4 / 5);
            else if (e.KeyCode == Keys.Prior) ScrollBy(-ClientSize.Height * 4 / 5);
            else { base.OnKeyDown(e); return; }
            // Reached only for the four keys above; every other key returned after the base call.
            e.Handled = true;
        }
        private sealed class ClippedScrollSurface : Surface
        {
            protected override void WndProc(ref Message m)
            {
                // For message 0x0317 the bit with value 2 in LParam is cleared before the base
                // handler runs.
                if (m.Msg == 0x0317) m.LParam = new IntPtr(m.LParam.ToInt64() & ~2L);
                base.WndProc(ref m);
            }
        }
        /// <summary>
        /// Drawn scroll bar that reads owner.Value and owner.Maximum and scrolls only through the
        /// owner's ScrollTo and ScrollBy; it stores no scroll position of its own.
        /// </summary>
        private sealed class DarkRail : Control
        {
            /// <summary>
            /// Mouse Y and owner.Value when a thumb drag began; each move is measured from them,
            /// not from the previous move.
            /// </summary>
            private readonly DarkScrollPanel owner; private bool dragging, hover; private int beganY, beganValue;
            public DarkRail(DarkScrollPanel panel) { owner = panel; SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true); BackColor = Theme.Bg; TabStop = false; AccessibleName = "Rolagem da página"; AccessibleRole = AccessibleRole.ScrollBar; Cursor = Cursors.Hand; }
            /// <summary>
            /// The track is the rail height less 4 px at each end. The thumb length is the visible
            /// share of the total height, at least 32 px and at most the track, and its top moves
            /// across the free track in proportion to Value/Maximum. For a 308 px rail, 300 px
            /// client and Maximum 600, the track is 300 and the size is 300*300/900=100. Value 300
            /// then puts the top at 4+200*300/600=104. The products use long.
            /// </summary>
            private Rectangle Thumb() { int track = Math.Max(1, Height - 8), size = Math.Min(track, Math.Max(32, (int)((long)track * owner.ClientSize.Height / Math.Max(1, owner.ClientSize.Height + owner.Maximum)))); int top = 4 + (owner.Maximum == 0 ? 0 : (int)((long)(track - size) * owner.Value / owner.Maximum)); return new Rectangle(3, top, 6, size); }
            protected override void OnPaint(PaintEventArgs e)
            {
                // The thumb is under 6 px only when the rail is shorter than 14 px, and then only
                // the background is drawn.
                e.Graphics.Clear(Theme.Bg); var thumb = Thumb(); if (thumb.Height < 6) return;
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // Blue while hovered or dragged, otherwise an even mix of the muted and card
                // colors.
                using (var path = Theme.Round(thumb, 3)) using (var brush = new SolidBrush(hover || dragging ? Theme.Blue : Theme.Mix(Theme.Muted, Theme.Card, 0.50f))) e.Graphics.FillPath(brush, path);
            }
            protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
            protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
            protected override void OnMouseDown(MouseEventArgs e)
            {
                base.OnMouseDown(e); if (e.Button != MouseButtons.Left) return; var thumb = Thumb();
                // A press on the thumb starts a drag with mouse capture, so moves keep arriving
                // outside the rail. A press elsewhere pages four fifths of the panel height toward
                // the click.
                if (thumb.Contains(e.Location)) { dragging = true; beganY = e.Y; beganValue = owner.Value; Capture = true; }
                else owner.ScrollBy((e.Y < thumb.Top ? -1 : 1) * owner.ClientSize.Height * 4 / 5);
            }
            protected override void OnMouseMove(MouseEventArgs e)
            {
                // Mouse travel is scaled by Maximum over the free track: with a 200 px free track
                // and Maximum 600, 10 px of drag scrolls 30 px. ScrollTo clamps the result.
                base.OnMouseMove(e); if (dragging) owner.ScrollTo(beganValue + (int)((long)(e.Y - beganY) * owner.Maximum / Math.Max(1, Height - 8 - Thumb().Height)));
            }
            protected override void OnMouseUp(MouseEventArgs e) { dragging = false; Capture = false; Invalidate(); base.OnMouseUp(e); }
            /// <summary>
            /// Capture can end without a mouse-up reaching this control, so the drag is also ended
            /// here.
            /// </summary>
            protected override void OnMouseCaptureChanged(EventArgs e) { if (!Capture) dragging = false; base.OnMouseCaptureChanged(e); }
            /// <summary>
            /// Same step as the panel's wheel handler, so the wheel scrolls equally over the rail
            /// and over the content.
            /// </summary>
            protected override void OnMouseWheel(MouseEventArgs e) { owner.ScrollBy(-(e.Delta / 120) * Math.Max(1, SystemInformation.MouseWheelScrollLines) * 16); if (e is HandledMouseEventArgs) ((HandledMouseEventArgs)e).Handled = true; base.OnMouseWheel(e); }
        }
    }

    /// <summary>
    /// Option button drawn as a rounded card with a small drawn flag or a colored dot before its
    /// text. Selected, Accent and Flag are plain fields read only at paint time, so a caller must
    /// Invalidate after changing them.
    /// </summary>
    internal sealed class PreferenceTile : Control
    {
        public bool Selected;
        public Color Accent;
        /// <summary>
        /// A negative value draws the Accent dot; 0, 2 and any other non-negative value choose one
        /// of DrawFlag's three pictures.
        /// </summary>
        public int Flag = -1;
        private bool hover;
        public PreferenceTile(string text)
        {
            Text = text; Font = Theme.Font(10f, true); BackColor = Theme.Card; ForeColor = Color.White; Cursor = Cursors.Hand;
            TabStop = true; AccessibleRole = AccessibleRole.PushButton;
            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnMouseEnter(EventArgs e) { hover = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; Invalidate(); base.OnMouseLeave(e); }
        /// <summary>
        /// Taking focus on press lets Enter and Space act on the last clicked tile.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); base.OnMouseDown(e); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Enter and Space raise Click, so keyboard activation runs the same handlers as a
            // mouse click.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; }
            base.OnKeyDown(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics; g.Clear(Theme.Card); g.SmoothingMode = SmoothingMode.AntiAlias;
            // The outline is inset one pixel; selection tints the fill and draws a 2 px blue
            // outline, and hover changes only the outline color.
            using (var path = Theme.Round(new Rectangle(1, 1, Width - 3, Height - 3), 9))
            using (var fill = new SolidBrush(Selected ? Theme.Tint(0.16f) : Theme.Bg))
            using (var pen = new Pen(Selected ? Theme.Blue : hover ? Theme.Muted : Theme.Border, Selected ? 2 : 1))
            { g.FillPath(fill, path); g.DrawPath(pen, path); }
            // Text starts after the leading graphic: x=64 after a 36 px flag at 16, or 41 after a
            // 14 px dot at 16.
            int x = 16;
            if (Flag >= 0) { DrawFlag(g, new Rectangle(16, (Height - 24) / 2, 36, 24), Flag); x = 64; }
            else { using (var accent = new SolidBrush(Accent)) g.FillEllipse(accent, 16, (Height - 14) / 2, 14, 14); x = 41; }
            // Text keeps a 12 px right margin, is cut with an ellipsis when too long, and is muted
            // unless selected.
            TextRenderer.DrawText(g, Text, Font, new Rectangle(x, 0, Math.Max(1, Width - x - 12), Height), Selected ? Color.White : Theme.Muted, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            // The focus rectangle is drawn only when the window is showing focus cues.
            if (Focused && ShowFocusCues) ControlPaint.DrawFocusRectangle(g, new Rectangle(5, 5, Width - 10, Height - 10), Theme.Muted, Theme.Card);
        }
        /// <summary>
        /// Draws one of three small pictures into r with fixed colors and fixed pixel offsets sized
        /// for 36x24, then a translucent white border.
        /// </summary>
        private static void DrawFlag(Graphics g, Rectangle r, int flag)
        {
            if (flag == 2)
            {
                using (var red = new SolidBrush(Color.FromArgb(170, 21, 27))) g.FillRectangle(red, r);
                using (var yellow = new SolidBrush(Color.FromArgb(241, 191, 0))) g.FillRectangle(yellow, r.Left, r.Top + r.Height / 4, r.Width, r.Height / 2);
                using (var red = new SolidBrush(Color.FromArgb(170, 21, 27))) g.FillRectangle(red, r.Left + 8, r.Top + 8, 4, 8);
            }
            else if (flag == 0)
            {
                using (var green = new SolidBrush(Color.FromArgb(0, 146, 67))) g.FillRectangle(green, r);
                using (var diamond = new SolidBrush(Color.FromArgb(255, 221, 0))) g.FillPolygon(diamond, new[] { new Point(r.Left + 2, r.Top + r.Height / 2), new Point(r.Left + r.Width / 2, r.Top + 2), new Point(r.Right - 2, r.Top + r.Height / 2), new Point(r.Left + r.Width / 2, r.Bottom - 2) });
                using (var circle = new SolidBrush(Color.FromArgb(0, 47, 135))) g.FillEllipse(circle, r.Left + 12, r.Top + 6, 12, 12);
                using (var band = new Pen(Color.White, 1.2f)) g.DrawLine(band, r.Left + 13, r.Top + 10, r.Left + 23, r.Top + 13);
            }
            else
            {
                using (var white = new SolidBrush(Color.White)) g.FillRectangle(white, r);
                // Red fills the even bands 0 through 12 of 13 equal bands, seven in all; each is
                // 0.4 px taller so neighbors overlap at fractional edges.
                using (var red = new SolidBrush(Color.FromArgb(191, 24, 48)))
                    for (int i = 0; i < 13; i += 2) g.FillRectangle(red, r.Left, r.Top + i * r.Height / 13f, r.Width, r.Height / 13f + .4f);
                // The blue block covers 44% of the width and 56% of the height at the top left; a
                // 3 by 4 grid of 1 px white dots spaced 3.5 px is drawn on it.
                using (var blue = new SolidBrush(Color.FromArgb(25, 45, 99))) g.FillRectangle(blue, r.Left, r.Top, r.Width * .44f, r.Height * .56f);
                using (var white = new SolidBrush(Color.White))
                    for (int y = 0; y < 3; y++) for (int x = 0; x < 4; x++) g.FillEllipse(white, r.Left + 2 + x * 3.5f, r.Top + 2 + y * 3.5f, 1f, 1f);
            }
            using (var border = new Pen(Color.FromArgb(80, Color.White))) g.DrawRectangle(border, r);
        }
    }

    /// <summary>
    /// Clickable color chip: Value fills a rounded inner rectangle, and a ring shows selection in
    /// white or focus in blue.
    /// </summary>
    internal sealed class ColorSwatch : Control
    {
        private Color value;
        public bool Selected;
        /// <summary>
        /// The setter only stores the color; Invalidate is needed to show a new one.
        /// </summary>
        public Color Value { get { return value; } set { this.value = value; } }
        public ColorSwatch(Color value)
        {
            Value = value; Cursor = Cursors.Hand; TabStop = true; AccessibleRole = AccessibleRole.PushButton;
            // The accessible name is the color as #RRGGBB with alpha left out; red 255, green 128,
            // blue 0 gives #FF8000.
            AccessibleName = "#" + value.R.ToString("X2") + value.G.ToString("X2") + value.B.ToString("X2");
            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); base.OnMouseDown(e); }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Space) { OnClick(EventArgs.Empty); e.Handled = true; }
            base.OnKeyDown(e);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            var g = e.Graphics; g.Clear(Theme.Card); g.SmoothingMode = SmoothingMode.AntiAlias;
            // The chip is inset 5 px to leave room for the ring and is never smaller than 4x4.
            var rect = new Rectangle(5, 5, Math.Max(4, Width - 11), Math.Max(4, Height - 11));
            using (var path = Theme.Round(rect, 7)) using (var brush = new SolidBrush(Value)) g.FillPath(brush, path);
            // When the swatch is both selected and focused, the ring is white.
            if (Selected || Focused) using (var path = Theme.Round(new Rectangle(1, 1, Width - 3, Height - 3), 9)) using (var pen = new Pen(Selected ? Color.White : Theme.Blue, 2f)) g.DrawPath(pen, path);
        }
    }

    /// <summary>
    /// Surface whose background fills only a rounded path with BackColor and whose paint adds a
    /// one-pixel Theme.Border outline on the same path.
    /// </summary>
    internal sealed class RoundedSurface : Surface
    {
        /// <summary>
        /// Corner radius in pixels, used for both the fill and the outline.
        /// </summary>
        public int Radius = 14;
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var path = Theme.Round(new Rectangle(0, 0, Width - 1, Height - 1), Radius))
            using (var brush = new SolidBrush(BackColor)) e.Graphics.FillPath(brush, path);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Below 3 px in either direction there is no room for the outline.
            if (Width <= 2 || Height <= 2) return;
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            using (var path = Theme.Round(new Rectangle(0, 0, Width - 1, Height - 1), Radius))
            using (var pen = new Pen(Theme.Border)) e.Graphics.DrawPath(pen, path);
        }
    }

    /// <summary>
    /// Horizontal slider showing and editing a NumericUpDown's value. Number holds the only copy:
    /// mouse and arrow keys write to it, and its ValueChanged event fires the pulse and repaints.
    /// </summary>
    internal sealed class ValueSlider : Control
    {
        public NumericUpDown Number;
        /// <summary>
        /// Fired on every value change, drawn last over the slider, and disposed with the control.
        /// </summary>
        private readonly UiBulletPulse pulse;
        public ValueSlider(NumericUpDown n)
        {
            pulse = new UiBulletPulse(this);
            BackColor = Theme.Card; Number = n; DoubleBuffered = true; Cursor = Cursors.Hand; TabStop = true;
            SetStyle(ControlStyles.Selectable, true);
            AccessibleName = n.AccessibleName + " deslizante";
            // Any change to the number, whether from this slider or from the NumericUpDown itself,
            // repaints the slider.
            n.ValueChanged += (s, e) => { pulse.Fire(); Invalidate(); };
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // r is the fraction of the range. A range of 0 divides by 1 instead, so Minimum equal
            // to Maximum gives r = 0. Example: range 0..100, Value 25, width 220 gives cx = 10+200*0.25 =
            // 60. The 10 px insets leave room for the round caps.
            float r = (float)((Number.Value - Number.Minimum) / (Number.Maximum == Number.Minimum ? 1 : Number.Maximum - Number.Minimum)); int cy = Height / 2, cx = 10 + (int)((Width - 20) * r);
            var g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
            using (var p = new Pen(Theme.Border, 6) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                g.DrawLine(p, 10, cy, Width - 10, cy);
            // The blue filled part is drawn only once the thumb is right of the left inset.
            if (cx > 10) using (var p = new Pen(Theme.Blue, 6) { StartCap = LineCap.Round, EndCap = LineCap.Round })
                g.DrawLine(p, 10, cy, cx, cy);
            // The thumb is three circles on one center: a faint 22 px halo, a 14 px blue disc and
            // a 7 px white dot.
            using (var b = new SolidBrush(Color.FromArgb(35, Theme.Blue))) g.FillEllipse(b, cx - 11, cy - 11, 22, 22);
            using (var b = new SolidBrush(Theme.Blue)) g.FillEllipse(b, cx - 7, cy - 7, 14, 14);
            using (var b = new SolidBrush(Color.White)) g.FillEllipse(b, cx - 3.5f, cy - 3.5f, 7, 7);
            pulse.Draw(e.Graphics, ClientRectangle);
        }
        private void SetX(int x)
        {
            // x is clamped to a fraction from 0 to 1 before mapping. The result is Minimum plus a
            // whole-number offset, ignoring Increment. Decimal Math.Round rounds midpoints to
            // even, and a fractional range can round past Maximum, so the value is capped there.
            double p = Math.Max(0, Math.Min(1, (x - 10.0) / Math.Max(1, Width - 20)));
            Number.Value = Math.Min(Number.Maximum, Number.Minimum + Math.Round((Number.Maximum - Number.Minimum) * (decimal)p));
        }
        /// <summary>
        /// Capture keeps moves arriving while the pointer drags outside the control, and the press
        /// itself already sets the value.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); Capture = true; SetX(e.X); base.OnMouseDown(e); }
        /// <summary>
        /// The value follows the mouse only while captured with the left button down.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) { if (Capture && e.Button == MouseButtons.Left) SetX(e.X); base.OnMouseMove(e); }
        protected override void OnMouseUp(MouseEventArgs e) { Capture = false; base.OnMouseUp(e); }
        protected override bool IsInputKey(Keys k)
        {
            // Left and Right are claimed so the arrows change the value instead of moving focus.
            switch (k) { case Keys.Left: case Keys.Right: return true; }
            return base.IsInputKey(k);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Steps use Increment and are clamped to the range, since NumericUpDown.Value throws
            // when set outside Minimum..Maximum.
            if (e.KeyCode == Keys.Left) Number.Value = Math.Max(Number.Minimum, Number.Value - Number.Increment);
            if (e.KeyCode == Keys.Right) Number.Value = Math.Min(Number.Maximum, Number.Value + Number.Increment);
            base.OnKeyDown(e);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing) pulse.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// TableLayoutPanel drawn either as a rounded card with a gradient border or, when FlatSection
    /// is set, as a flat card-colored block; entering and leaving trigger a repaint.
    /// </summary>
    internal sealed class FutureCard : TableLayoutPanel
    {
        private bool hover;
        public bool FlatSection;
        public FutureCard()
        {
            DoubleBuffered = true; SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.Transparent;
            MouseEnter += (s, e) => { hover = true; Invalidate(); }; MouseLeave += (s, e) => { hover = false; Invalidate(); };
        }
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Flat mode fills the whole area with the card color and draws no border.
            if (FlatSection) { e.Graphics.Clear(Theme.Card); return; }
            e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
            // The corners outside the rounded path get the page background.
            using (var b = new SolidBrush(Theme.Bg)) e.Graphics.FillRectangle(b, ClientRectangle);
            // Below 4 px there is no room for the rounded card, so only the background shows.
            if (Width < 4 || Height < 4) return;
            // The border gradient runs at 75 degrees from a 0.18 mix of Border and Blue to a 0.32
            // mix of Border and Bg.
            using (var path = Theme.Round(new Rectangle(1, 1, Width - 3, Height - 3), 14))
            using (var b = new SolidBrush(Theme.Card)) { e.Graphics.FillPath(b, path); using (var br = new LinearGradientBrush(ClientRectangle, Theme.Mix(Theme.Border, Theme.Blue, .18f), Theme.Mix(Theme.Border, Theme.Bg, .32f), 75)) using (var p = new Pen(br)) e.Graphics.DrawPath(p, path); }
        }
    }
}
