/*
 * Shows a borderless, always-on-top bar docked to one edge of a screen, with round launcher
 * buttons for saved programs, files and folders. The constructor loads settings and the app list
 * from a text file next to the executable. Javit tidies that list and Felderit may add the main
 * exe of each project subfolder. Ikonok then rebuilds the buttons and Elhelyez sizes and places
 * the window. With auto-hide off, the window registers as a shell appbar so it reserves screen
 * space. With it on, it collapses to a thin strip with a draggable tab, and a timer closes the
 * opened bar shortly after the cursor leaves. Most changes call Ment, which rewrites the whole
 * settings file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

/// <summary>
/// Every field is changed from UI-thread handlers only: the Windows Forms timer, mouse events,
/// drag-drop and menu lambdas. So they share state without locking.
/// </summary>
class Sav : Form
{
    /// <summary>
    /// Message codes for SHAppBarMessage. ABN_POSCHANGED is compared against the wParam of the
    /// registered callback message in WndProc.
    /// </summary>
    const uint ABM_NEW = 0, ABM_REMOVE = 1, ABM_QUERYPOS = 2, ABM_SETPOS = 3;
    const int ABN_POSCHANGED = 1;

    /// <summary>
    /// Mirrors the shell's appbar structure field by field in sequential order. cbSize must hold
    /// the marshalled size before every call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct APPBARDATA
    {
        public int cbSize;
        public IntPtr hWnd;
        public uint uCallbackMessage, uEdge;
        public RECT rc;
        public IntPtr lParam;
    }
    [StructLayout(LayoutKind.Sequential)]
    struct RECT { public int left, top, right, bottom; }

    [DllImport("shell32.dll")]
    static extern UIntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);
    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    static extern uint RegisterWindowMessage(string msg);
    /// <summary>
    /// cbUzenet is the id from RegisterWindowMessage, handed to the shell at ABM_NEW as the
    /// callback message.
    /// </summary>
    uint cbUzenet;
    /// <summary>
    /// True between ABM_NEW and ABM_REMOVE, so the window is registered at most once and
    /// unregistered only if it was registered.
    /// </summary>
    bool regisztralva;

    const int GOMB = 44;      // egy app-gomb mérete
    const int CELLA = 58;     // egy gomb+térköz a tengelyen
    const int SZEL = 7;       // a szellősáv vastagsága

    /// <summary>
    /// The numeric value of oldal is stored in the settings file, indexes the four-name arrays in
    /// the constructor and menu, and is sent to the shell as the edge code. All of these assume the
    /// order Bal, Fent, Jobb, Lent = 0..3.
    /// </summary>
    Oldal oldal = Oldal.Jobb;
    int oszlop = 1;                       // hány egymás melletti sorban futnak az appok
    readonly Panel szel = new Panel();    // a sáv széle, ahonnan szélesebbre húzható
    bool projektMappaFelveve;             // egyszer fölvettük-e a projektmappát (utána nem erőltet vissza)
    bool elrejt = true;                   // alapból rejtve indul
    /// <summary>
    /// Only meaningful while elrejt is true: it chooses between the full bar and the collapsed
    /// strip with its tab.
    /// </summary>
    bool nyitva;
    /// <summary>
    /// The time the cursor was first seen outside the opened bar. MaxValue means no countdown is
    /// running.
    /// </summary>
    DateTime kintIdo = DateTime.MaxValue;
    /// <summary>
    /// A Windows Forms timer, so Figyel runs on the UI thread about eight times a second.
    /// </summary>
    readonly Timer figyelo = new Timer { Interval = 120 };
    readonly List<App> appok = new List<App>();
    readonly FlowLayoutPanel lista = new FlowLayoutPanel();
    readonly KerekGomb logo = new KerekGomb();
    readonly ToolTip tipp = new ToolTip { InitialDelay = 250 };
    NotifyIcon talca;

    // a fül mérete
    const int FUL_V = 24, FUL_H = 96, CSIK = 2;
    /// <summary>
    /// State for dragging the bar to another edge by the logo or by empty bar area. szellem stays
    /// null until the cursor has moved past the click threshold.
    /// </summary>
    bool huzas;
    Point huzasKezd;
    Form szellem;
    const string ALAP_PROJEKT = @"G:\Zenvotia Projekt";   // az alapértelmezett projektmappa
    string projektBeall = string.Empty;               // ha a user máshova teszi, azt jegyezzük fel
    /// <summary>
    /// The screen the bar belongs to. Set when the handle is created and after a drag; Elhelyez
    /// falls back to the form's current screen if it is still null.
    /// </summary>
    Screen kepernyo;
    /// <summary>
    /// True while the left button is held on the resize strip.
    /// </summary>
    bool szelHuz;

    // a rejtett állapot fülének helye és alakja (maga egy kerek végű téglalap, nem a képernyő egész szélességében)
    Rectangle fulTeglalap;
    /// <summary>
    /// The tab outline in client coordinates. Each collapsed layout disposes the old path and
    /// builds a new one, which both Region and OnPaint use.
    /// </summary>
    GraphicsPath fulUt;
    /// <summary>
    /// fulMozgott becomes true once the cursor has moved 5 px (dx + dy) from fulKezd. On release
    /// this makes the gesture a reposition instead of an open.
    /// </summary>
    bool fulHuzas, fulMozgott;
    bool huzasUtan;
    Point fulKezd;
    /// <summary>
    /// fulPoz 0 puts the tab at the start of the edge (top or left), and 1 puts it at the end.
    /// </summary>
    double fulPoz = 0.5;                  // 0..1, a fül helye a rá merőleges oldalon

    // a szoftver mappája és a beállításfájl – így hordozható, nem kell hozzá regisztrálni semmit
    static string Mappa => Path.GetDirectoryName(Application.ExecutablePath);
    /// <summary>
    /// Keeping the settings file beside the executable means its folder must be writable. Ment
    /// ignores write errors silently.
    /// </summary>
    static string BeallFajl => Path.Combine(Mappa, "LorlaRel-beallitas.txt");
    /// <summary>
    /// Evaluated on every access: the user-chosen folder if it exists, otherwise the fixed default
    /// if it exists, otherwise the parent of the executable's folder.
    /// </summary>
    string PROJEKT => (projektBeall.Length > 0 && Directory.Exists(projektBeall)) ? projektBeall
        : Directory.Exists(ALAP_PROJEKT) ? ALAP_PROJEKT
        : SzuloMappaOrDefault();

    // ha sem a beállított, sem a fix mappa nem létezik, a program mappájának szülőmappájára esünk vissza
    string SzuloMappaOrDefault()
    {
        // GetDirectoryName returns null for a drive root, so an executable sitting in a root
        // folder falls back to that folder itself.
        try { var g = Path.GetDirectoryName(Mappa); if (!string.IsNullOrEmpty(g)) return g; } catch { }
        return Mappa;
    }
    static readonly Color KEK = Color.FromArgb(19, 36, 77);
    static readonly Color KEK2 = Color.FromArgb(29, 52, 96);
    static readonly Color NARANCS = Color.FromArgb(255, 154, 60);
    static readonly Color ARANY = Color.FromArgb(255, 209, 102);

    /// <summary>
    /// Order matters here. Betolt must run before FoMenu, because the menu reads elrejt and the
    /// autostart state when it is built. Javit runs before Felderit, and Ikonok comes last.
    /// Elhelyez returns early here, since there is no handle yet, and runs again from
    /// OnHandleCreated and OnShown.
    /// </summary>
    public Sav()
    {
        Text = "Zenvotia Sáv 1.1.0";
        FormBorderStyle = FormBorderStyle.None;
        ShowInTaskbar = false;
        TopMost = true;
        BackColor = KEK;
        StartPosition = FormStartPosition.Manual;
        AllowDrop = true;
        DoubleBuffered = true;

        logo.Logo = true;
        logo.Kor = true;
        logo.Betu = KEK;
        logo.Hatter = NARANCS;
        logo.Hatter2 = ARANY;
        logo.Folotte = Color.FromArgb(255, 180, 90);
        logo.Size = new Size(GOMB, GOMB);
        // This margin is replaced with (7, 4, 7, 4) in Elhelyez, like every other button's.
        logo.Margin = new Padding(7);
        logo.Cursor = Cursors.SizeAll;
        tipp.SetToolTip(logo, "ZENVOTIA SÁV 1.1.0\nHúzd egérrel a képernyő bármelyik szélére.\nJobb gomb: beállítások");
        // The logo feeds the same drag handlers as the form's own mouse overrides, so both start a
        // move of the bar to another edge.
        logo.MouseDown += HuzasKezd; logo.MouseMove += HuzasMozog; logo.MouseUp += HuzasVege;

        lista.BackColor = KEK;
        lista.Margin = Padding.Empty; lista.Padding = new Padding(0);
        // This is only the starting value; Elhelyez sets wrapping and flow direction from oszlop.
        lista.WrapContents = false;
        lista.AutoScroll = true;
        lista.AllowDrop = true;
        Controls.Add(lista);
        lista.Controls.Add(logo);

        // a széle maga a szellősáv: húzva több oszlopot ad
        szel.BackColor = NARANCS;
        // Brought to front so the strip stays clickable above the list wherever their bounds
        // touch.
        Controls.Add(szel); szel.BringToFront();
        tipp.SetToolTip(szel, "Húzd: szélesebb sáv, több oszlop (1–4)");
        // Capturing the mouse keeps MouseMove coming to the strip while the cursor leaves it
        // during the resize.
        szel.MouseDown += (s, e) => { if (e.Button == MouseButtons.Left) { szelHuz = true; szel.Capture = true; } };
        szel.MouseMove += (s, e) => SzelMozog();
        // Settings are saved once on release, not on every column change.
        szel.MouseUp += (s, e) => { if (szelHuz) { szelHuz = false; szel.Capture = false; Ment(); } };

        // Both the form and the list accept dropped files, because the list covers nearly all of
        // the open bar.
        DragEnter += (s, e) => { if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy; };
        DragDrop += FajlRaHuzva;
        lista.DragEnter += (s, e) => { if (e.Data.GetDataPresent(DataFormats.FileDrop)) e.Effect = DragDropEffects.Copy; };
        lista.DragDrop += FajlRaHuzva;

        Betolt();
        logo.ContextMenuStrip = FoMenu();
        Javit();
        nyitva = !elrejt;
        // The startup scan runs only when every saved path exists on disk. A single missing entry
        // skips it.
        if (appok.Count(a => !File.Exists(a.Ut) && !Directory.Exists(a.Ut)) == 0) Felderit(false);
        Ikonok();

        figyelo.Tick += Figyel; figyelo.Start();

        // tálca-ikon: bal kattintásra kinyitja a sávot, jobb gombbal a főmenü
        try
        {
            // The tray gets its own FoMenu instance, separate from the logo's menu.
            talca = new NotifyIcon { Text = "Zenvotia Sáv 1.1.0", Visible = true, ContextMenuStrip = FoMenu() };
            try { talca.Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { talca.Icon = SystemIcons.Application; }
            // Left click opens the bar and stops any countdown. With auto-hide on, Figyel closes
            // it again once the cursor stays outside long enough.
            talca.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) { nyitva = true; kintIdo = DateTime.MaxValue; Elhelyez(); Activate(); } };
            talca.ShowBalloonTip(4000, "Zenvotia Sáv elindult 🤍",
                "A képernyő " + new[] { "bal szélén", "tetején", "jobb szélén", "alján" }[(int)oldal] + " van a narancs „P” fül. Vidd oda az egeret!",
                ToolTipIcon.Info);
        }
        catch { }
    }

    /// <summary>
    /// Bar thickness in pixels. For example, oszlop = 2 gives 2 * 58 + 7 = 123.
    /// </summary>
    int VASTAG => oszlop * CELLA + SZEL;

    // ---------- beállítás ----------
    void Betolt()
    {
        // Any exception ends reading but keeps the values already parsed. Unknown lines, such as
        // the # header, are ignored.
        try
        {
            // Without a file every field keeps its default: right edge, auto-hide on, one column,
            // tab centred, no apps.
            if (!File.Exists(BeallFajl)) return;
            foreach (string sor in File.ReadAllLines(BeallFajl))
            {
                // Lines are matched by prefix. Values are clamped or range-checked: oszlop to
                // 1..4, fulpoz to 0..1, and oldal outside 0..3 is ignored.
                if (sor.StartsWith("elrejt=")) elrejt = sor.EndsWith("1");
                else if (sor.StartsWith("projektmappa=")) projektMappaFelveve = sor.EndsWith("1");
                else if (sor.StartsWith("projekt=")) projektBeall = sor.Substring(8).Trim();
                else if (sor.StartsWith("oszlop=")) { int o; if (int.TryParse(sor.Substring(7), out o)) oszlop = Math.Max(1, Math.Min(4, o)); }
                else if (sor.StartsWith("fulpoz=")) { double p; if (double.TryParse(sor.Substring(7), NumberStyles.Float, CultureInfo.InvariantCulture, out p)) fulPoz = Math.Max(0, Math.Min(1, p)); }
                else if (sor.StartsWith("oldal=")) { int o; if (int.TryParse(sor.Substring(6), out o) && o >= 0 && o <= 3) oldal = (Oldal)o; }
                else if (sor.StartsWith("app="))
                {
                    // An entry is path|name. Only the first two parts are used, and a missing name
                    // falls back to the file name without extension.
                    string[] d = sor.Substring(4).Split('|');
                    if (d[0].Length > 0) appok.Add(new App { Ut = d[0], Nev = d.Length > 1 ? d[1] : Path.GetFileNameWithoutExtension(d[0]) });
                }
            }
        }
        catch { }
    }

    void Ment()
    {
        try
        {
            // The whole file is rewritten each time: the fixed header, six settings, then one app=
            // line per entry.
            var sorok = new List<string> {
                "# Zenvotia Sáv beállítás – oldal: 0=bal 1=fent 2=jobb 3=lent",
                "oldal=" + (int)oldal, "elrejt=" + (elrejt ? 1 : 0), "projektmappa=" + (projektMappaFelveve ? 1 : 0),
                "oszlop=" + oszlop, "projekt=" + projektBeall,
                "fulpoz=" + fulPoz.ToString("0.###", CultureInfo.InvariantCulture) };
            // Apps are written in list order, which is also the button order after the next load.
            sorok.AddRange(appok.Select(a => "app=" + a.Ut + "|" + a.Nev));
            File.WriteAllLines(BeallFajl, sorok.ToArray());
        }
        catch { }
    }

    // a projektmappa almappáinak fő appjai automatikusan bekerülnek
    void Felderit(bool szoljon)
    {
        // Each direct subfolder of PROJEKT is searched for exes in itself and one level deeper.
        // The best candidate is added under the subfolder's name unless the same path (ignoring
        // case) is already listed.
        int volt = appok.Count;
        try
        {
            if (Directory.Exists(PROJEKT))
            foreach (string m in Directory.GetDirectories(PROJEKT))
            {
                var exek = new List<string>();
                // Separate try blocks, so an unreadable deeper folder does not lose the exes found
                // at the top level.
                try { exek.AddRange(Directory.GetFiles(m, "*.exe")); } catch { }
                try { foreach (string a in Directory.GetDirectories(m)) exek.AddRange(Directory.GetFiles(a, "*.exe")); } catch { }
                string jo = LegjobbExe(m, exek);
                if (jo != null && !appok.Any(a => string.Equals(a.Ut, jo, StringComparison.OrdinalIgnoreCase)))
                    appok.Add(new App { Ut = jo, Nev = Path.GetFileName(m) });
            }
        }
        catch { }
        // Saves only when at least one app was added.
        if (appok.Count != volt) Ment();
        if (szoljon) MessageBox.Show(
            appok.Count - volt > 0 ? (appok.Count - volt) + " új app került a sávra." : "Nem találtam új appot a " + PROJEKT + " mappában.", "Zenvotia Sáv");
    }

    // a segédprogramok (ffmpeg, yt-dlp, php…) nem kerülnek a sávra
    static readonly string[] SEGED =
        { "ffmpeg", "ffprobe", "ffplay", "yt-dlp", "youtube-dl", "7z", "7za", "curl", "wget",
          "node", "python", "pythonw", "php", "mysql", "mysqld", "httpd", "nginx", "git", "unzip",
          "zip", "magick", "convert", "tesseract", "exiftool", "rclone", "aria2c" };

    // ékezet és írásjel nélküli, kisbetűs alak az összevetéshez (így a "Zenvotia_Uzenet" és a "Zenvotia Üzenet" egyezik)
    static string Egyszeru(string t)
    {
        // FormD splits accented letters into a base letter plus combining marks. The marks and
        // every non-letter, non-digit are then dropped and the rest lowercased. For example,
        // "Régi-App 2" becomes "regiapp2".
        string b = t.Normalize(System.Text.NormalizationForm.FormD);
        var sb = new System.Text.StringBuilder();
        foreach (char c in b) if (char.IsLetterOrDigit(c) && CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark) sb.Append(char.ToLowerInvariant(c));
        return sb.ToString();
    }

    // egy projektmappából a fő app: a mappa nevével leginkább egyező, azon belül a legrövidebb útvonalú exe; segédprogramok, telepítők, tesztek és régi változatok kimaradnak
    static string LegjobbExe(string dir, List<string> exek)
    {
        string mappa = Egyszeru(Path.GetFileName(dir));
        // Drops known helper tools by exact lowercase name, this program's own exe, and names
        // containing installer, test, updater or old-version markers.
        var valodi = exek.Where(e => { string n = Path.GetFileNameWithoutExtension(e).ToLowerInvariant();
            return !SEGED.Contains(n) && !string.Equals(Path.GetFullPath(e), Path.GetFullPath(Application.ExecutablePath), StringComparison.OrdinalIgnoreCase) && !n.Contains("-uj") && !n.Contains("_uj") && !n.Contains("setup") && !n.Contains("unins") && !n.Contains("install") && !n.Contains("regi") && !n.Contains("teszt") && !n.Contains("test") && !n.Contains("updater"); }).ToList();
        // Scores each survivor: 3 for the same simplified name as the folder, 2 when one name
        // contains the other, 1 for a fixed prefix, 0 otherwise. Ties go to the shorter full path.
        // For folder "Photo Tool", PhotoTool.exe scores 3 and Photo.exe scores 2. Returns null
        // when nothing passes the filter.
        return valodi.OrderByDescending(e => { string n = Egyszeru(Path.GetFileNameWithoutExtension(e));
            return n == mappa ? 3 : (mappa.Contains(n) || n.Contains(mappa)) ? 2 : n.StartsWith("zenvotia") ? 1 : 0; }).ThenBy(e => e.Length).FirstOrDefault();
    }

    // a betöltött lista rendbetétele:
    // - saját magát kiveszi a listából,
    // - a segédprogram helyére a tartó projektmappa fő exe-jét teszi (ha nincs ilyen, kiveszi),
    // - a projektmappát egyszer a lista elejére fölveszi
    void Javit()
    {
        // kell records whether anything changed, so the file is saved only then.
        bool kell = false;
        // Walking backwards keeps RemoveAt from shifting entries not yet visited.
        for (int i = appok.Count - 1; i >= 0; i--)
        {
            var a = appok[i];
            try
            {
                // GetFullPath throws on malformed paths. The per-entry catch leaves such an entry
                // untouched and goes on.
                if (string.Equals(Path.GetFullPath(a.Ut), Path.GetFullPath(Application.ExecutablePath), StringComparison.OrdinalIgnoreCase))
                { appok.RemoveAt(i); kell = true; continue; }
                string n = Path.GetFileNameWithoutExtension(a.Ut).ToLowerInvariant();
                if (SEGED.Contains(n))
                {
                    // If the helper's folder is not directly under PROJEKT, the search climbs one
                    // level. PROJEKT\Foo\tools\ffmpeg.exe is searched from PROJEKT\Foo, and
                    // PROJEKT\Foo\ffmpeg.exe is also searched from PROJEKT\Foo.
                    string m = Path.GetDirectoryName(a.Ut), szulo = m;
                    if (!string.Equals(Path.GetDirectoryName(m), PROJEKT, StringComparison.OrdinalIgnoreCase) && Path.GetDirectoryName(m) != null) szulo = Path.GetDirectoryName(m);
                    var exek = new List<string>();
                    try { exek.AddRange(Directory.GetFiles(szulo, "*.exe")); foreach (string a2 in Directory.GetDirectories(szulo)) exek.AddRange(Directory.GetFiles(a2, "*.exe")); } catch { }
                    string jo = LegjobbExe(szulo, exek);
                    // The helper entry is replaced by the main exe, or removed when none is found.
                    if (jo != null) a.Ut = jo; else appok.RemoveAt(i);
                    kell = true;
                }
            }
            catch { }
        }
        // Runs once. The flag is set even when the folder is missing or already listed, so an
        // entry the user removes later is not inserted again.
        if (!projektMappaFelveve)
        {
            if (Directory.Exists(PROJEKT) && !appok.Any(a => string.Equals(a.Ut.TrimEnd('\\'), PROJEKT, StringComparison.OrdinalIgnoreCase)))
                appok.Insert(0, new App { Ut = PROJEKT, Nev = Path.GetFileName(PROJEKT.TrimEnd('\\')) + " – összes projektünk" });
            projektMappaFelveve = true; kell = true;
        }
        if (kell) Ment();
    }

    /// <summary>
    /// Both files and folders are accepted. Paths already listed, ignoring case, are skipped.
    /// </summary>
    void FajlRaHuzva(object s, DragEventArgs e)
    {
        var tomb = (string[])e.Data.GetData(DataFormats.FileDrop);
        foreach (string f in tomb) { if (appok.Any(a => string.Equals(a.Ut, f, StringComparison.OrdinalIgnoreCase))) continue; appok.Add(new App { Ut = f, Nev = Path.GetFileNameWithoutExtension(f) }); }
        Ment(); Ikonok();
    }

    // ---------- ikonok ----------
    void Ikonok()
    {
        // Suspending layout avoids a relayout for every button added.
        lista.SuspendLayout();
        // Control 0 is the logo and stays. Every other button is removed and disposed, with its
        // menu and its own image or font, before the list is rebuilt from appok.
        while (lista.Controls.Count > 1)
        {
            // The cast assumes every control after the logo is a KerekGomb built by this method.
            var regi = (KerekGomb)lista.Controls[1];
            lista.Controls.RemoveAt(1);
            regi.ContextMenuStrip.Dispose();
            // Each button got either an image or a letter font, never both, so whichever it owns
            // is disposed.
            if (regi.Kep != null) regi.Kep.Dispose(); else regi.Font.Dispose();
            regi.Dispose();
        }
        foreach (App a in appok)
        {
            // Tag carries the App, so the click handler reads it from the sender.
            var g = new KerekGomb { Size = new Size(GOMB, GOMB), Margin = new Padding(7, 4, 7, 4), Hatter = KEK2, Folotte = Color.FromArgb(44, 78, 136), Cursor = Cursors.Hand, Tag = a };
            g.Kep = Ikon(a.Ut);
            // Without an icon the button shows the first letter of the name in upper case, or "?"
            // for an empty name.
            if (g.Kep == null) { g.Text = a.Nev.Length > 0 ? a.Nev.Substring(0, 1).ToUpper() : "?"; g.Betu = ARANY; g.Font = new Font("Segoe UI", 14, FontStyle.Bold); }
            // The tooltip warns and shows the path when it exists neither as a file nor as a
            // folder.
            tipp.SetToolTip(g, a.Nev + (File.Exists(a.Ut) || Directory.Exists(a.Ut) ? "" : "\n⚠ nem található: " + a.Ut));
            // With auto-hide on, the bar collapses right after launching.
            g.Click += (s, e) => { Indit((App)((Control)s).Tag); if (elrejt) { nyitva = false; Elhelyez(); } };
            var m = new ContextMenuStrip();
            m.Items.Add("▶ Indítás", null, (s, e) => Indit(a));
            // explorer.exe /select opens the parent folder with the item highlighted.
            m.Items.Add("📂 Mappa megnyitása", null, (s, e) => { try { Process.Start("explorer.exe", "/select,\"" + a.Ut + "\""); } catch { } });
            // Moves swap the entry with its neighbour, then save and rebuild all buttons. The
            // bounds checks make moves at the ends do nothing.
            m.Items.Add("◀ Előrébb", null, (s, e) => { int i = appok.IndexOf(a); if (i > 0) { appok.RemoveAt(i); appok.Insert(i - 1, a); Ment(); Ikonok(); } });
            m.Items.Add("▶ Hátrébb", null, (s, e) => { int i = appok.IndexOf(a); if (i >= 0 && i < appok.Count - 1) { appok.RemoveAt(i); appok.Insert(i + 1, a); Ment(); Ikonok(); } });
            m.Items.Add(new ToolStripSeparator());
            m.Items.Add("✕ Eltávolítás a sávról", null, (s, e) => { appok.Remove(a); Ment(); Ikonok(); });
            g.ContextMenuStrip = m;
            lista.Controls.Add(g);
        }
        lista.ResumeLayout();
        // Called after the rebuild so the new buttons get their margins and the flow settings.
        Elhelyez();
    }

    /// <summary>
    /// Matches the shell's file-info structure. The two strings are fixed buffers of 260 and 80
    /// characters, and CharSet.Auto matches the import below.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    struct SHFILEINFO
    {
        public IntPtr hIcon; public int iIcon; public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)] public string szTypeName;
    }
    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    static extern IntPtr SHGetFileInfo(string pszPath, uint attr, ref SHFILEINFO psfi, uint cb, uint flags);
    [DllImport("user32.dll")] static extern bool DestroyIcon(IntPtr h);

    // mappának az Explorerben látszó ikonja
    static Image MappaIkon(string ut)
    {
        try
        {
            var shfo = new SHFILEINFO();
            // On success hIcon holds an icon handle that this method must free, which is why it is
            // destroyed after copying.
            SHGetFileInfo(ut, 0, ref shfo, (uint)Marshal.SizeOf(shfo), 0x100);
            if (shfo.hIcon == IntPtr.Zero) return null;
            Bitmap b;
            // The icon is scaled into a new 32x32 bitmap, so the returned image does not depend on
            // the handle destroyed next.
            using (Icon i = Icon.FromHandle(shfo.hIcon)) using (Bitmap t = i.ToBitmap()) { b = new Bitmap(t, 32, 32); }
            DestroyIcon(shfo.hIcon);
            return b;
        }
        catch { return null; }
    }

    /// <summary>
    /// Folders use the shell icon and existing files use their associated icon. A missing path or
    /// any error returns null, and the button then shows a letter.
    /// </summary>
    static Image Ikon(string ut)
    {
        try
        {
            if (Directory.Exists(ut)) return MappaIkon(ut);
            if (!File.Exists(ut)) return null;
            using (Icon i = Icon.ExtractAssociatedIcon(ut))
            {
                var b = new Bitmap(32, 32);
                // Drawing into a fresh bitmap with bicubic interpolation gives every button the
                // same 32x32 image, whatever the source icon size.
                using (Graphics g = Graphics.FromImage(b)) using (Bitmap t = i.ToBitmap()) { g.InterpolationMode = InterpolationMode.HighQualityBicubic; g.DrawImage(t, 0, 0, 32, 32); }
                return b;
            }
        }
        catch { return null; }
    }

    /// <summary>
    /// Shell execute opens documents, shortcuts and folders with their associated handler. The
    /// working directory is set to the item's folder when one can be derived.
    /// </summary>
    void Indit(App a)
    {
        try
        {
            var p = new ProcessStartInfo(a.Ut) { UseShellExecute = true };
            try { string d = Path.GetDirectoryName(a.Ut); if (!string.IsNullOrEmpty(d)) p.WorkingDirectory = d; } catch { }
            Process.Start(p);
        }
        catch (Exception ex) { MessageBox.Show("Nem sikerült elindítani:\n" + a.Ut + "\n\n" + ex.Message, "Zenvotia Sáv"); }
    }

    /// <summary>
    /// Builds a new menu on each call. The check states are read when it is built.
    /// </summary>
    ContextMenuStrip FoMenu()
    {
        var m = new ContextMenuStrip();
        m.Items.Add("➕ App hozzáadása…", null, (s, e) =>
        {
            using (var d = new OpenFileDialog { Filter = "Programok|*.exe;*.lnk;*.bat;*.cmd|Minden fájl|*.*", Title = "Melyik appot tegyem a sávra?" })
            { if (d.ShowDialog() == DialogResult.OK) { appok.Add(new App { Ut = d.FileName, Nev = Path.GetFileNameWithoutExtension(d.FileName) }); Ment(); Ikonok(); } }
        });
        m.Items.Add("🔎 Appok keresése a G:\\Zenvotia Projekt mappában", null, (s, e) => { Felderit(true); Ikonok(); });
        m.Items.Add("📁 Projektmappa kiválasztása…", null, (s, e) =>
        {
            using (var d = new FolderBrowserDialog { Description = "Melyik mappában vannak a Zenvotia projektek? (alap: G:\\Zenvotia Projekt)", SelectedPath = PROJEKT })
            { if (d.ShowDialog() == DialogResult.OK) { projektBeall = d.SelectedPath; projektMappaFelveve = false; Ment(); Javit(); Felderit(true); Ikonok(); } }
        });
        m.Items.Add(new ToolStripSeparator());

        var hely = new ToolStripMenuItem("📌 Hely");
        // Since C# 5, each foreach iteration has its own o, so every menu item sets its own edge.
        foreach (Oldal o in Enum.GetValues(typeof(Oldal)))
        {
            hely.DropDownItems.Add(new[] { "Bal szél", "Fent", "Jobb szél", "Lent" }[(int)o], null, (s, e) => { oldal = o; Ment(); Elhelyez(); });
        }
        m.Items.Add(hely);

        var rejt = new ToolStripMenuItem("🙈 Automatikus elrejtés (fül)") { Checked = elrejt, CheckOnClick = true };
        // Turning auto-hide off also opens the bar, and turning it on collapses it.
        rejt.CheckedChanged += (s, e) => { elrejt = rejt.Checked; nyitva = !elrejt; Ment(); Elhelyez(); };
        m.Items.Add(rejt);

        var indul = new ToolStripMenuItem("🚀 Induljon a Windows-szal") { Checked = WinIndul(), CheckOnClick = true };
        indul.CheckedChanged += (s, e) => WinIndul(indul.Checked);
        m.Items.Add(indul);

        m.Items.Add(new ToolStripSeparator());
        m.Items.Add("ℹ Zenvotia Sáv 1.1.0 (Zénó)").Enabled = false;
        m.Items.Add("✕ Kilépés", null, (s, e) => Close());
        return m;
    }

    /// <summary>
    /// A value under this current-user key is started by Windows at sign-in.
    /// </summary>
    const string RunKulcs = @"Software\Microsoft\Windows\CurrentVersion\Run";
    static bool WinIndul()
    {
        // Checks only that the value exists, not which path it holds.
        try { using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKulcs)) return k != null && k.GetValue("LorlaRel") != null; } catch { return false; }
    }
    static void WinIndul(bool be)
    {
        try
        {
            using (var k = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RunKulcs, true))
            { if (be) k.SetValue("LorlaRel", "\"" + Application.ExecutablePath + "\""); else k.DeleteValue("LorlaRel", false); }
        }
        catch { }
    }

    /// <summary>
    /// The start point is in screen coordinates, because the logo and the form report mouse
    /// positions in different client spaces.
    /// </summary>
    void HuzasKezd(object s, MouseEventArgs e) { if (e.Button != MouseButtons.Left) return; huzas = true; huzasKezd = Cursor.Position; }

    void HuzasMozog(object s, MouseEventArgs e)
    {
        if (!huzas) return;
        Point p = Cursor.Position;

        // csak egy kis mozdulat után indul a húzás – egy sima kattintás ne indítsa el
        if (szellem == null && (Math.Abs(p.X - huzasKezd.X) > 6 || Math.Abs(p.Y - huzasKezd.Y) > 6))
        {
            szellem = new Form { FormBorderStyle = FormBorderStyle.None, ShowInTaskbar = false, TopMost = true,
                                 BackColor = NARANCS, Opacity = 0.45, StartPosition = FormStartPosition.Manual };
            szellem.Show();
        }
        // The preview snaps to the edge nearest the cursor, on whichever screen the cursor is
        // over.
        if (szellem != null) szellem.Bounds = Cel(p).Item2;
    }

    void HuzasVege(object s, MouseEventArgs e)
    {
        if (!huzas) return;
        huzas = false;
        if (szellem != null)
        {
            szellem.Close(); szellem.Dispose(); szellem = null;
            // The edge is taken from the release point, so it matches the last preview.
            oldal = Cel(Cursor.Position).Item1;
            // a sáv onnantól azon a képernyőn marad, ahova húzták
            kepernyo = Screen.FromPoint(Cursor.Position);
            Ment(); Elhelyez();
        }
    }

    // a húzás célja: az egér alatti képernyő legközelebbi széle, és ott a sáv helye
    Tuple<Oldal, Rectangle> Cel(Point p)
    {
        // Distances to the four edges are compared, and ties go to Bal, Jobb, Fent, Lent in that
        // order. For a 1920x1080 screen at the origin and cursor (1800, 100), the distances are
        // 1800, 120, 100 and 980, so Fent wins, giving a full-width strip VASTAG high.
        Rectangle r = Screen.FromPoint(p).Bounds;
        int bal = p.X - r.Left, jobb = r.Right - p.X, fel = p.Y - r.Top, le = r.Bottom - p.Y;
        int legkozelebb = Math.Min(Math.Min(bal, jobb), Math.Min(fel, le));
        Oldal o = legkozelebb == bal ? Oldal.Bal : legkozelebb == jobb ? Oldal.Jobb : legkozelebb == fel ? Oldal.Fent : Oldal.Lent;
        Rectangle sv = o == Oldal.Bal ? new Rectangle(r.Left, r.Top, VASTAG, r.Height)
             : o == Oldal.Jobb ? new Rectangle(r.Right - VASTAG, r.Top, VASTAG, r.Height)
             : o == Oldal.Fent ? new Rectangle(r.Left, r.Top, r.Width, VASTAG)
             : new Rectangle(r.Left, r.Bottom - VASTAG, r.Width, VASTAG);
        return Tuple.Create(o, sv);
    }

    /// <summary>
    /// Placing again after the first show keeps the window from staying where the form's own
    /// startup positioning left it.
    /// </summary>
    protected override void OnShown(EventArgs e) { base.OnShown(e); Elhelyez(); }

    protected override void OnHandleCreated(EventArgs e)
    {
        base.OnHandleCreated(e);
        // a sáv induláskor az egér képernyőjén jelenik meg
        kepernyo = Screen.FromPoint(Cursor.Position);
        // Deferred until the message loop processes it, when creation has finished.
        BeginInvoke(new Action(Elhelyez));
    }

    // ---------- a sáv elhelyezése ----------
    void AppBarLe()
    {
        // Unregistering tells the shell to release the space the bar reserved.
        if (!regisztralva) return;
        var d = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)), hWnd = Handle };
        SHAppBarMessage(ABM_REMOVE, ref d);
        regisztralva = false;
    }

    // a kinyitott rejtett sáv helye a képernyő adott szélén
    Rectangle TeljesSav(Rectangle sc)
    {
        // Same rectangles as Cel, but computed on the bar's own screen area sc.
        switch (oldal)
        {
            case Oldal.Bal: return new Rectangle(sc.Left, sc.Top, VASTAG, sc.Height);
            case Oldal.Jobb: return new Rectangle(sc.Right - VASTAG, sc.Top, VASTAG, sc.Height);
            case Oldal.Fent: return new Rectangle(sc.Left, sc.Top, sc.Width, VASTAG);
            default: return new Rectangle(sc.Left, sc.Bottom - VASTAG, sc.Width, VASTAG);
        }
    }

    void Elhelyez()
    {
        // Calls before the handle exists are ignored; OnHandleCreated and OnShown repeat the
        // placement.
        if (!IsHandleCreated) return;
        if (kepernyo == null) kepernyo = Screen.FromControl(this);

        // több oszlopnál függőleges sávon egymás mellé, vízszintes sávon egymás alá tördelődnek a gombok
        bool fuggolegesSav = oldal == Oldal.Bal || oldal == Oldal.Jobb;
        // The list is VASTAG - SZEL = oszlop * 58 wide across the bar. With two columns on a side
        // edge, a left-to-right flow therefore wraps after two buttons per row.
        lista.FlowDirection = fuggolegesSav ? (oszlop > 1 ? FlowDirection.LeftToRight : FlowDirection.TopDown)
                                            : (oszlop > 1 ? FlowDirection.TopDown : FlowDirection.LeftToRight);
        lista.WrapContents = oszlop > 1;
        // Each button gets Padding(7, 4, 7, 4). Across the bar that is 7 + 44 + 7 = 58
        // = CELLA, so oszlop buttons plus the SZEL strip fill exactly VASTAG.
        foreach (Control gomb in lista.Controls) gomb.Margin = new Padding(7, 4, 7, 4);
        szel.Cursor = fuggolegesSav ? Cursors.SizeWE : Cursors.SizeNS;

        if (elrejt)
        {
            // a rejtett sáv nem foglal helyet a munkaterületből
            AppBarLe();
            // Only the Lent edge uses the working area, so its strip and opened bar sit above any
            // reserved space such as the taskbar. The other edges use the full bounds.
            var sc = oldal == Oldal.Lent ? kepernyo.WorkingArea : kepernyo.Bounds;
            if (nyitva)
            {
                // The collapsed state clipped the window to a region, which has to be cleared
                // before showing the full bar.
                Region = null;
                Bounds = TeljesSav(sc);
                lista.Visible = true;
                Elrendez();
            }
            else
            {
                // Both children are hidden; OnPaint draws the strip and the tab itself.
                lista.Visible = false;
                szel.Visible = false;
                // a képernyő szélén egy vékony csík, rajta a húzható, lekerekített fül
                Rectangle tel, rel, ful;
                if (fuggolegesSav)
                {
                    // The window is FUL_V wide along the edge. Only a CSIK-wide line on the screen
                    // side and the tab stay visible. The tab's offset is (length - FUL_H) *
                    // fulPoz, for example round((1080 - 96) * 0.5) = 492.
                    tel = new Rectangle(oldal == Oldal.Bal ? sc.Left : sc.Right - FUL_V, sc.Top, FUL_V, sc.Height);
                    rel = new Rectangle(oldal == Oldal.Bal ? 0 : FUL_V - CSIK, 0, CSIK, sc.Height);
                    ful = new Rectangle(0, (int)Math.Round((sc.Height - FUL_H) * fulPoz), FUL_V, FUL_H);
                }
                else
                {
                    tel = new Rectangle(sc.Left, oldal == Oldal.Fent ? sc.Top : sc.Bottom - FUL_V, sc.Width, FUL_V);
                    rel = new Rectangle(0, oldal == Oldal.Fent ? 0 : FUL_V - CSIK, sc.Width, CSIK);
                    ful = new Rectangle((int)Math.Round((sc.Width - FUL_H) * fulPoz), 0, FUL_H, FUL_V);
                }
                // Outside the region set below, the window is neither drawn nor receives mouse
                // input. So only the line and the tab can be seen and clicked.
                Bounds = tel;
                if (fulUt != null) fulUt.Dispose();
                fulUt = FulForma(ful);
                Region lathato = new Region(rel);
                lathato.Union(fulUt);
                Region = lathato;
                fulTeglalap = ful;
            }
            Invalidate();
        }
        else
        {
            Region = null;
            lista.Visible = true;
            // hWnd identifies the bar to the shell on every call. The callback message is only
            // needed at registration.
            var d = new APPBARDATA { cbSize = Marshal.SizeOf(typeof(APPBARDATA)), hWnd = Handle };
            if (!regisztralva)
            {
                cbUzenet = RegisterWindowMessage("LorlaRelUzenet");
                d.uCallbackMessage = cbUzenet;
                SHAppBarMessage(ABM_NEW, ref d);
                regisztralva = true;
            }
            // The whole screen is proposed and QUERYPOS may shrink it around other appbars. The
            // thickness is then cut from the chosen edge and SETPOS fixes the rectangle that the
            // form adopts.
            Rectangle sc = kepernyo.Bounds;
            // The Oldal value is sent directly as the shell's edge code.
            d.uEdge = (uint)oldal;
            d.rc = new RECT { left = sc.Left, top = sc.Top, right = sc.Right, bottom = sc.Bottom };
            SHAppBarMessage(ABM_QUERYPOS, ref d);
            switch (oldal)
            {
                case Oldal.Bal: d.rc.right = d.rc.left + VASTAG; break;
                case Oldal.Jobb: d.rc.left = d.rc.right - VASTAG; break;
                case Oldal.Fent: d.rc.bottom = d.rc.top + VASTAG; break;
                case Oldal.Lent: d.rc.top = d.rc.bottom - VASTAG; break;
            }
            SHAppBarMessage(ABM_SETPOS, ref d);
            Bounds = new Rectangle(d.rc.left, d.rc.top, d.rc.right - d.rc.left, d.rc.bottom - d.rc.top);
            szel.Visible = true;
            Elrendez();
        }
    }

    // a lista és a húzható szél elrendezése a sávon belül
    void Elrendez()
    {
        // The strip sits on the side of the bar facing the screen's interior, and the list fills
        // the rest.
        szel.Visible = true;
        switch (oldal)
        {
            case Oldal.Bal: szel.Bounds = new Rectangle(Width - SZEL, 0, SZEL, Height); lista.Bounds = new Rectangle(0, 0, Width - SZEL, Height); break;
            case Oldal.Jobb: szel.Bounds = new Rectangle(0, 0, SZEL, Height); lista.Bounds = new Rectangle(SZEL, 0, Width - SZEL, Height); break;
            case Oldal.Fent: szel.Bounds = new Rectangle(0, Height - SZEL, Width, SZEL); lista.Bounds = new Rectangle(0, 0, Width, Height - SZEL); break;
            default: szel.Bounds = new Rectangle(0, 0, Width, SZEL); lista.Bounds = new Rectangle(0, SZEL, Width, Height - SZEL); break;
        }
        szel.BringToFront();
    }

    /// <summary>
    /// Thickness is measured from the bar's outer edge to the cursor and turned into columns,
    /// clamped to 1..4. With the bar on the right and the cursor 140 px from Right: (140 - 7) / 58
    /// = 2.29, which rounds to 2.
    /// </summary>
    void SzelMozog()
    {
        if (!szelHuz) return;
        Point p = Cursor.Position;
        int meret = oldal == Oldal.Bal ? p.X - Left
                  : oldal == Oldal.Jobb ? Right - p.X
                  : oldal == Oldal.Fent ? p.Y - Top
                  : Bottom - p.Y;
        int o = Math.Max(1, Math.Min(4, (int)Math.Round((meret - SZEL) / (double)CELLA)));
        // The layout is redone only when the column count actually changes.
        if (o != oszlop) { oszlop = o; Elhelyez(); }
    }

    // a rejtett sáv fülének alakja: a képernyő felőli oldala egyenes, a másik két sarka lekerekített
    GraphicsPath FulForma(Rectangle r)
    {
        // For a 24x96 tab, kor = 22. Each corner arc is drawn in a 2*kor square, so the rounding
        // spans almost the whole short side. The side along the screen edge stays straight and
        // CloseFigure draws it.
        var u = new GraphicsPath();
        int kor = Math.Min(r.Width, r.Height) - 2;
        switch (oldal)
        {
            case Oldal.Bal:
                u.AddLine(r.Left, r.Top, r.Right - kor, r.Top);
                u.AddArc(r.Right - 2 * kor, r.Top, 2 * kor, 2 * kor, 270, 90);
                u.AddLine(r.Right, r.Top + kor, r.Right, r.Bottom - kor);
                u.AddArc(r.Right - 2 * kor, r.Bottom - 2 * kor, 2 * kor, 2 * kor, 0, 90);
                u.AddLine(r.Right - kor, r.Bottom, r.Left, r.Bottom);
                break;
            case Oldal.Jobb:
                u.AddLine(r.Right, r.Bottom, r.Left + kor, r.Bottom);
                u.AddArc(r.Left, r.Bottom - 2 * kor, 2 * kor, 2 * kor, 90, 90);
                u.AddLine(r.Left, r.Bottom - kor, r.Left, r.Top + kor);
                u.AddArc(r.Left, r.Top, 2 * kor, 2 * kor, 180, 90);
                u.AddLine(r.Left + kor, r.Top, r.Right, r.Top);
                break;
            case Oldal.Fent:
                u.AddLine(r.Right, r.Top, r.Right, r.Bottom - kor);
                u.AddArc(r.Right - 2 * kor, r.Bottom - 2 * kor, 2 * kor, 2 * kor, 0, 90);
                u.AddLine(r.Right - kor, r.Bottom, r.Left + kor, r.Bottom);
                u.AddArc(r.Left, r.Bottom - 2 * kor, 2 * kor, 2 * kor, 90, 90);
                u.AddLine(r.Left, r.Bottom - kor, r.Left, r.Top);
                break;
            default:
                u.AddLine(r.Left, r.Bottom, r.Left, r.Top + kor);
                u.AddArc(r.Left, r.Top, 2 * kor, 2 * kor, 180, 90);
                u.AddLine(r.Left + kor, r.Top, r.Right - kor, r.Top);
                u.AddArc(r.Right - 2 * kor, r.Top, 2 * kor, 2 * kor, 270, 90);
                u.AddLine(r.Right, r.Top + kor, r.Right, r.Bottom);
                break;
        }
        u.CloseFigure();
        return u;
    }

    // ---------- a rejtett sáv fülének kezelése: kattintásra kinyit, húzásra a szél mentén arrébb kerül ----------
    void FulLe(MouseEventArgs e)
    {
        // The tab drag only begins on the left button; release decides between open and move.
        if (e.Button == MouseButtons.Left) { fulHuzas = true; fulMozgott = false; fulKezd = Cursor.Position; }
    }

    /// <summary>
    /// Maps the cursor to the tab's centre. For example, height 1080 and y = 540 give (540 - 48) /
    /// 984 = 0.5. Max(1, …) keeps the division safe when the screen is shorter than the tab.
    /// </summary>
    void FulMozog()
    {
        if (!fulHuzas) return;
        Point p = Cursor.Position;
        if (!fulMozgott && Math.Abs(p.X - fulKezd.X) + Math.Abs(p.Y - fulKezd.Y) < 5) return; // egy sima kattintás nem mozgatás
        fulMozgott = true;
        var sc = oldal == Oldal.Lent ? kepernyo.WorkingArea : kepernyo.Bounds;
        bool fg = oldal == Oldal.Bal || oldal == Oldal.Jobb;
        fulPoz = fg ? (p.Y - sc.Top - FUL_H / 2.0) / Math.Max(1, sc.Height - FUL_H) : (p.X - sc.Left - FUL_H / 2.0) / Math.Max(1, sc.Width - FUL_H);
        fulPoz = Math.Max(0, Math.Min(1, fulPoz));
        Elhelyez();
    }

    /// <summary>
    /// A moved tab only saves its new position. A click without movement opens the bar and stops
    /// the countdown.
    /// </summary>
    void FulFel()
    {
        if (!fulHuzas) return;
        fulHuzas = false;
        if (fulMozgott) { huzasUtan = true; Ment(); }
        else { nyitva = true; kintIdo = DateTime.MaxValue; Elhelyez(); }
    }

    // nyitva van-e a sáv valamelyik helyi menüje (ilyenkor nem rejtjük el)
    bool MenuNyitva() => logo.ContextMenuStrip.Visible || lista.Controls.OfType<Control>().Any(c => c.ContextMenuStrip != null && c.ContextMenuStrip.Visible);

    /// <summary>
    /// Only closes the bar. A collapsed bar is opened by the tab or the tray icon, never by this
    /// timer.
    /// </summary>
    void Figyel(object s, EventArgs e)
    {
        if (!elrejt || huzas) return;
        Point p = Cursor.Position;

        if (!nyitva)
        {
            return;
        }
        // Being inside the bar, having a button or logo menu open, or resizing the strip each
        // cancel the countdown.
        if (Bounds.Contains(p) || MenuNyitva() || szelHuz)
        {
            kintIdo = DateTime.MaxValue; return;
        }
        // The first tick outside starts the countdown and a later tick closes the bar. At 120 ms
        // ticks this happens 720 to 840 ms after leaving.
        if (kintIdo == DateTime.MaxValue) kintIdo = DateTime.Now;
        else if ((DateTime.Now - kintIdo).TotalMilliseconds > 700) { nyitva = false; kintIdo = DateTime.MaxValue; Elhelyez(); }
    }

    /// <summary>
    /// Only the collapsed state paints anything custom. The opened bar relies on BackColor and its
    /// child controls.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);

        if (elrejt && !nyitva)
        {
            var g = e.Graphics;

            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(KEK);

            // The client area is filled semi-transparent orange over blue, and the region shows
            // only the line and the tab.
            using (var ecset = new SolidBrush(Color.FromArgb(200, NARANCS))) g.FillRectangle(ecset, ClientRectangle);

            if (fulUt != null)
            {
                bool fg = oldal == Oldal.Bal || oldal == Oldal.Jobb;
                Rectangle r = fulTeglalap;
                // The gradient runs along the tab's long side: vertical for side edges, horizontal
                // for top and bottom.
                using (var b = new LinearGradientBrush(r, ARANY, NARANCS, fg ? LinearGradientMode.Vertical : LinearGradientMode.Horizontal))
                    g.FillPath(b, fulUt);
                using (var p = new Pen(Color.FromArgb(150, 255, 255, 255), 1.5f))
                    g.DrawPath(p, fulUt);

                // a fül közepén egy nyíl a sáv kinyílásának irányába
                PointF k = new PointF(r.Left + r.Width / 2f, r.Top + r.Height / 2f);
                using (var p = new Pen(KEK, 2.6f)
                { StartCap = LineCap.Round, EndCap = LineCap.Round, LineJoin = LineJoin.Round })
                {
                    float f = 5;
                    // Each chevron's tip lies 2 px towards the screen's interior, pointing the way
                    // the bar opens; for Bal it points right.
                    if (oldal == Oldal.Bal) g.DrawLines(p, new[] { new PointF(k.X - 3, k.Y - f), new PointF(k.X + 2, k.Y), new PointF(k.X - 3, k.Y + f) });
                    else if (oldal == Oldal.Jobb) g.DrawLines(p, new[] { new PointF(k.X + 3, k.Y - f), new PointF(k.X - 2, k.Y), new PointF(k.X + 3, k.Y + f) });
                    else if (oldal == Oldal.Fent) g.DrawLines(p, new[] { new PointF(k.X - f, k.Y - 3), new PointF(k.X, k.Y + 2), new PointF(k.X + f, k.Y - 3) });
                    else g.DrawLines(p, new[] { new PointF(k.X - f, k.Y + 3), new PointF(k.X, k.Y - 2), new PointF(k.X + f, k.Y + 3) });
                }
                // a nyíl két oldalán három-három fogópont
                using (var p = new SolidBrush(Color.FromArgb(150, KEK)))
                    for (int s = -1; s <= 1; s += 2) for (int i = 0; i < 3; i++)
                        {
                            // The dots sit 26, 32 and 38 px from the centre, which stays inside
                            // half of the 96 px tab.
                            float t = 26 + i * 6;
                            if (fg) g.FillEllipse(p, k.X - 1.5f, k.Y + s * t - 1.5f, 3, 3);
                            else g.FillEllipse(p, k.X + s * t - 1.5f, k.Y - 1.5f, 3, 3);
                        }
            }
        }
    }

    /// <summary>
    /// The shell sends the registered message when other appbars or the taskbar move. The
    /// re-placement is posted so it runs after this message is handled.
    /// </summary>
    protected override void WndProc(ref Message m)
    {
        if (regisztralva && m.Msg == cbUzenet && (int)m.WParam == ABN_POSCHANGED) BeginInvoke(new Action(Elhelyez));
        base.WndProc(ref m);
    }

    /// <summary>
    /// Clicks on the collapsed window go to the tab. Otherwise empty bar area starts the same edge
    /// drag as the logo.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e) { base.OnMouseDown(e); if (elrejt && !nyitva) FulLe(e); else HuzasKezd(this, e); }
    /// <summary>
    /// Checks fulHuzas rather than the open state, because a tab drag keeps the bar collapsed and
    /// must keep routing to FulMozog.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); if (fulHuzas) FulMozog(); else HuzasMozog(this, e); }
    protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); if (fulHuzas) FulFel(); else HuzasVege(this, e); }

    /// <summary>
    /// The timer stops first so Figyel cannot re-place the window while closing. The appbar is
    /// released and the tray icon hidden so neither outlives the form.
    /// </summary>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        figyelo.Stop();
        AppBarLe();
        if (talca != null) { talca.Visible = false; talca.Dispose(); }
        base.OnFormClosing(e);
    }

    // nem kell az ablak a tálcában és az Alt+Tab listában
    protected override CreateParams CreateParams
    {
        get { CreateParams cp = base.CreateParams; cp.ExStyle |= 0x80; return cp; }
    }
}
