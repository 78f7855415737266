// Stand-in for Windows Task Scheduler's command-line tool, schtasks.exe.
// It takes the calls Zamanlayici (src/Zamanlayici.cs) makes:
//   /Create /TN NAME /TR COMMAND /SC DAILY|WEEKLY|MONTHLY|HOURLY [/D DAYS] [/MO N] [/ST HH:MM] /F
//   /Delete /TN NAME /F
//   /Query /TN NAME /FO LIST
// Tasks are kept as one small file each in $HOME/.local/share/schtasks/. /Query prints the task in
// schtasks' LIST format with a "Next Run Time:" computed from its schedule. Errors print an
// "ERROR:" line and exit 1. Tasks are never run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

static class Schtasks
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Gunler = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

    static int Main(string[] args)
    {
        try { return Calistir(args); }
        catch (Hata h) { Console.WriteLine("ERROR: " + h.Message); return 1; }
    }

    class Hata : Exception { public Hata(string m) : base(m) { } }

    static int Calistir(string[] args)
    {
        // Options are case-insensitive; every option but /F takes the next token as its value.
        string islem = null;
        var o = new Dictionary<string, string>();
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i].ToUpperInvariant();
            if (a == "/CREATE" || a == "/DELETE" || a == "/QUERY")
            {
                if (islem != null) throw new Hata("Invalid syntax.");
                islem = a;
            }
            else if (a == "/F") o[a] = "";
            else if (a == "/TN" || a == "/TR" || a == "/SC" || a == "/D" || a == "/MO" || a == "/ST" || a == "/FO")
            {
                if (i + 1 >= args.Length) throw new Hata("Invalid syntax. Value expected for '" + args[i] + "'.");
                o[a] = args[++i];
            }
            else throw new Hata("Invalid argument/option - '" + args[i] + "'.");
        }
        if (islem == null) throw new Hata("Invalid syntax.");
        string ad = Deger(o, "/TN").TrimStart('\\');
        string dosya = Path.Combine(Klasor(), Uri.EscapeDataString(ad.ToLowerInvariant()) + ".task");

        if (islem == "/DELETE")
        {
            if (!File.Exists(dosya)) throw new Hata("The system cannot find the file specified.");
            File.Delete(dosya);
            Console.WriteLine("SUCCESS: The scheduled task \"" + ad + "\" was successfully deleted.");
            return 0;
        }

        if (islem == "/QUERY")
        {
            string fo;
            if (o.TryGetValue("/FO", out fo) && fo.ToUpperInvariant() != "LIST") throw new Hata("Only /FO LIST is supported.");
            if (!File.Exists(dosya)) throw new Hata("The system cannot find the file specified.");
            var g = File.ReadAllLines(dosya).Where(s => s.Contains('=')).ToDictionary(s => s.Substring(0, s.IndexOf('=')), s => s.Substring(s.IndexOf('=') + 1));
            string tur = g["SC"];
            int mo = int.Parse(g["MO"], Inv);
            DateTime bas = DateTime.ParseExact(g["Start"], "yyyy-MM-dd HH:mm", Inv);
            int k = g["TN"].LastIndexOf('\\');
            Console.WriteLine();
            Console.WriteLine("Folder: \\" + (k > 0 ? g["TN"].Substring(0, k) : ""));
            Console.WriteLine("TaskName:      \\" + g["TN"]);
            Console.WriteLine("Next Run Time: " + Sonraki(tur, g["D"], mo, bas, DateTime.Now).ToString("dd.MM.yyyy HH:mm:ss", Inv));
            Console.WriteLine("Status:        Ready");
            Console.WriteLine("Task To Run:   " + g["TR"]);
            Console.WriteLine("Schedule Type: " + tur.Substring(0, 1) + tur.Substring(1).ToLowerInvariant());
            Console.WriteLine("Start Time:    " + bas.ToString("HH:mm:ss", Inv));
            if (tur == "HOURLY") Console.WriteLine("Repeat: Every: " + mo + " Hour(s)");
            else if (tur != "DAILY") Console.WriteLine("Days:          " + g["D"]);
            return 0;
        }

        // /Create
        string tr = Deger(o, "/TR");
        string sc = Deger(o, "/SC").ToUpperInvariant();
        if (sc != "DAILY" && sc != "WEEKLY" && sc != "MONTHLY" && sc != "HOURLY") throw new Hata("Invalid value for /SC option.");
        // As in Windows: weekly defaults to MON, monthly to day 1; /D is not taken for the others.
        string d;
        if (!o.TryGetValue("/D", out d)) d = sc == "WEEKLY" ? "MON" : sc == "MONTHLY" ? "1" : "";
        else if (sc == "DAILY" || sc == "HOURLY") throw new Hata("The /D option is not valid for the " + sc + " schedule type.");
        d = string.Join(",", d.ToUpperInvariant().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
        if (sc == "WEEKLY" || sc == "MONTHLY")
            foreach (string p in d.Split(','))
            {
                int n;
                bool iyi = sc == "WEEKLY" ? (p == "*" || Gunler.Contains(p)) : int.TryParse(p, NumberStyles.None, Inv, out n) && n >= 1 && n <= 31;
                if (!iyi) throw new Hata("Invalid value for /D option: '" + p + "'.");
            }
        // Only hourly schedules take a modifier here (1 to 23 hours, as in Windows).
        int mod = 1;
        string m;
        if (o.TryGetValue("/MO", out m))
        {
            if (sc != "HOURLY") throw new Hata("The /MO option is supported only with /SC HOURLY.");
            if (!int.TryParse(m, NumberStyles.None, Inv, out mod) || mod < 1 || mod > 23) throw new Hata("Invalid value for /MO option.");
        }
        // Without /ST the start is the current time, as in Windows.
        DateTime simdi = DateTime.Now, saat;
        string st;
        if (!o.TryGetValue("/ST", out st)) saat = simdi;
        else if (!DateTime.TryParseExact(st, new[] { "HH:mm", "H:mm", "HH:mm:ss" }, Inv, DateTimeStyles.None, out saat)) throw new Hata("Invalid Start Time.");
        DateTime bas2 = simdi.Date.AddHours(saat.Hour).AddMinutes(saat.Minute);
        if (File.Exists(dosya) && !o.ContainsKey("/F")) throw new Hata("Cannot create a file when that file already exists.");
        Directory.CreateDirectory(Klasor());
        File.WriteAllLines(dosya, new[] { "TN=" + ad, "TR=" + tr, "SC=" + sc, "D=" + d, "MO=" + mod, "Start=" + bas2.ToString("yyyy-MM-dd HH:mm", Inv) });
        Console.WriteLine("SUCCESS: The scheduled task \"" + ad + "\" has successfully been created.");
        return 0;
    }

    static string Deger(Dictionary<string, string> o, string ad)
    {
        string v;
        if (!o.TryGetValue(ad, out v) || v.Trim() == "") throw new Hata("Invalid syntax. Mandatory option '" + ad.Substring(1).ToLowerInvariant() + "' is missing.");
        return v;
    }

    static string Klasor()
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "schtasks");
    }

    /// <summary>The first run strictly after now, no earlier than the task's start.</summary>
    static DateTime Sonraki(string tur, string d, int mo, DateTime bas, DateTime simdi)
    {
        if (tur == "HOURLY")
            return bas > simdi ? bas : bas.AddHours(mo * (Math.Floor((simdi - bas).TotalHours / mo) + 1));
        DateTime t = bas < simdi.Date ? simdi.Date + bas.TimeOfDay : bas;
        string[] l = d.Split(',');
        // At most 62 days pass before any day of the month 1..31 or any weekday comes round.
        while (t <= simdi
            || (tur == "WEEKLY" && !l.Contains("*") && !l.Contains(Gunler[(int)t.DayOfWeek]))
            || (tur == "MONTHLY" && !l.Select(s => int.Parse(s, Inv)).Contains(t.Day)))
            t = t.AddDays(1);
        return t;
    }
}
