using System.IO;
using Xunit;

namespace AcciseAuto.Tests
{
    public class EadTest
    {
        [Fact]
        public void IE815DaRigaDiComando()
        {
            var dati = new Dati();

            Programma.Avvia(dati, "PROVA|B|2024|_|15");

            string risultato = File.ReadAllText(dati.Cartella + "RisultatoEAD.txt");
            Assert.StartsWith("OK|ARC:", risultato);
            Assert.Contains("Cauzione calcolata: 15", risultato);
        }
    }
}
