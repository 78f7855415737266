using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DorviVik.Antivirus
{
    public static class KlasorYardimcisi
    {
        static readonly Guid Indirme = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        [DllImport("shell32.dll")]
        static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint bayrak, IntPtr belirtec, out IntPtr yol);

        /// <summary>Kullanıcının İndirilenler klasörü; yoksa null.</summary>
        public static string Indirilenler()
        {
            string yol = null;
            // The known folder follows a user who moved Downloads; where shell32 lacks the call
            // (older systems, Mono) the profile's Downloads folder is used.
            try
            {
                IntPtr p;
                if (SHGetKnownFolderPath(Indirme, 0, IntPtr.Zero, out p) == 0)
                {
                    yol = Marshal.PtrToStringUni(p);
                    Marshal.FreeCoTaskMem(p);
                }
            }
            catch { }
            if (string.IsNullOrEmpty(yol))
            {
                string profil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                if (string.IsNullOrEmpty(profil)) return null;
                yol = Path.Combine(profil, "Downloads");
            }
            return Directory.Exists(yol) ? yol : null;
        }
    }
}
