// Stand-in for KSS.exe, the WPF tray app that the installer carries and starts; that app is not
// in this repository. Like the tray app, it just keeps running until it is stopped.
using System.Threading;

static class KSS
{
    static void Main() { Thread.Sleep(Timeout.Infinite); }
}
