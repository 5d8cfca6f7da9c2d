using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using QuadaZo;
using Xunit;

public class AppTests
{
    static MainWindow Open()
    {
        var window = new MainWindow();
        window.Show();
        Sandbox.Until(() => Sandbox.Field<int>(window, "page") == 0);
        return window;
    }

    static void Page(MainWindow window, int index) { Sandbox.Click(Sandbox.Field<FlatButton[]>(window, "menu")[index]); }

    [Fact]
    public void SelfTestWritesItsPassLine()
    {
        string output = Path.GetTempFileName();
        Assert.Equal(0, (int)typeof(MainWindow).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--self-test", output } }));
        Assert.StartsWith("PASS:", File.ReadAllText(output));
    }

    [Fact]
    public void WindowOpensOnTheOverviewAfterTheBanner()
    {
        Sandbox.Ui(() =>
        {
            using (MainWindow window = Open())
            {
                Assert.Null(Sandbox.Find<StartupBanner>(window, _ => true));
                PcSummary summary = Sandbox.Find<PcSummary>(window, _ => true);
                Assert.EndsWith(" GB", Sandbox.Field<string>(summary, "ram"));
                Assert.NotEqual("Não identificado", Sandbox.Field<Func<string[]>>(summary, "specs")()[0]);
                Assert.NotNull(Sandbox.Find<FlatButton>(window, b => b.Text == "Verificar atualizações"));
            }
        });
    }

    [Fact]
    public void SessionStaysOffWithoutALicence()
    {
        Sandbox.Ui(() =>
        {
            using (MainWindow window = Open())
            {
                SessionStatus status = Sandbox.Field<SessionStatus>(window, "status");
                Sandbox.Call(window, "ProcessCmdKey", new Message(), Keys.F6);
                Assert.Equal("Desligado", status.Text);
                Assert.Equal(4, Sandbox.Field<int>(window, "page"));
                Assert.Equal("Ative sua licença para começar.", Sandbox.Field<ReadableLabel>(window, "accountMessage").Text);
                Page(window, 0);
                Sandbox.Click(status);
                Assert.Equal("Desligado", status.Text);
                Assert.Equal(4, Sandbox.Field<int>(window, "page"));
            }
        });
    }

    [Fact]
    public void ProfilesKeepTheirValuesAcrossARestart()
    {
        Sandbox.Ui(() =>
        {
            using (MainWindow window = Open())
            {
                NumericUpDown confidence = Sandbox.Field<NumericUpDown>(window, "confidence");
                Page(window, 1);
                Func<FlatButton> create = () => Sandbox.Find<FlatButton>(window, b => b.Text == "Criar perfil");
                Func<TextBox> name = () => Sandbox.Find<TextBox>(window, b => b.AccessibleName == "Nome do perfil");
                Sandbox.Click(create());
                Assert.NotNull(Sandbox.Find<ReadableLabel>(window, l => l.Text == "Digite um nome para o perfil."));
                Assert.NotNull(Sandbox.Find<ProfileEmptyState>(window, _ => true));
                foreach (string profile in new[] { "Treino", "Leve" })
                {
                    TextBox box = name();
                    box.Text = profile;
                    Sandbox.Click(create());
                    Sandbox.Until(() => box.IsDisposed);
                    confidence.Value = profile == "Treino" ? 77 : 20;
                }
                ProfileList list = Sandbox.Find<ProfileList>(window, _ => true);
                list.SelectedIndex = 0;
                Assert.Equal(77, confidence.Value);
                Assert.Equal("Treino", Sandbox.Find<ActiveProfileTag>(window, _ => true).Text);
                window.Close();
            }
            using (MainWindow window = Open())
            {
                Assert.Equal(77, Sandbox.Field<NumericUpDown>(window, "confidence").Value);
                Page(window, 1);
                Sandbox.Find<ProfileList>(window, _ => true).SelectedIndex = 1;
                Assert.Equal(20, Sandbox.Field<NumericUpDown>(window, "confidence").Value);
            }
        });
    }

    [Fact]
    public void SliderEndStaysInsideAFractionalRange()
    {
        Sandbox.Ui(() =>
        {
            var number = new NumericUpDown { Maximum = 1.5m, DecimalPlaces = 1 };
            using (var slider = new ValueSlider(number) { Width = 220, Height = 30 })
            {
                Sandbox.Call(slider, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 215, 15, 0));
                Assert.Equal(1.5m, number.Value);
            }
        });
    }

    [Fact]
    public void EnglishIsKeptAcrossARestart()
    {
        Sandbox.Ui(() =>
        {
            try
            {
                using (MainWindow window = Open())
                {
                    Page(window, 3);
                    Sandbox.Click(Sandbox.Find<PreferenceTile>(window, t => t.Flag == 1));
                    Sandbox.Until(() => Sandbox.Find<PreferenceTile>(window, t => t.Flag == 1 && t.Selected) != null);
                    Assert.Equal("Overview", Sandbox.Field<FlatButton[]>(window, "menu")[0].Text);
                    window.Close();
                }
                UiLanguage.Current = 0;
                using (MainWindow window = Open())
                {
                    Assert.Equal("Activate access", UiLanguage.T(Sandbox.Field<ProfileBadge>(window, "badge").Person));
                    Assert.Equal("Hello, " + WindowsPerson.Name, Sandbox.Field<WelcomeLabel>(window, "welcome").Text);
                }
            }
            finally { UiLanguage.Current = 0; }
        });
    }

    [Fact]
    public void MousePageAppliesARateThroughTheHelper()
    {
        Sandbox.Ui(() =>
        {
            using (MainWindow window = Open())
            {
                Page(window, 2);
                MousePollingControl mouse = Sandbox.Find<MousePollingControl>(window, _ => true);
                Sandbox.Until(() => Sandbox.Find<FlatButton>(mouse, b => b.Text == "500 Hz") != null);
                Sandbox.Click(Sandbox.Find<FlatButton>(mouse, b => b.Text == "500 Hz"));
                Sandbox.Click(Sandbox.Find<FlatButton>(mouse, b => b.Text == "Aplicar taxa"));
                Sandbox.Until(() => Sandbox.Find<ReadableLabel>(mouse, l => l.Text.StartsWith("Taxa atual: 500 Hz")) != null);
                Assert.Equal("Leitura direta indisponível neste sistema.", Sandbox.Field<ReadableLabel>(window, "live").Text);
            }
        });
    }

    [Fact]
    public void UpdatesComeOnlyFromTheFeedsDownloads()
    {
        Assert.True(ApplicationUpdates.Allowed(new Uri("https://updates.example/controlx/downloads/Control-X-3.84.exe")));
        foreach (string address in new[] {
            "http://updates.example/controlx/downloads/a.exe", "https://other.example/controlx/downloads/a.exe",
            "https://updates.example:8443/controlx/downloads/a.exe", "https://user@updates.example/controlx/downloads/a.exe",
            "https://updates.example/controlx/a.exe", "https://updates.example/controlx/downloads/a.zip" })
            Assert.False(ApplicationUpdates.Allowed(new Uri(address)), address);
    }

    [Fact]
    public void PhrasesFollowTheChosenLanguage()
    {
        try
        {
            UiLanguage.Current = 1;
            Assert.Equal("12 days left", UiLanguage.T("12 dias restantes"));
            Assert.Equal("Frase nova", UiLanguage.T("Frase nova"));
            UiLanguage.Current = 2;
            Assert.Equal("Activar acceso", UiLanguage.T("Ativar acesso"));
            UiLanguage.Current = 0;
            Assert.Equal("Ativar acesso", UiLanguage.T("Ativar acesso"));
        }
        finally { UiLanguage.Current = 0; }
    }
}
