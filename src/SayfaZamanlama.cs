/*
 * Lets the user set up a scheduled scan, automatic cleanup and the update switches, writing each
 * choice into the shared settings object and saving it. The scan section is applied only when
 * Kaydet is clicked: settings are saved, Zamanlayici.Uygula is asked to apply them, and Yenile
 * reloads the controls and status line from the saved values. The cleanup radios and all switches
 * save and apply immediately when they change. Yenile sets the scan radios from settings, and
 * those CheckedChanged handlers plus its own lines keep the day, time and type fields enabled to
 * match.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>Zamanlama ve güncelleme — ikisi de arka planda kendi işini yapan otomasyon.</summary>
    public class SayfaZamanlama : KaydirmaliSayfa
    {
        private readonly RadioButton _kapali, _gunluk, _haftalik;
        private readonly ComboBox _gun, _tur;
        private readonly DateTimePicker _saat;
        private readonly Etiket _durum;

        /// <summary>
        /// GunKod and GunAd are parallel arrays indexed by the day combo. Saving maps index i to
        /// GunKod[i], and loading maps a code back to its index, so "SAT" is index 5 and shows as
        /// "Cumartesi". Their orders must stay in step.
        /// </summary>
        private static readonly string[] GunKod = new[] { "MON", "TUE", "WED", "THU", "FRI", "SAT", "SUN" };
        private static readonly string[] GunAd = new[] { "Pazartesi", "Salı", "Çarşamba", "Perşembe", "Cuma", "Cumartesi", "Pazar" };

        public SayfaZamanlama(AnaForm f) : base(f, "Zamanlama", "Taramaların ve imza güncellemelerinin ne zaman kendiliğinden yapılacağını seçin.")
        {
            var a = Ayarlar.G;
            var kart = Bolum("Zamanlanmış tarama", "Bilgisayar o saatte açıksa ve oturumunuz açıksa tarama arka planda düşük öncelikle yapılır.");
            var radyolar = Sira(kart);
            // The three radios sit in the same row container, so WinForms makes them mutually
            // exclusive.
            _kapali = new RadioButton { Text = "Kapalı", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            _gunluk = new RadioButton { Text = "Her gün", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            _haftalik = new RadioButton { Text = "Her hafta", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            radyolar.Controls.AddRange(new Control[] { _kapali, _gunluk, _haftalik });

            var satir = Sira(kart);
            satir.Controls.Add(new Etiket("Gün:", Tema.Govde.Value) { Margin = new Padding(0, Tema.D(6), Tema.D(6), 0) });
            _gun = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Tema.D(130), Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(18), Tema.D(8)) };
            _gun.Items.AddRange(GunAd);
            satir.Controls.Add(_gun);
            satir.Controls.Add(new Etiket("Saat:", Tema.Govde.Value) { Margin = new Padding(0, Tema.D(6), Tema.D(6), 0) });
            _saat = new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "HH:mm", ShowUpDown = true, Width = Tema.D(80), Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(18), Tema.D(8)) };
            satir.Controls.Add(_saat);
            satir.Controls.Add(new Etiket("Tür:", Tema.Govde.Value) { Margin = new Padding(0, Tema.D(6), Tema.D(6), 0) });
            _tur = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = Tema.D(130), Font = Tema.Govde.Value, Margin = new Padding(0, 0, 0, Tema.D(8)) };
            _tur.Items.AddRange(new object[] { "Hızlı tarama", "Tam tarama" });
            satir.Controls.Add(_tur);

            _durum = Bilgi(kart, "", Tema.Gri);
            var kaydet = Sira(kart);
            var d = new Dugme("Kaydet", DugmeTuru.Birincil, SimgeTuru.Tamam);
            d.Click += delegate
            {
                // If no radio is checked, the chain falls through to "kapali".
                a.ZamanliTur = _gunluk.Checked ? "gunluk" : _haftalik.Checked ? "haftalik" : "kapali";
                // SelectedIndex is -1 when nothing is selected. Math.Max turns that into 0, which
                // saves "MON".
                a.ZamanliGun = GunKod[Math.Max(0, _gun.SelectedIndex)];
                // Only the time is stored, in the same HH:mm form that Yenile parses back; the
                // picker's date part is dropped.
                a.ZamanliSaat = _saat.Value.ToString("HH:mm");
                a.ZamanliTarama = _tur.SelectedIndex == 1 ? "tam" : "hizli";
                Ayarlar.Kaydet();
                // Uygula returns null on success or a message shown as a warning. The settings are
                // already saved either way.
                string h = Zamanlayici.Uygula();
                if (h != null) MessageBox.Show(F, h, "Zamanlama", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Reloads the controls and status line from the values just saved, including the
                // next run time.
                Yenile();
            };
            kaydet.Controls.Add(d);

            // The day is editable only for weekly scans, while time and type are editable whenever
            // scanning is not off.
            EventHandler degisti = delegate
            {
                _gun.Enabled = _haftalik.Checked;
                _saat.Enabled = _tur.Enabled = !_kapali.Checked;
            };
            _kapali.CheckedChanged += degisti;
            _gunluk.CheckedChanged += degisti;
            _haftalik.CheckedChanged += degisti;

            /* — Otomatik temizlik — */
            var temizlik = Bolum("Otomatik temizlik", "Bilgisayar o saatte açıksa gereksiz dosyalar arka planda analiz edilir; 100 MB'tan fazla yer açılabilecekse bildirim gelir.");
            var temSira = Sira(temizlik);
            var temKapali = new RadioButton { Text = "Kapalı", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            var temHaftalik = new RadioButton { Text = "Her hafta (Pazar)", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            var temAylik = new RadioButton { Text = "Her ay (1'inde)", AutoSize = true, Font = Tema.Govde.Value, Margin = new Padding(0, 0, Tema.D(24), Tema.D(8)) };
            temSira.Controls.AddRange(new Control[] { temKapali, temHaftalik, temAylik });
            // Any value other than "haftalik" or "aylik", including empty, shows as off. The
            // checks are set before the handler is attached, so loading the page neither saves nor
            // calls TemizlikUygula.
            temKapali.Checked = a.OtoTemizlik != "haftalik" && a.OtoTemizlik != "aylik";
            temHaftalik.Checked = a.OtoTemizlik == "haftalik";
            temAylik.Checked = a.OtoTemizlik == "aylik";
            EventHandler temDegisti = delegate (object s, EventArgs e)
            {
                // Switching radios raises CheckedChanged on both the old and the new button.
                // Ignoring the one being unchecked gives a single save and apply per change.
                if (!((RadioButton)s).Checked) return;
                a.OtoTemizlik = temHaftalik.Checked ? "haftalik" : temAylik.Checked ? "aylik" : "kapali";
                Ayarlar.Kaydet();
                string h = Zamanlayici.TemizlikUygula();
                if (h != null) MessageBox.Show(F, h, "Otomatik temizlik", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            };
            temKapali.CheckedChanged += temDegisti; temHaftalik.CheckedChanged += temDegisti; temAylik.CheckedChanged += temDegisti;

            // Declared first so the callback can refer to its own row and switch it back off.
            AyarSatiri sorma = null;
            sorma = new AyarSatiri("Güvenli türleri sormadan sil",
                "Yalnızca bir günden eski geçici dosyalar, küçük resim önbelleği ve hata raporları. Tarayıcı önbellekleri, Geri Dönüşüm Kutusu ve kişisel dosyalar asla kendiliğinden silinmez.", a.OtoTemizlikSil,
                v =>
                {
                    // Turning the option on requires confirmation. If the user declines, the
                    // switch is reset and nothing is saved. Turning it off saves without asking.
                    if (v && MessageBox.Show(F, "Otomatik temizlik çalıştığında geçici dosyalar, küçük resim önbelleği ve hata raporları size sorulmadan silinecek. Ne kadar yer açıldığı bildirimle söylenir. Açılsın mı?",
                        "Otomatik temizlik", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    { sorma.Anahtar.Acik = false; return; }
                    a.OtoTemizlikSil = v; Ayarlar.Kaydet();
                });
            Ekle(temizlik, sorma);

            var imza = Bolum("İmza güncellemesi");
            // This switch also re-applies the scheduler task through ImzaGoreviUygula, while the
            // program-check switch below only saves the setting.
            Ekle(imza, new AyarSatiri("İmzaları kendiliğinden güncelle",
                "Altı saatte bir yeni imza olup olmadığına bakılır; yalnızca değişen kısım indirilir.", a.ImzaOtomatik,
                v => { a.ImzaOtomatik = v; Ayarlar.Kaydet(); Zamanlayici.ImzaGoreviUygula(); }));
            Ekle(imza, new AyarSatiri("Program güncellemelerini denetle",
                "Açılışta ve günde bir kez yeni sürüm olup olmadığına bakılır. Kurulum yalnızca siz onaylayınca yapılır.", a.UygulamaGuncellemeDenetle,
                v => { a.UygulamaGuncellemeDenetle = v; Ayarlar.Kaydet(); }));
        }

        public override void Yenile()
        {
            var a = Ayarlar.G;
            // Unknown or empty ZamanliTur values load as off, matching the fallback used when
            // saving.
            _kapali.Checked = a.ZamanliTur != "gunluk" && a.ZamanliTur != "haftalik";
            _gunluk.Checked = a.ZamanliTur == "gunluk";
            _haftalik.Checked = a.ZamanliTur == "haftalik";
            // An unknown day code gives IndexOf -1, which Math.Max turns into 0 (Monday).
            _gun.SelectedIndex = Math.Max(0, Array.IndexOf(GunKod, a.ZamanliGun));
            // Today's date and the stored time are joined and parsed, so "07:30" becomes today at
            // 07:30. An empty or unparsable time falls back to 12:00 today.
            _saat.Value = DateTime.TryParse(DateTime.Today.ToString("yyyy-MM-dd") + " " + a.ZamanliSaat, out var t) ? t : DateTime.Today.AddHours(12);
            _tur.SelectedIndex = a.ZamanliTarama == "tam" ? 1 : 0;
            _gun.Enabled = _haftalik.Checked;
            _saat.Enabled = _tur.Enabled = !_kapali.Checked;
            // The status is built from the saved settings, not the controls. For example, weekly
            // with "SAT", "21:00" and "tam" gives "Her Cumartesi 21:00 · tam tarama".
            _durum.Text = _kapali.Checked ? "Zamanlanmış tarama kapalı." :
                (a.ZamanliTur == "gunluk" ? "Her gün" : "Her " + GunAd[Math.Max(0, Array.IndexOf(GunKod, a.ZamanliGun))])
                + " " + a.ZamanliSaat + " · " + (a.ZamanliTarama == "tam" ? "tam tarama" : "hızlı tarama");
            // The next run comes from the task scheduler; it is left out when the task cannot be read.
            string sonraki = _kapali.Checked ? null : Zamanlayici.SonrakiCalisma();
            if (sonraki != null) _durum.Text += " · sonraki çalışma: " + sonraki;
        }
    }
}
