using System;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main() => Application.Run(new Sav());
}

// a sáv helye; a sorrend a beállításfájl és a héj uEdge értéke: 0=bal 1=fent 2=jobb 3=lent
enum Oldal { Bal, Fent, Jobb, Lent }

// egy app (vagy mappa) a sávon
class App
{
    public string Ut { get; set; }
    public string Nev { get; set; }
}
