/*
 * Reads Windows' own protection state through WMI and runs single-file scans with the Windows
 * Security command-line client. Oku queries the Defender namespace for the enabled, real-time and
 * signature-date fields, then the SecurityCenter2 namespace for other registered antivirus
 * products. Each query has its own try block, so if one fails, the other's results and the
 * defaults still hold. IleTaraAsync finds MpCmdRun.exe through MpCmdRun and turns its exit code
 * into 1, 0 or -1 on a pool thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading.Tasks;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// Windows'un kendi koruyucularıyla (Windows Güvenliği / Defender ve kayıtlı diğer
    /// antivirüsçüler) konuşur.
    /// </summary>
    public class DefenderDurumu
    {
        /// <summary>
        /// Becomes true only once the Defender status query returns at least one row; while false,
        /// the other Defender fields keep their defaults.
        /// </summary>
        public bool Okunabildi;
        public bool GercekZamanli;
        public bool Etkin;
        /// <summary>
        /// This default stays if the query fails, or if the signature timestamp is absent or cannot
        /// be parsed.
        /// </summary>
        public DateTime ImzaTarihi = new DateTime(1990, 1, 1);
        public List<string> DigerKoruyucular = new List<string>();

        public static DefenderDurumu Oku()
        {
            DefenderDurumu d = new DefenderDurumu();
            try
            {
                ManagementScope kapsam = new ManagementScope(@"\\.\root\Microsoft\Windows\Defender");
                kapsam.Connect();
                using (ManagementObjectSearcher ara = new ManagementObjectSearcher(kapsam,
                    new ObjectQuery("SELECT AntivirusEnabled, RealTimeProtectionEnabled, AntivirusSignatureLastUpdated FROM MSFT_MpComputerStatus")))
                foreach (ManagementObject m in ara.Get())
                {
                    d.Okunabildi = true;
                    // The `is bool` check makes a missing or non-boolean value read as false
                    // instead of throwing on the cast.
                    d.Etkin = m["AntivirusEnabled"] is bool && (bool)m["AntivirusEnabled"];
                    d.GercekZamanli = m["RealTimeProtectionEnabled"] is bool && (bool)m["RealTimeProtectionEnabled"];
                    string imza = m["AntivirusSignatureLastUpdated"] as string;
                    if (!string.IsNullOrEmpty(imza))
                    {
                        // The value is a WMI DMTF datetime string; if conversion fails, the date
                        // set so far is kept.
                        try { d.ImzaTarihi = ManagementDateTimeConverter.ToDateTime(imza); } catch { }
                    }
                }
            }
            catch { }
            // Başka koruyucular (3. taraf antivirüsü Windows'a buradan bildirir).
            try
            {
                ManagementScope kapsam = new ManagementScope(@"\\.\root\SecurityCenter2");
                kapsam.Connect();
                using (ManagementObjectSearcher ara = new ManagementObjectSearcher(kapsam,
                    new ObjectQuery("SELECT displayName, productState FROM AntiVirusProduct")))
                foreach (ManagementObject m in ara.Get())
                {
                    string ad = m["displayName"] as string;
                    // Entries with no name are skipped, as are names containing either fixed
                    // string (case-insensitive), so Defender, already read above, is not listed
                    // again.
                    if (string.IsNullOrEmpty(ad) || ad.IndexOf("Defender", StringComparison.OrdinalIgnoreCase) >= 0
                        || ad.IndexOf("ZalraBex", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                    uint durum = 0;
                    // A missing or unconvertible productState leaves 0, which the bit test below
                    // reads as off.
                    try { durum = Convert.ToUInt32(m["productState"]); } catch { }
                    // productState'in 12–15. bitleri etkinlik bilgisi taşır (genel kural).
                    bool etkin = ((durum >> 12) & 0xF) == 1;
                    // Example: productState 0x61000 shifted right 12 is 0x61, and 0x61 & 0xF is 1,
                    // giving "(açık)"; 0x60100 gives 0x60 & 0xF = 0, so "(kapalı)".
                    d.DigerKoruyucular.Add(ad + (etkin ? " (açık)" : " (kapalı)"));
                }
            }
            catch { }
            return d;
        }

        /// <summary>MpCmdRun.exe — Windows Güvenliği'nin komut satırı istemcisi.</summary>
        public static string MpCmdRun()
        {
            // Only the ProgramFiles location is checked; a null result makes IleTaraAsync return
            // -1 without starting a process.
            string yol = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Windows Defender", "MpCmdRun.exe");
            return File.Exists(yol) ? yol : null;
        }

        /// <summary>
        /// Dosyayı Defender'a tarattırır. Dönüş: 1 tehdit bulundu, 0 temiz, -1 hata.
        /// </summary>
        public static Task<int> IleTaraAsync(string yol)
        {
            return Task.Run(() =>
            {
                string mp = MpCmdRun();
                if (mp == null) return -1;
                try
                {
                    // ScanType 3 with -File scans just the given path, and -DisableRemediation
                    // asks the client not to act on what it finds; the path is quoted so that
                    // spaces survive.
                    ProcessStartInfo psi = new ProcessStartInfo(mp, "-Scan -ScanType 3 -File \"" + yol + "\" -DisableRemediation");
                    psi.UseShellExecute = false;
                    psi.CreateNoWindow = true;
                    psi.RedirectStandardOutput = true;
                    using (Process p = Process.Start(psi))
                    {
                        // Output is read while waiting, so a full pipe buffer cannot block the
                        // child process and the wait's limit still applies.
                        Task<string> okuma = p.StandardOutput.ReadToEndAsync();
                        // The wait is 15 × 60 × 1000 = 900000 ms; a scan still running then is an error.
                        if (!p.WaitForExit(15 * 60 * 1000)) return -1;
                        // The process has already exited here, so Result only collects output that
                        // is complete or nearly so; it is logged with the exit code.
                        string cikti = okuma.Result;
                        Gunluk.Yaz("Windows Güvenliği taraması (" + yol + "): çıkış " + p.ExitCode + " " + cikti.Trim());
                        // Çıkış kodları: 0 temiz, 2 tehdit bulundu; geri kalanı hata
                        if (p.ExitCode == 2) return 1;
                        if (p.ExitCode == 0) return 0;
                        return -1;
                    }
                }
                catch { }
                // Any exception while starting the process or reading its output also ends as -1.
                return -1;
            });
        }
    }
}
