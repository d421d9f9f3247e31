/*
 * Installs or removes a per-user copy of an embedded program without needing admin rights. Main
 * chooses removal when the first argument is "/kaldir" and installation otherwise, and any
 * exception ends in an error box. Installing extracts the embedded "KSS.exe" resource into Dir and
 * copies the running executable beside it. It then adds a Start menu shortcut and a current-user
 * uninstall entry whose command reruns that copy with "/kaldir", and finally launches the program.
 * Both paths ask for confirmation and first stop running "KSS" processes so their files are not
 * locked.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// KSS - Dranovan Screen Shot hafif kurucu / kaldırıcı (WPF çalışma zamanına ihtiyaç duymaz).
/// </summary>
static class Kurulum
{
    const string Ad = "KSS - Dranovan Screen Shot";
    /// <summary>
    /// The folder sits under the user's LocalApplicationData folder, which is why installing needs
    /// no elevation.
    /// </summary>
    static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "KSS");
    static readonly string Lnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "KSS - Dranovan Screen Shot.lnk");
    const string UnKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\KSS";

    [STAThread]
    static void Main(string[] args)
    {
        Application.EnableVisualStyles();
        // ToLowerInvariant makes the match case-insensitive, so "/KALDIR" also selects removal.
        bool kaldir = args.Length > 0 && args[0].ToLowerInvariant() == "/kaldir";
        try { if (kaldir) Kaldir(); else Kur(); }
        catch (Exception ex) { MessageBox.Show("İşlem tamamlanamadı:\n" + ex.Message, Ad, MessageBoxButtons.OK, MessageBoxIcon.Error); }
    }

    static void StopApp()
    {
        // Failures from Kill are swallowed, and each process gets up to 3000 ms to exit before the
        // loop moves on.
        foreach (var p in Process.GetProcessesByName("KSS"))
        {
            try { p.Kill(); p.WaitForExit(3000); } catch { }
        }
    }

    static void Kur()
    {
        if (MessageBox.Show("KSS - Dranovan Screen Shot bilgisayarınıza kurulsun mu?\n\nKurulum yeri: " + Dir + "\nYönetici izni gerekmez.", Ad, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        StopApp();
        Directory.CreateDirectory(Dir);
        string exe = Path.Combine(Dir, "KSS.exe");

        var asm = Assembly.GetExecutingAssembly();
        using (var s = asm.GetManifestResourceStream("KSS.exe"))
        using (var f = new FileStream(exe, FileMode.Create))
            s.CopyTo(f);

        // Kaldırıcıyı da kurulum klasörüne koy ki kaldır buradan çalışsın
        string un = Path.Combine(Dir, "KSS-Kurulum.exe");
        string self = asm.Location;
        // When the installer is already running as the installed copy, copying it onto itself
        // would fail, so the copy is skipped.
        if (!string.Equals(self, un, StringComparison.OrdinalIgnoreCase)) File.Copy(self, un, true);

        // Başlat menüsü kısayolu (WScript COM üzerinden)
        Type wsh = Type.GetTypeFromProgID("WScript.Shell");
        // The Windows Script Host COM object is late-bound through dynamic, so no interop
        // reference is needed.
        dynamic shell = Activator.CreateInstance(wsh);
        dynamic sc = shell.CreateShortcut(Lnk);
        // The ",0" suffix selects the first icon embedded in the executable.
        sc.TargetPath = exe; sc.WorkingDirectory = Dir; sc.IconLocation = exe + ",0"; sc.Description = "KSS - Dranovan Screen Shot (ekran görüntüsü)";
        sc.Save();

        // Kaldırma kaydı
        using (var k = Registry.CurrentUser.CreateSubKey(UnKey))
        {
            k.SetValue("DisplayName", Ad);
            k.SetValue("DisplayIcon", exe);
            k.SetValue("Publisher", "Dranovan");
            k.SetValue("DisplayVersion", "1.0");
            k.SetValue("InstallLocation", Dir);
            // Quoting the path keeps it intact if it contains spaces.
            k.SetValue("UninstallString", "\"" + un + "\" /kaldir");
            k.SetValue("NoModify", 1);
        }

        Process.Start(exe);
        MessageBox.Show("Kurulum tamamlandı.\n\nUygulama sistem tepsisinde çalışıyor. Yakalamak için PrintScreen tuşuna basın.\nBaşlat menüsünde \"dranovan\" veya \"kss\" yazarak da bulabilirsiniz.", Ad, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    static void Kaldir()
    {
        if (MessageBox.Show("KSS - Dranovan Screen Shot kaldırılsın mı?", Ad, MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
        StopApp();
        try { File.Delete(Lnk); } catch { }
        try { Registry.CurrentUser.DeleteSubKeyTree(UnKey, false); } catch { }
        // Passing false to DeleteValue means a missing "KSS" autostart value raises no error.
        try { using (var k = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true)) if (k != null) k.DeleteValue("KSS", false); } catch { }
        // Uygulama klasörü (ve içindeki kaldırıcı) zamanlanmış silme ile kaldırılır
        var psi = new ProcessStartInfo("cmd.exe", "/c timeout 2 >nul & rmdir /s /q \"" + Dir + "\"") { CreateNoWindow = true, UseShellExecute = false };
        // This box blocks until the user dismisses it. The cmd process then waits two seconds so
        // this uninstaller, which lives inside Dir, can exit before rmdir deletes the folder.
        MessageBox.Show("Kaldırıldı.", Ad, MessageBoxButtons.OK, MessageBoxIcon.Information);
        Process.Start(psi);
    }
}
