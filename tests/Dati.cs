/*
 * Sets up a fresh test fixture for each test. It creates a random temp folder holding two SQLite
 * files built from the same Schema.sql, then fills the company database with one company, one e-AD
 * document and its two lines. Pendenti adds the pending rows that the daily account picks up.
 * Inserisci turns an anonymous object into a parameterized INSERT, while Esegui and Leggi open a
 * short-lived Mono.Data.Sqlite connection for each call. Test parallelization is off for the
 * assembly, since each fixture sets process-wide state: the DataDirectory, the settings and, in
 * some tests, the working folder.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AcciseAuto.Tests
{
    /// <summary>
    /// A working folder with the two database files made from the shipped Schema.sql, a signing
    /// certificate, and one company (DITTA1) with one e-AD document: B/2024/""/15 of 2024-03-15,
    /// a still wine line (W300, 12%, 1000 bottles of 0.75 l) and a line with no excise article.
    /// </summary>
    public class Dati
    {
        public const string Ditta = "DITTA1";
        public static readonly DateTime DataDocumento = new DateTime(2024, 3, 15);
        /// <summary>
        /// Ends with "/", so file names are appended directly, as in Cartella + "RisultatoEAD.txt".
        /// </summary>
        public readonly string Cartella;
        public readonly string Azienda;
        public readonly string Arcproc;

        public Dati()
        {
            // A folder name with capitals: paths are case-sensitive here.
            Cartella = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Accise-" + Path.GetRandomFileName(), "Uscita")).FullName + "/";
            Azienda = Cartella + "AZIENDA.db";
            Arcproc = Cartella + "ARCPROC.db";
            // The same schema script is run on both files, so each database has every table.
            string schema = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
            Esegui(Azienda, schema);
            Esegui(Arcproc, schema);
            // Any connection string that uses the |DataDirectory| substitution then resolves into
            // this fixture's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", Cartella);
            // Under the test runner the settings come from the defaults, not from this assembly's config.
            Properties.Settings.Default["IndirizzoTelematicoProva"] = "https://localhost:8443/prova";
            // Both telematic addresses point to localhost port 8443.
            Properties.Settings.Default["IndirizzoTelematicoReale"] = "https://localhost:8443/reale";

            // One option row in ARCPROC with empty user, company and document-type keys: property
            // UMCartoneScatola set to CT.
            Inserisci(Arcproc, "REGPROP", new { rp_liv1 = "BS15TELE", rp_liv2 = "OPZIONI", rp_liv3 = "", rp_idut = "", rp_idaz = "", rp_idtdoc = "", rp_nomprop = "UMCartoneScatola", rp_valprop = "CT" });
            // The certificate is created fresh in the folder, and the destination folder is the
            // fixture folder itself, so sent and signed files land next to the databases.
            Inserisci(Azienda, "TABHHDIBE", new
            {
                codditt = Ditta, tb_coddibe = 1, tb_codfiscpariva = "01234567890", tb_codacc = "IT00ABC00001X", tb_speditoredenominazione = "Cantina Prova",
                tb_speditorelocalita = "Verona", tb_speditorecap = "37100", tb_speditorenumerocivico = "1", tb_speditoreindirizzo = "Via Roma",
                tb_speditorecontogaranzia = "G1", tb_tipologiagaranti = 1, tb_speditoretipologiagaranzia = "1", tb_luogospedlocalita = "Verona",
                tb_luogospedcap = "37100", tb_luogospednumerocivico = "1", tb_luogospedindirizzo = "Via Roma", tb_luogospedaccisa = "IT00ABC00001X",
                tb_luogospeddenominazione = "Cantina Prova", tb_progressivosede = "1", tb_codiceua = "AB12", tb_utentetelematico = "utente",
                tb_passwordkeystore = Certificato.Password, tb_passwordtelematico = "segreta", tb_tipoimballaggio = "BO",
                tb_filecertificato = Certificato.Crea(Cartella), tb_cartelladestinazione = Cartella, tb_ufficiodoganale = "IT012345", tb_sezionedoganale = "1",
            });
            Inserisci(Azienda, "tabstat", new { tb_codstat = "I", tb_desstat = "Italia", tb_siglacee = "IT" });
            // Rates are valid for all of 2024: still wine 20 and sparkling 30 per 1000 l, so the
            // wine line's 750 l give 750 × 20 / 1000 = 15.
            Inserisci(Azienda, "TABHHAL", new { codditt = Ditta, tb_codstat = "IT", tb_iniz = new DateTime(2024, 1, 1), tb_fine = new DateTime(2024, 12, 31), tb_alvs = 20m, tb_alvt = 30m });
            Inserisci(Azienda, "anagra", new { codditt = Ditta, an_conto = 1001, an_descr1 = "Cliente", an_codfis = "RSSMRA80A01F205X", an_stato = "I" });
            // The warehouse header and its TESTHHDAA row share the key B/2024/""/15.
            Inserisci(Azienda, "testmag", new { codditt = Ditta, tm_tipork = "B", tm_anno = 2024, tm_serie = "", tm_numdoc = 15, tm_conto = 1001, tm_datdoc = DataDocumento, tm_dtiniz = DataDocumento });
            Inserisci(Azienda, "TESTHHDAA", new
            {
                codditt = Ditta, tm_hhtipork = "B", tm_hhanno = 2024, tm_hhserie = "", tm_hhnumdoc = 15, tm_hhnumdaa = "DAA15", tm_hhdatdoc = DataDocumento,
                tm_hhdatacalce = DataDocumento, tm_hhtipodestinazione = 1, tm_hhtrasportounita = 1, tm_hhtrasportotarga = "AB123CD", tm_hhtrasportoinfo = "",
                tm_hhtrasportoinfolingua = "IT", tm_hhdestdenominazione = "Cliente", tm_hhdestindirizzo = "Via Po", tm_hhdestnumcivico = "2",
                tm_hhdestcap = "20100", tm_hhdestcitta = "Milano", tm_hhdeststato = "I", tm_hhaccisa = "IT00XYZ00002Y", tm_hhnumfat = "F15",
                tm_hhdatfat = DataDocumento, tm_hhtrasportopiva = "09876543210", tm_hhtrasportodenominazione = "Trasporti", tm_hhtrasportoindirizzo = "Via Po",
                tm_hhtrasportocap = "20100", tm_hhtrasportocitta = "Milano", tm_hhtrasportolingua = "IT",
            });
            // ar_conver 0.75 is the litres per bottle; TAPPI has a null CPA and grade 0, which
            // makes it the line with no excise article.
            Articolo("VINO", "W300", 12m, 0.75m);
            Articolo("TAPPI", null, 0m, 0m);
            // 1000 bottles of 0.75 l give the 750 l the deposit is computed on.
            Riga(1, "VINO", 1000m);
            Riga(2, "TAPPI", 5m);
        }

        /// <summary>A movement and a guarantee still pending (file name XXXX) for the daily account.</summary>
        public void Pendenti()
        {
            // mm_nomefile XXXX marks the movement as not yet sent; quantities and the excise
            // amount of 15 match the wine line.
            Inserisci(Azienda, "MOVHHDAA", new
            {
                codditt = Ditta, mm_hhtipork = "B", mm_hhanno = 2024, mm_hhserie = "", mm_hhnumdoc = 15, mm_hhnumdaa = " ", mm_riga = 1, mm_dataspedizione = DataDocumento,
                mm_progressivorecord = 7, mm_tiporecord = "C", mm_tiporichiesta = "I", mm_tiporegistro = " ", mm_codiceufficio = "IT012345", mm_numeroprotocollo = " ",
                mm_descr1 = "Cliente", mm_codfis = "RSSMRA80A01F205X", mm_accisaintestatario = "IT00XYZ00002Y", mm_siglacee = "IT", mm_note = "", mm_tipomovimentazione = "S",
                mm_causalemovimentazione = 16, mm_codart = "VINO", mm_quant = 1000m, mm_prodotto_cpa = "W300", mm_prodotto_nc = "22042138", mm_prodotto_taric = "", mm_prodotto_cadd = "",
                mm_qta_lt_idrati = 750m, mm_gradoalcolico = 12m, mm_tipostoccaggio = "N", mm_volumeconfezioni = 0.75m, mm_numeroconfezioni = 1000, mm_tipodocumento = "EAD",
                mm_numerodocumento = " ", mm_numerodas = " ", mm_posizionefiscale = "", mm_accisaerariale = 15m, mm_numprogressivodaa = 1, mm_numlocaledaa = "DAA15",
                mm_progressivodettaglidaa = 1, mm_dataemissione = DataDocumento, mm_nomefile = "XXXX",
            });
            // A guarantee of 15 committed and 985.5 available, also pending with file name XXXX.
            Inserisci(Azienda, "MOVHHACC", new { codditt = Ditta, ma_datagaranzia = DataDocumento, ma_tiporecord = "F", ma_tiporichiesta = "I", ma_tipogaranzia = "1", ma_cogarante = "G1", ma_impegnato = 15m, ma_disponibile = 985.5m, ma_note = "Garanzia", ma_nomefile = "XXXX" });
        }

        public void Articolo(string codice, string cpa, decimal grado, decimal litri)
        {
            // Every article is stored with unit BT, one item per secondary unit and the same
            // nomenclature code.
            Inserisci(Azienda, "artico", new { codditt = Ditta, ar_codart = codice, ar_descr = codice, ar_unmis = "BT", ar_conver = litri, ar_qtacon2 = 1m, ar_hhcpa = cpa, ar_hhgradalc = grado, ar_codnomc = "22042138" });
        }

        public void Riga(int riga, string articolo, decimal quantita)
        {
            Inserisci(Azienda, "movmag", new { codditt = Ditta, mm_tipork = "B", mm_anno = 2024, mm_serie = "", mm_numdoc = 15, mm_riga = riga, mm_codart = articolo, mm_unmis = "BT", mm_descr = articolo, mm_quant = quantita });
        }

        public static void Inserisci(string db, string tabella, object riga)
        {
            // Each property of the anonymous object supplies both a column name and a parameter
            // named after it.
            var colonne = riga.GetType().GetProperties();
            // The table and column names are concatenated into the text; only the values go in as
            // parameters.
            Esegui(db, "INSERT INTO " + tabella + " (" + string.Join(", ", colonne.Select(c => c.Name)) + ") VALUES ("
                + string.Join(", ", colonne.Select(c => "@" + c.Name)) + ")", colonne.Select(c => Tuple.Create(c.Name, c.GetValue(riga))).ToArray());
        }

        /// <summary>
        /// Opens and disposes its own connection for each call and runs the whole text as one
        /// non-query command, so a script or several statements can be passed at once.
        /// </summary>
        public static void Esegui(string db, string sql, params Tuple<string, object>[] valori)
        {
            using (DbConnection c = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                c.ConnectionString = "Data Source=" + db;
                c.Open();
                DbCommand k = c.CreateCommand();
                k.CommandText = sql;
                foreach (var v in valori)
                {
                    DbParameter p = k.CreateParameter();
                    p.ParameterName = v.Item1;
                    // A null property becomes DBNull.Value, so it is stored as NULL, as with
                    // TAPPI's CPA.
                    p.Value = v.Item2 ?? DBNull.Value;
                    k.Parameters.Add(p);
                }
                k.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row through ExecuteScalar, or null when the query
        /// gives no rows.
        /// </summary>
        public static object Leggi(string db, string sql)
        {
            using (DbConnection c = DbProviderFactories.GetFactory("Mono.Data.Sqlite").CreateConnection())
            {
                c.ConnectionString = "Data Source=" + db;
                c.Open();
                DbCommand k = c.CreateCommand();
                k.CommandText = sql;
                return k.ExecuteScalar();
            }
        }
    }
}
