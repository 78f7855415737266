/*
 * Watches the downloads folder and queues newly created or renamed files. Once the folder has been
 * quiet for four seconds, it passes files that can be opened exclusively to the form for scanning.
 * Watcher events are marshalled to the form's thread through SynchronizingObject, and the timer is
 * a Windows Forms timer, so the pending set is used from one thread only.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace DorviVik.Antivirus
{
    /// <summary>Tarayıcının indirme klasöründen dosya düşünce onu tarar (yarım kalan indirmeler atlanır).</summary>
    public class IndirmeIzleyici
    {
        private readonly AnaForm _f;
        private FileSystemWatcher _w;
        private readonly HashSet<string> _bekleyen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Timer _t = new Timer { Interval = 4000 };
        private static readonly string[] Gecici = { ".crdownload", ".part", ".partial", ".tmp", ".download", ".opdownload", ".!ut", ".aria2" };

        public IndirmeIzleyici(AnaForm f) { _f = f; _t.Tick += (s, e) => Isle(); }

        /// <summary>
        /// Disposes any previous watcher first so repeated calls do not stack watchers. Turning off
        /// stops the timer but keeps paths already queued.
        /// </summary>
        public void Ayarla(bool acik)
        {
            try
            {
                _w?.Dispose(); _w = null;
                if (!acik) { _t.Stop(); return; }
                string klasor = KlasorYardimcisi.Indirilenler();
                if (klasor == null) return;
                _w = new FileSystemWatcher(klasor)
                {
                    IncludeSubdirectories = false,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                    SynchronizingObject = _f
                };
                _w.Created += (s, e) => Ekle(e.FullPath);
                _w.Renamed += (s, e) => Ekle(e.FullPath);
                // Writes to a queued file restart the quiet period, so scanning waits until the
                // file stops changing.
                _w.Changed += (s, e) => { if (_bekleyen.Contains(e.FullPath)) { _t.Stop(); _t.Start(); } };
                _w.EnableRaisingEvents = true;
            }
            catch (Exception ex) { Gunluk.Yaz("İndirme izleyici: " + ex.Message); }
        }

        private void Ekle(string p)
        {
            string u = Path.GetExtension(p).ToLowerInvariant();
            // Partial-download extensions and ~$ files are ignored. A partial file renamed to its
            // final name, such as a.zip.crdownload to a.zip, is queued through the Renamed event.
            if (Array.Exists(Gecici, (g) => g == u) || Path.GetFileName(p).StartsWith("~$")) return;
            _bekleyen.Add(p);
            _t.Stop(); _t.Start();    // sessizlik bekler; tarayıcı yazmayı bitirir
        }

        private void Isle()
        {
            if (Motor.TaramaSuruyor) return;
            var hazir = new List<string>();
            foreach (string p in new List<string>(_bekleyen))
            {
                if (!File.Exists(p)) { _bekleyen.Remove(p); continue; }
                try
                {
                    // Opening with FileShare.None succeeds only when no other handle is open, and
                    // that is taken as the sign that the download is finished.
                    using (new FileStream(p, FileMode.Open, FileAccess.Read, FileShare.None)) { }
                    hazir.Add(p); _bekleyen.Remove(p);
                }
                catch { }                      // hâlâ açık/yazılıyor — sonraki tick’te
            }
            if (_bekleyen.Count == 0) _t.Stop();
            // Ready files have already left the queue, so when ImzaBilgisi.Oku().Var is false they
            // are dropped and not retried.
            if (hazir.Count > 0 && ImzaBilgisi.Oku().Var) _f.IndirilenleriTara(hazir);
        }
    }
}
