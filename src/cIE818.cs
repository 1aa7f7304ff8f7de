/*
 * Builds, signs and uploads one IE818 receipt text file for a single cRicevimento, then records
 * the outcome in a result file. PreparaInviaFile drives a fixed chain of steps. LeggiImpostazioni
 * loads raw values from the ARCPROCDB and AZIENDADB databases, or from application settings, into
 * the upper-case fields. ControllaParametri validates them and copies them into the working
 * fields, and PreparaNomeFlusso picks a free file name for the day and derives the signed,
 * response and outcome names from it. ScriviFlusso writes a header, one J record and optional K
 * records, FirmaFlusso signs the file, and InviaFlusso uploads it and polls for the outcome. The
 * steps share state only through instance fields, so they must run in this order, and CodiceDitta
 * and Ricevimento must be filled before the chain starts.
 */
using System;
using System.Linq;
using AcciseAuto.ModelDB;

namespace AcciseAuto {
    public class cIE818 {

        /// <summary>
        /// Collects error text across the steps; most steps append to it, but FirmaFlusso and parts
        /// of InviaFlusso replace it outright, so text written before signing can be lost.
        /// </summary>
        public string MessaggioRitorno { get; set; }
        /// <summary>
        /// Company code that LeggiImpostazioni filters on when it selects the customs settings row;
        /// set it before calling PreparaInviaFile.
        /// </summary>
        public string CodiceDitta { get; set; }
        /// <summary>
        /// Receipt data written into the file; the constructor supplies an empty instance for the
        /// caller to fill, and its DettagliRicevimento list sets how many records are written.
        /// </summary>
        public AcciseAuto.Classi.cRicevimento Ricevimento { get; set; }

        /// <summary>
        /// Fixed at "IE818", so the IE818 branches in ScriviFlusso and RecordTesta run; the same
        /// text also opens every data record.
        /// </summary>
        private readonly string TIPOFILE = "IE818";
        /// <summary>
        /// Suffixes used by PreparaNomeFlusso: ".C" plus a two-digit counter for the sent file,
        /// ".D" and ".J" plus the same counter for the response and outcome files, and ".p7m"
        /// appended for signed copies.
        /// </summary>
        private readonly string ESTENSIONE_FIRMA = ".p7m";
        private readonly string ESTENSIONE_INVIO = ".C";
        private readonly string ESTENSIONE_RISPOSTA = ".D";
        private readonly string ESTENSIONE_ESITO = ".J";

        /// <summary>
        /// Working values: ControllaParametri fills them from the upper-case raw fields, each one
        /// only after it passes its check, and PreparaNomeFlusso fills the name fields; the record
        /// builders and the upload read these.
        /// </summary>
        private string CodiceUA;
        private string NomeFlusso;
        private string NomeCompletoFlusso;
        private string NomeFlussoP7M;
        private string NomeCompletoFlussoP7M;
        private string NomeFlussoSenzaEstensione;
        private string NomeFlussoP7M_RISPOSTA;
        private string NomeCompletoFlussoP7M_RISPOSTA;
        private string NomeFlussoP7M_ESITO;
        private string NomeCompletoFlussoP7M_ESITO;
        private string NomeCompletoFlusso_ESITO;
        private string SezioneDoganale;
        private string CodiceUfficioDoganale;
        private string CodiceFiscalePartitaIva;
        /// <summary>
        /// Printed as three digits in the header; LeggiImpostazioni sets it directly, falling back
        /// to 1 when the database text does not parse as a short.
        /// </summary>
        private short ProgressivoSede;
        private string CartellaDestinazione;
        private string CodiceAccisa;
        /// <summary>
        /// Set once in the constructor to the day the object is built; its month and day go into
        /// the file name, so a run after midnight still uses the earlier date.
        /// </summary>
        private DateTime DataElaborazione;
        /// <summary>
        /// Record count for the header, computed by RecordTesta; the parameter with the same name
        /// in the record builders is a separate value.
        /// </summary>
        private int NumeroRecord;
        private string ContoGaranziaSpeditore;
        private string TipologiaGaranziaSpeditore;
        private string TipoImballaggio;
        private string UtenteTelematico;
        private string PasswordTelematico;
        private string FileCertificato;
        private string PasswordKeystore;

        private string SpeditoreCodiceIdentificativo;
        private string SpeditoreDenominazione;
        private string SpeditoreIndirizzo;
        private string SpeditoreNumeroCivico;
        private string SpeditoreCAP;
        private string SpeditoreCitta;

        private string LuogoSpedizioneCodiceIdentificativo;
        private string LuogoSpedizioneDenominazione;
        private string LuogoSpedizioneIndirizzo;
        private string LuogoSpedizioneNumeroCivico;
        private string LuogoSpedizioneCAP;
        private string LuogoSpedizioneCitta;

        /// <summary>
        /// Connection strings received by the constructor, used to open the ARCPROCDB and AZIENDADB
        /// contexts in LeggiImpostazioni.
        /// </summary>
        private string ConnessioneArcproc = "";
        private string ConnessioneAzienda = "";

        private bool AmbienteReale = false;
        public cIE818(
                string pAmbienteReale,
                string pConnessioneArcproc,
                string pConnessioneAzienda
            ) {
            // Exact, case-sensitive match: any other value, including null or "reale", leaves the
            // flag false before it reaches cServiziDogane.
            AmbienteReale = (pAmbienteReale == "REALE");
            DataElaborazione = DateTime.Today;

            MessaggioRitorno = "";
            NumeroRecord = 0;
            Ricevimento = new Classi.cRicevimento();

            ConnessioneArcproc = pConnessioneArcproc;
            ConnessioneAzienda = pConnessioneAzienda;
        }

        /// <summary>
        /// Raw values as LeggiImpostazioni reads them, before validation and trimming;
        /// UFFICIODOGANALE is also read directly by RecordRicevimento, not through a working field.
        /// </summary>
        private string SPEDITORECFPIVA;
        private string SPEDITOREACCISA;
        private string SPEDITOREDENOMINAZIONE;
        private string SPEDITORELOCALITA;
        private string SPEDITORECAP;
        private string SPEDITORENUMEROCIVICO;
        private string SPEDITOREINDIRIZZO;
        private string SPEDITORECONTOGARANZIA;
        private int TIPOLOGIAGARANTI;
        private string SPEDITORETIPOLOGIAGARANZIA;
        private string LUOGOSPEDLOCALITA;
        private string LUOGOSPEDCAP;
        private string LUOGOSPEDNUMEROCIVICO;
        private string LUOGOSPEDINDIRIZZO;
        private string LUOGOSPEDACCISA;
        private string LUOGOSPEDDENOMINAZIONE;
        private string PROGRESSIVOSEDE;
        private string CODICEUA;
        private string UTENTETELEMATICO;
        private string PASSWORDKEYSTORE;
        private string PASSWORDTELEMATICO;
        private string TIPOIMBALLAGGIO;
        private string FILECERTIFICATO;
        private string CARTELLADESTINAZIONE;
        private string UFFICIODOGANALE;
        private string SEZIONEDOGANALE;
        /// <summary>
        /// Value of the UMCartoneScatola property, or an empty string when that property row is
        /// missing.
        /// </summary>
        private string ELENCO_UM_SCATOLE;

        /// <summary>
        /// Loads raw settings into the upper-case fields from two databases and returns false only
        /// if a query throws; a missing row is not treated as an error.
        /// </summary>
        private bool LeggiImpostazioni() {
            bool esito = true;

            try {
                using (ARCPROCDB dbArcproc = new ARCPROCDB(ConnessioneArcproc)) {
                    // First property row matching all three keys; if several rows match, the first
                    // one returned is used.
                    var Proprieta = dbArcproc.dsREGPROP.FirstOrDefault(f => f.rp_liv1 == "BS15TELE" && f.rp_liv2 == "OPZIONI" && f.rp_nomprop == "UMCartoneScatola");
                    if (Proprieta != null) {
                        ELENCO_UM_SCATOLE = Proprieta.rp_valprop;
                    } else {
                        ELENCO_UM_SCATOLE = "";
                    }
                }

                using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda)) {
                    // Only the row with tb_coddibe 1 for the current company is used; when there
                    // is none, every raw value comes from application settings instead.
                    var DatiDogana = dbAzienda.dsTABHHDIBE.FirstOrDefault(f => f.tb_coddibe == 1 && f.codditt == CodiceDitta);


                    if (DatiDogana != null) {
                        SPEDITORECFPIVA = DatiDogana.tb_codfiscpariva;
                        SPEDITOREACCISA = DatiDogana.tb_codacc;
                        SPEDITOREDENOMINAZIONE = DatiDogana.tb_speditoredenominazione;
                        SPEDITORELOCALITA = DatiDogana.tb_speditorelocalita;
                        SPEDITORECAP = DatiDogana.tb_speditorecap;
                        SPEDITORENUMEROCIVICO = DatiDogana.tb_speditorenumerocivico;
                        SPEDITOREINDIRIZZO = DatiDogana.tb_speditoreindirizzo;
                        SPEDITORECONTOGARANZIA = DatiDogana.tb_speditorecontogaranzia;
                        // A null database value becomes 0.
                        TIPOLOGIAGARANTI = DatiDogana.tb_tipologiagaranti.GetValueOrDefault();
						SPEDITORETIPOLOGIAGARANZIA = DatiDogana.tb_speditoretipologiagaranzia;
                        LUOGOSPEDLOCALITA = DatiDogana.tb_luogospedlocalita;
                        LUOGOSPEDCAP = DatiDogana.tb_luogospedcap;
                        LUOGOSPEDNUMEROCIVICO = DatiDogana.tb_luogospednumerocivico;
                        LUOGOSPEDINDIRIZZO = DatiDogana.tb_luogospedindirizzo;
                        LUOGOSPEDACCISA = DatiDogana.tb_luogospedaccisa;
                        LUOGOSPEDDENOMINAZIONE = DatiDogana.tb_luogospeddenominazione;
                        PROGRESSIVOSEDE = DatiDogana.tb_progressivosede;
                        // For example "2" gives 2, while "", null or "A1" give 1.
                        if (!Int16.TryParse(PROGRESSIVOSEDE, out ProgressivoSede)) {
                            ProgressivoSede = 1;
                        }
                        CODICEUA = DatiDogana.tb_codiceua;
                        UTENTETELEMATICO = DatiDogana.tb_utentetelematico;
                        PASSWORDKEYSTORE = DatiDogana.tb_passwordkeystore;
                        PASSWORDTELEMATICO = DatiDogana.tb_passwordtelematico;
                        TIPOIMBALLAGGIO = DatiDogana.tb_tipoimballaggio;
                        FILECERTIFICATO = DatiDogana.tb_filecertificato;
                        CARTELLADESTINAZIONE = DatiDogana.tb_cartelladestinazione;
                        UFFICIODOGANALE = DatiDogana.tb_ufficiodoganale;
                        SEZIONEDOGANALE = DatiDogana.tb_sezionedoganale;

                    } else {

                        // Fallback branch: ProgressivoSede is taken as a number straight from
                        // settings, not parsed, and ELENCO_UM_SCATOLE keeps the value read above.
                        CARTELLADESTINAZIONE = Properties.Settings.Default.CartellaDestinazione;
                        ProgressivoSede = Properties.Settings.Default.ProgressivoSede;
						TIPOLOGIAGARANTI = Properties.Settings.Default.TipologiaGaranti;
						TIPOIMBALLAGGIO = Properties.Settings.Default.TipoImballaggio;
						SPEDITORETIPOLOGIAGARANZIA = Properties.Settings.Default.TipologiaGaranziaSpeditore;
						SPEDITORECFPIVA = Properties.Settings.Default.CodiceFiscalePartitaIva;
                        CODICEUA = Properties.Settings.Default.CodiceUA;
                        SEZIONEDOGANALE = Properties.Settings.Default.SezioneDoganale;
                        SPEDITOREACCISA = Properties.Settings.Default.CodiceAccisa;
                        SPEDITOREDENOMINAZIONE = Properties.Settings.Default.SpeditoreDenominazione;
                        SPEDITOREINDIRIZZO = Properties.Settings.Default.SpeditoreIndirizzo;
                        SPEDITORENUMEROCIVICO = Properties.Settings.Default.SpeditoreNumeroCivico;
                        SPEDITORECAP = Properties.Settings.Default.SpeditoreCAP;
                        SPEDITORELOCALITA = Properties.Settings.Default.SpeditoreCitta;
                        LUOGOSPEDACCISA = Properties.Settings.Default.LuogoSpedizioneCodiceIdentificativo;
                        LUOGOSPEDDENOMINAZIONE = Properties.Settings.Default.LuogoSpedizioneDenominazione;
                        LUOGOSPEDINDIRIZZO = Properties.Settings.Default.LuogoSpedizioneIndirizzo;
                        LUOGOSPEDNUMEROCIVICO = Properties.Settings.Default.LuogoSpedizioneNumeroCivico;
                        LUOGOSPEDCAP = Properties.Settings.Default.LuogoSpedizioneCAP;
                        LUOGOSPEDLOCALITA = Properties.Settings.Default.LuogoSpedizioneCitta;
                        UFFICIODOGANALE = Properties.Settings.Default.CodiceUfficioDoganale;
                        UTENTETELEMATICO = Properties.Settings.Default.UtenteTelematico;
                        PASSWORDTELEMATICO = Properties.Settings.Default.PasswordTelematico;
                        FILECERTIFICATO = Properties.Settings.Default.FileCertificato;
                        PASSWORDKEYSTORE = Properties.Settings.Default.PasswordKeystore;
                        SPEDITORECONTOGARANZIA = Properties.Settings.Default.ContoGaranziaSpeditore;
                    }
                }
            } catch (Exception ex) {
                // The error and its stack trace are appended to the message, and PreparaInviaFile
                // stops the chain.
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore LeggiImpostazioni: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }

            return esito;
        }

        /// <summary>
        /// Validates each required raw value and copies it, usually trimmed, into its working field
        /// only when present; it keeps checking after a failure, so one call reports every missing
        /// item, and returns false if any check failed.
        /// </summary>
        private bool ControllaParametri() {
            bool esito = true;
            try {
                if (String.IsNullOrEmpty(CARTELLADESTINAZIONE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    esito = false;
                }
                // Directory.Exists is false for a null or empty path, so an empty folder setting
                // fails both this check and the previous one.
                if (System.IO.Directory.Exists(CARTELLADESTINAZIONE) == false) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    esito = false;
                } else CartellaDestinazione = CARTELLADESTINAZIONE;
                
                if (String.IsNullOrEmpty(SPEDITORECFPIVA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine;
                    esito = false;
                } else CodiceFiscalePartitaIva = SPEDITORECFPIVA;

                if (String.IsNullOrEmpty(SPEDITOREACCISA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine;
                    esito = false;
                } else {
                    CodiceAccisa = SPEDITOREACCISA;
					// The same accisa code fills both CodiceAccisa, which the records use, and the
					// sender identifier.
					SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
				}
                if (String.IsNullOrEmpty(CODICEUA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice dell'utente abilitato. " + Environment.NewLine;
                    esito = false;
                }
                // Must be exactly four characters, since it starts both the file name and the
                // header; null counts as length 0, so an empty code produces both messages.
                if ((CODICEUA ?? "").Length != 4) {
                    MessaggioRitorno = MessaggioRitorno + "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine;
                    esito = false;
                } else CodiceUA = CODICEUA;

                if (String.IsNullOrEmpty(SEZIONEDOGANALE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice sezione doganale. " + Environment.NewLine;
                    esito = false;
                } else SezioneDoganale = SEZIONEDOGANALE;
                if (String.IsNullOrEmpty(UFFICIODOGANALE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice ufficio doganale. " + Environment.NewLine;
                    esito = false;
                } else CodiceUfficioDoganale = UFFICIODOGANALE;

                if (String.IsNullOrEmpty(SPEDITOREDENOMINAZIONE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione dello speditore. " + Environment.NewLine;
                    esito = false;
                } else SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();

                if (String.IsNullOrEmpty(SPEDITOREINDIRIZZO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo dello speditore. " + Environment.NewLine;
                    esito = false;
                } else SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();

                if (String.IsNullOrEmpty(SPEDITORENUMEROCIVICO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico dello speditore. " + Environment.NewLine;
                    esito = false;
                } else SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();

                if (String.IsNullOrEmpty(SPEDITORECAP)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP dello speditore. " + Environment.NewLine;
                    esito = false;
                } else SpeditoreCAP = SPEDITORECAP.Trim();

                if (String.IsNullOrEmpty(SPEDITORELOCALITA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città dello speditore. " + Environment.NewLine;
                    esito = false;
                } else SpeditoreCitta = SPEDITORELOCALITA.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDACCISA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDINDIRIZZO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDCAP)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDLOCALITA)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città del luogo spedizione. " + Environment.NewLine;
                    esito = false;
                } else LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();

                // Guarantee account and type are optional: they are copied as they are, untrimmed,
                // and may be null.
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;
                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;

                if (String.IsNullOrEmpty(TIPOIMBALLAGGIO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine;
                    esito = false;
                } else TipoImballaggio = TIPOIMBALLAGGIO.Trim();

                if (String.IsNullOrEmpty(UTENTETELEMATICO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    esito = false;
                } else UtenteTelematico = UTENTETELEMATICO.Trim();

                if (String.IsNullOrEmpty(PASSWORDTELEMATICO)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    esito = false;
                } else PasswordTelematico = PASSWORDTELEMATICO.Trim();

                // The certificate must exist on disk; the existence check uses the untrimmed path,
                // while the stored path is trimmed.
                if (String.IsNullOrEmpty(FILECERTIFICATO) || (System.IO.File.Exists(FILECERTIFICATO)==false)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine;
                    esito = false;
                } else FileCertificato = FILECERTIFICATO.Trim();

                if (String.IsNullOrEmpty(PASSWORDKEYSTORE)) {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per la firma dei file. " + Environment.NewLine;
                    esito = false;
                } else PasswordKeystore = PASSWORDKEYSTORE.Trim();

            } catch (Exception ex) {
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore ControllaParametri: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return esito;
        }

        /// <summary>
        /// Finds the first unused counter from 01 to 98 for today's sent file in the destination
        /// folder and derives the signed, response and outcome names from it; returns false when
        /// all 98 are taken.
        /// </summary>
        private bool PreparaNomeFlusso() {
            bool esito = false;
            int NumeroProgressivoFile = 0;
            NomeCompletoFlusso = "";
            try {
                // Only the unsigned ".Cnn" name is tested. For CodiceUA "ABCD" on 5 March with an
                // empty folder the name is "ABCD0305.C01"; if that file exists, "ABCD0305.C02" is
                // tried next.
                for (int i = 1; i < 99; i++) {
                    string NomeFile = CodiceUA + DataElaborazione.ToString("MMdd") + ESTENSIONE_INVIO + i.ToString("00");
                    if (System.IO.File.Exists(System.IO.Path.Combine(CartellaDestinazione, NomeFile)) == false) {
                        NomeCompletoFlusso = System.IO.Path.Combine(CartellaDestinazione, NomeFile);
                        NumeroProgressivoFile = i;
                        break;
                    }
                }
                // An empty path here means every counter from 01 to 98 was already in use.
                if (NomeCompletoFlusso != "") {
                    NomeFlusso = System.IO.Path.GetFileName(NomeCompletoFlusso);
                    NomeFlussoP7M = NomeFlusso + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M = NomeCompletoFlusso + ESTENSIONE_FIRMA;
                    // For "ABCD0305.C01" this is "ABCD0305", so the response name becomes
                    // "ABCD0305.D01.p7m" and the outcome name "ABCD0305.J01.p7m", both sharing the
                    // counter of the sent file.
                    NomeFlussoSenzaEstensione = System.IO.Path.GetFileNameWithoutExtension(NomeFlusso);
                    NomeFlussoP7M_RISPOSTA = NomeFlussoSenzaEstensione + ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_RISPOSTA = System.IO.Path.Combine(CartellaDestinazione, NomeFlussoP7M_RISPOSTA);
                    NomeFlussoP7M_ESITO = NomeFlussoSenzaEstensione + ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_ESITO = System.IO.Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO);
                    // The local outcome path is the outcome file name in lower case with ".p7m"
                    // removed, for example "...\abcd0305.j01", in the same folder.
                    NomeCompletoFlusso_ESITO = System.IO.Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO.ToLower().Replace(ESTENSIONE_FIRMA, ""));
                    esito = true;
                } else {
                    esito = false;
                    MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }
            } catch (Exception ex) {
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return esito;
        }

        /// <summary>
        /// Writes the unsigned text file with FileMode.Create, which replaces any file at that
        /// path: one header line, one J record and, when allowed, one K record per extra detail.
        /// </summary>
        private bool ScriviFlusso() {
            bool esito = false;
            try {
                System.IO.TextWriter tw;
                System.IO.FileStream fs;
                fs = new System.IO.FileStream(NomeCompletoFlusso, System.IO.FileMode.Create);
                
                // ASCII encoding turns every non-ASCII character, such as an accented letter in a
                // name or address, into a question mark.
                using (tw = new System.IO.StreamWriter(fs, System.Text.Encoding.ASCII)) {
                    string str = RecordTesta(Ricevimento);
                    tw.WriteLine(str);

                    if (TIPOFILE == "IE818") {
                        str = RecordRicevimento(Ricevimento, 1);
                        tw.WriteLine(str);

                        // This condition must match the ones in RecordTesta and RecordRicevimento.
                        // The first detail is folded into the J record, so K records start at
                        // index 1, and none are written when EsitoGlobaleRicezione is 1 or 21.
                        // With 4 details and any other outcome, j runs from 1 to 3 and gives three
                        // K records.
                        if (Ricevimento.DettagliRicevimento.Count > 1 && Ricevimento.EsitoGlobaleRicezione != 1 && Ricevimento.EsitoGlobaleRicezione != 21) {
                            for (int j = 1; j <= Ricevimento.DettagliRicevimento.Count - 1; j++) {
                                var Dettaglio = Ricevimento.DettagliRicevimento[j];
                                str = RecordDettaglioRicevimento(Dettaglio, j, Ricevimento.ARCRiferimento, Ricevimento.DataTrasmissione, Ricevimento.EsitoGlobaleRicezione);
                                tw.WriteLine(str);
                            }
                        }


                    }
                    tw.Flush();
                    tw.Close();
                    esito = true;
                }
            } catch (Exception ex) {
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore PreparaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return esito;
        }

        /// <summary>
        /// Builds the J record: a fixed-width key made of type, accisa code, ARC and date, then
        /// tab-separated fields tagged by the letter comments, with the first detail's values and
        /// its dissatisfaction reasons appended at the end.
        /// </summary>
        private string RecordRicevimento(Classi.cRicevimento ele, int NumeroRecord) {
            System.Text.StringBuilder str = new System.Text.StringBuilder(1500);
            str.Append(TIPOFILE); //A-
            // PadRight only pads and never truncates, so a value longer than 18 or 21 characters
            // shifts every later position; with normal lengths the key is 5 + 18 + 21 + 8 + 1 = 53
            // characters before the first tab.
            str.Append(CodiceAccisa.PadRight(18, ' ')); //B-
            str.Append(ele.ARCRiferimento.PadRight(21, ' ')); //C-
            str.Append(ele.DataTrasmissione.ToString("yyyyMMdd")); //D-
            str.Append("J"); //E-
            // Empty fields still get their tab, so each later field keeps its position.
            str.Append("\t");
            // Called with 1, so F is "0002", the line after the header, and G is "0001".
            str.Append((NumeroRecord + 1).ToString().PadLeft(4, '0')); //F-
            str.Append("\t");
            str.Append((NumeroRecord).ToString().PadLeft(4, '0')); //G-
            str.Append("\t");
            // H counts the K records that follow: 0 for outcomes 1 and 21, otherwise details minus
            // one, so 4 details give "003".
            if (ele.EsitoGlobaleRicezione == 1 || ele.EsitoGlobaleRicezione == 21) {
                str.Append((0).ToString().PadLeft(3, '0')); //H
            } else {
                str.Append((ele.DettagliRicevimento.Count - 1).ToString().PadLeft(3, '0')); //H
            }
            str.Append("\t");
            str.Append((ele.NumeroProgressivoDAA)); //I
            str.Append("\t");
            str.Append(ele.DestinatarioCodiceIdentificativo.PadRight(18, ' ')); //J-
            str.Append("\t");
            str.Append(ele.DestinatarioDenominazione); //K - 
            str.Append("\t");
            str.Append(ele.DestinatarioIndirizzo); //L - 
            str.Append("\t");
            str.Append(ele.DestinatarioNumeroCivico); //M - 
            str.Append("\t");
            str.Append(ele.DestinatarioCAP); //N - 
            str.Append("\t");
            str.Append(ele.DestinatarioCitta); //O - 
            str.Append("\t");
            // A language code is written only when the matching text is present; the same rule
            // applies to X, AC and each reason.
            if (!string.IsNullOrWhiteSpace(ele.DestinatarioDenominazione)) str.Append(ele.DestinatarioLinguaDescrizioni); //P
            str.Append("\t");
            // Q is always empty, which shows up as two tabs in a row.
            str.Append("\t"); //Q
            if (string.IsNullOrWhiteSpace(ele.LuogoDestinazioneCodiceIdentificativo) == false) str.Append(ele.LuogoDestinazioneCodiceIdentificativo.PadRight(18, ' ')); //R
            str.Append("\t");
            str.Append(ele.LuogoDestinazioneDenominazione); //S
            str.Append("\t");
            str.Append(ele.LuogoDestinazioneIndirizzo); //T
            str.Append("\t");
            str.Append(ele.LuogoDestinazioneNumeroCivico); //U
            str.Append("\t");
            str.Append(ele.LuogoDestinazioneCAP); //V
            str.Append("\t");
            str.Append(ele.LuogoDestinazioneCitta); //W
            str.Append("\t");
            if (string.IsNullOrWhiteSpace(ele.LuogoDestinazioneDenominazione) == false) str.Append(ele.LuogoDestinazioneLinguaDescrizioni); //X
            str.Append("\t");
            // Office code taken from the raw setting, left empty when TipoDestinazione is 6.
            if (!(ele.TipoDestinazione == 6)) str.Append(UFFICIODOGANALE.PadRight(8, ' ')); //Y
            str.Append("\t");
            str.Append(ele.DataArrivoProdotti.ToString("yyyyMMdd")); //Z
            str.Append("\t");

            str.Append(ele.EsitoGlobaleRicezione.ToString()); //AA
            str.Append("\t");
            str.Append(ele.RicevimentoInformazioni.Trim()); //AB
            str.Append("\t");
            if (!string.IsNullOrWhiteSpace(ele.RicevimentoInformazioni)) str.Append(ele.LinguaRicevimentoInformazioni); // AC
            str.Append("\t");

            // AD to AI come from the first detail only; AE, AF and AG are written only when its
            // CaloEccedenzaRilevati is non-zero.
            if (ele.DettagliRicevimento.Count != 0) {
                str.Append(ele.DettagliRicevimento[0].ProgressivoDAAUnivoco.ToString().PadLeft(3, '0')); //AD
            }
            str.Append("\t");
            if ((ele.DettagliRicevimento.Count != 0) && (ele.DettagliRicevimento[0].CaloEccedenzaRilevati != 0)) {
                str.Append(ele.DettagliRicevimento[0].IndicatoreCaloEccedenza); //AE
            }
            str.Append("\t");
            if ((ele.DettagliRicevimento.Count != 0) && (ele.DettagliRicevimento[0].CaloEccedenzaRilevati != 0)) {
                // Decimals use three places and a dot whatever the culture: 12.5 formats as
                // "12,500" under an Italian culture and becomes "12.500".
                str.Append(ele.DettagliRicevimento[0].CaloEccedenzaRilevati.ToString("0.000").Replace(",", ".")); //AF
            }
            str.Append("\t");
            if ((ele.DettagliRicevimento.Count != 0) && (ele.DettagliRicevimento[0].CaloEccedenzaRilevati != 0)) {
                str.Append(ele.DettagliRicevimento[0].CodiceProdottoCPA); //AG
            }
            str.Append("\t");
            // AH is filled only when the outcome is 4; that case expects at least one detail,
            // since index 0 is read directly.
            if (ele.EsitoGlobaleRicezione == 4) {
                str.Append(ele.DettagliRicevimento[0].QuantitaRifiutataAccettata.ToString("0.000").Replace(",", ".")); //AH
            }
            str.Append("\t");
            // Number of reasons as three digits, or "000" when there are no details.
            if (ele.DettagliRicevimento.Count != 0) str.Append(ele.DettagliRicevimento[0].MotiviInsoddisfazione.Count.ToString().PadLeft(3, '0')); //AI
            else str.Append("000");
            str.Append("\t");
            if ((ele.DettagliRicevimento.Count != 0) && (ele.DettagliRicevimento[0].MotiviInsoddisfazione.Count > 0)) {
                // Each reason adds five tab-terminated fields: "Q", a counter starting at 001, the
                // reason code, the trimmed extra text, and its language when that text is present.
                // The record therefore ends with a tab.
                for (int i = 0; i <= ele.DettagliRicevimento[0].MotiviInsoddisfazione.Count - 1; i++) {
                    str.Append("Q");
                    str.Append("\t");
                    str.Append((i + 1).ToString().PadLeft(3, '0'));
                    str.Append("\t");
                    str.Append(ele.DettagliRicevimento[0].MotiviInsoddisfazione[i].MotivoInsoddisfazione.ToString());
                    str.Append("\t");
                    str.Append(ele.DettagliRicevimento[0].MotiviInsoddisfazione[i].InformazioniAggiuntive.Trim());
                    str.Append("\t");
                    if (!string.IsNullOrWhiteSpace(ele.DettagliRicevimento[0].MotiviInsoddisfazione[i].InformazioniAggiuntive)) {
                        str.Append(ele.DettagliRicevimento[0].MotiviInsoddisfazione[i].LinguaInformazioniAggiuntive);
                    }
                    str.Append("\t");
                }
            }

            return str.ToString();
        }
        /// <summary>
        /// Builds a K record for one extra detail, using the parent's ARC and transmission date so
        /// its key matches the J record; unlike the J record it has no G field and no destination
        /// data.
        /// </summary>
        private string RecordDettaglioRicevimento(Classi.cDettagliRicevimento ele, int NumeroRecord, string ARCRiferimento, DateTime DataTrasmissione, short EsitoGlobaleRicezione) {
            System.Text.StringBuilder str = new System.Text.StringBuilder(1500);
            str.Append(TIPOFILE); //A-
            str.Append(CodiceAccisa.PadRight(18, ' ')); //B-
            str.Append(ARCRiferimento.PadRight(21, ' ')); //C-
            str.Append(DataTrasmissione.ToString("yyyyMMdd")); //D-
            str.Append("K"); //E-
            str.Append("\t");
            // Detail j sits on line j + 2, after the header and the J record, so the first K
            // record (j = 1) gets "0003".
            str.Append((NumeroRecord + 2).ToString().PadLeft(4, '0')); //F-
            str.Append("\t");
            // H, AE, AF and AG are all left empty when CaloEccedenzaRilevati is zero, and their
            // tabs are still written.
            if (ele.CaloEccedenzaRilevati != decimal.Zero) {
                str.Append(ele.ProgressivoDAAUnivoco.ToString().PadLeft(3, '0')); //H
            }
            str.Append("\t");
            if (ele.CaloEccedenzaRilevati != decimal.Zero) {
                str.Append(ele.IndicatoreCaloEccedenza); //AE
            }
            str.Append("\t");
            if (ele.CaloEccedenzaRilevati != decimal.Zero) {
                str.Append(ele.CaloEccedenzaRilevati.ToString("0.000").Replace(",", ".")); //AF
            }
            str.Append("\t");
            if (ele.CaloEccedenzaRilevati != decimal.Zero) {
                str.Append(ele.CodiceProdottoCPA); //AG
            }
            str.Append("\t");
            if ((EsitoGlobaleRicezione == 4)) {
                str.Append(ele.QuantitaRifiutataAccettata.ToString("0.000").Replace(",", ".")); //AH
            }
            str.Append("\t");
            // Reasons use the same five-field layout as in the J record.
            str.Append(ele.MotiviInsoddisfazione.Count.ToString().PadLeft(3, '0')); //AI
            str.Append("\t");
            if (ele.MotiviInsoddisfazione.Count > 0) {
                for (int i = 0; i <= ele.MotiviInsoddisfazione.Count - 1; i++) {
                    str.Append("Q");
                    str.Append("\t");
                    str.Append((i + 1).ToString().PadLeft(3, '0'));
                    str.Append("\t");
                    str.Append(ele.MotiviInsoddisfazione[i].MotivoInsoddisfazione.ToString());
                    str.Append("\t");
                    str.Append(ele.MotiviInsoddisfazione[i].InformazioniAggiuntive.Trim());
                    str.Append("\t");
                    if (!string.IsNullOrWhiteSpace(ele.MotiviInsoddisfazione[i].InformazioniAggiuntive)) str.Append(ele.MotiviInsoddisfazione[i].LinguaInformazioniAggiuntive);
                    str.Append("\t");
                }
            }

            return str.ToString();
        }
        /// <summary>
        /// Builds the header line: CodiceUA, 12 spaces, the file name, 12 spaces, the customs
        /// section, 4 spaces, the tax code padded to 16, the site number as three digits, one
        /// space, and the record count as five digits.
        /// </summary>
        private string RecordTesta(Classi.cRicevimento Ric) {
            System.Text.StringBuilder str = new System.Text.StringBuilder(500);
            str.Append(CodiceUA);
            str.Append(" ".PadRight(12));
            str.Append(System.IO.Path.GetFileName(NomeFlusso));
            str.Append(" ".PadRight(12));
            str.Append(SezioneDoganale);
            str.Append(" ".PadRight(4));
            str.Append(CodiceFiscalePartitaIva.PadRight(16, ' '));
            str.Append(ProgressivoSede.ToString().PadLeft(3, '0'));
            str.Append(" ");
            if (TIPOFILE == "IE818") {
                // Counts the header and the J record as 2, plus one per detail after the first
                // unless the outcome is 1 or 21; for 4 details that is 2 + 3 = 5, written as
                // "00005".
                NumeroRecord = 2;
                if (Ric.EsitoGlobaleRicezione != 1 && Ric.EsitoGlobaleRicezione != 21) NumeroRecord = NumeroRecord + (Ric.DettagliRicevimento.Count - 1);
            }
            str.Append(NumeroRecord.ToString().PadLeft(5, '0'));

            return str.ToString();
        }
        
        /// <summary>
        /// Passes the certificate, its password, the sent file path and the .p7m path to
        /// cFirmaDigitale; the message it returns replaces MessaggioRitorno, so any earlier text is
        /// dropped.
        /// </summary>
        private bool FirmaFlusso() {
            bool esito = false;
            try {
                AcciseAuto.Classi.cFirmaDigitale cFirma = new Classi.cFirmaDigitale();
                string Messaggio;
                esito = cFirma.ApplicaFirmaDigitale(FileCertificato, PasswordKeystore, NomeCompletoFlusso, NomeCompletoFlussoP7M, out Messaggio);
                MessaggioRitorno = Messaggio;
            } catch (Exception ex) {
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore FirmaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return esito;
        }
        /// <summary>
        /// Uploads the signed file with the telematic credentials, checks the upload reply and the
        /// service log, then polls for the outcome file and lets cServiziDogane process it; the
        /// parameter carries the environment flag.
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale) {
            bool esito = false;
            
            try {
                AcciseAuto.Classi.cServiziDogane cServ = new Classi.cServiziDogane(UtenteTelematico, PasswordTelematico, AmbienteReale);
                
                // When the signed file is absent, the method returns false without adding any
                // message.
                if (System.IO.File.Exists(NomeCompletoFlussoP7M)) {
                    var Stringa = cServ.InviaFile(NomeFlussoP7M, NomeCompletoFlussoP7M);
                    // The reply must equal this text, ignoring case; any other reply is appended
                    // as an error.
                    if (Stringa.ToLower() == "caricato con successo.") {
                        var stringaLogErrori = cServ.getlog();
                        // An empty log, or one that mentions "file inesistente" or "fuori
                        // formato", still lets the method go on to poll.
                        if ((stringaLogErrori == "") || stringaLogErrori.ToLower().Contains("file inesistente") || stringaLogErrori.ToLower().Contains("fuori formato")) {
                            bool trovato = false;
                            // At most 10 listings, 2 seconds apart, so the wait lasts about 20
                            // seconds before it gives up.
                            for (int i = 0; i < 10; i++) {
                                var contenuto = cServ.ls(NomeFlussoSenzaEstensione + ".*");
                                if (contenuto.Contains(NomeFlussoP7M_ESITO)) {
                                    string Messaggio;
                                    // The outcome processing decides the final result, and its
                                    // message replaces MessaggioRitorno.
                                    esito = cServ.ElaboraFileEsito(NomeFlussoP7M_ESITO, NomeCompletoFlusso_ESITO, CodiceUA, out Messaggio);
                                    MessaggioRitorno = Messaggio;
                                    trovato = true;
                                    break;
                                } else {
                                    System.Threading.Thread.Sleep(2000);
                                }
                            }
                            if (!trovato) {
                                esito = false;
                                // On timeout, the text returned from processing the response (.D)
                                // file is added after the error line.
                                MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + Environment.NewLine + cServ.ElaboraFileRisposta(NomeFlussoP7M_RISPOSTA, NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        } else {
                            esito = false;
                            MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + stringaLogErrori;
                        }
                    } else {
                        esito = false;
                        MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + Stringa;
                    }
                }

            } catch (Exception ex) {
                esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + ex.Message + "\r\n" + ex.StackTrace;
            }
            return esito;
        }

        /// <summary>
        /// Runs the whole cycle: read settings, validate them, pick a file name, write the file,
        /// sign it, upload it and read the outcome. Each step runs only if the previous one
        /// returned true, so the first failure stops the chain and its messages stay in
        /// MessaggioRitorno. A result file named RisultatoEAD.txt is always written in the
        /// destination folder (the working folder when a failure comes before the folder is
        /// known). On success its text starts with "OK|", otherwise it holds only the accumulated
        /// messages.
        /// </summary>
        public void PreparaInviaFile() {
            try {
                bool esito = false;
                esito = LeggiImpostazioni();
                if (esito) esito = ControllaParametri();
                if (esito) esito = PreparaNomeFlusso();
                if (esito) esito = ScriviFlusso();
                if (esito) esito = FirmaFlusso();
                if (esito) esito = InviaFlusso(AmbienteReale);

                if (!esito) {
                    using (System.IO.TextWriter tw = System.IO.File.CreateText(System.IO.Path.Combine(CartellaDestinazione ?? "", "RisultatoEAD.txt"))) {
                        tw.WriteLine(MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                } else {
                    using (System.IO.TextWriter tw = System.IO.File.CreateText(System.IO.Path.Combine(CartellaDestinazione, "RisultatoEAD.txt"))) {
                        tw.WriteLine("OK|" + MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
            } catch (Exception ex) {
                // Each step catches its own exceptions, so what arrives here comes from writing
                // the result file, and it is rethrown to the caller.
                throw ex;
            }

        }
    }
}
