// Stand-in for the bundled Python runtime (runtime/python.exe beside the app): runs the machine's
// python3 with the same arguments, on the same standard streams, and returns its exit code.
using System;
using System.Diagnostics;
using System.Linq;

internal static class PythonStandIn
{
    static int Main(string[] args)
    {
        string line = string.Join(" ", args.Select(a => "\"" + a.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\""));
        using (Process python = Process.Start(new ProcessStartInfo("python3", line) { UseShellExecute = false }))
        {
            python.WaitForExit();
            return python.ExitCode;
        }
    }
}
