/*
 * Appends each message to a WPF TextBox as a line prefixed with the HH:mm:ss time, then scrolls to
 * show it.
 */
using System.Windows.Controls;

namespace BRIRENEX.Konnektor.Installer;

public interface ILog
{
    void Log(string message);
}

public class TLog : ILog
{
    TextBox _textbox = null;
    public TLog(TextBox textbox)
    {
        _textbox = textbox;
    }
    public void Log(string message)
    {
        _textbox.AppendText($"[{DateTime.Now:HH:mm:ss}] {message}\n");
        _textbox.ScrollToEnd();
    }
}
