/*
 * Shows the scan report history as a list, with the full text of the selected report below it and
 * buttons to save that report or open the log file. Yenile reloads every report from
 * Raporlar.Liste and derives a result label for each scan. It then selects the first row, and the
 * selection handler fills the detail box and enables saving. The ListView and an empty-state label
 * share one panel, and Yenile shows one of them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace DorviVik.Antivirus
{
    public class SayfaRaporlar : Sayfa
    {
        readonly ListView _liste;
        readonly TextBox _ayrinti;
        readonly Etiket _bos;
        readonly Dugme _kaydet, _gunluk;
        public SayfaRaporlar(AnaForm f) : base(f)
        {
            // Three rows: the list takes 55 percent, the details 45 percent, and the buttons their
            // natural height.
            Kart kart = new Kart { Dock = DockStyle.Fill, Padding = new Padding(Tema.D(16), Tema.D(14), Tema.D(16), Tema.D(12)) };
            TableLayoutPanel ic = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.Transparent };
            ic.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            ic.RowStyles.Add(new RowStyle(SizeType.Percent, 55));
            ic.RowStyles.Add(new RowStyle(SizeType.Percent, 45));
            ic.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Panel liste = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            _liste = ListeYardimcisi.Yeni(
                ("Tarih", 150), ("Tür", 130), ("Taranan", 95), ("Tehdit", 70), ("Süre", 90), ("Sonuç", -1));
            _bos = new Etiket("Henüz rapor yok. Bir tarama yaptığınızda burada görünür.", Tema.Govde.Value, Tema.Gri)
            { Dock = DockStyle.Fill, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
            liste.Controls.Add(_liste);
            // The list and the empty message both fill the same panel; Yenile makes one visible
            // depending on whether any reports exist.
            liste.Controls.Add(_bos);
            ic.Controls.Add(liste, 0, 0);
            _ayrinti = new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9), BackColor = Color.FromArgb(251, 249, 245),
                BorderStyle = BorderStyle.FixedSingle, Margin = new Padding(0, Tema.D(10), 0, 0), WordWrap = true
            };
            ic.Controls.Add(_ayrinti, 0, 1);
            FlowLayoutPanel dugmeler = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent, Margin = new Padding(0, Tema.D(10), 0, 0)
            };
            _kaydet = new Dugme("Seçili raporu kaydet", DugmeTuru.Ikincil, SimgeTuru.Rapor);
            _gunluk = new Dugme("Günlük dosyasını aç", DugmeTuru.Hayalet);
            // Each row's Tag holds its TaramaSonucu, set in Yenile. Saving works only with exactly
            // one row selected.
            _kaydet.Click += (s, e) => { if (_liste.SelectedItems.Count == 1) F.RaporKaydet((TaramaSonucu)_liste.SelectedItems[0].Tag); };
            // The path is quoted so that a path with spaces reaches Notepad as one argument. Any
            // failure to start it is ignored.
            _gunluk.Click += (s, e) => { try { if (File.Exists(Yollar.GunlukDosyasi)) Process.Start("notepad.exe", "\"" + Yollar.GunlukDosyasi + "\""); } catch { } };
            dugmeler.Controls.AddRange(new Control[] { _kaydet, _gunluk });
            ic.Controls.Add(dugmeler, 0, 2);
            kart.Controls.Add(ic);
            Controls.Add(kart);
            Controls.Add(BaslikOlustur("Raporlar", "Yapılan her taramanın kaydı. Sayılar tarama motorunun gerçek çıktısından alınır."));
            _liste.SelectedIndexChanged += (s, e) =>
            {
                _kaydet.Enabled = _liste.SelectedItems.Count == 1;
                // TextBox line breaks need CRLF. Each LF becomes CRLF, then the doubled CR from an
                // existing CRLF is collapsed: "a\r\nb\nc" becomes "a\r\r\nb\r\nc" and then
                // "a\r\nb\r\nc".
                _ayrinti.Text = _liste.SelectedItems.Count == 1
                    ? Raporlar.Metin((TaramaSonucu)_liste.SelectedItems[0].Tag).Replace("\n", "\r\n").Replace("\r\r", "\r") : "";
            };
        }
        public override void Yenile()
        {
            var liste = Raporlar.Liste();
            // BeginUpdate and EndUpdate suppress redrawing while the rows are rebuilt.
            _liste.BeginUpdate(); _liste.Items.Clear();
            foreach (TaramaSonucu k in liste)
            {
                // The checks run in order. Error text wins, then cancellation, then no findings
                // means clean. With findings, none still in state "Bulundu" means resolved;
                // otherwise action is pending. For example, three findings with one still
                // "Bulundu" give "İşlem bekliyor".
                string sonuc = !string.IsNullOrEmpty(k.Hata) ? "Hata" :
                    k.Iptal ? "Durduruldu" :
                    k.Bulgular.Count == 0 ? "Temiz" :
                    k.Bulgular.Count(b => b.Durum == "Bulundu") == 0 ? "Tehditler giderildi" :
                    "İşlem bekliyor";
                ListViewItem sa = new ListViewItem(new[] {
                    Bicim.Tarih(k.Baslangic), k.Tur, Bicim.Sayi(k.TaranmisDosya), k.Bulgular.Count.ToString(),
                    Bicim.Sure(k.Bitis - k.Baslangic), sonuc}) { Tag = k };
                // Rows with any finding still in state "Bulundu" are drawn in dark red.
                if (k.Bulgular.Any(b => b.Durum == "Bulundu")) sa.ForeColor = Tema.KoyuKirmizi;
                _liste.Items.Add(sa);
            }
            _liste.EndUpdate();
            _bos.Visible = liste.Count == 0; _liste.Visible = liste.Count > 0;
            if (_liste.Visible) ListeYardimcisi.SonSutunuDoldur(_liste);
            // The details are reset before the first row is selected. Selecting it raises
            // SelectedIndexChanged, which refills the detail box and re-enables saving.
            _kaydet.Enabled = false; _ayrinti.Text = "";
            if (_liste.Items.Count > 0) { _liste.Items[0].Selected = true; _liste.Items[0].Focused = true; }
            // The log button reflects whether the log file exists at the time of this refresh.
            _gunluk.Enabled = File.Exists(Yollar.GunlukDosyasi);
        }
    }
}
