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
}
