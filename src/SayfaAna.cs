/*
 * Builds a three-row home page: a status card on top, a middle area with the large scan button
 * beside a scan-type panel, and a row of four statistic cards. The constructor lays out the
 * controls and wires events. TurGuncelle keeps the button caption, description and folder button
 * in step with the selected segment, and TaraTiklandi acts on that same index. Yenile reads
 * signature info, Defender state, the last report, the quarantine list and the unresolved count,
 * fills the cards, then picks one status through an ordered chain of checks. It hands that status
 * to Durum, which stores the colour and icon that the icon panel's Paint handler reads later.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>Koruma satırı + büyük tara düğmesi + alt istatistik kartları.</summary>
    public class SayfaAna : Sayfa
    {
        /// <summary>
        /// Status card at the top; Durum sets its Serit to the current status colour and repaints
        /// it.
        /// </summary>
        readonly Kart _durum;
        /// <summary>
        /// Read by the shield Paint handler; green until the first Durum call replaces it.
        /// </summary>
        Color _durumRenk = Tema.Yesil;
        /// <summary>
        /// Icon drawn inside the shield; Tamam until Durum sets another.
        /// </summary>
        SimgeTuru _durumSimgeTuru = SimgeTuru.Tamam;
        readonly Etiket _durumBaslik, _durumAlt;
        readonly Dugme _durumDugme;
        readonly Panel _durumSimge;
        /// <summary>
        /// Run when the status button is clicked; every Durum call replaces it, and it may be null.
        /// </summary>
        Action _durumEylem;

        readonly BuyukTaraDugmesi _tara;
        readonly Segment _tur;
        readonly Etiket _turAciklama;
        readonly Etiket _sonTarama, _sinir;
        readonly BilgiKarti _kImza, _kKoruma, _kSon, _kKarantina;
        readonly Dugme _klasor;

        public SayfaAna(AnaForm f) : base(f)
        {
            // Three rows: a fixed-height status row, a middle row that takes all remaining height,
            // and a fixed-height statistics row.
            TableLayoutPanel kok = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 3,
                BackColor = Color.Transparent,
            };
            kok.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            kok.RowStyles.Add(new RowStyle(SizeType.Absolute, Tema.D(100)));      // durum
            kok.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));              // orta
            kok.RowStyles.Add(new RowStyle(SizeType.Absolute, Tema.D(150)));      // istatistikler
            Controls.Add(kok);

            // --- durum kartı ----------------------------------------------
            _durum = new Kart { Dock = DockStyle.Fill, Margin = new Padding(0, 0, 0, Tema.D(8)), Padding = new Padding(Tema.D(18), Tema.D(12), Tema.D(18), Tema.D(12)) };
            // Columns hold the shield, the two text lines that take the spare width, and the
            // action button sized to its content.
            TableLayoutPanel dg = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 3, RowCount = 1, BackColor = Color.Transparent };
            dg.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, Tema.D(68)));
            dg.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            dg.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));

            _durumSimge = new Panel { Dock = DockStyle.Fill, BackColor = Color.Transparent, Margin = new Padding(0) };
            _durumSimge.Paint += delegate (object s, PaintEventArgs e)
            {
                Graphics g = e.Graphics;
                Tema.Kaliteli(g);
                // The shield is sized from the smaller side of the panel, so it fits whichever
                // dimension is tighter.
                int boy = Math.Min(_durumSimge.Width, _durumSimge.Height) - Tema.D(8);
                // The shield is 0.86 as wide as it is tall, sits at the left edge, and is centred
                // vertically.
                RectangleF kalkan = new RectangleF(0, (_durumSimge.Height - boy) / 2f, boy * 0.86f, boy);
                using (GraphicsPath gp = Cizim.KalkanYolu(kalkan))
                using (SolidBrush b = new SolidBrush(_durumRenk))
                    g.FillPath(b, gp);
                // The icon is 0.42 of the shield height, centred horizontally and placed 0.26 of
                // the height down. With boy = 100 it is 42 square, its top is 26 below the shield
                // top, and it is offset (86 − 42) / 2 = 22 from the left.
                float s2 = boy * 0.42f;
                Cizim.Simge(g, _durumSimgeTuru, new RectangleF(kalkan.X + (kalkan.Width - s2) / 2f, kalkan.Y + boy * 0.26f, s2, s2), Color.White, 2.6f);
            };

            TableLayoutPanel metin = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 2, BackColor = Color.Transparent, Margin = new Padding(Tema.D(6), 0, Tema.D(12), 0) };
            metin.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            metin.RowStyles.Add(new RowStyle(SizeType.Percent, 50f));
            // The title is anchored to the bottom of its half and the subtitle to the top of
            // theirs, so the two lines meet at the middle of the card.
            _durumBaslik = new Etiket("", Tema.Buyuk.Value) { Anchor = AnchorStyles.Left | AnchorStyles.Bottom, AutoEllipsis = true };
            _durumAlt = new Etiket("", Tema.Govde.Value, Tema.Gri) { Anchor = AnchorStyles.Left | AnchorStyles.Top };
            metin.Controls.Add(_durumBaslik, 0, 0);
            metin.Controls.Add(_durumAlt, 0, 1);
            // Uzun mesajlar satır kırsın; çift satırı yeterince bizim satır genişliğimizle sınırla.
            metin.Resize += delegate
            {
                // A MaximumSize with height 0 caps only the width, so the labels wrap at the
                // column width and grow in height. The floor keeps a very narrow column from
                // squeezing them to nothing.
                int gen = Math.Max(Tema.D(100), metin.Width - Tema.D(4));
                _durumBaslik.MaximumSize = new Size(gen, 0);
                _durumAlt.MaximumSize = new Size(gen, 0);
            };

            _durumDugme = new Dugme("", DugmeTuru.Ikincil) { Anchor = AnchorStyles.Right, Margin = new Padding(0) };
            // When Durum was given no action, the click does nothing.
            _durumDugme.Click += delegate { _durumEylem?.Invoke(); };

            dg.Controls.Add(_durumSimge, 0, 0);
            dg.Controls.Add(metin, 1, 0);
            dg.Controls.Add(_durumDugme, 2, 0);
            _durum.Controls.Add(dg);
            kok.Controls.Add(_durum, 0, 0);

            // --- orta: büyük düğme + side panel ---------------------------
            TableLayoutPanel orta = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 2,
                RowCount = 1,
                BackColor = Color.Transparent,
                Margin = new Padding(0, Tema.D(4), 0, Tema.D(4)),
            };
            // The 46/54 split is repeated in the Resize handler below, which sizes the button and
            // text widths from the same ratios.
            orta.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 46f));
            orta.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54f));

            // This is only the starting size; the middle area's Resize handler overwrites it.
            _tara = new BuyukTaraDugmesi { Size = new Size(Tema.D(250), Tema.D(250)), Anchor = AnchorStyles.None };
            _tara.Click += delegate { TaraTiklandi(); };
            orta.Controls.Add(_tara, 0, 0);

            FlowLayoutPanel panel = new FlowLayoutPanel
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                Anchor = AnchorStyles.Left,
                BackColor = Color.Transparent,
                Margin = new Padding(Tema.D(8), 0, 0, 0),
            };
            Etiket ta = new Etiket("Tarama türü", Tema.KartBaslik.Value) { Margin = new Padding(0, 0, 0, Tema.D(8)) };
            panel.Controls.Add(ta);

            // The segment order Hızlı, Tam, Özel gives the indexes 0, 1 and 2 that TurGuncelle and
            // TaraTiklandi switch on.
            _tur = new Segment("Hızlı", "Tam", "Özel") { Margin = new Padding(0, 0, 0, Tema.D(12)) };
            _tur.Degisti += delegate { TurGuncelle(); };
            panel.Controls.Add(_tur);

            _turAciklama = new Etiket("", Tema.Govde.Value, Tema.Gri) { Margin = new Padding(0, 0, 0, Tema.D(10)) };
            panel.Controls.Add(_turAciklama);

            // Hidden until the Özel type is selected; TurGuncelle toggles it.
            _klasor = new Dugme("Klasör veya dosya seç…", DugmeTuru.Ikincil, SimgeTuru.Klasor) { Visible = false };
            _klasor.Click += delegate { F.OzelTaramaSec(); };
            panel.Controls.Add(_klasor);

            _sonTarama = new Etiket("", Tema.Kucuk.Value, Tema.Gri) { Margin = new Padding(0, Tema.D(4), 0, 0) };
            panel.Controls.Add(_sonTarama);

            _sinir = new Etiket("Bilinen zararlı yazılımları imza veritabanıyla tanır. Dosyaları açılma anında engellemez; anında koruma Windows Güvenliği'ndedir. Hiçbir tarayıcı her tehdidi yakalayamaz.", Tema.Kucuk.Value, Tema.Gri)
            {
                Margin = new Padding(0, Tema.D(12), 0, 0),
            };
            panel.Controls.Add(_sinir);
            orta.Controls.Add(panel, 1, 0);
            orta.Resize += delegate
            {
                // The text width follows the 54% column minus its margin, with a floor so the
                // labels never get too narrow to read.
                int gen = Math.Max(Tema.D(220), (int)(orta.Width * 0.54) - Tema.D(24));
                _turAciklama.MaximumSize = new Size(gen, 0);
                _sonTarama.MaximumSize = new Size(gen, 0);
                _sinir.MaximumSize = new Size(gen, 0);
                // The button side is the smaller of the 46% column width and the area height, each
                // less a margin, then clamped between the lower and upper bounds so the button
                // stays square within a fixed size range.
                int boy = Math.Max(Tema.D(180), Math.Min(Tema.D(270), Math.Min((int)(orta.Width * 0.46) - Tema.D(10), orta.Height - Tema.D(10))));
                _tara.Size = new Size(boy, boy);
            };

            kok.Controls.Add(orta, 0, 1);

            // --- istatistik kartları --------------------------------------
            TableLayoutPanel istat = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 4,
                RowCount = 1,
                BackColor = Color.Transparent,
                Margin = new Padding(0),
            };
            // Four equal 25% columns, one per card.
            for (int i = 0; i < 4; i++)
                istat.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25f));

            _kImza = new BilgiKarti("İmza veritabanı", SimgeTuru.Yenile) { Dock = DockStyle.Fill, Margin = new Padding(0, 0, Tema.D(10), 0), Cursor = Cursors.Hand };
            _kKoruma = new BilgiKarti("Gerçek zamanlı koruma", SimgeTuru.Kalkan) { Dock = DockStyle.Fill, Margin = new Padding(0, 0, Tema.D(10), 0), Cursor = Cursors.Hand };
            _kSon = new BilgiKarti("Son tarama", SimgeTuru.Tara) { Dock = DockStyle.Fill, Margin = new Padding(0, 0, Tema.D(10), 0), Cursor = Cursors.Hand };
            // The last card has no right margin, so the row ends flush while the other three keep
            // a gap to their neighbour.
            _kKarantina = new BilgiKarti("Karantina", SimgeTuru.Karantina) { Dock = DockStyle.Fill, Margin = new Padding(0), Cursor = Cursors.Hand };

            // Each card passes its own key string to F.Git when clicked.
            _kImza.Click += delegate { F.Git("guncelleme"); };
            _kKoruma.Click += delegate { F.Git("koruma"); };
            _kSon.Click += delegate { F.Git("raporlar"); };
            _kKarantina.Click += delegate { F.Git("karantina"); };

            istat.Controls.Add(_kImza, 0, 0);
            istat.Controls.Add(_kKoruma, 1, 0);
            istat.Controls.Add(_kSon, 2, 0);
            istat.Controls.Add(_kKarantina, 3, 0);
            kok.Controls.Add(istat, 0, 2);

            // Run once here so the caption, description and folder button match the initial
            // selection before any Degisti event fires.
            TurGuncelle();
        }

        void TurGuncelle()
        {
            // Index 0 is Hızlı and 1 is Tam; any other value falls to Özel.
            switch (_tur.Secili)
            {
                case 0:
                    _tara.AltYazi = "Hızlı tarama";
                    _turAciklama.Text = "İndirilenler, masaüstü, geçici dosyalar, başlangıçta açılan ve şu an çalışan programlar taranır. Genellikle birkaç dakika sürer.";
                    _klasor.Visible = false;
                    break;
                case 1:
                    _tara.AltYazi = "Tam tarama";
                    _turAciklama.Text = "Bilgisayardaki tüm sabit disklerde her dosya taranır. Disk dolu ise saatler sürebilir; bu sırada bilgisayarı kullanmaya devam edebilirsiniz.";
                    _klasor.Visible = false;
                    break;
                default:
                    _tara.AltYazi = "Özel tarama";
                    _turAciklama.Text = "Seçtiğiniz klasör ya da dosyalar taranır. Dosyaya veya klasöre sağ tıklayıp “TürkAta ile tara” da diyebilirsiniz.";
                    _klasor.Visible = true;
                    break;
            }
            // Forces the button to repaint with the new AltYazi.
            _tara.Invalidate();
        }

        void TaraTiklandi()
        {
            // Uses the same index mapping as TurGuncelle. Özel opens a selection through
            // F.OzelTaramaSec instead of starting a scan directly.
            if (_tur.Secili == 0) F.TaramaBaslat(TaramaTuru.Hizli);
            else if (_tur.Secili == 1) F.TaramaBaslat(TaramaTuru.Tam);
            else F.OzelTaramaSec();
        }

        /// <summary>
        /// Applies one status to the card. A null dugme hides the button, and eylem becomes the
        /// action the button runs.
        /// </summary>
        void Durum(Color renk, SimgeTuru s, string baslik, string alt, string dugme, Action eylem)
        {
            _durumRenk = renk;
            _durumSimgeTuru = s;
            _durumBaslik.Text = baslik;
            // A green status keeps the title in the normal ink colour; any other colour also tints
            // the title text.
            _durumBaslik.ForeColor = renk == Tema.Yesil ? Tema.Murekkep : renk;
            _durumAlt.Text = alt;
            _durumEylem = eylem;
            _durumDugme.Visible = dugme != null;
            // The text is only replaced when a caption is given, so a hidden button keeps its
            // previous text.
            if (dugme != null) _durumDugme.Text = dugme;
            _durum.Serit = renk;
            // Both the card, which draws the stripe, and the icon panel must repaint, because they
            // draw from the fields set above.
            _durum.Invalidate();
            _durumSimge.Invalidate();
        }

        public override void Yenile()
        {
            // All inputs are read once at the start, so the cards and the status are decided from
            // the same snapshot.
            ImzaBilgisi imza = ImzaBilgisi.Oku();
            DefenderDurumu defender = F.Defender;
            TaramaSonucu son = Raporlar.Son();
            List<KarantinaKaydi> karantina = Karantina.Liste();
            int cozulmemis = F.CozulmemisBulgular();

            // İstatistik kartları
            if (imza.Var)
                _kImza.Ayarla(Bicim.Gecen(imza.EnYeni), "Günlük sürüm " + imza.GunlukSurum, imza.Eski ? Tema.Sari : Tema.Yesil);
            else
                _kImza.Ayarla(Motor.Guncelleniyor ? "İndiriliyor…" : "Yok", "İlk kullanımda internet gerekir", Tema.Kirmizi);

            // A null Defender value shows a grey pending state. An unreadable state shows the
            // first other protector name if the list has any, otherwise a generic message.
            if (defender == null)
                _kKoruma.Ayarla("Denetleniyor…", "Windows Güvenliği", Tema.Gri);
            else if (!defender.Okunabildi)
                _kKoruma.Ayarla("Bilinmiyor", defender.DigerKoruyucular.Count > 0 ? defender.DigerKoruyucular[0] : "Durum okunamadı", Tema.Sari);
            else
                _kKoruma.Ayarla(defender.GercekZamanli ? "Açık" : "Kapalı", "Windows Güvenliği sağlar", defender.GercekZamanli ? Tema.Yesil : Tema.Kirmizi);

            // With no report yet, the card asks for a first scan. Otherwise it shows the elapsed
            // time and the threat count, turning red when any finding exists.
            if (son == null)
                _kSon.Ayarla("Henüz yok", "Bir tarama başlatın", Tema.Sari);
            else
                _kSon.Ayarla(Bicim.Gecen(son.Bitis), son.Tur + " · " + (son.Bulgular.Count != 0 ? son.Bulgular.Count + " tehdit" : "temiz"), son.Bulgular.Count == 0 ? Tema.Yesil : Tema.Kirmizi);

            // Quarantine is green when empty and yellow when it holds files. The card never turns
            // red for quarantine.
            _kKarantina.Ayarla(karantina.Count != 0 ? karantina.Count + " dosya" : "Boş", karantina.Count == 0 ? "Yalıtılmış dosya yok" : "Zararsız durumda saklanıyor", karantina.Count == 0 ? Tema.Yesil : Tema.Sari);

            // A longer summary for the side panel, including the formatted number of scanned
            // files.
            _sonTarama.Text = son != null
                ? "Son tarama: " + Bicim.Tarih(son.Bitis) + " · " + Bicim.Sayi(son.TaranmisDosya) + " dosya · " + (son.Bulgular.Count != 0 ? son.Bulgular.Count + " tehdit" : "tehdit bulunmadı")
                : "Bu bilgisayarda henüz tarama yapılmadı.";

            // Durum kartı
            if (Motor.TaramaSuruyor)
            {
                // The status checks run in priority order (running scan, unresolved findings,
                // missing signatures), and each returns early, so only the first match is shown.
                Durum(Tema.Sari, SimgeTuru.Tara, "Tarama sürüyor", "İlerlemeyi Tarama sayfasında görebilirsiniz.",
                    "Taramayı göster", delegate { F.Git("tarama"); });
                return;
            }
            if (cozulmemis > 0)
            {
                // Unresolved findings outrank missing signatures and every problem collected
                // below.
                Durum(Tema.Kirmizi, SimgeTuru.Uyari, cozulmemis + " tehdit için işlem bekleniyor", "Bulunan dosyalar henüz karantinaya alınmadı.",
                    "Tehditleri göster", delegate { F.Git("tarama"); });
                return;
            }
            if (!imza.Var)
            {
                // While a download is running, the button caption is null, so the button is hidden
                // even though the action is still stored.
                Durum(Tema.Kirmizi, SimgeTuru.Uyari, "İmza veritabanı yok", Motor.Guncelleniyor ? "İmzalar indiriliyor. Bu ilk seferde birkaç dakika sürebilir." : "Tarama yapabilmek için imzaların bir kez indirilmesi gerekiyor.",
                    Motor.Guncelleniyor ? null : "İmzaları indir", delegate { F.ImzaGuncelle(true); });
                return;
            }

            // These checks are not exclusive; every problem that applies is listed in one
            // sentence.
            List<string> sorun = new List<string>();
            if (imza.Eski) sorun.Add("imzalar " + Bicim.Gecen(imza.EnYeni) + " güncellendi");
            if (defender != null && defender.Okunabildi && !defender.GercekZamanli) sorun.Add("gerçek zamanlı koruma kapalı");
            // When a report exists, a gap of more than 14 days between now and its Yerel end time
            // counts as a problem.
            if (son == null) sorun.Add("henüz tarama yapılmadı");
            else if ((DateTime.Now - son.Bitis.Yerel()).TotalDays > 14) sorun.Add("son tarama " + Bicim.Gecen(son.Bitis));

            // An empty list implies son is not null, because a null report always adds an entry,
            // so son.Bulgular below can be read without a null check.
            if (sorun.Count == 0)
            {
                List<string> iyi = new List<string> { "İmzalar güncel" };
                iyi.Add(son.Bulgular.Count == 0 ? "son taramada tehdit yok" : "son taramada bulunanlar giderildi");
                // A null Defender value adds no phrase either way.
                if (defender != null && defender.Okunabildi && defender.GercekZamanli) iyi.Add("Windows Güvenliği gerçek zamanlı koruması açık");
                else if (defender != null && !defender.Okunabildi) iyi.Add("gerçek zamanlı koruma durumu okunamadı");
                // The all-clear status has no button and no action.
                Durum(Tema.Yesil, SimgeTuru.Tamam, "Sorun bulunmadı", string.Join(", ", iyi) + ".", null, null);
                return;
            }

            string mesaj = string.Join(", ", sorun);
            // The list is not empty here, so mesaj[0] exists; only the first letter is capitalised
            // and a period is appended.
            mesaj = char.ToUpper(mesaj[0]) + mesaj.Substring(1) + ".";
            // The button targets the first matching cause: stale signatures, then protection
            // turned off. Otherwise only the scan-age problem remains, so a quick scan is offered.
            if (imza.Eski)
                Durum(Tema.Sari, SimgeTuru.Uyari, "Dikkat gerekiyor", mesaj, "İmzaları güncelle", delegate { F.ImzaGuncelle(true); });
            else if (defender != null && defender.Okunabildi && !defender.GercekZamanli)
                Durum(Tema.Sari, SimgeTuru.Uyari, "Dikkat gerekiyor", mesaj, "Windows Güvenliği'ni aç", delegate { F.WindowsGuvenligiAc(); });
            else
                Durum(Tema.Sari, SimgeTuru.Uyari, "Dikkat gerekiyor", mesaj, "Hızlı tarama yap", delegate { F.TaramaBaslat(TaramaTuru.Hizli); });
        }
    }
}
