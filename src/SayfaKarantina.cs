/*
 * Shows quarantine records in a ListView, with an empty-state label, and offers restore,
 * restore-without-future-warnings, delete-selected and delete-all actions. Yenile rebuilds the
 * rows from Karantina.Liste and stores each record in the row's Tag. Secilenler reads the records
 * back from the selection, and Ayarla enables the buttons from the selection and row count. Each
 * action asks for confirmation with No as the default, calls Karantina, then calls
 * F.HerSeyiYenile.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    public class SayfaKarantina : Sayfa
    {
        readonly ListView _liste;
        readonly Etiket _bos;
        readonly Dugme _geri, _geriIzin, _sil, _tumunuSil;

        public SayfaKarantina(AnaForm f) : base(f)
        {
            Kart kart = new Kart { Dock = DockStyle.Fill, Padding = new Padding(Tema.D(16), Tema.D(14), Tema.D(16), Tema.D(12)) };
            TableLayoutPanel kok = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                ColumnCount = 1,
                RowCount = 2,
                BackColor = Color.Transparent,
            };
            kok.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            kok.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            kok.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Panel taban = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            // Column widths are passed as pairs; the last column's width is set by SonSutunuDoldur
            // in Yenile.
            _liste = ListeYardimcisi.Yeni(
                ("Tehdit", 220), ("Tarih", 150), ("Boyut", 80), ("Asıl konumu", -1));
            _bos = new Etiket("Karantinada dosya yok.", Tema.Govde.Value, Tema.Gri)
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.MiddleCenter,
            };
            // The list and the empty label share one panel; Yenile makes exactly one of them
            // visible.
            taban.Controls.Add(_liste);
            taban.Controls.Add(_bos);
            kok.Controls.Add(taban, 0, 0);

            FlowLayoutPanel butonlar = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent,
                Margin = new Padding(0, Tema.D(10), 0, 0),
            };
            _geri = new Dugme("Geri yükle", DugmeTuru.Ikincil, SimgeTuru.Yenile);
            _geriIzin = new Dugme("Geri yükle ve bir daha uyarma", DugmeTuru.Ikincil);
            _sil = new Dugme("Kalıcı olarak sil", DugmeTuru.Tehlike, SimgeTuru.Carpi);
            _tumunuSil = new Dugme("Tümünü sil", DugmeTuru.Hayalet);
            _geri.Click += delegate { GeriYukle(false); };
            _geriIzin.Click += delegate { GeriYukle(true); };
            _sil.Click += delegate { Sil(Secilenler()); };
            // Delete-all reads a fresh list from Karantina rather than the rows on screen.
            _tumunuSil.Click += delegate { Sil(Karantina.Liste()); };
            butonlar.Controls.AddRange(new Control[] { _geri, _geriIzin, _sil, _tumunuSil });
            kok.Controls.Add(butonlar, 0, 1);

            kart.Controls.Add(kok);
            Controls.Add(kart);

            Controls.Add(BaslikOlustur("Karantina", "Karantinadaki dosyalar kodlanmış hâlde saklanır ve çalıştırılamaz. Bir dosyanın zararsız olduğundan eminseniz geri yükleyebilirsiniz; “bir daha uyarma” derseniz o dosya sonraki taramalarda atlanır."));

            // Any selection change re-evaluates which buttons are enabled.
            _liste.SelectedIndexChanged += delegate { Ayarla(); };
        }

        List<KarantinaKaydi> Secilenler()
        {
            // Depends on every row's Tag holding a KarantinaKaydi, which Yenile guarantees.
            return _liste.SelectedItems.Cast<ListViewItem>().Select(i => (KarantinaKaydi)i.Tag).ToList();
        }

        void Ayarla()
        {
            bool secili = _liste.SelectedItems.Count > 0;
            // Restoring and deleting need a selection; deleting all only needs at least one row.
            _geri.Enabled = _geriIzin.Enabled = _sil.Enabled = secili;
            _tumunuSil.Enabled = _liste.Items.Count > 0;
        }

        void GeriYukle(bool izin)
        {
            List<KarantinaKaydi> secilenler = Secilenler();
            // An empty selection returns without showing a dialog.
            if (secilenler.Count == 0) return;
            // Button2, No, is the default, so pressing Enter does not restore.
            if (MessageBox.Show(F,
                secilenler.Count + " dosya asıl konumuna geri yüklenecek. Dosyanın zararsız olduğundan emin değilseniz geri yüklemeyin." +
                "\n\nDevam edilsin mi?", "Geri yükle", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;

            List<string> sorunlar = new List<string>();
            foreach (KarantinaKaydi k in secilenler)
            {
                string h;
                // A result of 0 means success. Otherwise the user picks a new location and the
                // restore is retried with that path.
                if (Karantina.GeriYukle(k, izin, out h) == 0) continue;
                using (SaveFileDialog s = new SaveFileDialog { Title = "Nereye geri yüklensin?", FileName = System.IO.Path.GetFileName(k.AsilYol) })
                {
                    // If the dialog is cancelled or the retry also fails, the record falls through
                    // to the problem list with the message from the latest attempt.
                    if (s.ShowDialog(F) == DialogResult.OK && Karantina.GeriYukle(k, izin, out h, s.FileName) == 0) continue;
                }
                sorunlar.Add(System.IO.Path.GetFileName(k.AsilYol) + ": " + h);
            }
            if (sorunlar.Count > 0)
                MessageBox.Show(F, string.Join("\n", sorunlar), "Geri yükleme", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            // Runs even after partial failures, so records that were restored disappear from every
            // page.
            F.HerSeyiYenile();
        }

        void Sil(List<KarantinaKaydi> l)
        {
            // Does nothing on an empty list, so no confirmation dialog appears.
            if (l.Count == 0) return;
            if (MessageBox.Show(F, l.Count + " dosya kalıcı olarak silinecek. Bu işlem geri alınamaz.\n\nSilinsin mi?",
                "Kalıcı sil", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            // Deletes each record in turn without checking its result.
            foreach (KarantinaKaydi k in l) Karantina.Sil(k);
            F.HerSeyiYenile();
        }

        public override void Yenile()
        {
            List<KarantinaKaydi> l = Karantina.Liste();
            // Batching the update avoids a repaint for each added row.
            _liste.BeginUpdate();
            _liste.Items.Clear();
            // Each row keeps its record in Tag and the full original path as its tooltip.
            foreach (KarantinaKaydi k in l)
                _liste.Items.Add(new ListViewItem(new[] { k.Tehdit, Bicim.Tarih(k.Tarih), Bicim.Boyut(k.Boyut), k.AsilYol }) { Tag = k, ToolTipText = k.AsilYol });
            _liste.EndUpdate();
            _bos.Visible = l.Count == 0;
            _liste.Visible = l.Count > 0;
            // The last column is only filled when the list is visible.
            if (_liste.Visible) ListeYardimcisi.SonSutunuDoldur(_liste);
            // Called after the rebuild because clearing the rows drops the selection, so the
            // buttons must be updated.
            Ayarla();
        }
    }
}
