using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

// Testler ortak durumu (Ayarlar.G, Motor bayrakları, veri klasörü) paylaştığı için sırayla çalışır.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorviVik.Antivirus.Testler
{
    /// <summary>Testlerin ortak yardımcıları. test.sh HOME ve DORVIVIK_AV_VERI'yi geçici klasörlere yönlendirir.</summary>
    public static class Ortak
    {
        /// <summary>EICAR'ın standart test dosyası; depoda tutulmaz, çalışırken parçalardan kurulur.</summary>
        public static string Eicar => "X5O!P%@AP[4\\PZX54(P^)7CC)7}$" + "EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        /// <summary>İmza veritabanı yoksa stand-in imza sunucusundan indirir.</summary>
        public static async Task ImzalarHazir()
        {
            if (!ImzaBilgisi.Oku().Var) Assert.True((await Motor.ImzaGuncelleAsync()).Basarili);
        }

        /// <summary>Her çağrıda yeni, boş bir geçici klasör.</summary>
        public static string YeniKlasor(string ad)
        {
            string d = Path.Combine(Path.GetTempPath(), "dorvivik-test", ad + "-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>Denetim ağacında türü ve (verilirse) metni uyan ilk denetim.</summary>
        public static T Bul<T>(Control c, string metin = null) where T : Control
        {
            if (c is T t && (metin == null || c.Text == metin)) return t;
            foreach (Control x in c.Controls) { T r = Bul<T>(x, metin); if (r != null) return r; }
            return null;
        }

        /// <summary>Denetime kullanıcı tıklamış gibi Click olayını çalıştırır.</summary>
        public static void Tikla(Control c)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c, new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// await'lerin devamını, bağlamı kuran iş parçacığına (formu kuran test) BeginInvoke ile getirir. Mono'nun
        /// WindowsFormsSynchronizationContext'i türe ilk dokunan iş parçacığına bağlı kalır; xunit testi başka birinde çalıştırabilir.
        /// Formun tutamacı başlangıç işlerini (imza indirme, bildirim) başlatacağından gizli bir denetim kullanılır.
        /// </summary>
        public sealed class FormBaglami : SynchronizationContext
        {
            readonly Control hedef = new Control();
            public FormBaglami() { _ = hedef.Handle; }
            public override void Post(SendOrPostCallback d, object state) => hedef.BeginInvoke(d, state);
            public override void Send(SendOrPostCallback d, object state) => hedef.Invoke(d, state);
        }
    }
}
