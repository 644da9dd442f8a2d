using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// a valódi Sav, ahogy a Main létrehozza, a teszt saját beállításfájljával és mappáival
public class SavTeszt : IDisposable
{
    static string Fajl => Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "LorlaRel-beallitas.txt");
    readonly string projekt = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sav-teszt-" + Guid.NewGuid())).FullName;
    Sav sav;

    public void Dispose()
    {
        sav?.Close();
        Directory.Delete(projekt, true);
    }

    // fájl a projektmappában (a köztes mappákkal együtt)
    string Ujfajl(string ut)
    {
        ut = Path.Combine(projekt, ut);
        Directory.CreateDirectory(Path.GetDirectoryName(ut));
        File.WriteAllText(ut, "");
        return ut;
    }

    // elindítja a sávot a megadott beállításokkal (null: nincs beállításfájl)
    Sav Indul(params string[] sorok)
    {
        if (sorok == null) File.Delete(Fajl); else File.WriteAllLines(Fajl, sorok);
        sav = new Sav();
        sav.Show();
        Pumpal();
        return sav;
    }

    static void Pumpal(int ms = 150)
    {
        for (int i = 0; i < ms / 10; i++) { Application.DoEvents(); Thread.Sleep(10); }
    }

    static string[] Beallitas() => File.ReadAllLines(Fajl);
    static string[] Appok() => Beallitas().Where(s => s.StartsWith("app=")).ToArray();

    FlowLayoutPanel Lista => sav.Controls.OfType<FlowLayoutPanel>().Single();
    // a logó (0.) vagy egy app-gomb helyi menüjének eleme
    ToolStripItem Menu(string szoveg, int gomb = 0) => Lista.Controls[gomb].ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text.Contains(szoveg));

    // bal egérgomb a vezérlőn: le, mozgás, fel, a kurzor ott, ahol most van; Kattint: le és fel
    static void Eger(Control c, params string[] lepesek)
    {
        foreach (string l in lepesek) Esemeny(c, "OnMouse" + l, BalGomb);
    }
    static readonly MouseEventArgs BalGomb = new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0);

    // egy vezérlő vagy a tálca-ikon védett eseménykiváltója (OnMouseDown, OnDragDrop…), ahogy a felhasználó váltaná ki
    static void Esemeny<T>(T cel, string nev, EventArgs e)
    {
        typeof(T).GetMethod(nev, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cel, new object[] { e });
        Pumpal();
    }
    static void Kattint(Control c) => Eger(c, "Down", "Up");

    // a Sav egy belső mezője
    object Mezo(string nev) => typeof(Sav).GetField(nev, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sav);

    // a következő modális ablakokat (üzenet, fájl- vagy mappaválasztó) sorra megválaszolja
    static void Valaszol(params Action<Form>[] valaszok)
    {
        var sor = new Queue<Action<Form>>(valaszok);
        var kesz = new HashSet<Form>();
        var ora = new System.Windows.Forms.Timer { Interval = 50 };
        ora.Tick += (s, e) =>
        {
            var f = Application.OpenForms.Cast<Form>().LastOrDefault(x => x.Modal && !kesz.Contains(x));
            if (f == null) return;
            kesz.Add(f);
            if (sor.Count == 1) ora.Dispose();
            sor.Dequeue()(f);
        };
        ora.Start();
    }
    // egy üzenetablak szövegét a listába teszi, és bezárja
    static Action<Form> Uzenet(List<string> uzenetek) => f => { uzenetek.Add((string)f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f)); f.Close(); };

    // egy elindított program (helyettesítő vagy app) kimenete: megvárja, amíg beleír
    static string Naplo(string fajl)
    {
        for (int i = 0; i < 100 && !File.Exists(fajl); i++) Thread.Sleep(30);
        Thread.Sleep(30);
        return File.ReadAllText(fajl).Trim();
    }

    [Fact]
    public void Indulaskor_jobb_szelen_a_ful_latszik()
    {
        Indul(null);
        var sc = Screen.PrimaryScreen.Bounds;
        Assert.Equal(new Rectangle(sc.Right - 24, sc.Top, 24, sc.Height), sav.Bounds);
        Assert.False(Lista.Visible);
        Assert.Contains("elrejt=1", Beallitas());
    }

    [Fact]
    public void Beallitasokat_beolvassa_es_valtozaskor_ujrairja()
    {
        Indul("oldal=3", "elrejt=1", "projektmappa=1", "oszlop=3", "projekt=" + projekt, "fulpoz=0.25", "app=" + projekt + "|Minden");
        var sc = Screen.PrimaryScreen.WorkingArea;
        Assert.Equal(sc.Bottom - 24, sav.Top);
        ((ToolStripMenuItem)Menu("Hely")).DropDownItems[1].PerformClick();
        Assert.Equal(new[] { "# Zenvotia Sáv beállítás – oldal: 0=bal 1=fent 2=jobb 3=lent", "oldal=1", "elrejt=1", "projektmappa=1",
            "oszlop=3", "projekt=" + projekt, "fulpoz=0.25", "app=" + projekt + "|Minden" }, Beallitas());
    }

    [Fact]
    public void Indulaskor_rendbe_teszi_a_mentett_listat()
    {
        string fo = Ujfajl("Film/Film.exe"), seged = Ujfajl("Film/bin/ffmpeg.exe");
        Indul("projektmappa=0", "projekt=" + projekt, "app=" + Application.ExecutablePath + "|Sav", "app=" + seged + "|Vágó");
        Assert.Equal(new[] { "app=" + projekt + "|" + Path.GetFileName(projekt) + " – összes projektünk", "app=" + fo + "|Vágó" }, Appok());
    }

    [Fact]
    public void Indulaskor_megtalalja_a_projektmappa_appjait()
    {
        string uj = Ujfajl("Uj/Uj.exe");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + projekt + "|Minden");
        Assert.Equal(new[] { "app=" + projekt + "|Minden", "app=" + uj + "|Uj" }, Appok());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Indulo_kereses_csak_ha_minden_mentett_ut_megvan(bool megvan)
    {
        string uj = Ujfajl("Uj/Uj.exe"), skript = Path.Combine(projekt, "skript.sh");
        if (megvan) File.WriteAllText(skript, "");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + skript + "|skript");
        Assert.Equal(megvan, Appok().Contains("app=" + uj + "|Uj"));
    }

    [Fact]
    public void Elrejtes_kikapcsolva_a_menu_nem_pipalja_es_egy_kattintas_bekapcsolja()
    {
        Indul("elrejt=0", "projektmappa=1", "projekt=" + projekt);
        var rejt = (ToolStripMenuItem)Menu("elrejtés");
        Assert.False(rejt.Checked);
        rejt.PerformClick();
        Pumpal();
        Assert.Equal(24, sav.Width);
        Assert.Contains("elrejt=1", Beallitas());
    }

    [Fact]
    public void Mappa_megnyitasa_az_Intezonek_adja_az_app_utjat()
    {
        string app = Ujfajl("Film/Film.exe"), naplo = Path.Combine(projekt, "naplo");
        Environment.SetEnvironmentVariable("SAV_NAPLO", naplo);
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + app + "|Film");
        Menu("Mappa megnyitása", 1).PerformClick();
        Assert.Equal("explorer.exe /select," + app, Naplo(naplo));
    }

    [Fact]
    public void Kikotve_helyet_foglal_a_szelen_es_a_menuvel_athelyezheto()
    {
        Indul("oldal=0", "elrejt=0", "projektmappa=1", "oszlop=2", "projekt=" + projekt);
        var sc = Screen.PrimaryScreen.Bounds;
        Assert.Equal(new Rectangle(sc.Left, sc.Top, 123, sc.Height), sav.Bounds);
        ((ToolStripMenuItem)Menu("Hely")).DropDownItems[2].PerformClick();
        Assert.Equal(new Rectangle(sc.Right - 123, sc.Top, 123, sc.Height), sav.Bounds);
    }

    [Fact]
    public void Gombra_kattintva_elindul_az_app_es_a_rejtett_sav_bezarul()
    {
        string app = Path.Combine(projekt, "app.sh"), jel = Path.Combine(projekt, "jel");
        File.WriteAllText(app, "#!/bin/sh\necho futott > '" + jel + "'\n");
        Process.Start("chmod", "+x " + app).WaitForExit();
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + app + "|App");
        Kattint(sav);
        Assert.True(Lista.Visible);
        ((Button)Lista.Controls[1]).PerformClick();
        Assert.Equal("futott", Naplo(jel));
        Assert.Equal(24, sav.Width);
    }

    [Fact]
    public void App_hozzaadasa_a_fajlvalasztobol()
    {
        string app = Ujfajl("Rajz.exe");
        Indul("projektmappa=1", "projekt=" + projekt);
        Valaszol(f => { f.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = app; ((Button)f.AcceptButton).PerformClick(); });
        Menu("App hozzáadása").PerformClick();
        Assert.Equal(new[] { "app=" + app + "|Rajz" }, Appok());
        Assert.Equal(2, Lista.Controls.Count);
    }

    [Fact]
    public void Rahuzott_fajlok_a_savra_kerulnek_egyszer()
    {
        string app = Ujfajl("Rajz.exe"), masik = Ujfajl("Zene.exe");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + app + "|Rajz");
        var adat = new DataObject(DataFormats.FileDrop, new[] { app.ToUpperInvariant(), masik });
        Esemeny<Control>(sav, "OnDragDrop", new DragEventArgs(adat, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
        Assert.Equal(new[] { "app=" + app + "|Rajz", "app=" + masik + "|Zene" }, Appok());
        Assert.Equal(3, Lista.Controls.Count);
    }

    [Fact]
    public void Projektmappa_valasztasa_utan_rendbe_tesz_es_keres()
    {
        string masik = Path.Combine(projekt, "Masik"), jatek = Ujfajl("Masik/Jatek/bin/Jatek.exe");
        Indul("projektmappa=1", "projekt=" + projekt);
        Valaszol(f =>
        {
            // a mappafában a gép gyökerétől lefelé, ahogy a felhasználó kattintana
            var fa = f.Controls.OfType<TreeView>().Single();
            var gep = fa.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "My Computer");
            gep.Expand();
            string[] reszek = masik.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var cs = gep.Nodes.Cast<TreeNode>().First(n => { n.Expand(); return n.Nodes.Cast<TreeNode>().Any(m => m.Text == reszek[0]); });
            foreach (string r in reszek) { cs.Expand(); cs = cs.Nodes.Cast<TreeNode>().Single(m => m.Text == r); }
            fa.SelectedNode = cs;
            ((Button)f.AcceptButton).PerformClick();
        }, f => f.Close());
        Menu("Projektmappa kiválasztása").PerformClick();
        Assert.Contains("projekt=" + masik, Beallitas());
        Assert.Equal(new[] { "app=" + masik + "|Masik – összes projektünk", "app=" + jatek + "|Jatek" }, Appok());
    }

    [Fact]
    public void Elorebb_es_hatrebb_athelyezi_az_appot()
    {
        Indul("projektmappa=1", "projekt=" + projekt, "app=/a|A", "app=/b|B", "app=/c|C");
        Menu("Előrébb", 2).PerformClick();
        Assert.Equal(new[] { "app=/b|B", "app=/a|A", "app=/c|C" }, Appok());
        Menu("Hátrébb", 2).PerformClick();
        Assert.Equal(new[] { "app=/b|B", "app=/c|C", "app=/a|A" }, Appok());
    }

    [Fact]
    public void Eltavolitas_a_savrol()
    {
        Indul("projektmappa=1", "projekt=" + projekt, "app=/a|A", "app=/b|B");
        Menu("Eltávolítás", 1).PerformClick();
        Assert.Equal(new[] { "app=/b|B" }, Appok());
        Assert.Equal("B", Lista.Controls[1].Text);
    }

    [Fact]
    public void Gombok_ikonnal_vagy_betuvel_es_hianyzo_ut_figyelmeztetessel()
    {
        string app = Ujfajl("Rajz.exe");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + app + "|Rajz", "app=" + projekt + "|mappa", "app=/nincs/Ures.exe|Üres");
        var gombok = Lista.Controls.Cast<KerekGomb>().Skip(1).ToArray();
        Assert.NotNull(gombok[0].Kep);
        Assert.Equal(new[] { "", "M", "Ü" }, gombok.Select(g => g.Text));
        var tipp = (ToolTip)Mezo("tipp");
        Assert.Equal("mappa", tipp.GetToolTip(gombok[1]));
        Assert.Equal("Üres\n⚠ nem található: /nincs/Ures.exe", tipp.GetToolTip(gombok[2]));
    }

    [Fact]
    public void Hely_menuvel_a_ful_a_kepernyo_aljara_kerul()
    {
        Indul("projektmappa=1", "projekt=" + projekt);
        ((ToolStripMenuItem)Menu("Hely")).DropDownItems[3].PerformClick();
        var wa = Screen.PrimaryScreen.WorkingArea;
        Assert.Equal(new Rectangle(wa.Left, wa.Bottom - 24, wa.Width, 24), sav.Bounds);
    }

    [Fact]
    public void A_logot_a_bal_szelre_huzva_oda_kerul_a_sav()
    {
        Indul("elrejt=0", "projektmappa=1", "projekt=" + projekt);
        var sc = Screen.PrimaryScreen.Bounds;
        Cursor.Position = new Point(sc.Width / 2, sc.Height / 2);
        Eger(Lista.Controls[0], "Down");
        Cursor.Position = new Point(20, sc.Height / 2);
        Eger(Lista.Controls[0], "Move");
        var szellem = Application.OpenForms.Cast<Form>().Single(f => f.Opacity < 1);
        Assert.Equal(new Rectangle(0, 0, 65, sc.Height), szellem.Bounds);
        Eger(Lista.Controls[0], "Up");
        Assert.Equal(new Rectangle(0, 0, 65, sc.Height), sav.Bounds);
        Assert.Contains("oldal=0", Beallitas());
    }

    [Fact]
    public void A_szelet_huzva_harom_oszlopos_lesz_a_sav()
    {
        Indul("elrejt=0", "projektmappa=1", "projekt=" + projekt);
        var szel = sav.Controls.OfType<Panel>().Single(p => !(p is FlowLayoutPanel));
        Eger(szel, "Down");
        Cursor.Position = new Point(sav.Right - 180, 300);
        Eger(szel, "Move", "Up");
        Assert.Equal(3 * 58 + 7, sav.Width);
        Assert.Contains("oszlop=3", Beallitas());
    }

    [Fact]
    public void Induljon_a_Windowsszal_beirja_es_torli_a_Run_erteket()
    {
        const string run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        Microsoft.Win32.Registry.CurrentUser.CreateSubKey(run).DeleteValue("LorlaRel", false);
        Indul("projektmappa=1", "projekt=" + projekt);
        var indul = (ToolStripMenuItem)Menu("Induljon");
        indul.PerformClick();
        Assert.Equal("\"" + Application.ExecutablePath + "\"", Microsoft.Win32.Registry.CurrentUser.OpenSubKey(run).GetValue("LorlaRel"));
        indul.PerformClick();
        Assert.Null(Microsoft.Win32.Registry.CurrentUser.OpenSubKey(run).GetValue("LorlaRel"));
    }

    [Fact]
    public void Talcaikonra_kattintva_kinyilik_a_sav()
    {
        Indul("projektmappa=1", "projekt=" + projekt);
        Esemeny((NotifyIcon)Mezo("talca"), "OnMouseClick", BalGomb);
        Assert.True(Lista.Visible);
        Assert.Equal(65, sav.Width);
    }

    [Fact]
    public void Kilepes_leallitja_az_orat_elengedi_a_savot_es_leveszi_az_ikont()
    {
        Indul("elrejt=0", "projektmappa=1", "projekt=" + projekt);
        Assert.True((bool)Mezo("regisztralva"));
        Menu("Kilépés").PerformClick();
        Assert.True(sav.IsDisposed);
        Assert.False((bool)Mezo("regisztralva"));
        Assert.False(((System.Windows.Forms.Timer)Mezo("figyelo")).Enabled);
        Assert.False(((NotifyIcon)Mezo("talca")).Visible);
    }

    [Fact]
    public void Kereses_a_menubol_megmondja_hany_uj_app_jott()
    {
        Indul("projektmappa=1", "projekt=" + projekt);
        string uj = Ujfajl("Uj/Uj.exe");
        var uzenetek = new List<string>();
        Valaszol(Uzenet(uzenetek), Uzenet(uzenetek));
        Menu("Appok keresése").PerformClick();
        Menu("Appok keresése").PerformClick();
        Assert.Equal(new[] { "1 új app került a sávra.", "Nem találtam új appot a " + projekt + " mappában." }, uzenetek);
        Assert.Equal(new[] { "app=" + uj + "|Uj" }, Appok());
    }

    [Fact]
    public void Fo_app_a_nev_egyezese_majd_a_rovidebb_ut_szerint_segedek_telepitok_tesztek_nelkul()
    {
        Ujfajl("Zenvotia Üzenet/Zenvotia.exe");
        Ujfajl("Kep/a.exe");
        Ujfajl("Film/bin/Film.exe");
        foreach (string kimarad in new[] { "ffmpeg", "setup", "unins000", "Eszkozok-teszt", "Eszkozok_regi", "Eszkozok-uj", "install", "updater" })
            Ujfajl("Eszkozok/" + kimarad + ".exe");
        string[] vart = { Ujfajl("Zenvotia Üzenet/bin/Zenvotia_Uzenet.exe"), Ujfajl("Kep/ZenvotiaRajz.exe"), Ujfajl("Film/Film.exe") };
        Indul("projektmappa=1", "projekt=" + projekt);
        Assert.Equal(vart.OrderBy(u => u), Appok().Select(a => a.Substring(4, a.IndexOf('|') - 4)).OrderBy(u => u));
    }

    [Fact]
    public void Hibas_sorok_alapertek_hatar_es_kihagyott_ures_ut()
    {
        Indul("oldal=7", "oszlop=9", "elrejt=0", "projektmappa=1", "projekt=" + projekt, "app=|Ures", "app=" + projekt);
        var sc = Screen.PrimaryScreen.Bounds;
        Assert.Equal(new Rectangle(sc.Right - 239, sc.Top, 239, sc.Height), sav.Bounds);
        Assert.Equal(new[] { "", "S" }, Lista.Controls.Cast<Control>().Select(c => c.Text));
    }

    [Fact]
    public void Ami_nem_indithato_arrol_uzenet_jon()
    {
        string doc = Ujfajl("jegyzet.txt");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + doc + "|Jegyzet");
        var uzenetek = new List<string>();
        Valaszol(Uzenet(uzenetek));
        Menu("Indítás", 1).PerformClick();
        Assert.StartsWith("Nem sikerült elindítani:\n" + doc + "\n\n", uzenetek.Single());
    }

    [Fact]
    public void A_ful_huzva_a_szel_menten_mozog_kattintva_kinyit_es_az_eger_tavozasa_utan_bezar()
    {
        Indul("projektmappa=1", "projekt=" + projekt);
        var sc = Screen.PrimaryScreen.Bounds;
        Cursor.Position = new Point(sc.Right - 10, sc.Height / 2);
        Eger(sav, "Down");
        Cursor.Position = new Point(sc.Right - 10, 0);
        Eger(sav, "Move", "Up");
        Assert.Contains("fulpoz=0", Beallitas());
        Kattint(sav);
        Assert.Equal(65, sav.Width);
        Cursor.Position = new Point(100, 100);
        Pumpal(400);
        Assert.Equal(65, sav.Width);
        Pumpal(1000);
        Assert.Equal(24, sav.Width);
    }
}
