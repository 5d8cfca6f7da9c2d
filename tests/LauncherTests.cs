using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

public class LauncherTests
{
    static int Launcher(params string[] args)
    { return (int)typeof(LaunchWindow).Assembly.EntryPoint.Invoke(null, new object[] { args }); }

    [Fact]
    public void VerifyModeChecksTheEmbeddedPayload()
    {
        string output = Path.GetTempFileName();
        Assert.Equal(0, Launcher("--verify-package", output));
        Assert.StartsWith("PASS:", File.ReadAllText(output));
    }

    [Fact]
    public void InstallReusesAGoodCopyAndSetsADamagedOneAside()
    {
        string root = Path.Combine(Path.GetTempPath(), "controlx-app-" + Guid.NewGuid().ToString("N"));
        string first = Package.Install(delegate { }, root);
        Assert.True(File.Exists(Path.Combine(first, "QuadaZo.exe")));
        Assert.Equal(first, Package.Install(delegate { }, root));
        Assert.Single(Directory.GetDirectories(root));

        string app = Path.Combine(first, "QuadaZo.exe");
        byte[] good = File.ReadAllBytes(app);
        File.AppendAllText(app, "damage");
        Assert.Equal(first, Package.Install(delegate { }, root));
        Assert.Equal(good, File.ReadAllBytes(app));
        string aside = Assert.Single(Directory.GetDirectories(root, "*.invalid-*"));
        Assert.NotEqual(good.Length, new FileInfo(Path.Combine(aside, "QuadaZo.exe")).Length);
    }

    [Fact]
    public void TargetRefusesNamesOutsideTheFolder()
    {
        string root = Path.GetTempPath();
        Assert.Equal(Path.Combine(Path.GetFullPath(root), "runtime", "python.exe"), Package.Target(root, "runtime/python.exe"));
        Assert.Throws<InvalidDataException>(() => Package.Target(root, "../x"));
        Assert.Throws<InvalidDataException>(() => Package.Target(root, "/etc/passwd"));
        Assert.Throws<InvalidDataException>(() => Package.Target(root, "a:b"));
    }

    [Fact]
    public void PreviewDrawsTheStepAndTheFailureState()
    {
        string normal = Path.GetTempFileName() + ".png", failed = Path.GetTempFileName() + ".png";
        Sandbox.Ui(() =>
        {
            Assert.Equal(0, Launcher("--preview-launcher", normal, "40", "1", "0"));
            Assert.Equal(0, Launcher("--preview-launcher", failed, "78", "0", "1"));
        });
        using (var a = new Bitmap(normal)) using (var b = new Bitmap(failed))
        {
            // The bar's filled part is the accent while working and red once failed.
            Color working = a.GetPixel(60, 193), broken = b.GetPixel(60, 193);
            Assert.True(working.B > working.R, working.ToString());
            Assert.True(broken.R > broken.B, broken.ToString());
            // 40 % stops the fill before the middle of the bar.
            Assert.NotEqual(working, a.GetPixel(300, 193));
        }
    }
}
