// Stand-in for ClamAV's freshclam.exe (the signature updater) talking to ClamAV's signature server,
// which cannot be reached here and whose databases are signed. It plays freshclam against a local
// signature source and writes unsigned databases (NAME.cud), which clamscan loads.
// Source: the DatabaseMirror of the config file when that is an existing local folder, otherwise
// the imza/ folder beside this exe (stubs/imza/). Per database NAME the source holds NAME.surum
// (the version number) and the plain signature files NAME.* (e.g. NAME.hdb).
// Usage: freshclam.exe --config-file=PATH --datadir=DIR   (also "--opt value")
// Exit codes as freshclam: 0 something updated, 1 everything up to date, 2 error (stderr).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

static class Freshclam
{
    const int IslevDuzeyi = 90;
    const string Yapan = "dorvivik";

    static int Main(string[] args)
    {
        string conf = null, veri = null;
        for (int i = 0; i < args.Length; i++)
        {
            string a = args[i], deger = null;
            int e = a.IndexOf('=');
            if (e > 0) { deger = a.Substring(e + 1); a = a.Substring(0, e); }
            if (a != "--config-file" && a != "--datadir") return Hata("Unknown option " + args[i]);
            if (deger == null)
            {
                if (++i >= args.Length) return Hata("Missing value for " + a);
                deger = args[i];
            }
            if (a == "--config-file") conf = deger; else veri = deger;
        }
        if (conf == null || veri == null) return Hata("Usage: freshclam --config-file=PATH --datadir=DIR");
        try
        {
            string ayna = null;
            foreach (string satir in File.ReadAllLines(conf))
            {
                string[] p = satir.Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (ayna == null && p.Length == 2 && p[0] == "DatabaseMirror") ayna = p[1].Trim();
            }
            string kaynak = ayna != null && Directory.Exists(ayna) ? ayna
                : Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "imza");
            if (!Directory.Exists(kaynak)) return Hata("Signature source not found: " + kaynak);
            if (!Directory.Exists(veri)) return Hata("Database directory does not exist: " + veri);
            string[] surumler = Directory.GetFiles(kaynak, "*.surum").OrderBy(f => f, StringComparer.Ordinal).ToArray();
            if (surumler.Length == 0) return Hata("No databases in signature source " + kaynak);

            Console.WriteLine("ClamAV update process started at " + DateTime.Now.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture));
            int guncellenen = 0;
            long toplam = 0;
            foreach (string sf in surumler)
            {
                string ad = Path.GetFileNameWithoutExtension(sf);
                int surum, kurulu = 0;
                if (!int.TryParse(File.ReadAllText(sf).Trim(), out surum)) return Hata("Bad version in " + sf);
                string hedef = Path.Combine(veri, ad + ".cud");
                string[] eski = File.Exists(hedef) ? BaslikOku(hedef) : null;
                if (eski != null) int.TryParse(eski[2], out kurulu);
                if (eski != null && kurulu >= surum)
                {
                    Console.WriteLine(ad + ".cud database is up-to-date (version: " + eski[2] + ", sigs: " + eski[3] + ", f-level: " + eski[4] + ", builder: " + eski[7] + ")");
                    continue;
                }
                long sayi = Olustur(kaynak, ad, surum, hedef);
                Console.WriteLine(ad + ".cud updated (version: " + surum + ", sigs: " + sayi + ", f-level: " + IslevDuzeyi + ", builder: " + Yapan + ")");
                guncellenen++;
                toplam += sayi;
            }
            if (guncellenen > 0) Console.WriteLine("Database updated (" + toplam + " signatures) from " + kaynak);
            return guncellenen > 0 ? 0 : 1;
        }
        catch (Exception ex)
        {
            return Hata(ex.Message);
        }
    }

    static int Hata(string mesaj)
    {
        Console.Error.WriteLine("ERROR: " + mesaj);
        return 2;
    }

    // The installed header's colon-separated fields, or null when it is not a usable database header.
    static string[] BaslikOku(string f)
    {
        byte[] b = new byte[512];
        int n;
        using (FileStream s = new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            n = s.Read(b, 0, b.Length);
        string ilk = Encoding.ASCII.GetString(b, 0, n).Trim();
        string[] alan = ilk.Split(':');
        return ilk.StartsWith("ClamAV-VDB:") && alan.Length >= 8 ? alan : null;
    }

    // Builds NAME.cud from the source (512-byte header, then an uncompressed tar of NAME.info and the
    // signature files), writes it to a temp file and moves it over the target. Returns the signature count.
    static long Olustur(string kaynak, string ad, int surum, string hedef)
    {
        List<string> dosyalar = Directory.GetFiles(kaynak, ad + ".*")
            .Where(f => Path.GetExtension(f) != ".surum").OrderBy(f => f, StringComparer.Ordinal).ToList();
        long sayi = 0;
        foreach (string f in dosyalar)
            sayi += File.ReadAllLines(f).Count(l => l.Trim().Length > 0 && !l.StartsWith("#"));
        DateTime simdi = DateTime.UtcNow;
        long stime = (long)(simdi - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        string baslik = "ClamAV-VDB:" + simdi.ToString("dd MMM yyyy HH-mm", CultureInfo.InvariantCulture) + " +0000:"
            + surum + ":" + sayi + ":" + IslevDuzeyi + ":X:X:" + Yapan + ":" + stime;

        StringBuilder info = new StringBuilder(baslik + "\n");
        using (SHA256 sha = SHA256.Create())
            foreach (string f in dosyalar)
            {
                byte[] icerik = File.ReadAllBytes(f);
                info.Append(Path.GetFileName(f) + ":" + icerik.Length + ":"
                    + BitConverter.ToString(sha.ComputeHash(icerik)).Replace("-", "").ToLowerInvariant() + "\n");
            }

        string gecici = hedef + ".tmp";
        using (FileStream s = new FileStream(gecici, FileMode.Create, FileAccess.Write))
        {
            s.Write(Encoding.ASCII.GetBytes(baslik.PadRight(512)), 0, 512);
            TarEkle(s, ad + ".info", Encoding.ASCII.GetBytes(info.ToString()), stime);
            foreach (string f in dosyalar)
                TarEkle(s, Path.GetFileName(f), File.ReadAllBytes(f), stime);
            s.Write(new byte[1024], 0, 1024);
        }
        if (File.Exists(hedef)) File.Replace(gecici, hedef, null);
        else File.Move(gecici, hedef);
        return sayi;
    }

    // One regular-file entry of a ustar archive: 512-byte header, data, padding to 512 bytes.
    static void TarEkle(Stream s, string ad, byte[] veri, long stime)
    {
        byte[] h = new byte[512];
        Alan(h, 0, ad);
        Alan(h, 100, "0000644");
        Alan(h, 108, "0000000");
        Alan(h, 116, "0000000");
        Alan(h, 124, Convert.ToString(veri.Length, 8).PadLeft(11, '0'));
        Alan(h, 136, Convert.ToString(stime, 8).PadLeft(11, '0'));
        h[156] = (byte)'0';
        Alan(h, 257, "ustar");
        Alan(h, 263, "00");
        for (int i = 148; i < 156; i++) h[i] = (byte)' ';
        Alan(h, 148, Convert.ToString(h.Sum(b => (int)b), 8).PadLeft(6, '0'));
        h[154] = 0;
        s.Write(h, 0, 512);
        s.Write(veri, 0, veri.Length);
        s.Write(new byte[(512 - veri.Length % 512) % 512], 0, (512 - veri.Length % 512) % 512);
    }

    static void Alan(byte[] h, int yer, string deger)
    {
        Encoding.ASCII.GetBytes(deger, 0, deger.Length, h, yer);
    }
}
