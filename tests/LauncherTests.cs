using System;
using System.IO;
using System.Linq;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void VerifyModeChecksTheEmbeddedPayload()
    {
        string output = Path.GetTempFileName();
        int code = (int)typeof(LaunchWindow).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "--verify-package", output } });
        Assert.Equal(0, code);
        Assert.StartsWith("PASS:", File.ReadAllText(output));
    }
}
