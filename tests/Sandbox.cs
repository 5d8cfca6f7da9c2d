using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Gives each test its own empty LocalAppData (XDG_DATA_HOME under Mono) and mouse state file,
/// points the connection ping at this machine,
/// and pumps the UI thread's messages until a condition holds.
/// </summary>
static class Sandbox
{
    public static void Fresh()
    {
        string home = Path.Combine(Path.GetTempPath(), "controlx-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        Environment.SetEnvironmentVariable("CONTROL_X_MOUSE_STATE", Path.Combine(home, "mouse.json"));
        Environment.SetEnvironmentVariable("CONTROL_X_PING_HOST", "127.0.0.1");
    }

    static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Sandbox()
    {
        var thread = new Thread(() => { foreach (Action body in work.GetConsumingEnumerable()) body(); }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>
    /// Runs a test body on the one thread that owns every window of the tests, as the app has one
    /// UI thread (Mono's Windows Forms serves only one well).
    /// </summary>
    public static void Ui(Action body)
    {
        Exception failure = null;
        using (var done = new ManualResetEventSlim())
        {
            work.Add(() => { try { Fresh(); SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext()); body(); } catch (Exception e) { failure = e; } finally { done.Set(); } });
            done.Wait();
        }
        if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
    }

    public static void Until(Func<bool> done, int milliseconds = 30000)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done())
        {
            if (clock.ElapsedMilliseconds > milliseconds) throw new TimeoutException();
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static T Field<T>(object owner, string name)
    { return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner); }

    public static void Call(object owner, string name, params object[] values)
    {
        MethodInfo method = owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
        method.Invoke(owner, values);
        Application.DoEvents();
    }

    /// <summary>
    /// A click as the control itself raises it.
    /// </summary>
    public static void Click(Control control)
    {
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        Application.DoEvents();
    }

    public static T Find<T>(Control root, Func<T, bool> match) where T : Control
    {
        foreach (Control child in root.Controls)
        {
            T found = child as T;
            if (found != null && match(found)) return found;
            found = Find(child, match);
            if (found != null) return found;
        }
        return null;
    }
}
