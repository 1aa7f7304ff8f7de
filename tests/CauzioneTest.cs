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
            Assert.StartsWith("OK|", File.ReadAllText(Path.Combine(dati.Cartella, "RisultatoEAD.txt")));
            Assert.Contains("Cauzione calcolata: 15", File.ReadAllText(Path.Combine(dati.Cartella, "RisultatoEAD.txt")));
            Assert.Empty(Directory.GetFiles(dati.Cartella, "AB12*"));

            // A generic rate the wine needs is missing: the computation fails instead of counting 0.
            Dati.Esegui(dati.Azienda, "UPDATE TABHHAL SET tb_alvs = NULL");
            new cEad("PROVA", "B", 2024, "", 15, "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile("", true);
            Assert.StartsWith("Errore calcolo cauzione", File.ReadAllText(Path.Combine(dati.Cartella, "RisultatoEAD.txt")));
        }

        // Rates per 1000 l on 750 l (generic still 20, sparkling 30); the first band that applies wins.
        [Theory]
        [InlineData("W300", 0, "tb_alvs1 = 40", 15.00)]                        // strength 0: generic rate
        [InlineData("W300", 5, "tb_alvs1 = 40, tb_alvs2 = 50", 30.00)]         // up to 8.5%: first band before 1.2-6%
        [InlineData("W300", 5, "tb_alvs1 = 999, tb_alvs2 = 50", 37.50)]        // 999 means not set
        [InlineData("W300", 12, "tb_alvs15 = 16.45678", 12.35)]               // 6-15%; total 12.342585 rounded up
        [InlineData("W300", 12, "tb_alvs16 = 50", 15.00)]                      // no band applies: generic
        [InlineData("W200", 12, "tb_alvt15 = 60", 45.00)]                      // sparkling 6-15%
        [InlineData("W200", 12, "tb_alvs15 = 60", 22.50)]                      // still rates don't apply to sparkling
        [InlineData("W300", 12, "tb_fine = '2024-03-14 00:00:00'", 0.00)]      // rates no longer valid on the document date
        public void AliquotePerFasciaEArrotondamento(string cpa, int grado, string aliquote, double attesa)
        {
            var dati = new Dati();
            Dati.Esegui(dati.Azienda, "UPDATE TABHHAL SET " + aliquote);
            Dati.Esegui(dati.Azienda, "UPDATE artico SET ar_hhcpa = '" + cpa + "', ar_hhgradalc = " + grado + " WHERE ar_codart = 'VINO'");
            var ead = new cEad("PROVA", "B", 2024, "", 15, "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta };

            ead.PreparaInviaFile("", true);

            Assert.Equal((decimal)attesa, ead.ImportoCauzioneCalcolato);
        }
    }
}
