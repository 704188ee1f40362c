// Stand-in for the Windows desktop, where the tool is launched while another window is in front.
// It shows one plain form, makes it the foreground window through the user32 stand-in, then runs
// the tool's own entry point, CollectLog.exe from its argument, in the same process.
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

static class Desktop
{
    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hWnd);

    [STAThread]
    static void Main(string[] args)
    {
        Form window = new Form();
        window.Text = "Desktop";
        window.Show();
        SetForegroundWindow(window.Handle);
        AppDomain.CurrentDomain.ExecuteAssembly(args[0]);
    }
}
