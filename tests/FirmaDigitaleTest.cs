using System.IO;
using System.Text;
using AcciseAuto.Classi;
using Xunit;

namespace AcciseAuto.Tests
{
    public class FirmaDigitaleTest
    {
        [Fact]
        public void FirmaUnFileERileggeIlContenuto()
        {
            string cartella = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            string p12 = Certificato.Crea(cartella);
            string file = Path.Combine(cartella, "IE815.txt");
            File.WriteAllText(file, "IE815 riga di prova\r\n", Encoding.ASCII);
            var fd = new cFirmaDigitale();

            Assert.True(fd.ApplicaFirmaDigitale(p12, Certificato.Password, file, file + ".p7m", out string esito), esito);
            string letto = Path.Combine(cartella, "letto.txt");
            Assert.True(fd.LeggiFirmatoDigitale(file + ".p7m", ref letto));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(letto));
            Assert.Equal(File.ReadAllBytes(file), fd.LeggiFirmatoDigitaleInByte(File.ReadAllBytes(file + ".p7m")));

            Assert.False(fd.ApplicaFirmaDigitale(p12, "sbagliata", file, file + ".2.p7m", out esito));
            Assert.StartsWith("Errore nella fase di codifica file:", esito);
            Assert.False(File.Exists(file + ".2.p7m"));
        }
    }
}
