/*
 * Builds, signs and uploads a tab-separated excise data file for one company code, then records
 * which database rows went into it. PreparaInviaFile drives a fixed chain of steps. Settings are
 * read from two databases, with application settings as a fallback. Pending movement and guarantee
 * rows are loaded, the settings are validated and copied into working fields, and a free file name
 * is chosen. The file is then written, signed with a certificate and uploaded, and the service is
 * polled for an outcome file. Each step returns a bool and appends errors to MessaggioRitorno; a
 * false skips every later step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.IO;

namespace AcciseAuto
{
    /// <summary>
    /// One instance holds a single run. The upper-case fields are raw values read by
    /// LeggiImpostazioni, the mixed-case ones are the copies that ControllaParametri sets after
    /// validation, and the name fields are set by PreparaNomeFlusso. The record builders read the
    /// validated copies, except ProgressivoSede, which LeggiImpostazioni sets directly, and
    /// TIPOFILE, which the constructor sets. For this reason the step order in PreparaInviaFile
    /// must be kept.
    /// </summary>
    public class CAccise
    {
        #region Declare

        /// <summary>
        /// Set only once ControllaParametri has checked that the code is exactly four characters.
        /// It starts every generated file name and the head record.
        /// </summary>
        private string CodiceUA;

        /// <summary>
        /// Names derived by PreparaNomeFlusso from one base name: the plain file, the signed copy
        /// with .p7m appended, and the names expected back from the service for the reply and
        /// outcome files, each with a short and a full-path form.
        /// </summary>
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
        /// Printed zero-padded to three digits in the head record. It is filled by
        /// LeggiImpostazioni, either parsed from the text value or taken as a number from
        /// application settings.
        /// </summary>
        private Int16 ProgressivoSede;
        private string CartellaDestinazione;
        private string CodiceAccisa;
        /// <summary>
        /// Date given to the constructor. Only its month and day reach the output, through the file
        /// name, so runs on the same day of different years compete for the same names.
        /// </summary>
        private DateTime DataElaborazione;
        /// <summary>
        /// Line count printed in the head record. It stays 0 unless the file type is ALCOAV, where
        /// RecordTesta recomputes it on every call.
        /// </summary>
        private int NumeroRecord;
        private int TipologiaGaranti;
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
        /// Accumulates error text from each step. At the end of PreparaInviaFile it is written to
        /// RisultatoAccise.txt. FirmaFlusso and two branches of InviaFlusso assign to it instead of
        /// appending, so they replace whatever text was there.
        /// </summary>
        public string MessaggioRitorno { get; set; }
        public bool UsaDAADocumentoEmesso { get; set; } = false;
        public bool UsaDAADocumentoRicevuto { get; set; } = false;

        /// <summary>
        /// Company code that filters every query in CaricaDocumento, LeggiImpostazioni and
        /// InserisceNomeFile. It must be set before PreparaInviaFile. Its absence is reported only
        /// by ControllaParametri, after the queries have already run with it.
        /// </summary>
        public string CodiceDitta { get; set; }

        /// <summary>
        /// Pending rows loaded by CaricaDocumento. Their order sets the order of body lines, and
        /// their counts feed the head record count and the control totals. InserisceNomeFile
        /// attaches these same objects to a new context to stamp them.
        /// </summary>
        private System.Collections.Generic.List<ModelDB.MOVHHDAA> MOVIMENTI;
        private System.Collections.Generic.List<ModelDB.MOVHHACC> GARANZIE;

        /// <summary>
        /// Raw values as read by LeggiImpostazioni, either from the company table row or from
        /// application settings, before they are validated, trimmed and copied by
        /// ControllaParametri.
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
        /// .p7m is appended to a signed name. .C, .D and .J are each followed by a two-digit
        /// sequence number in the sent, reply and outcome names, for example .C03, .D03 and .J03.
        /// </summary>
        private readonly string ESTENSIONE_FIRMA = ".p7m";
        private readonly string ESTENSIONE_INVIO = ".C";
        private readonly string ESTENSIONE_RISPOSTA = ".D";
        private readonly string ESTENSIONE_ESITO = ".J";

        private string ConnessioneArcproc = "";
        private string ConnessioneAzienda = "";
        /// <summary>
        /// True only when the constructor argument is exactly "REALE", with that case. The flag is
        /// passed to the service client, and it is required before sent rows are stamped with the
        /// file name.
        /// </summary>
        private bool AmbienteReale = false;
        /// <summary>
        /// File type code that begins every control and body line. Only ALCOAV produces movement
        /// and guarantee lines, and only ALCOAV makes ScriviFlusso succeed.
        /// </summary>
        private string TIPOFILE = "";
        /// <summary>
        /// Loaded by LeggiImpostazioni from the registry property UMCartoneScatola. It is set to an
        /// empty string when that property row is missing.
        /// </summary>
        private string ELENCO_UM_SCATOLE;

        #endregion

        /// <summary>
        /// Stores the run parameters only; nothing is read from a database or checked until
        /// PreparaInviaFile is called. Any other value, including "reale" in lower case, selects
        /// the non-real environment.
        /// </summary>
        public CAccise(string pAmbienteReale, string pTipoFile, DateTime pDataFile, string pConnessioneArcproc, string pConnessioneAzienda)
        {
            this.AmbienteReale = pAmbienteReale == "REALE";
            this.TIPOFILE = pTipoFile;
            this.DataElaborazione = pDataFile;
            this.MessaggioRitorno = "";
            this.NumeroRecord = 0;
            this.ConnessioneArcproc = pConnessioneArcproc;
            this.ConnessioneAzienda = pConnessioneAzienda;
        }

        #region funzioni

        /// <summary>
        /// Loads the pending movement rows for CodiceDitta, ordered by shipping date and then by
        /// record progressive, and the pending guarantee rows ordered by guarantee date. This order
        /// becomes the line order in the file. The entities outlive the context that loaded them,
        /// so InserisceNomeFile has to attach them to a new one before changing them.
        /// </summary>
        private bool CaricaDocumento()
        {
            bool Esito = false;
            try
            {
                using (ModelDB.AZIENDADB db = new ModelDB.AZIENDADB(ConnessioneAzienda))
                {
                    // The list is recreated on each call, so calling the step again reloads the
                    // rows instead of adding them twice.
                    this.MOVIMENTI = new System.Collections.Generic.List<ModelDB.MOVHHDAA>();
                    // InserisceNomeFile marks exactly these rows as sent.
                    foreach (ModelDB.MOVHHDAA record in db.dsMOVHHDAA.Where(f => f.mm_nomefile == "XXXX"
                                                                              && f.codditt == this.CodiceDitta).
                                                                       OrderBy(f => f.mm_dataspedizione).
                                                                       ThenBy(f => f.mm_progressivorecord))
                    {
                        this.MOVIMENTI.Add(record);
                    }

                    this.GARANZIE = new System.Collections.Generic.List<ModelDB.MOVHHACC>();
                    foreach (ModelDB.MOVHHACC record in db.dsMOVHHACC.Where(f => f.ma_nomefile == "XXXX"
                                                                              && f.codditt == this.CodiceDitta).
                                                                       OrderBy(f => f.ma_datagaranzia))
                    {
                        this.GARANZIE.Add(record);
                    }
                }
                // An empty result still counts as success. With no pending rows, an ALCOAV run
                // produces a file with only the head and control lines, and a count of 00002.
                Esito = true;
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore CaricaDocumento: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Reads the box unit list from the process registry database. It then reads the sender,
        /// shipping place, customs, credential and folder settings from the company table row with
        /// code 1 for CodiceDitta. If that row is missing, the values come from application
        /// settings instead; the two sources are never mixed for one run. The method returns false
        /// only on an exception, so it leaves missing values for ControllaParametri to report.
        /// </summary>
        private bool LeggiImpostazioni() 
        {
            bool Esito = true;

            try
            {
                using (ModelDB.ARCPROCDB db = new ModelDB.ARCPROCDB(ConnessioneArcproc))
                {
                    var record = db.dsREGPROP.FirstOrDefault(f => f.rp_liv1 == "BS15TELE"
                                                                && f.rp_liv2 == "OPZIONI"
                                                                && f.rp_nomprop == "UMCartoneScatola");

                    // A missing registry row is not an error; the list simply becomes empty.
                    if(record != null)
                    {
                        this.ELENCO_UM_SCATOLE = record.rp_valprop;
                    }
                    else
                    {
                        this.ELENCO_UM_SCATOLE = "";
                    }
                }

                using (ModelDB.AZIENDADB db = new ModelDB.AZIENDADB(ConnessioneAzienda))
                {
                    // Filtro anche per codice ditta
                    var record = db.dsTABHHDIBE.FirstOrDefault(f => f.tb_coddibe == 1
                                                                 && f.codditt == this.CodiceDitta);
                    // The table row wins as a whole: its empty columns are passed on as they are,
                    // not filled from application settings.
                    if (record != null)
                    {
                        this.SPEDITORECFPIVA = record.tb_codfiscpariva;
                        this.SPEDITOREACCISA = record.tb_codacc;
                        this.SPEDITOREDENOMINAZIONE = record.tb_speditoredenominazione;
                        this.SPEDITORELOCALITA = record.tb_speditorelocalita;
                        this.SPEDITORECAP = record.tb_speditorecap;
                        this.SPEDITORENUMEROCIVICO = record.tb_speditorenumerocivico;
                        this.SPEDITOREINDIRIZZO = record.tb_speditoreindirizzo;
                        this.SPEDITORECONTOGARANZIA = record.tb_speditorecontogaranzia;
                        this.TIPOLOGIAGARANTI = (int)record.tb_tipologiagaranti;
                        this.SPEDITORETIPOLOGIAGARANZIA = record.tb_speditoretipologiagaranzia;
                        this.LUOGOSPEDLOCALITA = record.tb_luogospedlocalita;
                        this.LUOGOSPEDCAP = record.tb_luogospedcap;
                        this.LUOGOSPEDNUMEROCIVICO = record.tb_luogospednumerocivico;
                        this.LUOGOSPEDINDIRIZZO = record.tb_luogospedindirizzo;
                        this.LUOGOSPEDACCISA = record.tb_luogospedaccisa;
                        this.LUOGOSPEDDENOMINAZIONE = record.tb_luogospeddenominazione;
                        this.PROGRESSIVOSEDE = record.tb_progressivosede;
                        // The text site progressive falls back to 1 when it does not parse as a
                        // 16-bit number. For example, "7" gives 7 while "A1" or "70000" gives 1.
                        if (!Int16.TryParse(PROGRESSIVOSEDE, out ProgressivoSede))
                        {
                            ProgressivoSede = 1;
                        }
                        this.CODICEUA = record.tb_codiceua;
                        this.UTENTETELEMATICO = record.tb_utentetelematico;
                        this.PASSWORDKEYSTORE = record.tb_passwordkeystore;
                        this.PASSWORDTELEMATICO = record.tb_passwordtelematico;
                        this.TIPOIMBALLAGGIO = record.tb_tipoimballaggio;
                        this.FILECERTIFICATO = record.tb_filecertificato;
                        this.CARTELLADESTINAZIONE = record.tb_cartelladestinazione;
                        this.UFFICIODOGANALE = record.tb_ufficiodoganale;
                        this.SEZIONEDOGANALE = record.tb_sezionedoganale;
                    }
                    else
                    {
                        // This fallback assigns ProgressivoSede directly as a number and leaves
                        // the text field PROGRESSIVOSEDE unset, which nothing later reads.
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
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore LeggiImpostazioni: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Checks each raw value and, when it is present, copies it into the working field used by
        /// the record builders; most values are trimmed first. Every check runs even after one
        /// fails, so MessaggioRitorno collects all problems in a single pass. Most checks test
        /// presence only. In addition, the code must be four characters, the destination folder and
        /// certificate file must exist, and TIPOLOGIAGARANTI must be nonzero.
        /// </summary>
        private bool ControllaParametri()
        {
            bool Esito = true;

            try
            {
                if (string.IsNullOrEmpty(CodiceDitta))
                { this.MessaggioRitorno += "Non è stato impostato il codice ditta" + Environment.NewLine; Esito = false; }

                if (string.IsNullOrEmpty(CARTELLADESTINAZIONE))
                { this.MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine; Esito = false; }

                // Directory.Exists returns false for a null or empty path, so this check alone
                // decides whether CartellaDestinazione gets a value.
                if (!Directory.Exists(CARTELLADESTINAZIONE))
                { this.MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine; Esito = false; }
                else CartellaDestinazione = CARTELLADESTINAZIONE;

                if (string.IsNullOrEmpty(SPEDITORECFPIVA))
                { this.MessaggioRitorno += "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine; Esito = false; }
                else this.CodiceFiscalePartitaIva = SPEDITORECFPIVA;

                if (string.IsNullOrEmpty(SPEDITOREACCISA))
                { this.MessaggioRitorno += "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine; Esito = false; }
                else
                {
                    this.CodiceAccisa = SPEDITOREACCISA;
                    this.SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
                }

                // The length is checked on the untrimmed value, which is also what gets stored.
                // For example, "AB1" and "AB123" fail, while "AB12" passes and then starts every
                // file name.
                if (string.IsNullOrEmpty(CODICEUA))
                { this.MessaggioRitorno += "Manca il codice dell'utente abilitato. " + Environment.NewLine; Esito = false; }
                else if (this.CODICEUA.Length != 4)
                { this.MessaggioRitorno += "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine; Esito = false; }
                else this.CodiceUA = CODICEUA;

                if (string.IsNullOrEmpty(SEZIONEDOGANALE))
                { this.MessaggioRitorno += "Manca il codice sezione doganale. " + Environment.NewLine; Esito = false; }
                else this.SezioneDoganale = SEZIONEDOGANALE;

                if (string.IsNullOrEmpty(UFFICIODOGANALE))
                { this.MessaggioRitorno += "Manca il codice ufficio doganale. " + Environment.NewLine; Esito = false; }
                else this.CodiceUfficioDoganale = UFFICIODOGANALE;

                if (string.IsNullOrEmpty(SPEDITOREDENOMINAZIONE))
                { this.MessaggioRitorno += "Manca la denominazione dello speditore. " + Environment.NewLine; Esito = false; }
                else this.SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();

                if (string.IsNullOrEmpty(SPEDITOREINDIRIZZO))
                { this.MessaggioRitorno += "Manca l'indirizzo dello speditore. " + Environment.NewLine; Esito = false; }
                else this.SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();

                if (string.IsNullOrEmpty(SPEDITORENUMEROCIVICO))
                { this.MessaggioRitorno += "Manca il numero civico dello speditore. " + Environment.NewLine; Esito = false; }
                else this.SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();

                if (string.IsNullOrEmpty(SPEDITORECAP))
                { this.MessaggioRitorno += "Manca il CAP dello speditore. " + Environment.NewLine; Esito = false; }
                else this.SpeditoreCAP = SPEDITORECAP.Trim();

                if (string.IsNullOrEmpty(SPEDITORELOCALITA))
                { this.MessaggioRitorno += "Manca la città dello speditore. " + Environment.NewLine; Esito = false; }
                else this.SpeditoreCitta = SPEDITORELOCALITA.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDACCISA))
                { this.MessaggioRitorno += "Manca il codice accisa del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE))
                { this.MessaggioRitorno += "Manca la denominazione del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDINDIRIZZO))
                { this.MessaggioRitorno += "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO))
                { this.MessaggioRitorno += "Manca il numero civico del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDCAP))
                { this.MessaggioRitorno += "Manca il CAP del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDLOCALITA))
                { this.MessaggioRitorno += "Manca la città del luogo spedizione. " + Environment.NewLine; Esito = false; }
                else this.LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();

                // Zero is treated as unset, since a number cannot be empty. Any nonzero value,
                // negative included, is accepted.
                if (TIPOLOGIAGARANTI == 0)
                { this.MessaggioRitorno += "Manca la tipologia dei garanti. " + Environment.NewLine; Esito = false; }
                else this.TipologiaGaranti = TIPOLOGIAGARANTI;

                // Il conto garanzia potrebbe non esserci
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;

                // Copied without a check, unlike the other values, so an empty guarantee type is
                // passed on as it is.
                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;

                if (string.IsNullOrEmpty(TIPOIMBALLAGGIO))
                { this.MessaggioRitorno += "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine; Esito = false; }
                else this.TipoImballaggio = TIPOIMBALLAGGIO.Trim();

                if (string.IsNullOrEmpty(UTENTETELEMATICO))
                { this.MessaggioRitorno += "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine; Esito = false; }
                else this.UtenteTelematico = UTENTETELEMATICO.Trim();

                if (string.IsNullOrEmpty(PASSWORDTELEMATICO))
                { this.MessaggioRitorno += "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine; Esito = false; }
                else this.PasswordTelematico = PASSWORDTELEMATICO.Trim();

                // File.Exists is tested on the untrimmed name while the trimmed name is stored, so
                // a name that only exists with its surrounding spaces is accepted but stored
                // without them.
                if (string.IsNullOrEmpty(FILECERTIFICATO) || !File.Exists(FILECERTIFICATO))
                { this.MessaggioRitorno += "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine; Esito = false; }
                else this.FileCertificato = FILECERTIFICATO.Trim();

                if (string.IsNullOrEmpty(PASSWORDKEYSTORE))
                { this.MessaggioRitorno += "Manca la password per la firma dei file. " + Environment.NewLine; Esito = false; }
                else this.PasswordKeystore = PASSWORDKEYSTORE.Trim();

                // Only presence is tested here. A type other than ALCOAV passes this check and
                // stops later, in ScriviFlusso.
                if (string.IsNullOrEmpty(TIPOFILE))
                { this.MessaggioRitorno += "Manca il tipo deposito nella tabella dati generali. " + Environment.NewLine; Esito = false; }
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore ControllaParametri: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }

            return Esito;
        }

        /// <summary>
        /// Picks the first unused name made of the code, MMdd of the processing date, .C and a
        /// two-digit index, then derives the signed, reply and outcome names from it. For example,
        /// with code AB12, the fifth of March and AB120305.C01 already present, it gives
        /// AB120305.C02, AB120305.C02.p7m, reply AB120305.D02.p7m, outcome AB120305.J02.p7m and
        /// local outcome ab120305.j02. Only the plain file's existence is tested.
        /// </summary>
        private bool PreparaNomeFlusso()
        {
            bool Esito = false;
            int NumeroProgressivoFile = 0;

            this.NomeCompletoFlusso = "";
            try
            {
                // The upper bound is exclusive, so indexes run from 01 to 98. When all 98 exist,
                // no name is set and the error branch below runs.
                for(int index = 1;index < 99; index++)
                {
                    string NomeFileDaVerificare = this.CodiceUA + DataElaborazione.ToString("MMdd") + ESTENSIONE_INVIO + index.ToString("00");
                    if(!File.Exists(Path.Combine(CartellaDestinazione, NomeFileDaVerificare)))
                    {
                        this.NomeCompletoFlusso = Path.Combine(CartellaDestinazione, NomeFileDaVerificare);
                        NumeroProgressivoFile = index;
                        break;
                    }
                }

                // An empty full name means the loop found no free slot.
                if(this.NomeCompletoFlusso != "")
                {
                    this.NomeFlusso = Path.GetFileName(NomeCompletoFlusso);
                    this.NomeFlussoP7M = this.NomeFlusso + this.ESTENSIONE_FIRMA;
                    this.NomeCompletoFlussoP7M = NomeCompletoFlusso + this.ESTENSIONE_FIRMA;
                    // Dropping the extension removes only the last part, for example .C02. This
                    // leaves the code-and-date base that the reply and outcome names, and the
                    // remote listing pattern in InviaFlusso, are built on.
                    this.NomeFlussoSenzaEstensione = Path.GetFileNameWithoutExtension(this.NomeFlusso);
                    this.NomeFlussoP7M_RISPOSTA = this.NomeFlussoSenzaEstensione + this.ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + this.ESTENSIONE_FIRMA;
                    this.NomeCompletoFlussoP7M_RISPOSTA = Path.Combine(this.CartellaDestinazione, this.NomeFlussoP7M_RISPOSTA);
                    this.NomeFlussoP7M_ESITO = this.NomeFlussoSenzaEstensione + this.ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + this.ESTENSIONE_FIRMA;
                    this.NomeCompletoFlussoP7M_ESITO = Path.Combine(this.CartellaDestinazione, this.NomeFlussoP7M_ESITO);
                    // The local outcome file is the outcome name lowercased without ".p7m", in the
                    // same folder.
                    this.NomeCompletoFlusso_ESITO = Path.Combine(this.CartellaDestinazione, this.NomeFlussoP7M_ESITO.ToLower().Replace(this.ESTENSIONE_FIRMA, ""));

                    Esito = true;
                }
                else
                {
                    Esito = false;
                    this.MessaggioRitorno += "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore PreparaNomeFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Writes the file in ASCII and overwrites any file with that name. It writes the head line
        /// and the control line, then, for ALCOAV, every movement line and every guarantee line in
        /// loaded order. The ASCII encoder writes '?' for characters such as accented letters in
        /// names or notes. Esito becomes true only inside the ALCOAV branch, so any other type
        /// leaves a two-line file and stops the chain.
        /// </summary>
        private bool ScriviFlusso()
        {
            bool Esito = false;

            try
            {
                using (FileStream objFileStream = new FileStream(this.NomeCompletoFlusso, FileMode.Create))
                {
                    using (TextWriter objTextWriter = new StreamWriter(objFileStream, System.Text.Encoding.ASCII))
                    {
                        // The head line is built first even though it reports the total line
                        // count. RecordTesta reads the list sizes directly, so it does not depend
                        // on the body having been written.
                        string Riga = RecordTesta();
                        objTextWriter.WriteLine(Riga);
                        Riga = RecordDatiControllo();
                        objTextWriter.WriteLine(Riga);

                        if (this.TIPOFILE == "ALCOAV")
                        {
                            foreach (ModelDB.MOVHHDAA record in this.MOVIMENTI)
                            {
                                Riga = RecordMovimenti(record);
                                objTextWriter.WriteLine(Riga);
                            }

                            foreach (ModelDB.MOVHHACC record in this.GARANZIE)
                            {
                                Riga = RecordGaranzie(record);
                                objTextWriter.WriteLine(Riga);
                            }

                            objTextWriter.Flush();
                            objTextWriter.Close();
                            Esito = true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore PreparaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Builds a fixed-position line with these parts in order: the code, 12 spaces, the file
        /// name, 12 spaces, the customs section, 4 spaces, the tax code padded to 16, the site
        /// progressive as three digits, a space, and the line count as five digits. For example, 3
        /// movements and 2 guarantees give 2 + 3 + 2 = 7, printed as 00007, and site 1 prints as
        /// 001. PadRight and PadLeft never cut a value, so a longer one shifts every later
        /// position.
        /// </summary>
        private string RecordTesta()
        {
            StringBuilder Riga = new StringBuilder(500);
            Riga.Append(this.CodiceUA);
            Riga.Append(" ".PadRight(12));
            Riga.Append(Path.GetFileName(this.NomeFlusso));
            Riga.Append(" ".PadRight(12));
            Riga.Append(this.SezioneDoganale);
            Riga.Append(" ".PadRight(4));
            Riga.Append(this.CodiceFiscalePartitaIva.PadRight(16, ' '));
            Riga.Append(this.ProgressivoSede.ToString().PadLeft(3, '0'));
            Riga.Append(" ");

            if (this.TIPOFILE == "ALCOAV")
            {
                NumeroRecord = 2; //Ci sono sia la Testa che i dati Controllo
                NumeroRecord += MOVIMENTI.Count; // + i Movimenti passati
                NumeroRecord += GARANZIE.Count; // + le Garanzie passate
            }

            Riga.Append(NumeroRecord.ToString().PadLeft(5, '0'));

            return Riga.ToString();
        }

        /// <summary>
        /// Control line: the type, the accisa code padded to 12, eight zeros in the date slot,
        /// record type A, the tax code padded to 16, a tab, and then the totals. For ALCOAV these
        /// are movements, 0, 0, guarantees, 0, 0 and the ContaRecord("A") value. For example, 3
        /// movements and 2 guarantees give 3, 0, 0, 2, 0, 0, 6, each followed by a tab.
        /// </summary>
        private string RecordDatiControllo()
        {
            StringBuilder Riga = new StringBuilder(500);
            Riga.Append(this.TIPOFILE);
            Riga.Append(this.CodiceAccisa.PadRight(12, ' '));
            Riga.Append("0".PadRight(8, '0')); // Data
            Riga.Append("A"); // Tipo Record
            Riga.Append(this.CodiceFiscalePartitaIva.PadRight(16, ' '));
            Riga.Append(Convert.ToChar(9)); // tabulazione

            if (this.TIPOFILE == "ALCOAV")
            {
                Riga.Append(this.ContaRecord("C").ToString()); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append("0"); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append("0"); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append(this.ContaRecord("F").ToString()); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append("0"); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append("0"); 
                Riga.Append(Convert.ToChar(9));
                Riga.Append(this.ContaRecord("A").ToString()); 
                Riga.Append(Convert.ToChar(9));
            }

            return Riga.ToString();
        }

        /// <summary>
        /// Returns the counts for the control line. C is the number of movements and F the number
        /// of guarantees. A is both plus one, which always equals the head record count minus one,
        /// for example 3 + 2 + 1 = 6 against 7. Any other code, or A with a type other than ALCOAV,
        /// gives 0.
        /// </summary>
        private int ContaRecord(string Tipo)
        {
            int Conto = 0;
            switch (Tipo)
            {
                case "C":
                    Conto = MOVIMENTI.Count; 
                    break;

                case "F":
                    Conto = GARANZIE.Count; 
                    break;

                case "A":

                    if (this.TIPOFILE == "ALCOAV")
                        Conto = MOVIMENTI.Count + GARANZIE.Count + 1; // Il record Testa non viene conteggiato
                    break;

            }

            return Conto;
        }

        /// <summary>
        /// Builds one movement line. It starts with a fixed prefix (type, padded accisa code,
        /// shipping date, record type, request type), followed by tab-separated fields. Each field
        /// is followed by its tab even when it is left blank, so positions never shift. Most fields
        /// stay blank when the request type is A, and more when the movement type is G. Decimals
        /// use ToString and then swap a comma for a dot, so in a comma culture 12.5 becomes
        /// 12,50000 and then 12.50000.
        /// </summary>
        private string RecordMovimenti(ModelDB.MOVHHDAA ele)
        {
            StringBuilder Riga = new StringBuilder(500);

            Riga.Append(this.TIPOFILE);
            Riga.Append(this.CodiceAccisa.PadRight(12, ' '));
            Riga.Append(ele.mm_dataspedizione.ToString("yyyyMMdd"));
            Riga.Append(ele.mm_tiporecord);
            Riga.Append(ele.mm_tiporichiesta);
            Riga.Append(Convert.ToChar(9));

            // Si può non specificare il tipo di registro
            if(ele.mm_tiporichiesta != "A")
                Riga.Append(ele.mm_tiporegistro); 
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tiporichiesta != "A")
                Riga.Append(ele.mm_codiceufficio);
            Riga.Append(Convert.ToChar(9));

            // Il protocollo non è necessario per i DAE, e sembra essere necessario per le NC, NL, NV, NU
            Riga.Append(ele.mm_annoprotocollo.ToString());
            Riga.Append(Convert.ToChar(9));

            if (ele.mm_tiporichiesta != "A")
                Riga.Append(ele.mm_numeroprotocollo);
            Riga.Append(Convert.ToChar(9));

            // Per le immissioni e le cessioni per altri usi il progressivo riporta il numero del Mod.4 - Riporta invece il progressivo degli inserimenti manuali
            if(ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_progressivorecord);
            }
            Riga.Append(Convert.ToChar(9));
            // The product code is its four parts, trimmed and joined, then trimmed again. For
            // example, "AB", "1234 ", "56" and "7" give "AB1234567".
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append((ele.mm_prodotto_cpa.Trim() + ele.mm_prodotto_nc.Trim() + ele.mm_prodotto_taric.Trim() + ele.mm_prodotto_cadd.Trim()).Trim());
            }
            Riga.Append(Convert.ToChar(9));
            // A fixed 0.00000 is written here for every request type other than A, whatever the
            // row holds.
            if (ele.mm_tiporichiesta != "A")
                Riga.Append("0.00000");
            Riga.Append(Convert.ToChar(9));
            // The anhydrous quantity is written only for ALCODA, ALCODC and ALCOPP. For ALCOAV,
            // the only type for which ScriviFlusso calls this method, the field stays blank.
            if (this.TIPOFILE == "ALCODA")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_qta_lt_anidri.ToString("0.00000").Replace(",", "."));
            }
            if (this.TIPOFILE == "ALCODC")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_qta_lt_anidri.ToString("0.00000").Replace(",", "."));
            }
            if (this.TIPOFILE == "ALCOPP")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_qta_lt_anidri.ToString("0.00000").Replace(",", "."));
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tiporichiesta != "A")
                Riga.Append(ele.mm_qta_lt_idrati.ToString("0.00000").Replace(",", "."));
            // These three tabs close the hydrated quantity field and leave the next two fields
            // empty.
            Riga.Append(Convert.ToChar(9));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(Convert.ToChar(9));
            // Filled only when the product value equals B000 exactly. The comparison is made on
            // the untrimmed value, so "B000 " with a trailing space leaves both fields blank.
            if (ele.mm_prodotto_cpa == "B000")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_ettogrado.ToString("0.00000").Replace(",", "."));
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_prodotto_cpa == "B000")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_gradoalcolico.ToString("0.00000").Replace(",", "."));
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_tipostoccaggio.Trim());
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                // Storage type S leaves the package volume and package count blank. This test also
                // uses the untrimmed value, while the field written above it is trimmed.
                if (ele.mm_tipostoccaggio != "S")
                {
                    if (ele.mm_tiporichiesta != "A")
                        Riga.Append(ele.mm_volumeconfezioni.ToString("0.00000").Replace(",", "."));
                }
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tipostoccaggio != "S")
                {
                    if (ele.mm_tiporichiesta != "A")
                        Riga.Append(ele.mm_numeroconfezioni.ToString());
                }
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                Riga.Append(ele.mm_tipodocumento);
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                Riga.Append(ele.mm_hhnumdaa);
            }
            Riga.Append(Convert.ToChar(9));
            // The issue date is read with .Value. A row with no issue date and a request type
            // other than A therefore throws, and ScriviFlusso reports the failure and returns
            // false.
            if (ele.mm_tiporichiesta != "A")
                Riga.Append(ele.mm_dataemissione.Value.ToString("yyyyMMdd"));
            Riga.Append(Convert.ToChar(9));
            if (this.TIPOFILE == "ALCODA")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_numerodas);
            }
            if (this.TIPOFILE == "ALCOPP")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_numerodas);
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_siglacee);
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_accisaintestatario);
            }
            Riga.Append(Convert.ToChar(9));

            // ROR and COD documents leave the movement type blank. Those two types, as well as
            // movement type G, also leave the reason code blank.
            if (ele.mm_tipodocumento != "ROR" && ele.mm_tipodocumento != "COD")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_tipomovimentazione.Trim());
            }

            Riga.Append(Convert.ToChar(9));
            // The reason code is padded to three digits, so 5 prints as 005 and 123 prints as 123.
            if (ele.mm_tipomovimentazione != "G")
            {
                if (ele.mm_tipodocumento != "ROR" && ele.mm_tipodocumento != "COD")
                {
                    if (ele.mm_tiporichiesta != "A")
                        Riga.Append(ele.mm_causalemovimentazione.ToString().PadLeft(3, '0'));
                }
            }
            Riga.Append(Convert.ToChar(9));
            // For ALCOAV the fiscal position is the literal 002 instead of the row's value, and it
            // is left blank for ROR and COD documents.
            if (ele.mm_tiporichiesta != "A")
            {
                if (ele.mm_tipomovimentazione != "G")
                {
                    if (this.TIPOFILE == "ALCODA")
                        Riga.Append(ele.mm_posizionefiscale);
                    else if (this.TIPOFILE == "ALCODC")
                        Riga.Append(ele.mm_posizionefiscale);
                    else if (this.TIPOFILE == "ALCOPP")
                        Riga.Append(ele.mm_posizionefiscale);
                    else if (this.TIPOFILE == "ALCOAV")
                    {
                        if (ele.mm_tipodocumento != "ROR" && ele.mm_tipodocumento != "COD")
                            Riga.Append("002");
                    }
                }
            }
            Riga.Append(Convert.ToChar(9));
            if (this.TIPOFILE == "ALCODA")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_accisaerariale.ToString("0.00").Replace(",", "."));
            }
            if (this.TIPOFILE == "ALCOPP")
            {
                if (ele.mm_tiporichiesta != "A")
                    Riga.Append(ele.mm_accisaerariale.ToString("0.00").Replace(",", "."));
            }
            Riga.Append(Convert.ToChar(9));
            // An empty note becomes a single dot. ALCOPP always writes a dot and ignores the note.
            // Types other than ALCODA and ALCOPP write nothing here for request type A, whatever
            // the note holds.
            if (this.TIPOFILE == "ALCODA")
            {
                if (ele.mm_note.Trim() == "")
                {
                    Riga.Append(".");
                }
                else
                {
                    Riga.Append(ele.mm_note.Trim());
                }
            }
            else if (this.TIPOFILE == "ALCOPP")
            {
                Riga.Append(".");
            }
            else
            {
                if (ele.mm_note.Trim() == "")
                {
                    if (ele.mm_tiporichiesta != "A")
                        Riga.Append(".");
                }
                else
                {
                    if (ele.mm_tiporichiesta != "A")
                        Riga.Append(ele.mm_note.Trim());
                }
            }
            Riga.Append(Convert.ToChar(9));
            // Only the listed document types fill these three fields; other types leave them
            // blank. A zero progressive is written as 1, so 0 prints as 1 and 4 prints as 4.
            if (ele.mm_tipodocumento == "EAD" || ele.mm_tipodocumento == "FBE" ||
                ele.mm_tipodocumento == "COD" || ele.mm_tipodocumento == "FBC" ||
                ele.mm_tipodocumento == "ROR" || ele.mm_tipodocumento == "FBR" ||
                ele.mm_tipodocumento == "NUL")
            {
                if (ele.mm_numprogressivodaa == 0)
                    Riga.Append("1");
                else
                    Riga.Append(ele.mm_numprogressivodaa.ToString());
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipodocumento == "EAD" || ele.mm_tipodocumento == "FBE" ||
                ele.mm_tipodocumento == "COD" || ele.mm_tipodocumento == "FBC" ||
                ele.mm_tipodocumento == "ROR" || ele.mm_tipodocumento == "FBR" ||
                ele.mm_tipodocumento == "NUL")
            {
                Riga.Append(ele.mm_numlocaledaa.Trim());
            }
            Riga.Append(Convert.ToChar(9));
            if (ele.mm_tipodocumento == "EAD" || ele.mm_tipodocumento == "FBE" ||
                ele.mm_tipodocumento == "COD" || ele.mm_tipodocumento == "FBC" ||
                ele.mm_tipodocumento == "ROR" || ele.mm_tipodocumento == "FBR" ||
                ele.mm_tipodocumento == "NUL")
            {
                if (ele.mm_progressivodettaglidaa == 0)
                    Riga.Append("1");
                else
                    Riga.Append(ele.mm_progressivodettaglidaa.ToString());
            }
            Riga.Append(Convert.ToChar(9));

            return Riga.ToString();
        }

        /// <summary>
        /// Guarantee line. It uses the same prefix layout as movements but with the guarantee date,
        /// then a fixed C. It continues with the ma_impegnato, ma_svincolato, ma_accettato,
        /// ma_scaduto and ma_disponibile amounts at two decimals with a dot separator, an empty
        /// field, and the trimmed note. Every field ends with a tab.
        /// </summary>
        private string RecordGaranzie(ModelDB.MOVHHACC ele)
        {
            StringBuilder Riga = new StringBuilder(500);

            Riga.Append(this.TIPOFILE);
            Riga.Append(this.CodiceAccisa.PadRight(12, ' '));
            Riga.Append(ele.ma_datagaranzia.ToString("yyyyMMdd"));
            Riga.Append(ele.ma_tiporecord);
            Riga.Append(ele.ma_tiporichiesta );
            Riga.Append(Convert.ToChar(9));

            Riga.Append("C");
            Riga.Append(Convert.ToChar(9));
            // The two-decimal format rounds, so 10.005 stored as a double may print as 10.00 or
            // 10.01 depending on its binary value. The comma swap handles cultures that use a
            // comma separator.
            Riga.Append(ele.ma_impegnato.ToString("0.00").Replace(",", "."));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(ele.ma_svincolato.ToString("0.00").Replace(",", "."));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(ele.ma_accettato.ToString("0.00").Replace(",", "."));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(ele.ma_scaduto.ToString("0.00").Replace(",", "."));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(ele.ma_disponibile.ToString("0.00").Replace(",", "."));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(Convert.ToChar(9));
            Riga.Append(ele.ma_note.Trim());
            Riga.Append(Convert.ToChar(9));

            return Riga.ToString();
        }

        /// <summary>
        /// Signs the plain file into the .p7m path, using the certificate file and the keystore
        /// password validated earlier. The signer's text replaces MessaggioRitorno instead of
        /// adding to it, and the signer's return value alone decides whether the upload runs.
        /// </summary>
        private bool FirmaFlusso()
        {
            bool Esito = false;

            try
            {
                Classi.cFirmaDigitale CFirma = new Classi.cFirmaDigitale();
                string pRitorno = "";
                Esito = CFirma.ApplicaFirmaDigitale(this.FileCertificato, this.PasswordKeystore, this.NomeCompletoFlusso, this.NomeCompletoFlussoP7M, out pRitorno);

                this.MessaggioRitorno = pRitorno;
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore FirmaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }

            return Esito;
        }

        /// <summary>
        /// Uploads the signed file and treats the reply "caricato con successo.", in any case, as
        /// accepted. It then reads the service log, where an empty log or one containing "nome file
        /// inesistente" or "fuori formato" counts as clean. It lists remote files matching the base
        /// name up to ten times, two seconds apart, and processes the outcome file once it appears.
        /// If none appears, it fetches the reply file into the message. A missing signed file
        /// returns false without a message.
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale)
        {
            bool Esito = false;

            try
            {
                Classi.cServiziDogane srvDogane = new Classi.cServiziDogane(this.UtenteTelematico, this.PasswordTelematico, AmbienteReale);

                if (File.Exists(this.NomeCompletoFlussoP7M))
                {
                    // The bare .p7m name is used on the remote side and the full path for the
                    // local file.
                    string Ritorno = srvDogane.InviaFile(this.NomeFlussoP7M, this.NomeCompletoFlussoP7M);

                    if (Ritorno.ToLower() == "caricato con successo.")
                    {
                        string RitornoLog = srvDogane.getlog();

                        if (RitornoLog == "" || RitornoLog.ToLower().Contains("nome file inesistente") || RitornoLog.ToLower().Contains("fuori formato"))
                        {
                            bool TrovatoAlmenoUnEsito = false;
                            //Se non ci sono errori si aspetta che arrivi un flusso di esito
                            for (int Prova = 0; Prova < 10; Prova++)
                            {
                                //Controllo se è arrivato l'esito
                                string ListaFileArrivati = srvDogane.ls(this.NomeFlussoSenzaEstensione + ".*");

                                // The check searches the listing text, so the outcome name
                                // appearing anywhere in it counts as found. For example,
                                // AB120305.J02.p7m must be listed.
                                if (ListaFileArrivati.Contains(this.NomeFlussoP7M_ESITO))
                                {
                                    string pRitorno;
                                    // The file type passed for outcome processing is always
                                    // ALCOAV, whatever TIPOFILE holds. The result of processing
                                    // the outcome becomes the method's result.
                                    Esito = srvDogane.ElaboraFileEsito(this.NomeFlussoP7M_ESITO, this.NomeCompletoFlusso_ESITO, "ALCOAV", out pRitorno);
                                    this.MessaggioRitorno = pRitorno;

                                    TrovatoAlmenoUnEsito = true;
                                    break;
                                }
                                // The wait also runs after the last failed attempt, so a missing
                                // outcome costs about 20 seconds before the reply file is fetched.
                                System.Threading.Thread.Sleep(2000);
                            }

                            // Without an outcome file the send counts as failed, so
                            // PreparaInviaFile does not stamp the rows and they will be picked up
                            // again by the next run.
                            if (!TrovatoAlmenoUnEsito)
                            {
                                Esito = false;
                                this.MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + srvDogane.ElaboraFileRisposta(this.NomeFlussoP7M_RISPOSTA, this.NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            Esito = false;
                            this.MessaggioRitorno += "Errore InviaFlusso: " + RitornoLog;
                        }
                    }
                    else
                    {
                        Esito = false;
                        this.MessaggioRitorno += "Errore InviaFlusso: " + Ritorno;
                    }
                }
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore InviaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Stamps the sent file name on the rows loaded by CaricaDocumento, the ones written to
        /// the file. A row that became pending after CaricaDocumento stays pending.
        /// </summary>
        private bool InserisceNomeFile()
        {
            // Both saves must succeed for a true result. A failure in the second save leaves the
            // movements stamped while the guarantees stay pending.
            bool Esito = false;

            try
            {
                using (ModelDB.AZIENDADB db = new ModelDB.AZIENDADB(ConnessioneAzienda))
                {
                    foreach (ModelDB.MOVHHDAA record in this.MOVIMENTI)
                    {
                        // Attach starts tracking the detached row as unchanged. The assignments
                        // after it are what SaveChanges writes, so nothing else on the row is sent
                        // back.
                        db.dsMOVHHDAA.Attach(record);
                        // A blank mm_codfis is replaced by a single space before saving, so the
                        // row is stored with a non-empty value in that column.
                        record.mm_nomefile = this.NomeFlusso;
                        if (string.IsNullOrWhiteSpace(record.mm_codfis))
                            record.mm_codfis = " ";
                    }

                    // questo forza il commit delle modifiche
                    db.SaveChanges();
                }

                // Guarantees are saved through a second context after the movements' save has
                // already completed.
                using (ModelDB.AZIENDADB db = new ModelDB.AZIENDADB(ConnessioneAzienda))
                {
                    foreach (ModelDB.MOVHHACC record in this.GARANZIE)
                    {
                        db.dsMOVHHACC.Attach(record);
                        record.ma_nomefile = this.NomeFlusso;
                    }

                    // questo forza il commit delle modifiche
                    db.SaveChanges();
                }


                Esito = true;
            }
            catch (Exception ex)
            {
                Esito = false;
                this.MessaggioRitorno += "Errore InserisceNomeFile: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        #endregion

        /// <summary>
        /// Runs the steps in order, each only if every earlier one succeeded, so each step can rely
        /// on fields that earlier steps set. The result text is written whatever the outcome. Rows
        /// are stamped with the file name only when everything succeeded in the real environment,
        /// so test sends leave them pending for a later real run. Exceptions that escape the steps
        /// are passed on to the caller.
        /// </summary>
        public void PreparaInviaFile()
        {
            try
            {
                bool Esito = false;
                Esito = LeggiImpostazioni();

                if (Esito)
                    Esito = CaricaDocumento();

                if (Esito)
                    Esito = ControllaParametri();

                if (Esito)
                    Esito = PreparaNomeFlusso();

                if (Esito)
                    Esito = ScriviFlusso();

                if (Esito)
                    Esito = FirmaFlusso();

                if (Esito)
                    Esito = InviaFlusso(AmbienteReale);

                // The path is relative, so the file lands in the current working directory.
                // File.CreateText overwrites the previous run's result.
                using (TextWriter writer = File.CreateText("RisultatoAccise.txt"))
                {
                    writer.WriteLine(MessaggioRitorno);
                    writer.Flush();
                    writer.Close();
                }

                if (Esito && this.AmbienteReale)
                {
                    //Se lo eseguo in bozza significa che desidero anche annullare le trasmissioni per fare delle prove.
                    //A ogni trasmissione che voglio annullare non devo inserire il riferimento ful file (perchè se un giorno
                    //desiderassi verificare se uno di quei file da me annullati aveva avuto un effettivo problema non lo
                    //potei più verificare). Quando avrò completato le mie prove mi basterà generare l'accisa "a reale" per
                    //marcare i file inviati in bozza. Oppue mi ricordo di eseguire a mano il comando presente all'interno
                    //della funzione
                    Esito = InserisceNomeFile();
                }
            }
            catch (Exception ex)
            {
                throw (ex);
            }
        }
    }
}
