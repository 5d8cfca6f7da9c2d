/*
 * Hosts the whole app in one form. On first show, a banner steps through loading settings, the
 * licence and a connection monitor. It is then swapped for a side menu, a top bar and lazily built
 * pages. Settings come from a JSON file and are written back whenever a profile value or a
 * preference changes. The three NumericUpDown fields are shared by every build of the adjustments
 * page and by the capture loop. Pages keep their live labels in fields, and the ticker and session
 * loop update only labels still alive; TurnOn and TurnOff move one SessionState between Off,
 * Starting and On.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace QuadaZo
{
    /// <summary>
    /// The app's one window: a startup banner, then the side bar, the top bar and the pages.
    /// </summary>
    internal sealed class MainWindow : Form
    {
        /// <summary>
        /// Values are decimal to match NumericUpDown.Value; Apply clamps them into each box's
        /// range, so out-of-range saved values are tolerated.
        /// </summary>
        internal sealed class Profile { public string Name; public decimal Confidence, Radius, Association; }

        /// <summary>
        /// Preferences and profiles, kept as one JSON file beside the licence file.
        /// </summary>
        internal sealed class Settings
        {
            /// <summary>
            /// Index into the three languages of the preferences page; it is also passed to
            /// UiLanguage.Current.
            /// </summary>
            public int Language;
            /// <summary>
            /// Stored as an ARGB integer so it serializes as a number; swatches are marked selected
            /// by comparing their ToArgb with it.
            /// </summary>
            public int Accent = Theme.Blue.ToArgb();
            public bool Motion = true;
            /// <summary>
            /// Name of the active profile; ActiveProfile looks it up by name and yields null when
            /// no profile matches.
            /// </summary>
            public string Active;
            public List<Profile> Profiles = new List<Profile>();
        }

        static readonly string[] PageNames = { "Visão geral", "Ajustes", "Mouse", "Preferências", "Conta" };
        static readonly Color[] Accents =
        {
            Color.FromArgb(59, 130, 246), Color.FromArgb(139, 92, 246), Color.FromArgb(20, 184, 166),
            Color.FromArgb(34, 197, 94), Color.FromArgb(249, 115, 22), Color.FromArgb(236, 72, 153)
        };
        /// <summary>
        /// Filled on the first Specs call and shared by every instance, so the WMI queries run once
        /// per process.
        /// </summary>
        static string[] specs;
        /// <summary>
        /// settings.json lives in the same directory as LicenseService.File.
        /// </summary>
        static string SettingsFile { get { return Path.Combine(Path.GetDirectoryName(LicenseService.File), "settings.json"); } }

        Settings settings = new Settings();
        readonly NumericUpDown confidence = new NumericUpDown { Minimum = 1, Maximum = 100, Value = 50, AccessibleName = "Confiança mínima" };
        /// <summary>
        /// The capture square is twice this value, so frames range from 32 to 800 pixels a side.
        /// </summary>
        readonly NumericUpDown radius = new NumericUpDown { Minimum = 16, Maximum = 400, Value = 160, AccessibleName = "Raio de foco" };
        readonly NumericUpDown association = new NumericUpDown { Minimum = 0, Maximum = 100, Value = 40, AccessibleName = "Associação" };
        readonly Inference inference = new Inference();
        readonly PageHost host = new PageHost { Dock = DockStyle.Fill, Padding = new Padding(24, 18, 10, 0), BackColor = Theme.Bg };
        readonly Surface side = new Surface { Dock = DockStyle.Left, Width = 224, BackColor = Theme.Side };
        readonly Surface top = new Surface { Dock = DockStyle.Top, Height = 76, BackColor = Theme.Bg };
        /// <summary>
        /// Indexes here match PageNames and pages, and ShowPage uses the same index for all three.
        /// </summary>
        readonly FlatButton[] menu = new FlatButton[PageNames.Length];
        readonly ExternalLink site = new ExternalLink(false, "Site oficial", LicensePortal.Address);
        readonly WelcomeLabel welcome = new WelcomeLabel { Cursor = Cursors.Hand, Font = Theme.Font(13), ForeColor = Color.White, BackColor = Theme.Bg };
        readonly ProfileBadge badge = new ProfileBadge();
        readonly SessionStatus status = new SessionStatus();
        /// <summary>
        /// A slot stays null until its page is first shown; Rebuild sets it back to null to force a
        /// new build.
        /// </summary>
        readonly Control[] pages = new Control[PageNames.Length];
        readonly Timer ticker = new Timer { Interval = 500 };
        ConnectionPing ping;
        MouseHardwareWindow hardware;
        /// <summary>
        /// hardwareFailed stops the mouse reader from being constructed again after one failure;
        /// loading makes Store ignore changes while Apply runs.
        /// </summary>
        bool hardwareFailed, loading;
        SessionState state;
        /// <summary>
        /// Stays -1 until the first ShowPage, which keeps F6 and F7 inactive while the banner is
        /// up.
        /// </summary>
        int page = -1;
        /// <summary>
        /// The last figures are kept so a rebuilt overview starts with them instead of blank
        /// labels.
        /// </summary>
        string fpsText = "—", responseText = "—", sessionError = "";
        // Labels of the built pages that change while they are shown.
        ReadableLabel fps, response, pingText, detector, error, live, accountMessage;
        LicenseHero hero;

        public MainWindow()
        {
            Text = "Control X"; BackColor = Theme.Bg; ForeColor = Color.White; Font = Theme.Font(9.5F);
            ClientSize = new Size(1180, 760); MinimumSize = new Size(980, 640); StartPosition = FormStartPosition.CenterScreen;
            var banner = new StartupBanner();
            Controls.Add(banner);
            // Begin runs only once the window is visible, so the banner is painted while each step
            // loads.
            Shown += async delegate { await Begin(banner); };
        }

        async Task Begin(StartupBanner banner)
        {
            // Each step is awaited so the banner can repaint its text and progress before the next
            // load.
            await banner.Step("Carregando preferências…", .25);
            LoadSettings();
            await banner.Step("Verificando licença…", .55);
            LicenseService.Load();
            LicensePortal.FlushIssued();
            await banner.Step("Verificando conexão…", .85);
            // The ping receives a check that reports false once this window is disposed.
            ping = new ConnectionPing(() => !IsDisposed);
            // Changed can fire when the overview is not built or has been disposed by a rebuild,
            // hence the Alive test.
            ping.Changed += delegate { if (Alive(pingText)) pingText.Text = PingLine(); };
            ping.Start();
            await banner.Step("Tudo pronto.", 1);
            // The window may have been closed during the awaits above; building the shell then is
            // skipped.
            if (IsDisposed) return;
            Controls.Remove(banner); banner.Dispose();
            BuildShell();
            ticker.Tick += delegate { Tick(); };
            ticker.Start();
            ShowPage(0);
            // Runs one tick at once so the labels fill without waiting half a second for the
            // timer.
            Tick();
        }

        static bool Alive(Control control) { return control != null && !control.IsDisposed; }

        void LoadSettings()
        {
            // A missing file keeps the defaults; a null result or any read or parse error replaces
            // them with a fresh Settings.
            try { if (File.Exists(SettingsFile)) settings = new JavaScriptSerializer().Deserialize<Settings>(File.ReadAllText(SettingsFile)) ?? new Settings(); }
            catch { settings = new Settings(); }
            // Preferences reach Theme and the language before any control is built, so the first
            // build already uses them.
            UsePreferences();
            Profile active = ActiveProfile();
            // Applied before the handlers below are attached, so loading a profile does not save
            // it back.
            if (active != null) Apply(active);
            // Attached once for the window's life; every later build of the adjustments page
            // reuses these same boxes.
            confidence.ValueChanged += delegate { Store(); };
            radius.ValueChanged += delegate { Store(); };
            association.ValueChanged += delegate { Store(); };
        }

        void UsePreferences() { UiLanguage.Current = settings.Language; Theme.Blue = Color.FromArgb(settings.Accent); Theme.Motion = settings.Motion; }

        /// <summary>
        /// If names repeat, the first match wins; profile creation removes any same-named profile
        /// first, so names stay unique from there on.
        /// </summary>
        Profile ActiveProfile() { return settings.Profiles.FirstOrDefault(p => p.Name == settings.Active); }

        void Save()
        {
            // Creates the licence file's directory if absent; write errors are not caught here and
            // reach the event that called Save.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFile));
            File.WriteAllText(SettingsFile, new JavaScriptSerializer().Serialize(settings));
        }

        /// <summary>
        /// Setting NumericUpDown.Value outside its range throws, so saved values are clamped first:
        /// a radius of 0 becomes 16 and 1000 becomes 400.
        /// </summary>
        static decimal Clamp(NumericUpDown box, decimal value) { return Math.Max(box.Minimum, Math.Min(box.Maximum, value)); }

        /// <summary>
        /// Loads a profile's values; loading stops each change from being stored back half-done.
        /// </summary>
        void Apply(Profile profile)
        {
            // Each assignment raises ValueChanged and so Store; without the flag the first one
            // would save the profile with the new confidence but the old radius and association,
            // overwriting its stored values.
            loading = true;
            confidence.Value = Clamp(confidence, profile.Confidence);
            radius.Value = Clamp(radius, profile.Radius);
            association.Value = Clamp(association, profile.Association);
            loading = false;
        }

        /// <summary>
        /// Writes the current values into the active profile and saves.
        /// </summary>
        void Store()
        {
            Profile active = ActiveProfile();
            // Without an active profile, edits stay only in the boxes and are not saved.
            if (loading || active == null) return;
            active.Confidence = confidence.Value; active.Radius = radius.Value; active.Association = association.Value;
            Save();
        }

        void BuildShell()
        {
            side.Controls.Add(new ReadableLabel { Text = "CONTROL X", Font = Theme.Font(17, true), ForeColor = Color.White, BackColor = Theme.Side, Bounds = new Rectangle(24, 24, 180, 40) });
            for (int i = 0; i < menu.Length; i++)
            {
                // Copied so each click handler keeps its own index instead of sharing the loop
                // variable.
                int index = i;
                menu[i] = new FlatButton(PageNames[i], false) { Bounds = new Rectangle(16, 90 + i * 50, 192, 42) };
                menu[i].Click += delegate { ShowPage(index); };
                side.Controls.Add(menu[i]);
            }
            // Failures to open the address are ignored so a missing browser does not break the
            // click.
            site.Click += delegate { try { Process.Start(LicensePortal.Address); } catch { } };
            side.Controls.Add(site);
            // Keeps the link pinned 72 pixels above the bottom of the side bar as it resizes.
            side.Resize += delegate { site.SetBounds(16, side.Height - 72, 192, 52); };
            welcome.Click += delegate { ShowPage(4); };
            badge.Click += delegate { ShowPage(4); };
            // The status control toggles the session: Off starts it, any other state turns it off.
            status.Click += delegate { if (state == SessionState.Off) TurnOn(); else TurnOff(); };
            top.Controls.Add(welcome); top.Controls.Add(status); top.Controls.Add(badge);
            top.Resize += delegate
            {
                // The greeting takes whatever the right-hand status and badge leave, but never
                // less than 100 pixels.
                welcome.SetBounds(24, 18, Math.Max(100, top.Width - 470), 40);
                status.SetBounds(top.Width - 426, 17, 180, 42);
                badge.SetBounds(top.Width - 232, 12, 208, 52);
            };
            // Docking runs in reverse order of adding: side, added last, takes the full height
            // first, then top spans only the width right of it, and host fills the rest.
            Controls.Add(host); Controls.Add(top); Controls.Add(side);
            // Captions needs the menu buttons built above, and it also refreshes the badge's
            // licence text.
            Captions();
        }

        void Captions()
        {
            for (int i = 0; i < menu.Length; i++) menu[i].Text = UiLanguage.T(PageNames[i]);
            site.Text = UiLanguage.T("Site oficial");
            welcome.Text = UiLanguage.T("Olá") + ", " + WindowsPerson.Name;
            RefreshLicense();
        }

        void ShowPage(int index)
        {
            // Pages are built on first show and kept until a rebuild.
            if (pages[index] == null) pages[index] = BuildPage(index);
            page = index;
            // The current page's button is drawn as primary; Invalidate is needed because Primary
            // does not repaint itself.
            for (int i = 0; i < menu.Length; i++) { menu[i].Primary = i == index; menu[i].Invalidate(); }
            // The old page is only removed, not disposed, so it can be shown again without being
            // rebuilt.
            host.Present(delegate { host.Controls.Clear(); host.Controls.Add(pages[index]); });
        }

        /// <summary>
        /// Builds the given pages again, with the current captions and values, after the event
        /// that asked for it has finished with its own controls.
        /// </summary>
        void Rebuild(params int[] indexes)
        {
            // Deferred with BeginInvoke so the click that asked for the rebuild returns before its
            // own page, and the control that raised it, are disposed.
            BeginInvoke((Action)delegate
            {
                // Old pages are captured before their slots are cleared, so they can be disposed
                // once the new page is shown.
                var old = indexes.Select(i => pages[i]).ToList();
                foreach (int i in indexes) pages[i] = null;
                // Only the current page is built now; the other cleared pages are built when next
                // shown.
                ShowPage(page);
                // Disposed after the new page is in place, so the host never holds a disposed
                // control.
                foreach (Control control in old) if (control != null) control.Dispose();
            });
        }

        Control BuildPage(int index)
        {
            var panel = new DarkScrollPanel { Dock = DockStyle.Fill };
            // Index 4, or any other value, builds the account page.
            Control[] parts = index == 0 ? Overview() : index == 1 ? Adjustments() : index == 2 ? MousePage() : index == 3 ? PreferencesPage() : Account();
            // Docked in reverse order of z, so each part goes to the front to stand below the last.
            foreach (Control part in parts)
            {
                part.Dock = DockStyle.Top;
                panel.Content.Controls.Add(part); part.BringToFront();
                // A 16-pixel spacer follows every part, including the last.
                var gap = new Control { Dock = DockStyle.Top, Height = 16 };
                panel.Content.Controls.Add(gap); gap.BringToFront();
            }
            return panel;
        }

        static FutureCard Card(string title, params Control[] items)
        {
            // A single full-width column that grows and shrinks to fit the rows added below.
            var card = new FutureCard { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1, Padding = new Padding(20, 16, 20, 18) };
            card.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // The translated title is always the card's first row, followed by the given items.
            foreach (Control item in new Control[] { Note(UiLanguage.T(title), 32, Theme.Font(12, true), Color.White) }.Concat(items))
            {
                // Anchoring left and right stretches each row across the column.
                item.Anchor = AnchorStyles.Left | AnchorStyles.Right; item.Margin = new Padding(0, 4, 0, 4);
                card.Controls.Add(item);
            }
            return card;
        }

        static ReadableLabel Note(string text, int height = 26, Font font = null, Color? color = null)
        { return new ReadableLabel { Text = text, Height = height, Font = font ?? Theme.Font(9.5F), ForeColor = color ?? Theme.Muted, BackColor = Theme.Card, AutoEllipsis = true }; }

        /// <summary>
        /// The first control takes what the second, of a fixed width on the right, leaves.
        /// </summary>
        static Control Pair(Control rest, Control fixedRight, int width)
        {
            var pair = new Surface { Height = 40, BackColor = Theme.Card };
            pair.Controls.Add(rest); pair.Controls.Add(fixedRight);
            pair.Resize += delegate
            {
                // With the pair 600 wide and a 230-pixel right control, the first control gets 600
                // - 230 - 12 = 358 pixels, never less than 40, centred vertically in the 40-pixel
                // row.
                rest.SetBounds(0, (40 - rest.Height) / 2, Math.Max(40, pair.Width - width - 12), rest.Height);
                fixedRight.SetBounds(pair.Width - width, 0, width, 40);
            };
            return pair;
        }

        /// <summary>
        /// Equal columns filling the row.
        /// </summary>
        static Control Row(int height, params Control[] items)
        {
            // One column per item; with no items the percentage below is never computed because
            // the loop does not run.
            var row = new TableLayoutPanel { Height = height, ColumnCount = items.Length, BackColor = Theme.Card };
            row.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            foreach (Control item in items)
            {
                // Each column takes an equal share: with three items, 33.3 percent each.
                row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / items.Length));
                item.Dock = DockStyle.Fill;
                row.Controls.Add(item);
            }
            return row;
        }

        Control[] Overview()
        {
            // New labels replace the fields each time the overview is built, starting from the
            // cached figures.
            fps = new ReadableLabel { Text = fpsText }; response = new ReadableLabel { Text = responseText };
            Control tiles = Row(104, new MetricTile("FPS", fps), new MetricTile("RESPOSTA", response));
            tiles.BackColor = Theme.Bg;
            pingText = Note(PingLine());
            detector = Note("");
            error = Note("", 44, null, Color.FromArgb(255, 137, 146));
            var check = new FlatButton(UiLanguage.T("Verificar atualizações"), true);
            var update = Note("", 26);
            // The button is disabled while the check runs, so a second click cannot start another
            // check.
            check.Click += async delegate { check.Enabled = false; await ApplicationUpdates.Check(this, update); check.Enabled = true; };
            return new Control[]
            {
                tiles,
                Card("Seu PC", new PcSummary(Specs) { Height = 110 }, pingText),
                Card("Detector", detector, error),
                Card("Verificar atualizações", Pair(update, check, 230))
            };
        }

        /// <summary>
        /// The computer name falls back to an empty string, the processor and video controller to
        /// "Não identificado".
        /// </summary>
        static string[] Specs() { return specs ?? (specs = new[] { Wmi("Win32_ComputerSystem", ""), Wmi("Win32_Processor"), Wmi("Win32_VideoController") }); }

        static string Wmi(string table, string none = "Não identificado")
        {
            try
            {
                // Returns the first non-empty Name among the rows; any WMI error is swallowed and
                // the fallback returned.
                using (var search = new ManagementObjectSearcher("SELECT Name FROM " + table))
                    foreach (ManagementBaseObject item in search.Get())
                    {
                        string name = Convert.ToString(item["Name"]).Trim();
                        if (name.Length > 0) return name;
                    }
            }
            catch { }
            return none;
        }

        string PingLine()
        { return ping == null ? "Ping: —" : ping.Text + (ping.PublicIp.Length > 0 ? " · IP " + ping.PublicIp : ""); }

        Control[] Adjustments()
        {
            var name = new TextBox { BackColor = Theme.CardLift, ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, Font = Theme.Font(11), AccessibleName = "Nome do perfil" };
            var create = new FlatButton(UiLanguage.T("Criar perfil"), true);
            var message = Note("");
            var tag = new ActiveProfileTag { Height = 38, Text = settings.Active ?? UiLanguage.T("Nenhum perfil ativo") };
            create.Click += delegate
            {
                string title = name.Text.Trim();
                if (title.Length == 0) { message.Text = UiLanguage.T("Digite um nome para o perfil."); return; }
                // An existing profile with the same name is replaced rather than duplicated.
                settings.Profiles.RemoveAll(p => p.Name == title);
                settings.Profiles.Add(new Profile { Name = title });
                settings.Active = title;
                // The new profile starts empty, so Store immediately copies the current box values
                // into it and saves.
                Store();
                // Rebuilding the adjustments page shows the new profile in the list.
                Rebuild(1);
            };
            Control list = new ProfileEmptyState { Height = 100 };
            if (settings.Profiles.Count > 0)
            {
                // 38 pixels per profile plus 4, capped at 200: three profiles give 118.
                var profiles = new ProfileList { Height = Math.Min(200, settings.Profiles.Count * 38 + 4) };
                foreach (Profile p in settings.Profiles) profiles.Items.Add(p.Name);
                // Selected before the handler is attached, so the initial selection applies
                // nothing.
                profiles.SelectedItem = settings.Active;
                profiles.SelectedIndexChanged += delegate
                {
                    if (profiles.SelectedIndex < 0) return;
                    // List items were added in the order of settings.Profiles, so the index maps
                    // straight to the profile.
                    Profile chosen = settings.Profiles[profiles.SelectedIndex];
                    // Apply runs with Store suppressed, then a single Save writes the new active
                    // name and values.
                    settings.Active = chosen.Name; Apply(chosen); Save();
                    tag.Text = chosen.Name;
                };
                list = profiles;
            }
            return new Control[]
            {
                Card("Ajustes",
                    new AdjustmentRow(confidence, UiLanguage.T("Confiança mínima"), "%") { Height = 70 },
                    new AdjustmentRow(radius, UiLanguage.T("Raio de foco"), "px") { Height = 70 },
                    new AdjustmentRow(association, UiLanguage.T("Associação"), "%") { Height = 70 }),
                Card("Perfis", Pair(name, create, 160), message, tag, list)
            };
        }

        Control[] MousePage()
        {
            // One reader for the window's life; without raw input its constructor throws.
            if (hardware == null && !hardwareFailed)
                try { hardware = new MouseHardwareWindow(); } catch { hardwareFailed = true; }
            // The label is kept in a field so Tick can refresh the reading while the page is
            // shown.
            live = Note(LiveLine());
            return new Control[] { Card("Mouse", new MousePollingControl(true)), Card("Leitura direta", live) };
        }

        string LiveLine()
        {
            if (hardware == null) return UiLanguage.T("Leitura direta indisponível neste sistema.");
            // The known maximum is shown only when it is above zero.
            return hardware.Name + " · " + hardware.Rate.ToString("0") + " Hz · pico " + hardware.Peak.ToString("0") + " Hz" +
                (hardware.KnownMaximum > 0 ? " · máximo " + hardware.KnownMaximum + " Hz" : "");
        }

        Control[] PreferencesPage()
        {
            string[] languages = { "Português", "English", "Español" };
            var languageTiles = new Control[languages.Length];
            for (int i = 0; i < languages.Length; i++)
            {
                // Copied so each tile's handler sets its own language index.
                int value = i;
                var tile = new PreferenceTile(languages[i]) { Flag = i, Selected = settings.Language == i };
                tile.Click += delegate { settings.Language = value; Changed(); };
                languageTiles[i] = tile;
            }
            var swatches = new FlowLayoutPanel { Height = 56, BackColor = Theme.Card };
            foreach (Color color in Accents)
            {
                int value = color.ToArgb();
                // A swatch is marked selected when its ARGB equals the stored accent.
                var swatch = new ColorSwatch(color) { Size = new Size(52, 52), Selected = value == settings.Accent };
                swatch.Click += delegate { settings.Accent = value; Changed(); };
                swatches.Controls.Add(swatch);
            }
            var motion = new Control[2];
            for (int i = 0; i < 2; i++)
            {
                // The first tile means on, the second off; each is marked selected when it matches
                // settings.Motion.
                bool on = i == 0;
                var tile = new PreferenceTile(UiLanguage.T(on ? "Animações ligadas" : "Animações desligadas")) { Accent = on ? Theme.Blue : Theme.Muted, Selected = settings.Motion == on };
                tile.Click += delegate { settings.Motion = on; Changed(); };
                motion[i] = tile;
            }
            return new Control[] { Card("Idioma", Row(60, languageTiles)), Card("Cor de destaque", swatches), Card("Animações", Row(56, motion)) };
        }

        /// <summary>
        /// A preference takes effect at once: saved, applied, and every page built again.
        /// </summary>
        void Changed()
        {
            // Saved first, then pushed to Theme and the language, so the captions and the rebuilt
            // pages below pick up the new values.
            Save();
            UsePreferences();
            Captions();
            Rebuild(Enumerable.Range(0, pages.Length).ToArray());
            // Invalidate(true) also repaints the shell and its children, which are not rebuilt.
            Invalidate(true);
        }

        Control[] Account()
        {
            // Kept in a field so RefreshLicense and Tick can update the hero after this build.
            hero = new LicenseHero();
            accountMessage = Note("", 40);
            var activate = new FlatButton(UiLanguage.T("Ativar licença"), true);
            activate.Click += delegate { ActivateDialog(); };
            // Called after the hero exists so it is filled at once; the badge is refreshed too.
            RefreshLicense();
            return new Control[] { hero, Card("Conta", Pair(accountMessage, activate, 200)) };
        }

        void RefreshLicense()
        {
            LicenseData license = LicenseService.Current;
            // The English notice text is chosen when language 1 is active.
            LicenseNotice notice = LicenseNotice.For(license, DateTime.Now, UiLanguage.Current == 1);
            badge.Person = license == null ? "Ativar acesso" : license.Name;
            badge.Days = notice.Status; badge.Lifetime = license != null && license.Lifetime; badge.Notice = notice;
            badge.Invalidate();
            // The badge is always updated; the hero only while the account page's hero is alive.
            if (!Alive(hero)) return;
            hero.Person = badge.Person; hero.Days = notice.Status; hero.Detail = notice.Detail;
            hero.Lifetime = badge.Lifetime; hero.Notice = notice;
            hero.Invalidate();
        }

        void ActivateDialog()
        {
            // The shade and the dialog are both disposed once the modal dialog closes.
            using (var shade = new DialogShade(this))
            using (var dialog = new Form { Text = UiLanguage.T("Ativar licença"), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, ClientSize = new Size(460, 190), BackColor = Theme.Card, ForeColor = Color.White, MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false })
            {
                var key = new TextBox { Bounds = new Rectangle(24, 46, 412, 28), BackColor = Theme.CardLift, ForeColor = Color.White, BorderStyle = BorderStyle.FixedSingle, AccessibleName = "Chave de licença" };
                var message = new ReadableLabel { Bounds = new Rectangle(24, 84, 412, 44), ForeColor = Theme.Muted, BackColor = Theme.Card };
                var ok = new FlatButton(UiLanguage.T("Ativar"), true) { Bounds = new Rectangle(296, 136, 140, 38) };
                // The dialog stays open after an attempt; the label shows the returned message and
                // the badge and hero are refreshed.
                ok.Click += delegate { message.Text = LicenseService.Activate(key.Text); RefreshLicense(); };
                dialog.Controls.Add(new ReadableLabel { Text = "Chave de licença", Bounds = new Rectangle(24, 16, 412, 24), ForeColor = Color.White, BackColor = Theme.Card });
                dialog.Controls.Add(key); dialog.Controls.Add(message); dialog.Controls.Add(ok);
                // Enter in the key box triggers activation.
                dialog.AcceptButton = ok;
                shade.Show(this);
                dialog.ShowDialog(this);
            }
        }

        /// <summary>
        /// Runs every half second: the licence heartbeat and the figures of the shown pages.
        /// </summary>
        void Tick()
        {
            // The heartbeat is sent only while a licence is loaded.
            if (LicenseService.Current != null)
            {
                LicensePortal.Pulse(LicenseService.File, LicenseCore.DeviceId, "3.83");
                // The hero is repainted only when the connection figures have changed.
                if (Alive(hero) && (hero.ServerConnected != LicensePortal.ServerConnected || hero.ServerChecked != LicensePortal.ServerChecked))
                { hero.ServerConnected = LicensePortal.ServerConnected; hero.ServerChecked = LicensePortal.ServerChecked; hero.Invalidate(); }
            }
            if (Alive(live)) live.Text = LiveLine();
            if (Alive(detector)) detector.Text = inference.BackendDescription + " · " + inference.DetectorDescription;
            // A session error takes priority over the detector's own error text.
            if (Alive(error)) error.Text = sessionError.Length > 0 ? sessionError : inference.Error;
        }

        void Metrics(string frames, string time)
        {
            // Cached so a rebuilt overview shows the latest figures.
            fpsText = frames; responseText = time;
            if (Alive(fps)) fps.Text = frames;
            if (Alive(response)) response.Text = time;
        }

        void SetState(SessionState value) { state = value; status.SetState(value); }

        /// <summary>
        /// From Off only, and only with a licence that has not expired: starts the detector and
        /// runs the capture loop until the session is turned off or fails.
        /// </summary>
        async void TurnOn()
        {
            // Repeated starts while Starting or On are ignored.
            if (state != SessionState.Off) return;
            LicenseNotice notice = LicenseNotice.For(LicenseService.Current, DateTime.Now, UiLanguage.Current == 1);
            // With no licence or an expired one, the account page is shown and its message set;
            // ShowPage(4) builds that page if needed, so accountMessage exists.
            if (LicenseService.Current == null || notice.Expired)
            {
                ShowPage(4);
                accountMessage.Text = UiLanguage.T(notice.Detail);
                return;
            }
            sessionError = "";
            SetState(SessionState.Starting);
            try
            {
                await inference.Start();
                // TurnOff during the start changes the state, and then the loop is not entered.
                if (state != SessionState.Starting) return;
                SetState(SessionState.On);
                RectangleF? previous = null;
                double peak = 0;
                Rectangle screen = Screen.PrimaryScreen.Bounds;
                while (state == SessionState.On)
                {
                    // Read every frame, so a radius change takes effect on the next capture:
                    // radius 160 gives a 320-pixel square.
                    int size = 2 * (int)radius.Value;
                    Stopwatch watch = Stopwatch.StartNew();
                    List<Target> found;
                    using (var frame = new Bitmap(size, size))
                    {
                        // The square is centred on the primary screen: on 1920 by 1080 with size
                        // 320 it starts at (800, 380).
                        using (Graphics g = Graphics.FromImage(frame))
                            g.CopyFromScreen(screen.X + (screen.Width - size) / 2, screen.Y + (screen.Height - size) / 2, 0, 0, frame.Size);
                        // Confidence and association are passed as fractions of 100, together with
                        // the best box from the previous frame.
                        found = await inference.DetectLive(frame, (float)confidence.Value / 100, (float)radius.Value, (float)association.Value / 100, previous);
                    }
                    // The session may have been turned off while detection was awaited; the result
                    // is then discarded.
                    if (state != SessionState.On) break;
                    double time = watch.Elapsed.TotalMilliseconds;
                    // The highest-confidence target becomes the next frame's previous box; with
                    // none found, previous is cleared.
                    Target best = found.OrderByDescending(t => t.Confidence).FirstOrDefault();
                    previous = best == null ? (RectangleF?)null : best.Box;
                    // Time is floored at 1 ms, so the rate tops out at 1000; 20 ms gives 50, and
                    // the peak only rises within a session.
                    peak = Math.Max(peak, 1000 / Math.Max(1, time));
                    Metrics(peak.ToString("0"), time.ToString("0") + " ms");
                }
            }
            catch (Exception ex)
            {
                // Turning off disposes the detector, which ends a pending call with an error.
                if (state == SessionState.Off) return;
                // TurnOff does not clear sessionError, so the message set after it survives until
                // the next start.
                TurnOff();
                sessionError = ex.Message;
                ShowPage(0);
                // Shows the overview and ticks at once so the error appears without waiting for
                // the timer.
                Tick();
            }
        }

        void TurnOff()
        {
            if (state == SessionState.Off) return;
            SetState(SessionState.Off);
            // Disposing also ends a detection call still pending, which the catch in TurnOn then
            // ignores.
            inference.Dispose();
            Metrics("—", "—");
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // page is -1 until the shell is built, so the keys do nothing while the banner shows.
            if (page >= 0 && keyData == Keys.F6) { TurnOn(); return true; }
            if (page >= 0 && keyData == Keys.F7) { TurnOff(); return true; }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // Ends any running session before the timer, the ping and the mouse reader are
            // disposed.
            TurnOff();
            ticker.Dispose();
            if (ping != null) ping.Dispose();
            if (hardware != null) hardware.Dispose();
            base.OnFormClosed(e);
        }
    }
}
