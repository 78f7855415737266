/*
 * Shows the signature database and installed program status, and runs two update flows from
 * buttons. The signature button hands its work to the owning form. ImzaIslem and Yenile are called
 * from outside to push progress text and to re-read status from ImzaBilgisi and Motor. Program
 * check results pass through UygulamaSonucu into _yeni. The install button acts only on that
 * stored version, so UygulamaSonucu must have kept a newer version first. An install that returns
 * no error closes the whole application.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>İmza veritabanı ve program güncellemesi.</summary>
    public class SayfaGuncelleme : KaydirmaliSayfa
    {
        private readonly Etiket _imzaDurum, _imzaAyrinti, _imzaIslem, _uygDurum, _uygNot;
        private readonly Dugme _imzaDugme, _uygDenetle, _uygKur;
        private readonly ProgressBar _uygCubuk;
        /// <summary>
        /// Holds the version offered for install. It is null unless the last result given to
        /// UygulamaSonucu was newer, and the install handler returns early when it is null.
        /// </summary>
        private UygulamaSurumu _yeni;
        /// <summary>
        /// A new source is created for each install attempt, and its token goes to the download.
        /// </summary>
        private CancellationTokenSource _iptal;

        public SayfaGuncelleme(AnaForm f) : base(f, "Güncelleme", "İmzalar her gün yenilenir. Program güncellemeleri doğrulama koduyla denetlenerek kurulur.")
        {
            var imza = Bolum("İmza veritabanı");
            _imzaDurum = Bilgi(imza, "");
            _imzaAyrinti = Bilgi(imza, "", Tema.Gri);
            var i = Sira(imza);
            _imzaDugme = new Dugme("İmzaları şimdi güncelle", DugmeTuru.Birincil, SimgeTuru.Yenile);
            _imzaDugme.Click += delegate { F.ImzaGuncelle(true); };
            i.Controls.Add(_imzaDugme);
            _imzaIslem = Bilgi(imza, "", Tema.Gri);

            var prog = Bolum("Program");
            _uygDurum = Bilgi(prog, "Yüklü sürüm: 1.1.0");
            _uygNot = Bilgi(prog, "", Tema.Gri);
            _uygCubuk = new ProgressBar { Height = Tema.D(10), Visible = false, Margin = new Padding(0, 0, 0, Tema.D(10)) };
            Ekle(prog, _uygCubuk);
            var u = Sira(prog);
            _uygDenetle = new Dugme("Güncellemeleri denetle", DugmeTuru.Ikincil, SimgeTuru.Yenile);
            _uygKur = new Dugme("İndir ve kur", DugmeTuru.Birincil, SimgeTuru.Indir) { Visible = false };
            _uygDenetle.Click += async delegate
            {
                // The check button stays disabled while awaiting, so a second check cannot
                // overlap. The result is passed as user-requested, so a failed check shows an
                // error instead of an empty note.
                _uygDenetle.Enabled = false; _uygNot.Text = "Denetleniyor…";
                var y = await UygulamaGuncelleyici.DenetleAsync();
                _uygDenetle.Enabled = true;
                UygulamaSonucu(y, true);
            };
            _uygKur.Click += async delegate
            {
                if (_yeni == null) return;
                // Both buttons stay disabled during the download, so neither a new check nor a
                // second install can replace _yeni mid-download.
                _uygKur.Enabled = _uygDenetle.Enabled = false;
                _uygCubuk.Visible = true; _uygCubuk.Value = 0;
                _iptal = new CancellationTokenSource();
                // ProgressBar.Value throws outside 0–100 (its defaults), so the value is clamped:
                // a report of 105 sets the bar to 100 while the note reads %105. Progress<T>
                // created on the UI thread posts callbacks back to it, so touching controls here
                // is allowed.
                string h = await UygulamaGuncelleyici.IndirVeKurAsync(_yeni, new Progress<int>(p => { _uygCubuk.Value = Math.Max(0, Math.Min(100, p)); _uygNot.Text = "İndiriliyor… %" + p; }), _iptal.Token);
                // A null result means success. Any other string is an error message: it is shown
                // in the note, and both buttons and the bar are reset so the user can retry.
                if (h == null)
                {
                    _uygNot.Text = "Doğrulama kodu tuttu. Kurulum başlatıldı; program kapanıp yeni sürümle açılacak.";
                    F.TamamenKapat();
                }
                else { _uygNot.Text = h; _uygKur.Enabled = _uygDenetle.Enabled = true; _uygCubuk.Visible = false; }
            };
            u.Controls.AddRange(new Control[] { _uygKur, _uygDenetle });
        }

        public void UygulamaSonucu(UygulamaSurumu y, bool elle)
        {
            // Only a strictly newer version is kept. A null or up-to-date result clears _yeni,
            // which also hides the install button below.
            _yeni = (y != null && y.YeniMi) ? y : null;
            if (y == null)
                _uygNot.Text = elle ? (UygulamaGuncelleyici.SonHata ?? "Güncelleme bilgisine ulaşılamadı. İnternet bağlantısını denetleyip yeniden deneyin.") : "";
            else if (!y.YeniMi)
                _uygNot.Text = "En son sürümü kullanıyorsunuz (" + Bicim.Tarih(Ayarlar.G.SonUygulamaDenetimi) + " denetlendi).";
            else
                _uygNot.Text = "Yeni sürüm var: " + y.Surum + (y.Boyut > 0 ? " (" + Bicim.Boyut(y.Boyut) + ")" : "") + (string.IsNullOrEmpty(y.Notlar) ? "" : "\n" + y.Notlar);
            _uygNot.ForeColor = _yeni != null ? Tema.Kirmizi : Tema.Gri;
            _uygKur.Visible = _yeni != null;
            // Enabled is restored even when the button is hidden, because a failed install may
            // have left it disabled.
            _uygKur.Enabled = true;
        }

        public void ImzaIslem(string s) => _imzaIslem.Text = s;

        public override void Yenile()
        {
            var b = ImzaBilgisi.Oku();
            if (!b.Var)
            {
                _imzaDurum.Text = "İmza veritabanı yok. Tarama yapabilmek için bir kez indirilmesi gerekir (yaklaşık 110 MB).";
                _imzaDurum.ForeColor = Tema.Kirmizi;
            }
            else
            {
                _imzaDurum.Text = "Son güncelleme: " + Bicim.Tarih(b.EnYeni) + " (" + Bicim.Gecen(b.EnYeni) + ") · toplam " + Bicim.Sayi(b.Toplam) + " imza";
                // Text is yellow when b.Eski is true and the normal ink colour otherwise; a
                // missing database is red above.
                _imzaDurum.ForeColor = b.Eski ? Tema.Sari : Tema.Murekkep;
            }
            // File entries are sorted by name and joined with three spaces, for example "daily
            // sürüm 5   main sürüm 3". The last-check line is added only when Hic() is false for
            // SonImzaDenetimi.
            _imzaAyrinti.Text = string.Join("   ", b.Dosyalar.OrderBy(d => d.Ad).Select(d => d.Ad + " sürüm " + d.Surum))
                + (Ayarlar.G.SonImzaDenetimi.Hic() ? "" : "\nSon denetim: " + Bicim.Tarih(Ayarlar.G.SonImzaDenetimi));
            // While Motor.Guncelleniyor is true the button is disabled and relabelled. It stays
            // that way until Yenile runs again.
            _imzaDugme.Enabled = !Motor.Guncelleniyor;
            _imzaDugme.Text = Motor.Guncelleniyor ? "Güncelleniyor…" : "İmzaları şimdi güncelle";
        }
    }
}
