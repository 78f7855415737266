namespace DorviVik.Antivirus
{
    /// <summary>
    /// RFC 8032 Ed25519 imza doğrulaması; iş BouncyCastle'a bırakılır.
    /// </summary>
    public static class Ed25519
    {
        public static bool Dogrula(byte[] acikAnahtar, byte[] mesaj, byte[] imza)
        {
            // A 32-byte key and a 64-byte signature are the only valid sizes; anything else is
            // refused before the library sees it.
            if (acikAnahtar == null || mesaj == null || imza == null || acikAnahtar.Length != 32 || imza.Length != 64) return false;
            return Org.BouncyCastle.Math.EC.Rfc8032.Ed25519.Verify(imza, 0, acikAnahtar, 0, mesaj, 0, mesaj.Length);
        }
    }
}
