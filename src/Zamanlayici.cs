/*
 * Creates, replaces and queries Windows Task Scheduler tasks for this program by running
 * schtasks.exe. Uygula rebuilds the scheduled-scan task from Ayarlar.G and then the signature and
 * cleanup tasks. Each task is deleted first and recreated only if its setting asks for it, so
 * switching a setting off removes its task. Setting values put on the command line must pass Duz,
 * and each task runs the current executable with its own switch.
 */
using System.Diagnostics;
using System.Security.Principal;

namespace DorviVik.Antivirus
{
    public static class Zamanlayici
    {
        private const string TaramaGorevi = @"DorviVik Antivirus\Zamanli Tarama";
        private const string ImzaGorevi = @"DorviVik Antivirus\Imza Guncelleme";
        private const string TemizlikGorevi = @"DorviVik Antivirus\Otomatik Temizlik";

        /// <summary>
        /// Path of the running executable, wrapped in escaped quotes inside each task's /TR
        /// command.
        /// </summary>
        private static string Exe { get { return Process.GetCurrentProcess().MainModule.FileName; } }

        /// <summary>
        /// Returns schtasks' exit code, where 0 means success, with its standard output and
        /// standard error joined into one string.
        /// </summary>
        private static int Calistir(string args, out string cikti)
        {
            ProcessStartInfo psi = new ProcessStartInfo("schtasks.exe", args);
            psi.UseShellExecute = false; psi.CreateNoWindow = true;
            psi.RedirectStandardOutput = true; psi.RedirectStandardError = true;
            using (Process p = Process.Start(psi))
            {
                cikti = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit(20000);
                return p.ExitCode;
            }
        }

        /// <summary>Komut satırına yalnız harf, rakam, ':' ',' ve '*' içeren ayar değeri konur.</summary>
        private static bool Duz(object deger)
        {
            // Example: "14:30" and "MON,FRI" pass; a value with a space or slash fails, and so
            // does null, which Convert.ToString turns into an empty string.
            string s = System.Convert.ToString(deger);
            if (string.IsNullOrEmpty(s)) return false;
            foreach (char ch in s)
                if (!char.IsLetterOrDigit(ch) && ch != ':' && ch != ',' && ch != '*') return false;
            return true;
        }

        /// <summary>Zamanlanmış taramayı ayarlara göre kurar ya da kaldırır. Hata mesajı ya da null.</summary>
        public static string Uygula()
        {
            Ayarlar a = Ayarlar.G;
            try
            {
                // Deleting first means repeated calls do not stack tasks; the result is ignored
                // because the task may not exist yet.
                Calistir("/Delete /TN \"" + TaramaGorevi + "\" /F", out _);
                if (a.ZamanliTur == "gunluk" || a.ZamanliTur == "haftalik")
                {
                    if (!Duz(a.ZamanliSaat) || (a.ZamanliTur == "haftalik" && !Duz(a.ZamanliGun)))
                        return "Görev oluşturulamadı: zaman ayarı geçersiz.";
                    // The backslash-escaped quotes keep the executable path quoted inside the
                    // quoted /TR argument; any ZamanliTarama other than "tam" runs a quick scan.
                    string komut = "\\\"" + Exe + "\\\" --zamanli " + (a.ZamanliTarama == "tam" ? "tam" : "hizli");
                    // A daily task takes no day; a weekly one passes ZamanliGun to /D unchanged
                    // once Duz has accepted it.
                    string tetik = a.ZamanliTur == "gunluk" ? "/SC DAILY" : "/SC WEEKLY /D " + a.ZamanliGun;
                    string e;
                    int d = Calistir("/Create /TN \"" + TaramaGorevi + "\" /TR \"" + komut + "\" " + tetik + " /ST " + a.ZamanliSaat + " /F", out e);
                    if (d != 0)
                    {
                        Gunluk.Yaz("Zamanlı görev oluşturulamadı: " + e);
                        return "Görev oluşturulamadı: " + e.Trim();
                    }
                }
                // The signature and cleanup tasks are refreshed only if the scan step returned no
                // error, and their own failures do not change this method's result.
                ImzaGoreviUygula();
                TemizlikUygula();
                return null;
            }
            catch (System.Exception x) { return "Görev zamanlayıcıya ulaşılamadı: " + x.Message; }
        }

        public static string TemizlikUygula()
        {
            Ayarlar a = Ayarlar.G;
            try
            {
                Calistir("/Delete /TN \"" + TemizlikGorevi + "\" /F", out _);
                if (a.OtoTemizlik == "haftalik" || a.OtoTemizlik == "aylik")
                {
                    if (!Duz(a.OtoTemizlikSaat))
                        return "Görev oluşturulamadı: zaman ayarı geçersiz.";
                    string komut = "\\\"" + Exe + "\\\" --temizle";
                    // Aylık: ayın 1. günü.
                    string tetik = a.OtoTemizlik == "haftalik" ? "/SC WEEKLY /D SUN" : "/SC MONTHLY /D 1";
                    string e;
                    int d = Calistir("/Create /TN \"" + TemizlikGorevi + "\" /TR \"" + komut + "\" " + tetik + " /ST " + a.OtoTemizlikSaat + " /F", out e);
                    if (d != 0)
                    {
                        Gunluk.Yaz("Temizlik görevi oluşturulamadı: " + e);
                        return "Görev oluşturulamadı: " + e.Trim();
                    }
                }
                return null;
            }
            catch (System.Exception x) { return "Görev zamanlayıcıya ulaşılamadı: " + x.Message; }
        }

        /// <summary>Arka planda imza güncelleme: her 6 saatte bir (kullanıcı kapatabilir).</summary>
        public static void ImzaGoreviUygula()
        {
            try
            {
                Calistir("/Delete /TN \"" + ImzaGorevi + "\" /F", out _);
                if (Ayarlar.G.ImzaOtomatik)
                {
                    string komut = "\\\"" + Exe + "\\\" --guncelle";
                    // The signature task repeats every 6 hours with no /ST given; its creation
                    // result is not checked, and any exception is swallowed below.
                    Calistir("/Create /TN \"" + ImzaGorevi + "\" /TR \"" + komut + "\" /SC HOURLY /MO 6 /F", out _);
                }
            }
            catch { }
        }

        public static string SonrakiCalisma()
        {
            try
            {
                string c;
                if (Calistir("/Query /TN \"" + TaramaGorevi + "\" /FO LIST", out c) != 0) return null;
                // Each line of the LIST output is checked for the English or Turkish next-run
                // label, and the text after the line's first colon is returned; if the query fails
                // or no such line exists, the result is null.
                foreach (string satir in c.Split('\n'))
                {
                    int i = satir.IndexOf(':');
                    if (i > 0 && (satir.StartsWith("Next Run Time") || satir.StartsWith("Sonraki Çalışma")))
                        return satir.Substring(i + 1).Trim();
                }
            }
            catch { }
            return null;
        }
    }
}
