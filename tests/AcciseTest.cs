/*
 * Runs the daily excise account ALCOAV twice through Programma.Avvia, first in test mode and then
 * in live mode. It checks the result file, the written .C01 file, and which movement and guarantee
 * rows get their file name stamped. During the live run, a second thread waits for the signed
 * .C02.p7m and only then adds a new pending guarantee, so the test can show that rows arriving
 * after signing stay pending.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

namespace AcciseAuto.Tests
{
    public class AcciseTest
    {
        [Fact]
        public void ContoGiornalieroDaRigaDiComandoProvaPoiReale()
        {
            var dati = new Dati();
            dati.Pendenti();
            // AB12 is the tb_codiceua from Dati, followed by the document date as MMdd, giving
            // AB120315.
            string nome = "AB12" + Dati.DataDocumento.ToString("MMdd");

            // The test run writes the file but leaves both rows at XXXX, as the next two asserts
            // check.
            Programma.Avvia(dati, "PROVA|ALCOAV|20240315");

            Assert.Contains("ALCOAVIT00ABC00001X20240315CI", File.ReadAllText(dati.Cartella + "RisultatoAccise.txt"));
            Assert.Equal("XXXX", Dati.Leggi(dati.Azienda, "SELECT mm_nomefile FROM MOVHHDAA"));
            Assert.Equal("XXXX", Dati.Leggi(dati.Azienda, "SELECT ma_nomefile FROM MOVHHACC"));
            // Header (fixed width), control record and one record per movement and guarantee.
            string[] righe = File.ReadAllLines(dati.Cartella + nome + ".C01");
            Assert.Equal("AB12" + new string(' ', 12) + nome + ".C01" + new string(' ', 12) + "1    01234567890     001 00004", righe[0]);
            Assert.Equal("ALCOAVIT00ABC00001X00000000A01234567890     \t1\t0\t0\t1\t0\t0\t3\t", righe[1]);
            Assert.StartsWith("ALCOAVIT00ABC00001X20240315CI\t \tIT012345\t0\t \t7\tW30022042138\t0.00000\t\t750.00000\t", righe[2]);
            Assert.Equal("ALCOAVIT00ABC00001X20240315FI\tC\t15.00\t0.00\t0.00\t0.00\t985.50\t\tGaranzia\t", righe[3]);

            // A guarantee that turns pending once the file is signed is not in it.
            var nuova = new Thread(() =>
            {
                // Polls up to 6000 times at 10 ms each, about 60 seconds, before inserting anyway.
                for (int i = 0; i < 6000 && !File.Exists(dati.Cartella + nome + ".C02.p7m"); i++)
                    Thread.Sleep(10);
                // The new guarantee is dated one day after the document and is still marked XXXX.
                Dati.Inserisci(dati.Azienda, "MOVHHACC", new { codditt = Dati.Ditta, ma_datagaranzia = Dati.DataDocumento.AddDays(1), ma_tiporecord = "F", ma_tiporichiesta = "I", ma_tipogaranzia = "1", ma_cogarante = "G1", ma_impegnato = 5m, ma_disponibile = 980.5m, ma_note = "Nuova", ma_nomefile = "XXXX" });
            });
            nuova.Start();

            // The earlier run already used .C01, so this run must take .C02 for the same day.
            Programma.Avvia(dati, "REALE|ALCOAV|20240315");
            // Join makes sure the insert has finished before the asserts read the table.
            nuova.Join();

            // The next free name of the day, and in live mode the rows sent carry it; the new one stays pending.
            Assert.True(File.Exists(dati.Cartella + nome + ".C02.p7m"));
            Assert.Equal(nome + ".C02", Dati.Leggi(dati.Azienda, "SELECT mm_nomefile FROM MOVHHDAA"));
            Assert.Equal(nome + ".C02", Dati.Leggi(dati.Azienda, "SELECT ma_nomefile FROM MOVHHACC WHERE ma_note = 'Garanzia'"));
            Assert.Equal("XXXX", Dati.Leggi(dati.Azienda, "SELECT ma_nomefile FROM MOVHHACC WHERE ma_note = 'Nuova'"));
        }
    }
}
