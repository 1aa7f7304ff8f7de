/*
 * Builds one IE813 change-of-destination flow from the data in CambioDestinazione, signs it, sends
 * it through cServiziDogane and writes the outcome to a text file. PreparaInviaFile runs six
 * private steps in a fixed order and stops at the first failure. LeggiImpostazioni loads sender
 * data from the company database, or from application settings when no row is found.
 * ControllaParametri validates that data into working fields, and PreparaNomeFlusso picks a free
 * file name for the day and derives the names of the signed, reply and outcome files. ScriviFlusso
 * writes a header line and one record line, FirmaFlusso signs the file, and InviaFlusso uploads it
 * and polls for the outcome file. The steps pass data to each other through instance fields, and
 * MessaggioRitorno carries their error text.
 */
using AcciseAuto.ModelDB;
using AcciseAuto.Classi;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Linq.Expressions;

namespace AcciseAuto
{
    /// <summary>
    /// Each instance holds the state of one run. The caller sets CodiceDitta and fills
    /// CambioDestinazione before calling PreparaInviaFile. Every step reads fields that an earlier
    /// step wrote, so the private methods are only meaningful in the order PreparaInviaFile uses.
    /// </summary>
    public class cIE813
    {
        /// <summary>
        /// ControllaParametri fills these working copies from the raw upper-case values further
        /// down, and the record builders, the signer and the sender read them. The exception is
        /// ProgressivoSede, which LeggiImpostazioni sets directly.
        /// </summary>
        private string CodiceUA;
        /// <summary>
        /// PreparaNomeFlusso sets this group: the plain flow file, its signed ".p7m" companion, and
        /// the reply and outcome names expected back. All of them share one base name and one
        /// two-digit progressive number.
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
        /// Written into the header as three zero-padded digits, so 1 becomes "001". A value of 1000
        /// or more would widen that fixed column.
        /// </summary>
        private Int16 ProgressivoSede;

        /// <summary>
        /// Stays null unless the configured folder exists. PreparaInviaFile depends on that when it
        /// chooses where to write RisultatoEAD.txt.
        /// </summary>
        private string CartellaDestinazione;

        private string CodiceAccisa;
        /// <summary>
        /// Fixed to the date on which the instance is built. Its month and day go into the file
        /// name, so an instance built before midnight and run after midnight still uses the earlier
        /// date.
        /// </summary>
        private DateTime DataElaborazione;
        /// <summary>
        /// RecordTesta sets this to the number of lines in the file and writes it into the header.
        /// It is separate from the parameter with the same name in RecordCambioDestinazione.
        /// </summary>
        private int NumeroRecord;

        /// <summary>
        /// Besides prefixing the detail record, this value is what makes ScriviFlusso write the
        /// detail line and RecordTesta report two lines.
        /// </summary>
        private readonly string TIPOFILE = "IE813";

        /// <summary>
        /// A sent file ends in ".C" plus two digits. The reply and outcome files use ".D" and ".J"
        /// with the same two digits, and a signed file gets ".p7m" appended. For example,
        /// "ABCD0305.C01" is signed as "ABCD0305.C01.p7m".
        /// </summary>
        private readonly string ESTENSIONE_FIRMA = ".p7m";
        private readonly string ESTENSIONE_INVIO = ".C";
        private readonly string ESTENSIONE_RISPOSTA = ".D";
        private readonly string ESTENSIONE_ESITO = ".J";

        /// <summary>
        /// The two guarantee values are copied without any check, so they may be null or empty.
        /// </summary>
        private string ContoGaranziaSpeditore;
        private string TipologiaGaranziaSpeditore;
        private string TipoImballaggio;
        private string UtenteTelematico;
        private string PasswordTelematico;
        private string FileCertificato;
        private string PasswordKeystore;

        /// <summary>
        /// ControllaParametri trims and fills these sender fields. SpeditoreCodiceIdentificativo
        /// gets the same untrimmed value as CodiceAccisa.
        /// </summary>
        private string SpeditoreCodiceIdentificativo;
        private string SpeditoreDenominazione;
        private string SpeditoreIndirizzo;
        private string SpeditoreNumeroCivico;
        private string SpeditoreCAP;
        private string SpeditoreCitta;

        /// <summary>
        /// These shipping-place fields are all required: ControllaParametri fails the run if any
        /// source value is null or empty.
        /// </summary>
        private string LuogoSpedizioneCodiceIdentificativo;
        private string LuogoSpedizioneDenominazione;
        private string LuogoSpedizioneIndirizzo;
        private string LuogoSpedizioneNumeroCivico;
        private string LuogoSpedizioneCAP;
        private string LuogoSpedizioneCitta;

        //VARIABILI DA TABELLA
        private string SPEDITORECFPIVA;
        /// <summary>
        /// These are the raw values as LeggiImpostazioni reads them, either from the matching
        /// TABHHDIBE row or from application settings. Nothing trims or checks them until
        /// ControllaParametri.
        /// </summary>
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
        /// Read from REGPROP and set to an empty string when the property is missing. The settings
        /// fallback does not overwrite it.
        /// </summary>
        private string ELENCO_UM_SCATOLE;
        //FINE VARIABILI DA TABELLA

        public string MessaggioRitorno { get; set; }
        /// <summary>
        /// Selects which TABHHDIBE row LeggiImpostazioni uses. MessaggioRitorno above gathers step
        /// errors, but FirmaFlusso and InviaFlusso replace its whole text with what the signer or
        /// the service returns.
        /// </summary>
        public string CodiceDitta { get; set; }

        /// <summary>
        /// The constructor supplies an empty instance that the caller fills. The record builder
        /// trims and pads its string members without null checks, so a null member raises an
        /// exception inside ScriviFlusso, which reports it as that step's error.
        /// </summary>
        public cCambioDestinazione CambioDestinazione { get; set; }

        /// <summary>
        /// The two connection strings go to the ARCPROCDB and AZIENDADB contexts in
        /// LeggiImpostazioni. AmbienteReale is passed to cServiziDogane.
        /// </summary>
        private string ConnessioneArcproc = "";
        private string ConnessioneAzienda = ""; 
        private bool AmbienteReale = false;


        /// <summary>
        /// Only the exact, case-sensitive text "REALE" sets AmbienteReale to true; any other value,
        /// including null, leaves it false. The constructor also fixes the processing date to today
        /// and resets the record count and the message.
        /// </summary>
        public cIE813(string pAmbienteReale, string pConnessioneArcproc, string pConnessioneAzienda)
        {
            AmbienteReale = pAmbienteReale == "REALE";
            DataElaborazione = System.DateTime.Today;
            MessaggioRitorno = "";
            NumeroRecord = 0;
            CambioDestinazione = new cCambioDestinazione();
            ConnessioneArcproc = pConnessioneArcproc;
            ConnessioneAzienda = pConnessioneAzienda;
        }

        #region Impostazioni
        /// <summary>
        /// Fills the raw upper-case fields from two databases and returns false only if an
        /// exception occurs. A missing row is not an error, because the settings fallback supplies
        /// the values instead. Each database context is disposed as soon as its lookup ends.
        /// </summary>
        private bool LeggiImpostazioni()
        {
            bool Risultato = true;
            REGPROP Proprieta;
            TABHHDIBE DatiDogana;

            try
            {
                using (ARCPROCDB dbArcproc = new ARCPROCDB(ConnessioneArcproc))
                {
                    // The property is looked up by three keys. FirstOrDefault means that duplicate
                    // rows are not an error, and a missing row gives null.
                    Proprieta = dbArcproc.dsREGPROP.FirstOrDefault(f => f.rp_liv1 == "BS15TELE" && f.rp_liv2 == "OPZIONI" && f.rp_nomprop == "UMCartoneScatola");
                    if (Proprieta != null)
                        ELENCO_UM_SCATOLE = Proprieta.rp_valprop;
                    else
                        ELENCO_UM_SCATOLE = "";
                }

                using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda))
                {
                    // Only the row whose tb_coddibe is 1 and whose codditt equals CodiceDitta is
                    // used. Without such a row every value comes from application settings
                    // instead.
                    DatiDogana = dbAzienda.dsTABHHDIBE.FirstOrDefault(f => f.tb_coddibe == 1 && f.codditt == CodiceDitta);
                    if (DatiDogana != null)
                    {
                        SPEDITORECFPIVA = DatiDogana.tb_codfiscpariva;
                        SPEDITOREACCISA = DatiDogana.tb_codacc;
                        SPEDITOREDENOMINAZIONE = DatiDogana.tb_speditoredenominazione;
                        SPEDITORELOCALITA = DatiDogana.tb_speditorelocalita;
                        SPEDITORECAP = DatiDogana.tb_speditorecap;
                        SPEDITORENUMEROCIVICO = DatiDogana.tb_speditorenumerocivico;
                        SPEDITOREINDIRIZZO = DatiDogana.tb_speditoreindirizzo;
                        SPEDITORECONTOGARANZIA = DatiDogana.tb_speditorecontogaranzia;
                        // A null tb_tipologiagaranti reads as 0; the IE813 does not use it.
                        TIPOLOGIAGARANTI = DatiDogana.tb_tipologiagaranti.GetValueOrDefault();
                        SPEDITORETIPOLOGIAGARANZIA = DatiDogana.tb_speditoretipologiagaranzia;
                        LUOGOSPEDLOCALITA = DatiDogana.tb_luogospedlocalita;
                        LUOGOSPEDCAP = DatiDogana.tb_luogospedcap;
                        LUOGOSPEDNUMEROCIVICO = DatiDogana.tb_luogospednumerocivico;
                        LUOGOSPEDINDIRIZZO = DatiDogana.tb_luogospedindirizzo;
                        LUOGOSPEDACCISA = DatiDogana.tb_luogospedaccisa;
                        LUOGOSPEDDENOMINAZIONE = DatiDogana.tb_luogospeddenominazione;
                        PROGRESSIVOSEDE = DatiDogana.tb_progressivosede;
                        // The text is parsed as a short and falls back to 1. For example, "2"
                        // gives 2, while null, "" or "A" gives 1.
                        if (!Int16.TryParse(PROGRESSIVOSEDE, out ProgressivoSede))
                            ProgressivoSede = 1;
                        CODICEUA = DatiDogana.tb_codiceua;
                        UTENTETELEMATICO = DatiDogana.tb_utentetelematico;
                        PASSWORDKEYSTORE = DatiDogana.tb_passwordkeystore;
                        PASSWORDTELEMATICO = DatiDogana.tb_passwordtelematico;
                        TIPOIMBALLAGGIO = DatiDogana.tb_tipoimballaggio;
                        FILECERTIFICATO = DatiDogana.tb_filecertificato;
                        CARTELLADESTINAZIONE = DatiDogana.tb_cartelladestinazione;
                        UFFICIODOGANALE = DatiDogana.tb_ufficiodoganale;
                        SEZIONEDOGANALE = DatiDogana.tb_sezionedoganale;
                    }
                    else
                    {
                        // Impostazioni locali dell'applicazione
                        CARTELLADESTINAZIONE = Properties.Settings.Default.CartellaDestinazione;
                        // Here the progressive is read straight from settings as a number, so the
                        // parse fallback above does not apply.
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
                // Fields assigned before the exception keep their values. The false result stops
                // PreparaInviaFile before validation.
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore LeggiImpostazioni: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Risultato;
        }
        #endregion

        #region ControllaParametri
        /// <summary>
        /// Checks every required value and copies it into its working field, mostly trimmed. A
        /// failed check appends a line to MessaggioRitorno and keeps going, so one run reports all
        /// missing values together. The method returns true only if every check passed.
        /// </summary>
        private bool ControllaParametri()
        {
            bool Risultato = true;

            try
            {
                if (String.IsNullOrEmpty(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    Risultato = false;
                }
                // Directory.Exists returns false for a null or empty path, so this check also
                // fails whenever the check above did. CartellaDestinazione is set only when the
                // folder really exists.
                if (!Directory.Exists(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la cartella di destinazione" + Environment.NewLine;
                    Risultato = false;
                }
                else
                {
                    CartellaDestinazione = CARTELLADESTINAZIONE;
                }
                if (String.IsNullOrEmpty(SPEDITORECFPIVA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    CodiceFiscalePartitaIva = SPEDITORECFPIVA;

                if (String.IsNullOrEmpty(SPEDITOREACCISA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine;
                    Risultato = false;
                }
                else
                {
                    CodiceAccisa = SPEDITOREACCISA;
                    // The excise code is not trimmed. Trailing spaces therefore count toward the
                    // 18-character column in RecordCambioDestinazione.
                    SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
                }

                if (String.IsNullOrEmpty(CODICEUA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice dell'utente abilitato. " + Environment.NewLine;
                    Risultato = false;
                }

                // Null counts as length 0. The value is not trimmed, so it must be exactly four
                // characters including any spaces, for example "ABCD". It is the prefix of the
                // file name and of the header.
                if ((CODICEUA ?? "").Length != 4)
                {
                    MessaggioRitorno = MessaggioRitorno + "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    CodiceUA = CODICEUA;

                if (String.IsNullOrEmpty(SEZIONEDOGANALE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice sezione doganale. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SezioneDoganale = SEZIONEDOGANALE;

                if (String.IsNullOrEmpty(UFFICIODOGANALE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice ufficio doganale. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    CodiceUfficioDoganale = UFFICIODOGANALE;

                // From here on, the working copies are trimmed. The tax code above was not
                // trimmed, and RecordTesta pads it to 16 characters.
                if (String.IsNullOrEmpty(SPEDITOREDENOMINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione dello speditore. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();

                if (String.IsNullOrEmpty(SPEDITOREINDIRIZZO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo dello speditore. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();

                if (String.IsNullOrEmpty(SPEDITORENUMEROCIVICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico dello speditore. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();

                if (String.IsNullOrEmpty(SPEDITORECAP))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP dello speditore. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SpeditoreCAP = SPEDITORECAP.Trim();

                if (String.IsNullOrEmpty(SPEDITORELOCALITA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città dello speditore. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    SpeditoreCitta = SPEDITORELOCALITA.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDACCISA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il codice accisa del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la denominazione del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDINDIRIZZO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il numero civico del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDCAP))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il CAP del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();

                if (String.IsNullOrEmpty(LUOGOSPEDLOCALITA))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la città del luogo spedizione. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();

                // The guarantee values are copied as they are, with no emptiness check.
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;
                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;

                if (String.IsNullOrEmpty(TIPOIMBALLAGGIO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    TipoImballaggio = TIPOIMBALLAGGIO.Trim();

                if (String.IsNullOrEmpty(UTENTETELEMATICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    UtenteTelematico = UTENTETELEMATICO.Trim();

                if (String.IsNullOrEmpty(PASSWORDTELEMATICO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    PasswordTelematico = PASSWORDTELEMATICO.Trim();

                // The certificate path must name a file that exists; the check uses the untrimmed
                // path, and the trimmed path is stored afterwards.
                if (String.IsNullOrEmpty(FILECERTIFICATO) || !File.Exists(FILECERTIFICATO))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    FileCertificato = FILECERTIFICATO.Trim();

                if (String.IsNullOrEmpty(PASSWORDKEYSTORE))
                {
                    MessaggioRitorno = MessaggioRitorno + "Manca la password per la firma dei file. " + Environment.NewLine;
                    Risultato = false;
                }
                else
                    PasswordKeystore = PASSWORDKEYSTORE.Trim();
            }
            catch (Exception ex)
            {
                // Working fields set before the exception keep their values, but the false result
                // stops the run.
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore ControllaParametri: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Risultato;
        }
        #endregion
        
        #region PreparaNomeFlusso
        /// <summary>
        /// Picks the first free progressive number from 01 to 98 for today's ".C" file in the
        /// destination folder. It then derives the signed, reply and outcome names from that
        /// number. Only ".C" files are checked, so a gap left by a deleted file is reused.
        /// </summary>
        private bool PreparaNomeFlusso()
        {
            bool Risultato = false;
            int NumeroProgressivoFile = 0;

            NomeCompletoFlusso = "";
            try
            {
                // For example, with CodiceUA "ABCD" on 5 March, the loop tries "ABCD0305.C01",
                // then "ABCD0305.C02" and so on, and keeps the first name that is not already in
                // the folder.
                for (int i = 1; i < 99; i++)
                {
                    string NomeFlussoProva = CodiceUA + DataElaborazione.ToString("MMdd") + ESTENSIONE_INVIO + i.ToString("00");
                    if (!File.Exists(Path.Combine(CartellaDestinazione, NomeFlussoProva)))
                    {
                        NomeCompletoFlusso = Path.Combine(CartellaDestinazione, NomeFlussoProva);
                        NumeroProgressivoFile = i;
                        break;
                    }
                }

                // An empty name means all 98 numbers were already taken today.
                if (NomeCompletoFlusso != "")
                {
                    NomeFlusso = Path.GetFileName(NomeCompletoFlusso);
                    NomeFlussoP7M = NomeFlusso + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M = NomeCompletoFlusso + ESTENSIONE_FIRMA;

                    NomeFlussoSenzaEstensione = Path.GetFileNameWithoutExtension(NomeFlusso);
                    // For example, "ABCD0305.C01" has "ABCD0305" without its extension, so the
                    // reply name is "ABCD0305.D01.p7m" and the outcome name is "ABCD0305.J01.p7m".
                    NomeFlussoP7M_RISPOSTA = NomeFlussoSenzaEstensione + ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_RISPOSTA = Path.Combine(CartellaDestinazione, NomeFlussoP7M_RISPOSTA);

                    NomeFlussoP7M_ESITO = NomeFlussoSenzaEstensione + ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO);

                    // The file name, not the folder, is lower-cased before ".p7m" is removed.
                    // For example, "X:\Out\ABCD0305.J03.p7m" becomes "X:\Out\abcd0305.j03".
                    NomeCompletoFlusso_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO.ToLower().Replace(ESTENSIONE_FIRMA, ""));
                    Risultato = true;
                }
                else
                {
                    Risultato = false;
                    MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }
            }
            catch (Exception ex)
            {
                // An exception here, for example from a malformed folder path, leaves the names
                // partly set, and the false result stops the run.
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore PreparaNomeFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Risultato;
        }
        #endregion

        #region Scrittura Flusso
        /// <summary>
        /// Writes the flow file as exactly two lines, the header and the change-of-destination
        /// record. This matches the count of 2 that RecordTesta writes.
        /// </summary>
        private bool ScriviFlusso()
        {
            bool Risultato = false;

            try
            {
                // FileMode.Create overwrites a file with the same name, although PreparaNomeFlusso
                // has just chosen a name that did not exist.
                FileStream OutputFile = new FileStream(NomeCompletoFlusso, FileMode.Create);
                // With Encoding.ASCII, any character outside ASCII, such as an accented letter in
                // a name or address, is written as '?'. Disposing the writer also closes the
                // FileStream.
                using (TextWriter TW = new StreamWriter(OutputFile, Encoding.ASCII))
                {
                    string RecordDaScrivere = RecordTesta(this.CambioDestinazione);
                    TW.WriteLine(RecordDaScrivere);

                    // TIPOFILE is a readonly field set to "IE813" and never changed, so this
                    // branch always runs.
                    if (TIPOFILE == "IE813")
                    {
                        RecordDaScrivere = RecordCambioDestinazione(CambioDestinazione, 1);
                        TW.WriteLine(RecordDaScrivere);
                    }
                    TW.Flush();
                    TW.Close();
                    Risultato = true;
                }
            }
            catch (Exception ex)
            {
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore PreparaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Risultato;
        }

        /// <summary>
        /// Builds the single detail line. It starts with fixed-width columns and continues with
        /// tab-separated fields, and optional values are left empty while their tab is kept. Every
        /// field position has to stay where the receiving format expects it. The parameter
        /// NumeroRecord hides the field with the same name, and ScriviFlusso passes 1.
        /// </summary>
        private string RecordCambioDestinazione(cCambioDestinazione ele, int NumeroRecord)
        {
            // Vedi 2.3.22
            StringBuilder Risultato = new StringBuilder(1500);

            // The prefix has fixed widths: 5 characters of type, 18 of excise code and 21 of
            // reference, then an 8-digit date and "E". PadRight never truncates, so a longer value
            // shifts every later column.
            Risultato.Append(TIPOFILE);
            Risultato.Append(CodiceAccisa.PadRight(18, ' '));   //Codice di accisa del mittente
            Risultato.Append(ele.ARCRiferimento.PadRight(21, ' '));    //Codice riferimento

            Risultato.Append(ele.DataTrasmissione.ToString("yyyyMMdd")); //Data di trasmissione
            Risultato.Append("E");
            Risultato.Append('\t');
            // With NumeroRecord 1, this writes "0002" and then "0001" two fields later.
            Risultato.Append((NumeroRecord + 1).ToString().PadLeft(4, '0'));    //Numero record progressivo
            Risultato.Append('\t');
            Risultato.Append(NumeroRecord.ToString().PadLeft(4, '0'));  //Numero record
            Risultato.Append('\t');
            Risultato.Append((0).ToString().PadLeft(2, '0'));  //TIPOFILE di flusso
            Risultato.Append('\t');

            Risultato.Append(ele.UmDurataTrasporto.Trim());  // U.m. di durata del viaggio (1=ora, 2=giorno) 
            Risultato.Append('\t');
            // PadLeft only widens the value: 5 becomes "05", while 120 stays "120".
            Risultato.Append(ele.DurataTrasporto.ToString().PadLeft(2, '0'));  // Durata del viaggio 
            Risultato.Append('\t');
            Risultato.Append(ele.ResponsabileTrasporto);   // Responsabile - ove applicabile
            Risultato.Append('\t');
            Risultato.Append(ele.DAANumeroFattura.Trim());  // Numero della fattura - ove applicabile
            Risultato.Append('\t');
            Risultato.Append(ele.DAADataFattura.ToString("yyyyMMdd"));  // Data della fattura - ove applicabile
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportoCodiceModalita.ToString().PadLeft(2, '0'));   // Codice della modalità utilizzata per il trasporto
            Risultato.Append('\t');
            // The additional text and its language are written only when the transport mode is 0.
            // For any other mode the two fields are left empty.
            if (ele.TrasportoCodiceModalita == 0) // Informazioni aggiuntive sulla modalità di trasporto se codiceModalitaUsata = “00”
            {
                Risultato.Append(ele.TrasportoInformazioniAggiuntive.Trim());   // Informazioni aggiuntive sulla modalità di trasporto - ove applicabile
                Risultato.Append('\t');
                Risultato.Append(ele.LinguaTrasportoInformazioniAggiuntive.PadRight(2, ' ')); // Lingua nella quale sono espresse le informazioni aggiuntive sulla modalità di trasporto
                Risultato.Append('\t');
            }
            else
            {
                // These two tabs stand for the two skipped fields, so the number of fields is the
                // same for every transport mode.
                Risultato.Append('\t');
                Risultato.Append('\t');
            }

            // Destinazione Prodotti 0=Deposito
            Risultato.Append(ele.TipoDestinazione.ToString());

            //DESTINATARIO
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioCodiceIdentificativo.PadRight(18, ' ')); // Codice di accisa del destinatario 
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioDenominazione.Trim()); // Denominazione del destinatario 
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioIndirizzo.Trim()); // Indirizzo del destinatario 
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioNumeroCivico.Trim()); // Numero civico del destinatario 
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioCAP.Trim()); // CAP del destinatario 
            Risultato.Append('\t');
            Risultato.Append(ele.DestinatarioCitta.Trim()); // Città del destinatario 
            Risultato.Append('\t');
            // The recipient language is written only when the recipient has an excise code or a
            // name.
            if (!string.IsNullOrWhiteSpace(ele.DestinatarioCodiceIdentificativo) ||
                !string.IsNullOrWhiteSpace(ele.DestinatarioDenominazione))
                Risultato.Append(ele.DestinatarioLinguaDescrizioni.Trim()); // Lingua nella quale sono redatte le descrizioni nell’ambito del destinatario 
            // The second tab leaves one empty field between the recipient block and the
            // destination-place block.
            Risultato.Append('\t');
            Risultato.Append('\t');

            //LUOGO DESTINAZIONE
            if (!string.IsNullOrWhiteSpace(ele.LuogoDestinazioneCodiceIdentificativo)) Risultato.Append(ele.LuogoDestinazioneCodiceIdentificativo.PadRight(18, ' ')); // Codice identificativo (N.B OPZIONALE) 
            Risultato.Append('\t');
            Risultato.Append(ele.LuogoDestinazioneDenominazione.Trim()); // Denominazione (OPZIONALE) 
            Risultato.Append('\t');
            Risultato.Append(ele.LuogoDestinazioneIndirizzo.Trim());  // Indirizzo (OPZIONALE) 
            Risultato.Append('\t');
            Risultato.Append(ele.LuogoDestinazioneNumeroCivico.Trim());  // Numero civico (OPZIONALE) 
            Risultato.Append('\t');
            Risultato.Append(ele.LuogoDestinazioneCAP.Trim()); // CAP (OPZIONALE) 
            Risultato.Append('\t');
            Risultato.Append(ele.LuogoDestinazioneCitta.Trim()); // Città (OPZIONALE) 
            Risultato.Append('\t');
            // The place language is written only when the place has a name; its other fields are
            // written even when they are empty.
            if (!string.IsNullOrWhiteSpace(ele.LuogoDestinazioneDenominazione))
                Risultato.Append(ele.LuogoDestinazioneLinguaDescrizioni.Trim()); // Lingua nella quale sono redatte le descrizioni nell’ambito del luogo di destinazione (OPZIONALE)
            Risultato.Append('\t');
            //Codice ufficio di ENTRATA
            if (ele.TipoDestinazione == 6)
                Risultato.Append(ele.DestinazioneCodiceUfficio.PadRight(8, ' ')); //Codice ufficio delle dogane di entrata
            Risultato.Append('\t');

            //AZIENDA TRASPORTO - Solo per x Esportazione in deposito fiscale in Italia in esenzione (corrispettivo)
            Risultato.Append(ele.AziendaTrasportoPartitaIVA.Trim());   //Partita IVA (se obbligatoria)
            Risultato.Append('\t');
            Risultato.Append(ele.AziendaTrasportoDenominazione.Trim()); // Denominazione 
            Risultato.Append('\t');
            Risultato.Append(ele.AziendaTrasportoIndirizzo.Trim()); // Indirizzo 
            Risultato.Append('\t');
            Risultato.Append(ele.AziendaTrasportoNumeroCivico.Trim()); // Numero civico 
            Risultato.Append('\t');
            Risultato.Append(ele.AziendaTrasportoCAP.Trim()); // CAP 
            Risultato.Append('\t');
            Risultato.Append(ele.AziendaTrasportoCitta.Trim()); // Città 
            Risultato.Append('\t');
            // As with the other parties, the transport company's language is written only when it
            // has a name.
            if (!string.IsNullOrWhiteSpace(ele.AziendaTrasportoDenominazione))
                Risultato.Append(ele.AziendaTrasportoLinguaDescrizioni.Trim()); // Lingua nella quale sono redatte le descrizioni nell’ambito dell'azienda di trasporto (OPZIONALE)
            Risultato.Append('\t');

            //TRASPORTATORE (soggetto a cui è affidato il trasporto dei prodotti)
            Risultato.Append(ele.TrasportatorePartitaIVA.Trim());   //Partita IVA (se obbligatoria)
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportatoreDenominazione.Trim());  // Denominazione 
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportatoreIndirizzo.Trim());  // Indirizzo 
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportatoreNumeroCivico.Trim()); // Numero civico 
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportatoreCAP.Trim()); // CAP 
            Risultato.Append('\t');
            Risultato.Append(ele.TrasportatoreCitta.Trim()); // Città 
            Risultato.Append('\t');
            if (!string.IsNullOrWhiteSpace(ele.TrasportatoreDenominazione))
                Risultato.Append(ele.TrasportatoreLinguaDescrizioni.Trim()); // Lingua nella quale sono redatte le descrizioni nell’ambito del trasportatore (OPZIONALE)
            Risultato.Append('\t');

            // Numero dettagli di trasporto
            Risultato.Append(ele.DettagliTrasporto.Count.ToString().PadLeft(3, '0'));
            Risultato.Append('\t');

            if (ele.DettagliTrasporto.Count() > 0)
            {
                for (int i = 0; i <= ele.DettagliTrasporto.Count() - 1; i++)
                {
                    // Each group begins with "P" and a three-digit position counting from 1.
                    Risultato.Append("P"); //Tipo di record
                    Risultato.Append('\t');
                    Risultato.Append((i + 1).ToString().PadLeft(3, '0')); //Progressivo in ordine di apparizione
                    Risultato.Append('\t');
                    Risultato.Append((ele.DettagliTrasporto[i].UnitaTrasporto).ToString().PadLeft(2, '0'));  // Unità di trasporto usata
                    Risultato.Append('\t');
                    // The unit identifier, padded to 35 characters, is written only when the
                    // transport unit is not 5. When the unit is 5, the field is left empty.
                    if (ele.DettagliTrasporto[i].UnitaTrasporto != 5)
                    {
                        Risultato.Append(ele.DettagliTrasporto[i].IdentificativoUnitaTrasporto.PadRight(35, ' ')); // Identificativo dell’unità usata (solo se Unità di trasporto <> ”05”)
                    }//ULD Universal Loading Devices
                    Risultato.Append('\t');
                    Risultato.Append(ele.DettagliTrasporto[i].IdentificazioneCommercialeSigilli.Trim()); // Informazioni relative ad eventuali sigilli - Identificazione commerciale dei sigilli apposti sull’unità
                    Risultato.Append('\t');
                    Risultato.Append(ele.DettagliTrasporto[i].InformazioniSigilli.Trim()); // Descrizione dettagliata delle informazioni relativi ai sigilli
                    Risultato.Append('\t');
                    // Each language field is filled only when the description it belongs to is not
                    // blank after trimming.
                    if (ele.DettagliTrasporto[i].InformazioniSigilli.Trim() != "")
                    {
                        Risultato.Append(ele.DettagliTrasporto[i].LinguaInformazioniSigilli.PadRight(2, ' ')); // Lingua usata per la descrizione dettagliata nell’ambito dei sigilli
                    }
                    Risultato.Append('\t');
                    Risultato.Append(ele.DettagliTrasporto[i].InformazioniAggiuntive.Trim());  // Descrizione dettagliata delle informazioni aggiuntive relative all’unità 
                    Risultato.Append('\t');
                    if (ele.DettagliTrasporto[i].InformazioniAggiuntive.Trim() != "")
                    {
                        Risultato.Append(ele.DettagliTrasporto[i].LinguaInformazioniAggiuntive.PadRight(2, ' ')); // Lingua usata per la descrizione nell’ambito delle informazioni aggiuntive 
                    }
                    Risultato.Append('\t');
                }
            }

            //IMPORTO GARANZIA speditore se “GUC”
            if (ele.GaranziaCodiceTipologia.Trim() != "")
                Risultato.Append(ele.GaranziaCodiceTipologia.PadLeft(4, '0')); // Codice della tipologia della garanzia impiegata  (N.B. sono ammessi i valori 0001, 0002, 0003 e 0004)
            Risultato.Append('\t');
            if (ele.GaranziaCodiceTipologia.Trim() != "")
                Risultato.Append(ele.GaranziaSpeditoreCodiceConto.PadRight(17, ' ')); // Numero che individua la garanzia presente nel sistema informativo dell’Agenzia
            Risultato.Append('\t');
            if (ele.GaranziaCodiceTipologia.Trim() != "")
                Risultato.Append(ele.GaranziaSpeditoreTipologia); // 1=OGU, 2=GUD, 3= Conto
            Risultato.Append('\t');
            if (ele.GaranziaCodiceTipologia.Trim() != "")
                Risultato.Append(ele.GaranziaSpeditoreImportoCauzione.ToString("0.00").Replace(",", ".")); // Importo cauzionato da quello speditore
            Risultato.Append('\t');
            // The recipient, carrier and owner guarantees each write their type value with empty
            // language fields around it. Their positions are fixed, so these tabs must stay even
            // when the values are empty.
            Risultato.Append('\t'); // Lingua nella quale è redatta l’eventuale dichiarazione di impegno ad estinguere
            Risultato.Append(ele.GaranziaDestinatarioTipologia); // 1=OGU, 2=GUD, 3= Conto
            Risultato.Append('\t');
            Risultato.Append('\t'); // Lingua nella quale è redatta l’eventuale dichiarazione di impegno ad estinguere
            Risultato.Append('\t');
            Risultato.Append(ele.GaranziaTrasportatoreTipologia); // 1=OGU, 2=GUD, 3= Conto
            Risultato.Append('\t');
            Risultato.Append('\t'); // Lingua nella quale è redatta l’eventuale dichiarazione di impegno ad estinguere
            Risultato.Append('\t');
            Risultato.Append(ele.GaranziaProprietarioTipologia); // 1=OGU, 2=GUD, 3= Conto
            Risultato.Append('\t');
            Risultato.Append('\t'); // Lingua nella quale è redatta l’eventuale dichiarazione di impegno ad estinguere
            Risultato.Append('\t');

            // The lot count is always written as "000", and no lot data follows. The line ends
            // with a trailing tab.
            Risultato.Append(0.ToString().PadLeft(3, '0')); // Numero di lotti o partite distinti nello stesso flusso
            Risultato.Append('\t');


            return Risultato.ToString();
        }

        /// <summary>
        /// Builds the header line. It contains the user code, 12 spaces, the file name, 12 spaces,
        /// the section code, 4 spaces, the tax code padded to 16, the site number as three digits,
        /// a space and the line count as five digits. As a side effect it sets the NumeroRecord
        /// field.
        /// </summary>
        private string RecordTesta(cCambioDestinazione CambioDest)
        {
            // Vedi 2.3.1
            StringBuilder Risultato = new StringBuilder(500);

            Risultato.Append(CodiceUA);
            // PadRight(12) on a single space gives 12 spaces, not 13.
            Risultato.Append(" ".PadRight(12));
            Risultato.Append(Path.GetFileName(NomeFlusso));
            Risultato.Append(" ".PadRight(12));
            Risultato.Append(SezioneDoganale);
            Risultato.Append(" ".PadRight(4));
            Risultato.Append(CodiceFiscalePartitaIva.PadRight(16, ' '));
            Risultato.Append(ProgressivoSede.ToString().PadLeft(3, '0'));
            Risultato.Append(" ");
            
            if (TIPOFILE == "IE813")
            {
                // Two lines: the header itself and the one detail record that ScriviFlusso writes.
                NumeroRecord = 2;
            }

            // Written as five digits, so 2 becomes "00002".
            Risultato.Append(NumeroRecord.ToString().PadLeft(5, '0'));
            return Risultato.ToString();
        }
        #endregion

        #region Firma Flusso
        /// <summary>
        /// Signs the plain flow file with the certificate file and keystore password, producing the
        /// ".p7m" file that InviaFlusso uploads.
        /// </summary>
        private bool FirmaFlusso()
        {
            bool Risultato = false;

            try
            {
                cFirmaDigitale FirmaDigitale = new cFirmaDigitale();
                string MessRit;
                Risultato = FirmaDigitale.ApplicaFirmaDigitale(FileCertificato, PasswordKeystore, NomeCompletoFlusso, NomeCompletoFlussoP7M, out MessRit);
                // The signer's message replaces whatever MessaggioRitorno held before, on success
                // and on failure.
                MessaggioRitorno = MessRit;
            }
            catch (Exception ex)
            {
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore FirmaFlusso: " + ex.Message + Environment.NewLine + ex.StackTrace + Environment.NewLine;
            }
            return Risultato;
        }
        # endregion

        #region InviaFlusso
        /// <summary>
        /// Uploads the signed file, checks the service log, then polls for the outcome file and
        /// processes it. The parameter hides the field with the same name. If the signed file does
        /// not exist, the method returns false and leaves MessaggioRitorno unchanged.
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale)
        {
            bool Risultato = false;

            try
            {
                cServiziDogane Dogane = new cServiziDogane(UtenteTelematico, PasswordTelematico, AmbienteReale);

                if (File.Exists(NomeCompletoFlussoP7M))
                {
                    string RetSend = Dogane.InviaFile(NomeFlussoP7M, NomeCompletoFlussoP7M);
                    // The comparison is made on the lower-cased reply, so only that exact text,
                    // including the final period, counts as a successful upload. Any other reply
                    // is appended as an error.
                    if (RetSend.ToLower() == "caricato con successo.")
                    {
                        string RitornoLog = Dogane.getlog();
                        // The upload counts as accepted only when the log is empty or, after
                        // lower-casing, contains one of the two phrases. Any other log text is
                        // reported as an error.
                        if (RitornoLog == "" || RitornoLog.ToLower().Contains("file inesistente") || RitornoLog.ToLower().Contains("fuori formato")) // fuori formato lo aggiungo io, non mi ricordo perchè ma non segnalava l'errore
                        {
                            bool elabrisposta = false;
                            // The folder listing is tried up to 10 times, with a 2-second pause
                            // after each miss. That is at most 20 seconds of waiting.
                            for (int i = 0; i < 10; i++)
                            {
                                // The pattern lists every file that shares the base name, for
                                // example "ABCD0305.*". The check is a case-sensitive substring
                                // match on the outcome name.
                                string RetFileEsito = Dogane.ls(NomeFlussoSenzaEstensione + ".*");

                                if (RetFileEsito.Contains(NomeFlussoP7M_ESITO))
                                {
                                    string MessResult;
                                    // The outcome file alone decides the result, and its message
                                    // replaces MessaggioRitorno.
                                    Risultato = Dogane.ElaboraFileEsito(NomeFlussoP7M_ESITO, NomeCompletoFlusso_ESITO, CodiceUA, out MessResult);
                                    MessaggioRitorno = MessResult;
                                    elabrisposta = true;
                                    break;
                                }
                                else
                                {
                                    Thread.Sleep(2000);
                                }
                            }

                            // When no outcome file appears in time, the run fails. The message is
                            // replaced by a notice followed by whatever ElaboraFileRisposta
                            // returns for the reply file.
                            if (!elabrisposta)
                            {
                                Risultato = false;
                                MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + Environment.NewLine + Dogane.ElaboraFileRisposta(NomeFlussoP7M_RISPOSTA, NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            Risultato = false;
                            MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + RitornoLog;
                        }
                    }
                    else
                    {
                        Risultato = false;
                        MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + RetSend;
                    }
                }
            }
            catch (Exception ex)
            {
                // This error text ends with the stack trace and no final newline, unlike the other
                // steps.
                Risultato = false;
                MessaggioRitorno = MessaggioRitorno + "Errore InviaFlusso: " + ex.Message + "\r\n" + ex.StackTrace;
            }
            return Risultato;
        }
        #endregion

        /// <summary>
        /// Runs the whole job in a fixed order: read settings, validate, pick a file name, write,
        /// sign, send. Each step runs only if all the earlier ones succeeded, because each depends
        /// on fields the one before fills in. The outcome always goes to RisultatoEAD.txt in the
        /// destination folder (the working folder when a failure comes before the folder is
        /// known), overwriting any earlier copy. On success the text starts with "OK|",
        /// which is how a reader of the file tells success from failure.
        /// </summary>
        public void PreparaInviaFile()
        {
            try
            {
                bool ok = false;

                // Legge le impostazioni dal Gestionale
                ok = LeggiImpostazioni();
                // Controlla i parametri inseriti
                if (ok) ok = ControllaParametri();
                // Crea il nome del flusso della richiesta
                if (ok) ok = PreparaNomeFlusso();
                // Scrive il flusso di cambio destinazione
                if (ok) ok = ScriviFlusso();
                if (ok) ok = FirmaFlusso();
                if (ok) ok = InviaFlusso(AmbienteReale);
                if (!ok)
                {
                    // CartellaDestinazione is still null whenever the folder check failed or an
                    // earlier step stopped the run. In that case the combined path is just the
                    // file name, relative to the current working directory.
                    using (TextWriter TW = File.CreateText(Path.Combine(CartellaDestinazione ?? "", "RisultatoEAD.txt")))
                    {
                        TW.WriteLine(MessaggioRitorno);
                        TW.Flush();
                        TW.Close();
                    }
                }
                else
                {
                    // On success, ControllaParametri has already confirmed that the folder exists,
                    // so the outcome file goes there.
                    using (TextWriter TW = File.CreateText(Path.Combine(CartellaDestinazione, "RisultatoEAD.txt")))
                    {
                        TW.WriteLine("OK|" + MessaggioRitorno);
                        TW.Flush();
                        TW.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
