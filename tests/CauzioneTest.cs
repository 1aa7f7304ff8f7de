using System.IO;
using Xunit;

namespace AcciseAuto.Tests
{
    public class CauzioneTest
    {
        [Fact]
        public void SoloCauzioneCaricaIlDocumentoENonScriveFile()
        {
            var dati = new Dati();
            var ead = new cEad("PROVA", "B", 2024, "", 15, "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta };

            ead.PreparaInviaFile("", true);

            // 1000 bottles * 0.75 l = 750 l at 20 per 1000 l
            Assert.Equal(15.00m, ead.ImportoCauzioneCalcolato);
            string risultato = File.ReadAllText(Path.Combine(dati.Cartella, "RisultatoEAD.txt"));
            Assert.Contains("Cauzione calcolata: 15", risultato);
            Assert.Empty(Directory.GetFiles(dati.Cartella, "AB12*"));
        }
    }
}
