/*
 * Two small modal dialogs: one lets the user pick a folder or several files to scan, and the other
 * asks whether an inserted USB drive should be scanned. Each reports its answer through
 * DialogResult plus a public field that the caller reads after ShowDialog returns. Buttons are
 * placed relative to one another's Right and Bottom edges, and the client size is set last so the
 * window fits them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;

namespace DorviVik.Antivirus
{
    public class OzelSecimFormu : Form
    {
        /// <summary>
        /// Filled only by a confirmed picker. After OK it holds one folder or one or more files;
        /// after Cancel or closing the window it stays empty.
        /// </summary>
        public List<string> Secilenler = new List<string>();
        public OzelSecimFormu()
        {
            Text = "Özel tarama";
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false; ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent; BackColor = Tema.Kagit; Font = Tema.Govde.Value;
            AutoScaleMode = AutoScaleMode.None; ClientSize = new Size(Tema.D(440), Tema.D(170));
            var b = new Etiket("Neyi taramak istiyorsunuz?", Tema.AltBaslik.Value, null) { Location = new Point(Tema.D(24), Tema.D(22)) };
            var kl = new Dugme("Klasör seç…", DugmeTuru.Birincil, SimgeTuru.Klasor) { Location = new Point(Tema.D(24), Tema.D(80)) };
            var df = new Dugme("Dosya seç…", DugmeTuru.Ikincil, SimgeTuru.Rapor) { Location = new Point(kl.Right + Tema.D(12), Tema.D(80)) };
            var vz = new Dugme("Vazgeç", DugmeTuru.Hayalet) { Location = new Point(df.Right + Tema.D(12), Tema.D(80)) };
            // Cancelling a picker leaves this dialog open so the user can try the other button.
            // Only a confirmed choice sets DialogResult and closes the form.
            kl.Click += (s, e) => { using (var fb = new FolderBrowserDialog { Description = "Taranacak klasörü seçin", ShowNewFolderButton = false })
                                        if (fb.ShowDialog(this) == DialogResult.OK) { Secilenler.Add(fb.SelectedPath); DialogResult = DialogResult.OK; } };
            df.Click += (s, e) => { using (var od = new OpenFileDialog { Title = "Taranacak dosyaları seçin", Multiselect = true, Filter = "Tüm dosyalar (*.*)|*.*" })
                                        if (od.ShowDialog(this) == DialogResult.OK) { Secilenler.AddRange(od.FileNames); DialogResult = DialogResult.OK; } };
            vz.Click += (s, e) => DialogResult = DialogResult.Cancel;
            Controls.AddRange(new Control[] { b, kl, df, vz });
            // Set after the buttons exist, so the width is at least wide enough for the last
            // button plus its margin. This replaces the provisional size set above.
            ClientSize = new Size(Math.Max(Tema.D(440), vz.Right + Tema.D(24)), Tema.D(150));
        }
    }

    public class UsbFormu : Form
    {
        /// <summary>
        /// True only when the user pressed Tara with the checkbox ticked. The other button always
        /// resets it to false.
        /// </summary>
        public bool HerZaman;
        public UsbFormu(string ad, string kok)
        {
            Text = "TürkAta Antivirüs"; FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false;
            TopMost = true; StartPosition = FormStartPosition.CenterScreen; BackColor = Tema.Kagit; Font = Tema.Govde.Value;
            AutoScaleMode = AutoScaleMode.None; Icon = Tema.Simge();
            var b = new Etiket("USB disk takıldı", Tema.AltBaslik.Value, null) { Location = new Point(Tema.D(84), Tema.D(22)) };
            var m = new Etiket(ad + " (" + kok.TrimEnd('\\') + ") taransın mı? Taramayı istediğiniz zaman durdurabilirsiniz.", Tema.Govde.Value, Tema.Gri)
            { Location = new Point(Tema.D(84), Tema.D(54)), MaximumSize = new Size(Tema.D(340), 0) };
            var simge = new Panel { Location = new Point(Tema.D(22), Tema.D(24)), Size = new Size(Tema.D(44), Tema.D(44)), BackColor = Color.Transparent };
            simge.Paint += (s, e) => { Tema.Kaliteli(e.Graphics);
                using (var f = new SolidBrush(Color.FromArgb(30, Tema.Kirmizi))) e.Graphics.FillEllipse(f, 0, 0, simge.Width - 1, simge.Height - 1);
                Cizim.Simge(e.Graphics, SimgeTuru.Usb, new RectangleF(Tema.D(10), Tema.D(10), Tema.D(24), Tema.D(24)), Tema.Kirmizi, 2.0f); };
            var her = new CheckBox { Text = "Bundan sonra sormadan tara", AutoSize = true, Font = Tema.Kucuk.Value, ForeColor = Tema.Gri };
            var da = new Dugme("Tara", DugmeTuru.Birincil, SimgeTuru.Tara);
            var ys = new Dugme("Şimdi değil", DugmeTuru.Ikincil);
            Controls.AddRange(new Control[] { simge, b, m, her, da, ys });
            // Places the controls below the message, or below the 90-unit icon area if the message
            // is shorter, so taller message text pushes the checkbox and buttons down. The form
            // height then follows the Tara button's bottom edge.
            int y = Math.Max(m.Bottom, Tema.D(90)) + Tema.D(14);
            her.Location = new Point(Tema.D(84), y); da.Location = new Point(Tema.D(84), her.Bottom + Tema.D(14));
            ys.Location = new Point(da.Right + Tema.D(10), da.Top);
            ClientSize = new Size(Math.Max(Tema.D(450), ys.Right + Tema.D(24)), da.Bottom + Tema.D(20));
            da.Click += (s, e) => { HerZaman = her.Checked; DialogResult = DialogResult.Yes; };
            ys.Click += (s, e) => { HerZaman = false; DialogResult = DialogResult.No; };
        }
    }
}
