using System.Reflection;

namespace Program.Tests;

/// <summary>Finds controls inside a form the way a user sees them: by type and text.</summary>
public static class FormsTesting
{
    public static IEnumerable<Control> All(Control root)
    {
        foreach (Control child in root.Controls)
        {
            yield return child;
            foreach (Control grandChild in All(child)) yield return grandChild;
        }
    }

    public static T Find<T>(Control root, string? text = null) where T : Control =>
        All(root).OfType<T>().First(control => text == null || control.Text == text);

    /// <summary>
    /// Hands every open window to <paramref name="act"/> from a timer, which a modal loop
    /// (ShowDialog, MessageBox) keeps running, until disposed. A click that opens a dialog is
    /// posted with BeginInvoke so the timer is free to act on that dialog too.
    /// </summary>
    public static IDisposable EveryOpenWindow(Action<Form> act)
    {
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (_, _) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray()) act(form);
        };
        timer.Start();
        return timer;
    }

    /// <summary>Lets the window's loads and timers run until <paramref name="done"/> holds, for at most five seconds.</summary>
    public static void WaitUntil(Func<bool> done)
    {
        for (int wait = 0; wait < 200 && !done(); wait++)
        {
            Application.DoEvents();
            Thread.Sleep(25);
        }
    }

    /// <summary>Under Mono a MessageBox is a MessageBoxForm that keeps its message in msgbox_text.</summary>
    public static string? MessageBoxText(Form form) => form.GetType().Name == "MessageBoxForm"
        ? (string?)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form)
        : null;
}
