using System.IO;
using AcciseAuto.Classi;
using Xunit;

namespace AcciseAuto.Tests
{
    public class ServiziDoganeTest
    {
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void InviaUnFileFirmatoELeggeLEsito(bool reale)
        {
            var dati = new Dati();
            string file = dati.Cartella + "ZZ99" + (reale ? "1231" : "1230") + ".C01";
            File.WriteAllText(file, "IE815" + new string('x', 60) + "\r\n");
            Assert.True(new cFirmaDigitale().ApplicaFirmaDigitale(dati.Cartella + "firma.p12", Certificato.Password, file, file + ".p7m", out string errore), errore);
            var servizio = new cServiziDogane("utente", "segreta", reale);

            Assert.Equal("Caricato con successo.", servizio.InviaFile(Path.GetFileName(file) + ".p7m", file + ".p7m"));
            Assert.Equal("", servizio.getlog());
            string esitoP7m = Path.GetFileNameWithoutExtension(file) + ".J01.p7m";
            Assert.Contains(esitoP7m, servizio.ls(Path.GetFileNameWithoutExtension(file) + ".*"));
            Assert.True(servizio.ElaboraFileEsito(esitoP7m, dati.Cartella + "esito.txt", "IE815", out string esito), esito);
            Assert.Matches("^ARC:[0-9]{2}IT[0-9A-F]{17}", esito);
        }
    }
}
