/*
 * Tests three verification paths: Ed25519 checks against fixed vectors and altered inputs,
 * canonical JSON output with sorted keys and minimal escaping, and the refusal of an update notice
 * that is unsigned or signed with the wrong key. Each test calls static members directly. The only
 * shared state they read is UygulamaGuncelleyici.SonHata.
 */
using System;
using Xunit;

namespace DorviVik.Antivirus.Testler
{
    public class ImzaTestleri
    {
        /// <summary>
        /// Reads the hex string two characters at a time, so "0a1b" gives {0x0A, 0x1B}. With an odd
        /// length the last character is dropped, and a non-hex pair makes Convert.ToByte throw.
        /// </summary>
        static byte[] Hex(string h)
        {
            byte[] b = new byte[h.Length / 2];
            for (int i = 0; i < b.Length; i++) b[i] = Convert.ToByte(h.Substring(2 * i, 2), 16);
            return b;
        }

        // RFC 8032, 7.1: TEST 1 (boş ileti) ve TEST 2 (tek bayt 0x72).
        const string Pk1 = "d75a980182b10ab7d54bfed3c964073a0ee172f3daa62325af021a68f707511a";
        const string Imza1 = "e5564300c360ac729086e2cc806e828a84877f1eb8e5d974d873e065224901555fb8821590a33bacc61e39701cf9b46bd25bf5f0595bbe24655141438e7a100b";
        const string Pk2 = "3d4017c3e843895a92b70aa74d1b7ebc9c982ccf2ec4968cc0cd55f12af4660c";
        const string Imza2 = "92a009a9f0d4cab8720e820b5f642540a2b27b5416503f8fb3762223ebdb69da085ac1e43e15996e458f3613d0f11d8c387b2eaeb4302aeeb00d291612bb0c00";

        [Fact]
        public void Ed25519_Rfc8032Vektorleri()
        {
            Assert.True(Ed25519.Dogrula(Hex(Pk1), new byte[0], Hex(Imza1)));
            Assert.True(Ed25519.Dogrula(Hex(Pk2), new byte[] { 0x72 }, Hex(Imza2)));
            byte[] bozuk = Hex(Imza2);
            // Flipping a single bit inside the signature must be enough to make verification fail.
            bozuk[10] ^= 1;
            Assert.False(Ed25519.Dogrula(Hex(Pk2), new byte[] { 0x72 }, bozuk));
            // The key and signature are unchanged, but the message is 0x73 instead of 0x72, so
            // only the message change can cause the failure.
            Assert.False(Ed25519.Dogrula(Hex(Pk2), new byte[] { 0x73 }, Hex(Imza2)));
            // Appending one byte gives a 33-byte key. It must be refused even though the signature
            // and message are the valid pair for the original key.
            Assert.False(Ed25519.Dogrula(Hex(Pk1 + "00"), new byte[0], Hex(Imza1)));
        }

        [Fact]
        public void KuralsalJson_SiraliVeKacisli()
        {
            // Ordinal: "B" < "a" < "ş"; only \" \\ \n and \u0001 are escaped, "ğ" stays as it is.
            object o = Json.Ayristir(@"{""b"":[1,1.5,true,null,{""z"":""x"",""y"":""q\""\\\n\u0001ğ""}],""a"":{""ş"":1,""a"":2,""B"":3},""B"":-7}");
            Assert.Equal(@"{""B"":-7,""a"":{""B"":3,""a"":2,""ş"":1},""b"":[1,1.5,true,null,{""y"":""q\""\\\n\u0001ğ"",""z"":""x""}]}", KuralsalJson.Yaz(o));
        }

        [Fact]
        public void Bildirim_ImzasizVeYanlisImzaliReddedilir()
        {
            // The second notice carries RFC 8032 TEST 1's signature, which the maker's key did not make.
            foreach (string json in new[] {
                @"{""updated"":""2024-01-01"",""products"":{""antivirus"":{""version"":""9.0.0"",""versionCode"":9,""url"":""https://dorvivik.example/k.exe""}}}",
                @"{""updated"":""2024-01-01"",""products"":{},""sig_ed25519"":""5VZDAMNgrHKQhuLMgG6CioSHfx645dl02HPgZSJJAVVfuIIVkKM7rMYeOXAc+bRr0lv18FlbviRlUUFDjnoQCw==""}" })
            {
                // Coz returns null and leaves its reason in the static SonHata, so the next assert
                // reads state that this call set.
                Assert.Null(UygulamaGuncelleyici.Coz(json));
                Assert.Contains("imzası doğrulanamadı", UygulamaGuncelleyici.SonHata);
            }
        }
    }
}
