using System;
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

    static void Pumpal()
    {
        for (int i = 0; i < 15; i++) { Application.DoEvents(); Thread.Sleep(10); }
    }

    static string[] Beallitas() => File.ReadAllLines(Fajl);
    static string[] Appok() => Beallitas().Where(s => s.StartsWith("app=")).ToArray();

    FlowLayoutPanel Lista => sav.Controls.OfType<FlowLayoutPanel>().Single();
    // a logó (0.) vagy egy app-gomb helyi menüjének eleme
    ToolStripItem Menu(string szoveg, int gomb = 0) => Lista.Controls[gomb].ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text.Contains(szoveg));

    // egérgomb le és fel a vezérlőn, mint egy kattintás
    static void Kattint(Control c, MouseButtons gomb = MouseButtons.Left)
    {
        var e = new MouseEventArgs(gomb, 1, 0, 0, 0);
        foreach (string m in new[] { "OnMouseDown", "OnMouseUp" })
            typeof(Control).GetMethod(m, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
        Pumpal();
    }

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
    public void Induláskor_rendbe_teszi_a_mentett_listat()
    {
        string fo = Ujfajl("Film/Film.exe"), seged = Ujfajl("Film/bin/ffmpeg.exe");
        Indul("projektmappa=0", "projekt=" + projekt, "app=" + Application.ExecutablePath + "|Sav", "app=" + seged + "|Vágó");
        Assert.Equal(new[] { "app=" + projekt + "|" + Path.GetFileName(projekt) + " – összes projektünk", "app=" + fo + "|Vágó" }, Appok());
    }

    [Fact]
    public void Induláskor_megtalalja_a_projektmappa_appjait()
    {
        string uj = Ujfajl("Uj/Uj.exe");
        Ujfajl("Uj/setup.exe");
        Indul("projektmappa=1", "projekt=" + projekt, "app=" + projekt + "|Minden");
        Assert.Equal(new[] { "app=" + projekt + "|Minden", "app=" + uj + "|Uj" }, Appok());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void Induló_keresés_csak_ha_minden_mentett_ut_megvan(bool megvan)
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
    public void Kikotve_helyet_foglal_a_szelen_es_kilepeskor_elengedi()
    {
        Indul("oldal=0", "elrejt=0", "projektmappa=1", "oszlop=2", "projekt=" + projekt);
        var sc = Screen.PrimaryScreen.Bounds;
        Assert.Equal(new Rectangle(sc.Left, sc.Top, 123, sc.Height), sav.Bounds);
        ((ToolStripMenuItem)Menu("Hely")).DropDownItems[2].PerformClick();
        Assert.Equal(new Rectangle(sc.Right - 123, sc.Top, 123, sc.Height), sav.Bounds);
        Menu("Kilépés").PerformClick();
        Assert.False((bool)typeof(Sav).GetField("regisztralva", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sav));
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
}
