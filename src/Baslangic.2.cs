using System;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    public static class Baslangic
    {
        private const string Anahtar = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private const string Ad = "DaldaNia";

        public static void Uygula(bool acik)
        {
            try
            {
                // CreateSubKey opens the per-user Run key or creates it. The executable path is
                // quoted so a path with spaces still starts with the --tepsi argument.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(Anahtar))
                {
                    if (acik)
                        k.SetValue(Ad, "\"" + System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + "\" --tepsi");
                    else if (k.GetValue(Ad) != null) k.DeleteValue(Ad);
                }
            }
            catch (Exception x) { Gunluk.Yaz("Başlangıç ayarı: " + x.Message); }
        }
    }
}
