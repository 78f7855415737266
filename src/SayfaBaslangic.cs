/*
 * Builds the startup-programs page: a list of the entries BaslangicYoneticisi returns, an info
 * line and a row of buttons. Each selection change calls Dugmeler, which enables only the actions
 * that fit the selected entry's state and shows its command. Disable and enable go through
 * Degistir, which asks BaslangicYoneticisi.Ayarla to change the entry. On an error message it
 * offers Task Manager; on success it reloads the list through Yenile, which restores the earlier
 * selection by name.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>
    /// Başlangıç sayfası. Windows açılınca kendiliğinden başlayan programları gösterir;
    /// seçilen girişi devre dışı bırakmaya ya da yeniden etkinleştirmeye yarar.
    /// </summary>
    public class SayfaBaslangic : Sayfa
    {
        private readonly ListView _liste;
        private readonly Dugme _kapat, _ac, _konum, _tm;
        private readonly Etiket _bilgi;

        public SayfaBaslangic(AnaForm f) : base(f)
        {
            // A single-column table: row 0 takes all remaining height for the list, and the info
            // label and button row below it size to their content.
            Kart kart = new Kart { Dock = DockStyle.Fill, Padding = new Padding(Tema.D(16), Tema.D(14), Tema.D(16), Tema.D(12)) };
            TableLayoutPanel tablo = new TableLayoutPanel
            { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, BackColor = Color.Transparent };
            tablo.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tablo.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tablo.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tablo.RowStyles.Add(new RowStyle(SizeType.AutoSize));

            Panel cerceve = new Panel { Dock = DockStyle.Fill, BackColor = Color.White };
            _liste = ListeYardimcisi.Yeni(
                ("Program", 220), ("Durum", 110), ("Yayıncı", 180), ("Konum", -1));
            cerceve.Controls.Add(_liste);
            tablo.Controls.Add(cerceve, 0, 0);

            _bilgi = new Etiket("", Tema.Govde.Value, Tema.Gri)
            { Margin = new Padding(0, Tema.D(10), 0, 0) };
            tablo.Controls.Add(_bilgi, 0, 1);

            FlowLayoutPanel dugmeler = new FlowLayoutPanel
            {
                Dock = DockStyle.Fill, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                BackColor = Color.Transparent, Margin = new Padding(0, Tema.D(10), 0, 0)
            };
            _kapat = new Dugme("Devre dışı bırak", DugmeTuru.Ikincil, SimgeTuru.Carpi);
            _ac    = new Dugme("Etkinleştir",      DugmeTuru.Ikincil, SimgeTuru.Tamam);
            _konum = new Dugme("Dosya konumunu aç", DugmeTuru.Hayalet, SimgeTuru.Klasor);
            _tm    = new Dugme("Görev Yöneticisi",  DugmeTuru.Hayalet);
            _kapat.Click += (s, e) => Degistir(false);
            _ac.Click    += (s, e) => Degistir(true);
            _konum.Click += (s, e) =>
            {
                var o = Secili();
                if (o == null) return;
                // The stored path may contain environment variables such as %ProgramFiles%, so
                // they are expanded before the existence check; if the file is absent, nothing
                // happens.
                string yol = Environment.ExpandEnvironmentVariables(o.Dosya);
                try
                {
                    if (System.IO.File.Exists(yol))
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + yol + "\"");
                }
                catch { }
            };
            _tm.Click += (s, e) => BaslangicYoneticisi.GorevYoneticisiniAc();
            dugmeler.Controls.AddRange(new Control[] { _kapat, _ac, _konum, _tm });
            tablo.Controls.Add(dugmeler, 0, 2);

            kart.Controls.Add(tablo);
            Controls.Add(kart);
            Controls.Add(BaslikOlustur("Başlangıç",
                "Windows açılınca kendiliğinden başlayan programlar. Gereksiz olanları kapatmak açılışı hızlandırabilir. Program silinmez; istediğiniz zaman yeniden etkinleştirebilirsiniz."));

            // Every selection change re-evaluates the buttons; the call right after sets the
            // starting state, with nothing selected.
            _liste.SelectedIndexChanged += (s, e) => Dugmeler();
            Dugmeler();
        }

        private BaslangicOgesi Secili()
        {
            // Zero or several selected rows count as no selection, so every action here needs
            // exactly one row.
            if (_liste.SelectedItems.Count != 1) return null;
            return (BaslangicOgesi)_liste.SelectedItems[0].Tag;
        }

        private void Dugmeler()
        {
            BaslangicOgesi o = Secili();
            // Disable is offered only for an enabled entry and enable only for a disabled one, so
            // at most one of the two buttons is active.
            _kapat.Enabled = o != null && o.Etkin;
            _ac.Enabled = o != null && !o.Etkin;
            _konum.Enabled = o != null;
            // Entries flagged YoneticiGerekir get an extra line after the command pointing to Task
            // Manager.
            _bilgi.Text = o == null ? "Bir program seçin."
                : o.Komut + (o.YoneticiGerekir ? "\nBu giriş bütün kullanıcılar için; Görev Yöneticisi'nden değiştirilebilir." : "");
        }

        private void Degistir(bool etkin)
        {
            var o = Secili();
            if (o == null) return;
            // Ayarla returns null on success or a message to show; after a message the list is
            // left unchanged and not reloaded.
            string hata = BaslangicYoneticisi.Ayarla(o, etkin);
            if (hata != null)
            {
                if (MessageBox.Show(F, hata + "\n\nGörev Yöneticisi açılsın mı?", "Başlangıç",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                    BaslangicYoneticisi.GorevYoneticisiniAc();
                return;
            }
            // Reloading brings the Durum column and the grey colouring in line with the changed
            // entry.
            Yenile();
        }

        public override void Yenile()
        {
            // The selection is remembered by Ad before the items are cleared, because the old
            // ListViewItem objects are discarded.
            string secili = Secili()?.Ad;
            var ogeler = BaslangicYoneticisi.Liste();
            // BeginUpdate and EndUpdate hold off repainting until every row has been added.
            _liste.BeginUpdate();
            _liste.Items.Clear();
            foreach (BaslangicOgesi o in ogeler)
            {
                ListViewItem item = new ListViewItem(new[] { o.Ad, o.Etkin ? "Etkin" : "Devre dışı", o.Yayinci, o.Konum })
                { Tag = o, ToolTipText = o.Komut };
                // Disabled entries are shown in grey, besides the "Devre dışı" text in the Durum
                // column.
                if (!o.Etkin) item.ForeColor = Color.Gray;
                _liste.Items.Add(item);
                if (o.Ad == secili) item.Selected = true;
            }
            _liste.EndUpdate();
            Dugmeler();
            // This runs after Dugmeler, so on an empty list this message replaces the "Bir program
            // seçin." prompt.
            if (ogeler.Count == 0) _bilgi.Text = "Başlangıçta çalışan program bulunamadı.";
        }
    }
}
