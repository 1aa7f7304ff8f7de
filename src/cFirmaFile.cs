/*
 * Signs one prepared data file for a company and uploads it to the customs service wrapped by
 * cServiziDogane, then reads back the outcome. PreparaInviaFile is the entry point and runs the
 * private steps in a chain: settings are read from two databases (falling back to application
 * Settings), checked and copied into working fields, used to derive the signed, reply and outcome
 * file names, and then used to sign and send. The steps share state only through the instance
 * fields, and MessaggioRitorno collects text across them. NomeFile and CodiceDitta must be set
 * before the call.
 */
using AcciseAuto.Classi;
using AcciseAuto.ModelDB;
using System;
using System.IO;
using System.Linq;
using AcciseAuto.Properties;

namespace AcciseAuto
{
    /// <summary>
    /// Holds every value between steps, so one instance serves one run of PreparaInviaFile; the
    /// private steps depend on fields filled by the steps before them.
    /// </summary>
    public class cFirmaFile
    {
        /// <summary>
        /// Some steps append to this text and others replace it: FirmaFlusso overwrites it with the
        /// signer's message, and InviaFlusso overwrites it with the outcome text or the reply-file
        /// text.
        /// </summary>
        public string MessaggioRitorno { get; set; }
        /// <summary>
        /// Set by ControllaParametri only when CODICEUA is exactly four characters long, and passed
        /// to ElaboraFileEsito when the outcome is processed.
        /// </summary>
        private string CodiceUA;
        public string CodiceDitta { get; set; }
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
        /// <summary>
        /// Full path of the unsigned file. Its extension needs at least three characters after the
        /// dot, because PreparaNomeFlusso reads the sequence number from the second and third of
        /// them.
        /// </summary>
        public string NomeFile { get; set; }
        /// <summary>
        /// Appended to the full source name to get the signed file, and added after the sequence
        /// number in the reply and outcome names.
        /// </summary>
        readonly string ESTENSIONE_FIRMA = ".p7m";
        readonly string ESTENSIONE_RISPOSTA = ".D";
        readonly string ESTENSIONE_ESITO = ".J";

        /// <summary>
        /// Working copies set by ControllaParametri from the uppercase raw values below, most of
        /// them trimmed; they stay null when the matching check fails.
        /// </summary>
        string CodiceFiscalePartitaIva;
        short ProgressivoSede;
        string CartellaDestinazione;
        string CodiceAccisa;
        DateTime DataElaborazione;

        /// <summary>
        /// Connection strings for the two databases opened by LeggiImpostazioni; the constructor
        /// sets both.
        /// </summary>
        string ConnessioneArcproc = "";
        string ConnessioneAzienda = "";
        bool AmbienteReale = false;

        string ContoGaranziaSpeditore;
        string TipologiaGaranziaSpeditore;
        string TipoImballaggio;
        string UtenteTelematico;
        string PasswordTelematico;
        string FileCertificato;
        string PasswordKeystore;
        string SpeditoreCodiceIdentificativo;
        string SpeditoreDenominazione;
        string SpeditoreIndirizzo;
        string SpeditoreNumeroCivico;
        string SpeditoreCAP;
        string SpeditoreCitta;
        string LuogoSpedizioneCodiceIdentificativo;
        string LuogoSpedizioneDenominazione;
        string LuogoSpedizioneIndirizzo;
        string LuogoSpedizioneNumeroCivico;
        string LuogoSpedizioneCAP;
        string LuogoSpedizioneCitta;

        /// <summary>
        /// Raw values as read by LeggiImpostazioni, from the company row or from Settings. Only
        /// ControllaParametri reads them, and it copies the accepted ones into the working fields
        /// above.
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

        private string ELENCO_UM_SCATOLE;

        /// <summary>
        /// Only the exact, case-sensitive text "REALE" selects the real service; any other value,
        /// null included, leaves AmbienteReale false.
        /// </summary>
        public cFirmaFile(string pAmbienteReale, string pConnessioneArcproc, string pConnessioneAzienda)
        {
            AmbienteReale = pAmbienteReale == "REALE";
            DataElaborazione = DateTime.Today;
            MessaggioRitorno = "";
            NomeFile = "";
            this.ConnessioneArcproc = pConnessioneArcproc;
            this.ConnessioneAzienda = pConnessioneAzienda;
        }

        /// <summary>
        /// Fills the raw fields from the databases. If the company row is missing, every raw value
        /// comes from Settings.Default instead. An exception adds its message and stack trace and
        /// returns false, so the later steps do not run.
        /// </summary>
        private bool LeggiImpostazioni()
        {
            bool Esito = true;
            try
            {
                REGPROP Proprieta;
                using (ARCPROCDB dbArcproc = new ARCPROCDB(ConnessioneArcproc))
                {
                    // Takes the first property row that matches the three fixed keys; without one
                    // the list is empty.
                    Proprieta = dbArcproc.dsREGPROP.Where(f => f.rp_liv1 == "BS15TELE" & f.rp_liv2 == "OPZIONI" & f.rp_nomprop == "UMCartoneScatola").FirstOrDefault();
                    if (Proprieta != null)
                    {
                        ELENCO_UM_SCATOLE = Proprieta.rp_valprop;

                    }
                    else
                    {
                        ELENCO_UM_SCATOLE = "";
                    }
                }

                using (ModelDB.AZIENDADB AziendaDB = new ModelDB.AZIENDADB(ConnessioneAzienda))
                {
                    // Selects the company parameter row with tb_coddibe 1 for the current
                    // CodiceDitta, so CodiceDitta must already hold the company code.
                    var parametriditta = AziendaDB.dsTABHHDIBE.Where(f => f.tb_coddibe == 1 & f.codditt == CodiceDitta).FirstOrDefault();
                    if (parametriditta != null)
                    {
                        SPEDITORECFPIVA = parametriditta.tb_codfiscpariva;
                        SPEDITOREACCISA = parametriditta.tb_codacc;
                        SPEDITOREDENOMINAZIONE = parametriditta.tb_speditoredenominazione;
                        SPEDITORELOCALITA = parametriditta.tb_speditorelocalita;
                        SPEDITORECAP = parametriditta.tb_speditorecap;
                        SPEDITORENUMEROCIVICO = parametriditta.tb_speditorenumerocivico;
                        SPEDITOREINDIRIZZO = parametriditta.tb_speditoreindirizzo;
                        SPEDITORECONTOGARANZIA = parametriditta.tb_speditorecontogaranzia;
                        // A null column reads as 0; signing and sending do not use it.
                        TIPOLOGIAGARANTI = parametriditta.tb_tipologiagaranti.GetValueOrDefault();
                        SPEDITORETIPOLOGIAGARANZIA = parametriditta.tb_speditoretipologiagaranzia;
                        LUOGOSPEDLOCALITA = parametriditta.tb_luogospedlocalita;
                        LUOGOSPEDCAP = parametriditta.tb_luogospedcap;
                        LUOGOSPEDNUMEROCIVICO = parametriditta.tb_luogospednumerocivico;
                        LUOGOSPEDINDIRIZZO = parametriditta.tb_luogospedindirizzo;
                        LUOGOSPEDACCISA = parametriditta.tb_luogospedaccisa;
                        LUOGOSPEDDENOMINAZIONE = parametriditta.tb_luogospeddenominazione;
                        PROGRESSIVOSEDE = parametriditta.tb_progressivosede;
                        // A text value such as "02" gives 2; null, empty or non-numeric text gives
                        // 1.
                        if (!Int16.TryParse(PROGRESSIVOSEDE, out ProgressivoSede))
                            ProgressivoSede = 1;
                        CODICEUA = parametriditta.tb_codiceua;
                        UTENTETELEMATICO = parametriditta.tb_utentetelematico;
                        PASSWORDKEYSTORE = parametriditta.tb_passwordkeystore;
                        PASSWORDTELEMATICO = parametriditta.tb_passwordtelematico;
                        TIPOIMBALLAGGIO = parametriditta.tb_tipoimballaggio;
                        FILECERTIFICATO = parametriditta.tb_filecertificato;
                        CARTELLADESTINAZIONE = parametriditta.tb_cartelladestinazione;
                        UFFICIODOGANALE = parametriditta.tb_ufficiodoganale;
                        SEZIONEDOGANALE = parametriditta.tb_sezionedoganale;
                    }
                    else
                    {
                        // ProgressivoSede is taken straight from Settings as a number here, so
                        // PROGRESSIVOSEDE stays unset on this path.
                        CARTELLADESTINAZIONE = Settings.Default.CartellaDestinazione;
                        ProgressivoSede = Settings.Default.ProgressivoSede;
                        TIPOLOGIAGARANTI = Settings.Default.TipologiaGaranti;
                        TIPOIMBALLAGGIO = Settings.Default.TipoImballaggio;
                        SPEDITORETIPOLOGIAGARANZIA = Settings.Default.TipologiaGaranziaSpeditore;
                        SPEDITORECFPIVA = Settings.Default.CodiceFiscalePartitaIva;
                        CODICEUA = Settings.Default.CodiceUA;
                        SEZIONEDOGANALE = Settings.Default.SezioneDoganale;
                        
                        SPEDITOREACCISA = Settings.Default.CodiceAccisa;
                        SPEDITOREDENOMINAZIONE = Settings.Default.SpeditoreDenominazione;
                        SPEDITOREINDIRIZZO = Settings.Default.SpeditoreIndirizzo;
                        SPEDITORENUMEROCIVICO = Settings.Default.SpeditoreNumeroCivico;
                        SPEDITORECAP = Settings.Default.SpeditoreCAP;
                        SPEDITORELOCALITA = Settings.Default.SpeditoreCitta;
                        LUOGOSPEDACCISA = Settings.Default.LuogoSpedizioneCodiceIdentificativo;
                        LUOGOSPEDDENOMINAZIONE = Settings.Default.LuogoSpedizioneDenominazione;
                        LUOGOSPEDINDIRIZZO = Settings.Default.LuogoSpedizioneIndirizzo;
                        LUOGOSPEDNUMEROCIVICO = Settings.Default.LuogoSpedizioneNumeroCivico;
                        LUOGOSPEDCAP = Settings.Default.LuogoSpedizioneCAP;
                        LUOGOSPEDLOCALITA = Settings.Default.LuogoSpedizioneCitta;
                        UFFICIODOGANALE = Settings.Default.CodiceUfficioDoganale;
                        UTENTETELEMATICO = Settings.Default.UtenteTelematico;
                        PASSWORDTELEMATICO = Settings.Default.PasswordTelematico;
                        FILECERTIFICATO = Settings.Default.FileCertificato;
                        PASSWORDKEYSTORE = Settings.Default.PasswordKeystore;
                        SPEDITORECONTOGARANZIA = Settings.Default.ContoGaranziaSpeditore;
                    }
                }
            }
            catch (Exception ex)
            {
                Esito = false;
                // Appends to the existing text, so earlier messages stay ahead of this one.
                MessaggioRitorno = MessaggioRitorno + "Errore LeggiImpostazioni: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Runs every check even after one fails, so a single call lists every missing value in
        /// MessaggioRitorno. Returns true only when no check failed.
        /// </summary>
        private bool ControllaParametri()
        {
            bool Esito = true;
            try
            {
                if (string.IsNullOrEmpty(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    Esito = false;
                }

                if (!Directory.Exists(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    Esito = false;
                }
                else
                {
                    // CartellaDestinazione is set only when the folder exists. PreparaNomeFlusso
                    // needs it to build the reply and outcome paths, and PreparaInviaFile writes
                    // RisultatoEAD.txt into it.
                    CartellaDestinazione = CARTELLADESTINAZIONE;
                }

                if (string.IsNullOrEmpty(SPEDITORECFPIVA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceFiscalePartitaIva = SPEDITORECFPIVA;

                if (string.IsNullOrEmpty(SPEDITOREACCISA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine;
                    Esito = false;
                }
                else
                {
                    CodiceAccisa = SPEDITOREACCISA;
                    // The sender's excise code is used both as CodiceAccisa and as the sender
                    // identifier.
                    SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
                }

                if (string.IsNullOrEmpty(CODICEUA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice dell'utente abilitato. " + Environment.NewLine;
                    Esito = false;
                }
                else if (CODICEUA.Length != 4)
                {
                    MessaggioRitorno = MessaggioRitorno + "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceUA = CODICEUA;

                if (string.IsNullOrEmpty(SEZIONEDOGANALE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice sezione doganale. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SezioneDoganale = SEZIONEDOGANALE;

                if (string.IsNullOrEmpty(UFFICIODOGANALE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice ufficio doganale. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceUfficioDoganale = UFFICIODOGANALE;

                if (string.IsNullOrEmpty(SPEDITOREDENOMINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();

                if (string.IsNullOrEmpty(SPEDITOREINDIRIZZO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();

                if (string.IsNullOrEmpty(SPEDITORENUMEROCIVICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();

                if (string.IsNullOrEmpty(SPEDITORECAP))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreCAP = SPEDITORECAP.Trim();

                if (string.IsNullOrEmpty(SPEDITORELOCALITA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreCitta = SPEDITORELOCALITA.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDACCISA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDINDIRIZZO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDCAP))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();

                if (string.IsNullOrEmpty(LUOGOSPEDLOCALITA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();

                // The guarantee account and guarantee type are copied without a check and may be
                // null or empty.
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;

                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;

                if (string.IsNullOrEmpty(TIPOIMBALLAGGIO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    TipoImballaggio = TIPOIMBALLAGGIO.Trim();

                if (string.IsNullOrEmpty(UTENTETELEMATICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    UtenteTelematico = UTENTETELEMATICO.Trim();

                if (string.IsNullOrEmpty(PASSWORDTELEMATICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    PasswordTelematico = PASSWORDTELEMATICO.Trim();

                // File.Exists checks the untrimmed path, while the stored path is trimmed.
                if (string.IsNullOrEmpty(FILECERTIFICATO) || !File.Exists(FILECERTIFICATO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    FileCertificato = FILECERTIFICATO.Trim();

                if (string.IsNullOrEmpty(PASSWORDKEYSTORE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per la firma dei file. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    PasswordKeystore = PASSWORDKEYSTORE.Trim();
            }
            catch (Exception ex)
            {
                Esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore ControllaParametri: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Builds every file name from NomeFile: the signed file next to the source, and the reply,
        /// outcome and local outcome files in CartellaDestinazione. An empty NomeFile fails with a
        /// message.
        /// </summary>
        private bool PreparaNomeFlusso()
        {
            bool Esito = false;
            int NumeroProgressivoFile = 0;
            NomeCompletoFlusso = "";
            try
            {
                NomeCompletoFlusso = NomeFile;
                if (NomeCompletoFlusso != "")
                {

                    NomeFlusso = Path.GetFileName(NomeCompletoFlusso);
                    // The two characters after the extension's dot and first letter become the
                    // sequence number; for "X.A07" Substring(2,2) gives "07", so 7. An extension
                    // shorter than three characters makes Substring throw, which lands in the
                    // catch below. A non-numeric pair leaves NumeroProgressivoFile at 0.
                    int.TryParse(Path.GetExtension(NomeFlusso).Substring(2, 2), out NumeroProgressivoFile);


                    // For a source "C:\in\X.A07" the signed file is "C:\in\X.A07.p7m", beside the
                    // source and not in the destination folder.
                    NomeFlussoP7M = NomeFlusso + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M = NomeCompletoFlusso + ESTENSIONE_FIRMA;
                    NomeFlussoSenzaEstensione = Path.GetFileNameWithoutExtension(NomeFlusso);
                    // Continuing "X.A07" with number 7: the reply name is "X.D07.p7m", the outcome
                    // name is "X.J07.p7m", and the local outcome path ends in "x.j07".
                    // ToString("00") pads 7 to "07".
                    NomeFlussoP7M_RISPOSTA = NomeFlussoSenzaEstensione + ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_RISPOSTA = Path.Combine(CartellaDestinazione, NomeFlussoP7M_RISPOSTA);
                    NomeFlussoP7M_ESITO = NomeFlussoSenzaEstensione + ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO);
                    // The local outcome file is the outcome name lowercased without ".p7m", in the
                    // same folder.
                    NomeCompletoFlusso_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO.ToLower().Replace(ESTENSIONE_FIRMA, ""));
                    Esito = true;
                }
                else
                {
                    Esito = false;
                    MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }

            }
            catch (Exception ex)
            {
                Esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Passes the certificate file, keystore password, source path and target .p7m path to
        /// cFirmaDigitale. Its boolean result and out message become this step's result, and the
        /// message replaces any earlier MessaggioRitorno text.
        /// </summary>
        private bool FirmaFlusso()
        {
            bool Esito = false;
            try
            {
                cFirmaDigitale cf = new cFirmaDigitale();
                string Messaggio;
                Esito = cf.ApplicaFirmaDigitale(FileCertificato, PasswordKeystore, NomeCompletoFlusso, NomeCompletoFlussoP7M, out Messaggio);
                MessaggioRitorno = Messaggio;
            }
            catch (Exception ex)
            {
                Esito = false;
                MessaggioRitorno = MessaggioRitorno + "Errore FirmaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Uploads the signed file, checks the service log, then polls for the outcome file. Its
        /// result is the value that ElaboraFileEsito returns. The parameter carries the same value
        /// as the AmbienteReale field, which PreparaInviaFile passes in.
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale)
        {
            bool Esito = false;
            try
            {
                // Connects with the telematic user and password that ControllaParametri validated.
                // The environment flag selects the real or test service.
                cServiziDogane ConnessioneDogane = new cServiziDogane(UtenteTelematico, PasswordTelematico, AmbienteReale);
                // If the signed file is not on disk, the method returns false and leaves
                // MessaggioRitorno unchanged.
                if (File.Exists(NomeCompletoFlussoP7M))
                {
                    // The file is uploaded under its short name, for example "X.A07.p7m", and read
                    // from its full path.
                    string Messaggio = ConnessioneDogane.InviaFile(NomeFlussoP7M, NomeCompletoFlussoP7M);
                    // Only this exact reply, compared case-insensitively, counts as a completed
                    // upload; any other reply is appended as the error.
                    if (Messaggio.ToLower() == "caricato con successo.")
                    {
                        string Log = ConnessioneDogane.getlog();
                        // The send goes on when the log is empty or contains either of the two
                        // phrases; any other log text is appended as the error.
                        if (Log == "" | Log.ToLower().Contains("file inesistente") | Log.ToLower().Contains("fuori formato"))
                        {
                            bool TrovatoEsito = false;
                            // Up to 10 listings with a 2000 ms pause after each miss, so the wait
                            // lasts about 20 seconds before giving up.
                            for (int cont = 0; cont < 10; cont++)
                            {
                                // Lists the remote names that share the base name, so the listing
                                // can include the reply and outcome files for this data file.
                                string Lst = ConnessioneDogane.ls(NomeFlussoSenzaEstensione + ".*");

                                // The listing is searched as one string, so a substring match on
                                // the outcome name is enough.
                                if (Lst.Contains(NomeFlussoP7M_ESITO))
                                {
                                    string MessaggioFile;
                                    // Processes the outcome file into the local outcome path,
                                    // checking it against CodiceUA. Its result and message become
                                    // the step's result.
                                    Esito = ConnessioneDogane.ElaboraFileEsito(NomeFlussoP7M_ESITO, NomeCompletoFlusso_ESITO, CodiceUA, out MessaggioFile);
                                    MessaggioRitorno = MessaggioFile;

                                    TrovatoEsito = true;
                                    break;
                                }
                                System.Threading.Thread.Sleep(2000);
                            }
                            // When no outcome file appeared, the step fails and the message is
                            // built from the processed reply file.
                            if (!TrovatoEsito)
                            {
                                Esito = false;
                                MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + Environment.NewLine + ConnessioneDogane.ElaboraFileRisposta(NomeFlussoP7M_RISPOSTA, NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            Esito = false;
                            MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + Log;
                        }
                    }
                    else
                    {
                        Esito = false;
                        MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + Messaggio;
                    }
                }
            }
            catch (Exception ex)
            {
                Esito = false;
                // Unlike the other steps, no line break follows the stack trace.
                MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + ex.Message + "\r\n" + ex.StackTrace;
            }
            return Esito;
        }

        /// <summary>
        /// This runs the steps in a fixed order: settings, checks, names, signing, upload. Each
        /// step runs only if the previous one succeeded. The result is always written to
        /// RisultatoEAD.txt in the destination folder (in the working folder when a failure comes
        /// before the folder is known), prefixed with "OK|" on success. CodiceDitta
        /// must be set before calling, because it selects the company row.
        /// </summary>
        public void PreparaInviaFile()
        {
            try
            {
                bool esito = false;

                // Each later step depends on fields set by the ones before, for example
                // PreparaNomeFlusso needs CartellaDestinazione from ControllaParametri, so the
                // order cannot change.
                esito = LeggiImpostazioni();
                if (esito)
                    esito = ControllaParametri();
                if (esito)
                    esito = PreparaNomeFlusso();
                if (esito)
                    esito = FirmaFlusso();
                if (esito)
                    esito = InviaFlusso(AmbienteReale);

                // Every failing step has already put its reason in MessaggioRitorno, which is
                // written here as it stands.
                if (!esito)
                {
                    // If the failure happened before ControllaParametri set CartellaDestinazione,
                    // it is null here and the file goes to the working folder.
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione ?? "", "RisultatoEAD.txt")))
                    {
                        tw.WriteLine(MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
                else
                {
                    // On success CartellaDestinazione is always set, because ControllaParametri
                    // must have passed.
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione, "RisultatoEAD.txt")))
                    {
                        // The "OK|" prefix is the only mark that separates a successful result
                        // from a failure in the file.
                        tw.WriteLine("OK|" + MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows, so callers see any exception from writing RisultatoEAD.txt or from the
                // steps that escapes their own catch blocks.
                throw ex;
            }
        }
    }


}
