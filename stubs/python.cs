// Stand-in for the bundled Python runtime (runtime/python.exe beside the app): becomes the
// machine's python3 with the same arguments (execvp), so it keeps the same process, standard
// streams and exit code, and is stopped with it.
using System.Linq;
using System.Runtime.InteropServices;

internal static class PythonStandIn
{
    [DllImport("libc", SetLastError = true)]
    static extern int execvp(string file, string[] argv);

    static int Main(string[] args)
    {
        execvp("python3", new[] { "python3" }.Concat(args).Concat(new string[] { null }).ToArray());
        // Reached only when python3 could not be started.
        System.Console.Error.WriteLine("python3: " + Marshal.GetLastWin32Error());
        return 127;
    }
}
