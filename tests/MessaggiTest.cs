/*
 * Exercises the IE810, IE813 and IE818 message jobs and the job that signs an existing file, each
 * built directly with the fixture's company code. Inviato then checks the result file's opening
 * and the signed file with today's name. Two theories run each send job through Avvia with one bad
 * setting: a three-character user code, or a destination folder that does not exist. They check
 * the message that lands in the result file.
 */
using System;
using System.IO;
using AcciseAuto.Classi;
using Xunit;

namespace AcciseAuto.Tests
{
    /// <summary>Jobs 4 to 7, started by a caller of the public classes with its data object.</summary>
    public class MessaggiTest
    {
        /// <summary>
        /// A 21-character reference used as the ARC in every message built here.
        /// </summary>
        const string Arc = "24ITABCDEFGHIJKLMNOP1";

        [Fact]
        public void AnnullamentoIE810()
        {
            var dati = new Dati();
            // These jobs are run with tb_tipologiagaranti set to NULL.
            NessunaTipologiaGaranti(dati);
            var ie810 = new cIE810("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta };
            // Cancellation of the reference ARC with reason 1 and a note in Italian.
            ie810.Annullamento = new cAnnullamento { ARCRiferimento = Arc, DataTrasmissione = Dati.DataDocumento, MotivoAnnullamento = "1", AnnullamentoInformazioni = "Errore", LinguaAnnullamentoInformazioni = "it" };

            ie810.PreparaInviaFile();

            // The expected opening is the message code, the excise code padded to 18 characters,
            // the ARC, then the transmission year and month.
            Inviato(dati, "IE810IT00ABC00001X     " + Arc + "202403", ".C01");
        }

        [Fact]
        public void CambioDestinazioneIE813()
        {
            var dati = new Dati();
            NessunaTipologiaGaranti(dati);
            var ie813 = new cIE813("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta };
            // Stringhe turns the unset string fields into empty strings before the job uses them.
            ie813.CambioDestinazione = Stringhe(new cCambioDestinazione
            {
                ARCRiferimento = Arc, DataTrasmissione = Dati.DataDocumento, DataArrivoProdotti = Dati.DataDocumento, NumeroProgressivoDAA = 1, UmDurataTrasporto = "1",
                DurataTrasporto = 2, TipoDestinazione = 1, DestinatarioCodiceIdentificativo = "IT00XYZ00002Y", DestinatarioDenominazione = "Cliente",
                GaranziaProprietarioTipologia = "1",
            });
            ie813.CambioDestinazione.DettagliTrasporto.Add(Stringhe(new cDettagliTrasporto { UnitaTrasporto = 1, IdentificativoUnitaTrasporto = "AB123CD" }));

            ie813.PreparaInviaFile();

            Inviato(dati, "IE813IT00ABC00001X     " + Arc + "202403", ".C01");
            // The owner's guarantee group: type, two empty fields, then the lot count.
            Assert.EndsWith("\t1\t\t\t000\t", File.ReadAllLines(dati.Cartella + "AB12" + DateTime.Today.ToString("MMdd") + ".C01")[1]);
        }

        [Fact]
        public void RicevimentoIE818()
        {
            var dati = new Dati();
            NessunaTipologiaGaranti(dati);
            var ie818 = new cIE818("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta };
            ie818.Ricevimento = Stringhe(new cRicevimento
            {
                ARCRiferimento = Arc, DataTrasmissione = Dati.DataDocumento, DataArrivoProdotti = Dati.DataDocumento, NumeroProgressivoDAA = 1, EsitoGlobaleRicezione = 1,
                TipoDestinazione = 1, DestinatarioCodiceIdentificativo = "IT00ABC00001X", DestinatarioDenominazione = "Cantina Prova",
            });

            ie818.PreparaInviaFile();

            Inviato(dati, "IE818IT00ABC00001X     " + Arc + "202403", ".C01");
        }

        [Fact]
        public void FirmaEInvioDiUnFileEsistente()
        {
            var dati = new Dati();
            NessunaTipologiaGaranti(dati);
            // A file under today's name with the .C05 extension, written by the test and then
            // signed and sent as it is.
            string nome = "AB12" + DateTime.Today.ToString("MMdd") + ".C05";
            File.WriteAllText(dati.Cartella + nome, "IE818IT00ABC00001X     " + Arc + "20240315E\t0002\r\n");
            var firma = new cFirmaFile("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta, NomeFile = dati.Cartella + nome };

            firma.PreparaInviaFile();

            Inviato(dati, "IE818IT00ABC00001X     " + Arc + "202403", ".C05");
        }

        /// <summary>A harmless mistake in the settings stops each send job before the file and is reported.</summary>
        [Theory]
        [InlineData("IE815")]
        [InlineData("ALCOAV")]
        [InlineData("IE810")]
        [InlineData("IE813")]
        [InlineData("IE818")]
        [InlineData("firma")]
        public void CodiceUADiTreCaratteri(string lavoro)
        {
            var dati = new Dati();
            dati.Pendenti();
            Dati.Esegui(dati.Azienda, "UPDATE TABHHDIBE SET tb_codiceua = 'AB1'");
            // The working folder becomes the fixture folder, so a result written relative to it
            // can be read from Cartella.
            Environment.CurrentDirectory = dati.Cartella;

            string risultato = Avvia(lavoro, dati);

            // Avvia returns which result file the job writes, RisultatoAccise.txt for ALCOAV and
            // RisultatoEAD.txt otherwise.
            Assert.Contains("Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri.", File.ReadAllText(dati.Cartella + risultato));
            // The pattern AB1* also matches AB12 names, so no output file may exist under either
            // code.
            Assert.Empty(Directory.GetFiles(dati.Cartella, "AB1*"));
        }

        /// <summary>With the destination folder missing, the result is written in the working folder.</summary>
        [Theory]
        [InlineData("IE815")]
        [InlineData("IE810")]
        [InlineData("IE813")]
        [InlineData("IE818")]
        [InlineData("firma")]
        public void CartellaDiDestinazioneMancante(string lavoro)
        {
            var dati = new Dati();
            // Points the destination at a Manca/ subfolder that is never created.
            Dati.Esegui(dati.Azienda, "UPDATE TABHHDIBE SET tb_cartelladestinazione = '" + dati.Cartella + "Manca/'");
            Environment.CurrentDirectory = dati.Cartella;

            Avvia(lavoro, dati);

            Assert.Contains("Manca la cartella di destinazione", File.ReadAllText(dati.Cartella + "RisultatoEAD.txt"));
        }

        /// <summary>Starts one send job as its caller does; returns the name of its result file.</summary>
        static string Avvia(string lavoro, Dati dati)
        {
            // A job name not listed here starts nothing and still returns RisultatoEAD.txt.
            switch (lavoro)
            {
                case "IE815": new cEad("PROVA", "B", 2024, "", 15, "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile("", false); break;
                // ALCOAV is the only job here with a result file of its own.
                case "ALCOAV": new CAccise("PROVA", "ALCOAV", Dati.DataDocumento, "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile(); return "RisultatoAccise.txt";
                case "IE810": new cIE810("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile(); break;
                case "IE813": new cIE813("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile(); break;
                case "IE818": new cIE818("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta }.PreparaInviaFile(); break;
                // Names a file AB121213.C01 that the test never creates.
                case "firma": new cFirmaFile("PROVA", "name=ARCPROCDB", "name=AZIENDADB") { CodiceDitta = Dati.Ditta, NomeFile = dati.Cartella + "AB121213.C01" }.PreparaInviaFile(); break;
            }
            return "RisultatoEAD.txt";
        }

        /// <summary>A company row with no guarantee type, which these jobs don't use.</summary>
        static void NessunaTipologiaGaranti(Dati dati)
        {
            Dati.Esegui(dati.Azienda, "UPDATE TABHHDIBE SET tb_tipologiagaranti = NULL");
        }

        /// <summary>The outcome read back: the sent record with "P" at offset 50, no "OK|" (only IE815 lines give an ARC).</summary>
        static void Inviato(Dati dati, string inizio, string estensione)
        {
            string risultato = File.ReadAllText(dati.Cartella + "RisultatoEAD.txt");
            Assert.StartsWith(inizio, risultato);
            // Index 50 is the first character after the prefix checked above, 5 + 18 + 21 + 6 = 50
            // characters long.
            Assert.Equal('P', risultato[50]);
            // The signed file carries today's date in its name, not the document date.
            Assert.True(File.Exists(dati.Cartella + "AB12" + DateTime.Today.ToString("MMdd") + estensione + ".p7m"));
        }

        static T Stringhe<T>(T oggetto)
        {
            // Only public fields are touched; string properties and non-string fields keep their
            // values.
            foreach (var campo in typeof(T).GetFields())
                if (campo.FieldType == typeof(string) && campo.GetValue(oggetto) == null)
                    campo.SetValue(oggetto, "");
            return oggetto;
        }
    }
}
