using System;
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
            dati.Pendenti();
            // The same document's row of another company, already sent.
            Dati.Esegui(dati.Azienda, "CREATE TEMP TABLE altra AS SELECT * FROM MOVHHDAA; UPDATE altra SET codditt = 'ALTRA', mm_nomefile = 'ZX990101.C01';"
                + " INSERT INTO MOVHHDAA SELECT * FROM altra");
            // A recipient in Bulgaria.
            Dati.Esegui(dati.Azienda, "UPDATE tabstat SET tb_siglacee = 'BG'; UPDATE TABHHAL SET tb_codstat = 'BG'");
            string oggi = DateTime.Today.ToString("yyyyMMdd"), nome = "AB12" + oggi.Substring(4) + ".C01";

            Programma.Avvia(dati, "PROVA|B|2024|_|15");

            string risultato = File.ReadAllText(dati.Cartella + "RisultatoEAD.txt");
            Assert.StartsWith("OK|ARC:", risultato);
            Assert.Contains("Cauzione calcolata: 15", risultato);
            Assert.True(File.Exists(dati.Cartella + nome + ".p7m"));
            // The document's MOVHHDAA rows are written again: the earlier row is gone, the other company's stays.
            Assert.Equal("1|0", Dati.Leggi(dati.Azienda, "SELECT count(*) || '|' || max(mm_progressivorecord) FROM MOVHHDAA WHERE codditt = 'DITTA1'"));
            Assert.Equal("ZX990101.C01", Dati.Leggi(dati.Azienda, "SELECT mm_nomefile FROM MOVHHDAA WHERE codditt = 'ALTRA'"));
            // Header (fixed width) and the A record; the line without CPA is left out.
            string[] righe = File.ReadAllLines(dati.Cartella + nome);
            Assert.Equal(2, righe.Length);
            Assert.Equal("AB12" + new string(' ', 12) + nome + new string(' ', 12) + "1    01234567890     001 00002", righe[0]);
            Assert.StartsWith("IE815IT00ABC00001X     DAA15                 " + oggi + "A\t0001\t0001\t00\t000\t0\t1\t", righe[1]);
            Assert.Contains("\t0001\tG1               \t1\t15.00\t\t\t\t\t\t\t\t\t\t000\t000\t001\tI\t001\t01\tAB123CD", righe[1]);
            Assert.Contains("\t001\tW300\t22042138\t750.000\t", righe[1]);
            Assert.Contains("\tMilano\tbg\t", righe[1]);
        }
    }
}
