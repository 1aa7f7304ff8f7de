/*
 * Builds, signs and uploads an IE810 cancellation file for an excise e-AD, then records the
 * outcome in RisultatoEAD.txt. PreparaInviaFile runs the steps in a fixed order, and each runs
 * only if the one before returned true. The steps read the sender settings, validate them, pick a
 * free file name for the day, write the flat file, sign it and send it. The steps share state
 * through the instance fields: each fills fields that later steps read, so the order cannot
 * change. The caller must set CodiceDitta and Annullamento before calling PreparaInviaFile, and
 * errors are collected as text in MessaggioRitorno rather than thrown.
 */
using AcciseAuto.Classi;
using AcciseAuto.ModelDB;
using AcciseAuto.Properties;
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace AcciseAuto
{
    /// <summary>
    /// MessaggioRitorno is cleared only in the constructor, and the signing and polling steps
    /// replace it instead of appending. A second call to PreparaInviaFile on the same instance
    /// therefore mixes its text with what the first call left.
    /// </summary>
    public class cIE810
    {
        #region Campi

        /// <summary>
        /// The message type is written at the start of every record and is compared against "IE810"
        /// to decide which records go into the file and how many the header counts.
        /// </summary>
        private readonly string TIPOFILE = "IE810";
        private readonly string ESTENSIONE_FIRMA = ".p7m";
        /// <summary>
        /// Sent files are named with ".C" plus a two-digit progressive, such as XY120305.C01. The
        /// reply and outcome files use ".D" and ".J" with the same progressive, and each of these
        /// then carries the ".p7m" signature extension.
        /// </summary>
        private readonly string ESTENSIONE_INVIO = ".C";
        private readonly string ESTENSIONE_RISPOSTA = ".D";
        private readonly string ESTENSIONE_ESITO = ".J";

        /// <summary>
        /// Working values that ControllaParametri copies, mostly trimmed, from the raw upper-case
        /// settings. Only these are used to build and send the file.
        /// </summary>
        private string CodiceUA;
        /// <summary>
        /// Names derived by PreparaNomeFlusso for the plain file, the signed file, the server reply
        /// and the outcome. Each comes both as a bare name and as a full path in the destination
        /// folder.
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
        private short ProgressivoSede;
        private string CartellaDestinazione;
        private string CodiceAccisa;
        /// <summary>
        /// Set once, to today's date, in the constructor. It supplies the MMdd part of the file
        /// name, so an instance kept past midnight still uses the earlier day.
        /// </summary>
        private DateTime DataElaborazione;
        /// <summary>
        /// The count written into the header. RecordTesta sets it to 2 for IE810: the header plus
        /// the single cancellation record.
        /// </summary>
        private int NumeroRecord;

        private string ConnessioneArcproc = "";
        private string ConnessioneAzienda = "";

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
        /// True only when the constructor received exactly "REALE". The comparison is
        /// case-sensitive, so any other text selects the non-real environment of cServiziDogane.
        /// </summary>
        private bool AmbienteReale = false;

        /// <summary>
        /// Raw values as read by LeggiImpostazioni, from the company table or else from the
        /// application settings. They are checked and copied by ControllaParametri.
        /// </summary>
        private string SPEDITORECFPIVA;
        private string SPEDITOREACCISA;
        private string SPEDITOREDENOMINAZIONE;
        private string SPEDITORELOCALITA;
        private string SPEDITORECAP;
        private string SPEDITORENUMEROCIVICO;
        private string SPEDITOREINDIRIZZO;
        private string SPEDITORECONTOGARANZIA;
        /// <summary>
        /// Read from the nullable column with GetValueOrDefault, so a missing value becomes 0.
        /// </summary>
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
        /// Filled from the BS15TELE/OPZIONI/UMCartoneScatola property, or with an empty string when
        /// that property row is absent.
        /// </summary>
        private string ELENCO_UM_SCATOLE;
        
        public string MessaggioRitorno { get; set; }
        public string CodiceDitta { get; set; }
        /// <summary>
        /// A new empty cancellation is created in the constructor. The caller fills its ARC
        /// reference, date, reason and text before sending, because RecordAnnullamento reads them
        /// directly.
        /// </summary>
        public cAnnullamento Annullamento { get; set; }
        #endregion

        /// <summary>
        /// Takes the environment selector and two connection strings. The ARCPROC connection is
        /// used only for the property lookup, and the company connection only for the sender table.
        /// </summary>
        public cIE810(string pAmbienteReale, string pConnessioneArcproc, string pConnessioneAzienda)
        {
            AmbienteReale = pAmbienteReale == "REALE";
            DataElaborazione = DateTime.Today;
            MessaggioRitorno = "";
            NumeroRecord = 0;
            Annullamento = new cAnnullamento();
            ConnessioneArcproc = pConnessioneArcproc;
            ConnessioneAzienda = pConnessioneAzienda;
        }

        #region File Annullamento
        /// <summary>
        /// Loads every sender and transmission parameter in two stages. The first stage reads the
        /// property registry, and the second reads the company's row in TABHHDIBE. When that row is
        /// missing, the application settings are used for all values instead. An exception adds the
        /// message and stack trace to MessaggioRitorno and returns false; otherwise the method
        /// returns true even if values are empty, since checking them is left to
        /// ControllaParametri.
        /// </summary>
        private bool LeggiImpostazioni()
        {
            bool Ret = true;
            try
            {
                using (ARCPROCDB dbArcproc = new ARCPROCDB(this.ConnessioneArcproc))
                {
                    REGPROP DatoRegProp = dbArcproc.dsREGPROP.FirstOrDefault(f => f.rp_liv1 == "BS15TELE" && f.rp_liv2 == "OPZIONI" && f.rp_nomprop == "UMCartoneScatola");
                    if (DatoRegProp != null)
                    {
                        ELENCO_UM_SCATOLE = DatoRegProp.rp_valprop;
                    }
                    else
                    {
                        ELENCO_UM_SCATOLE = "";
                    }

                }

                using (AZIENDADB dbAzienda = new AZIENDADB(this.ConnessioneAzienda))
                {
                    // The row is chosen by tb_coddibe == 1 and by CodiceDitta. CodiceDitta must be
                    // assigned before the call, or the lookup finds no match and the settings
                    // fallback is used.
                    TABHHDIBE DatoTABHHDIBE = dbAzienda.dsTABHHDIBE.FirstOrDefault(f => f.tb_coddibe == 1 && f.codditt == this.CodiceDitta);
                    if (DatoTABHHDIBE != null)
                    {
                        SPEDITORECFPIVA = DatoTABHHDIBE.tb_codfiscpariva;
                        SPEDITOREACCISA = DatoTABHHDIBE.tb_codacc;
                        SPEDITOREDENOMINAZIONE = DatoTABHHDIBE.tb_speditoredenominazione;
                        SPEDITORELOCALITA = DatoTABHHDIBE.tb_speditorelocalita;
                        SPEDITORECAP = DatoTABHHDIBE.tb_speditorecap;
                        SPEDITORENUMEROCIVICO = DatoTABHHDIBE.tb_speditorenumerocivico;
                        SPEDITOREINDIRIZZO = DatoTABHHDIBE.tb_speditoreindirizzo;
                        SPEDITORECONTOGARANZIA = DatoTABHHDIBE.tb_speditorecontogaranzia;
                        TIPOLOGIAGARANTI = DatoTABHHDIBE.tb_tipologiagaranti.GetValueOrDefault();
                        SPEDITORETIPOLOGIAGARANZIA = DatoTABHHDIBE.tb_speditoretipologiagaranzia;
                        LUOGOSPEDLOCALITA = DatoTABHHDIBE.tb_luogospedlocalita;
                        LUOGOSPEDCAP = DatoTABHHDIBE.tb_luogospedcap;
                        LUOGOSPEDNUMEROCIVICO = DatoTABHHDIBE.tb_luogospednumerocivico;
                        LUOGOSPEDINDIRIZZO = DatoTABHHDIBE.tb_luogospedindirizzo;
                        LUOGOSPEDACCISA = DatoTABHHDIBE.tb_luogospedaccisa;
                        LUOGOSPEDDENOMINAZIONE = DatoTABHHDIBE.tb_luogospeddenominazione;
                        PROGRESSIVOSEDE = DatoTABHHDIBE.tb_progressivosede;
                        // The text column is parsed into the numeric ProgressivoSede: "12" gives
                        // 12, while an empty or non-numeric value such as "A" gives 1. The raw
                        // text is still kept in PROGRESSIVOSEDE.
                        if (!short.TryParse(PROGRESSIVOSEDE, out this.ProgressivoSede))
                        {
                            this.ProgressivoSede = 1;
                        }
                        CODICEUA = DatoTABHHDIBE.tb_codiceua;
                        UTENTETELEMATICO = DatoTABHHDIBE.tb_utentetelematico;
                        PASSWORDKEYSTORE = DatoTABHHDIBE.tb_passwordkeystore;
                        PASSWORDTELEMATICO = DatoTABHHDIBE.tb_passwordtelematico;
                        TIPOIMBALLAGGIO = DatoTABHHDIBE.tb_tipoimballaggio;
                        FILECERTIFICATO = DatoTABHHDIBE.tb_filecertificato;
                        CARTELLADESTINAZIONE = DatoTABHHDIBE.tb_cartelladestinazione;
                        UFFICIODOGANALE = DatoTABHHDIBE.tb_ufficiodoganale;
                        SEZIONEDOGANALE = DatoTABHHDIBE.tb_sezionedoganale;
                    }
                    else
                    {
                        // In the settings fallback, ProgressivoSede is taken already as a number,
                        // so no parse or default of 1 applies here.
                        CARTELLADESTINAZIONE = Settings.Default.CartellaDestinazione;
                        this.ProgressivoSede = Settings.Default.ProgressivoSede;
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
            catch (Exception e)
            {
                Ret = false;
                MessaggioRitorno += "Errore LeggiImpostazioni: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
            }
            return Ret;
        }
        /// <summary>
        /// Checks each required raw value and copies it into its working field. It does not stop at
        /// the first failure: every missing value adds its own line to MessaggioRitorno, so one run
        /// reports all problems at once. It returns false if any check failed or an exception
        /// occurred.
        /// </summary>
        private bool ControllaParametri()
        {
            bool Ret = true;
            try
            {
                if (string.IsNullOrEmpty(CARTELLADESTINAZIONE))
                {
                    this.MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine;
                    Ret = false;
                }
                // CartellaDestinazione is assigned only when the folder exists on disk. After a
                // failure here it stays null, and PreparaInviaFile then writes RisultatoEAD.txt
                // without a folder.
                if (!Directory.Exists(CARTELLADESTINAZIONE))
                {
                    this.MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine;
                    Ret = false;
                }
                else
                {
                    CartellaDestinazione = CARTELLADESTINAZIONE;
                }
                if (string.IsNullOrEmpty(SPEDITORECFPIVA))
                {
                    this.MessaggioRitorno += "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine;
                    Ret = false;
                }
                else
                    CodiceFiscalePartitaIva = SPEDITORECFPIVA;
                if (string.IsNullOrEmpty(SPEDITOREACCISA))
                {
                    this.MessaggioRitorno += "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine;
                    Ret = false;
                }
                else
                {
                    CodiceAccisa = SPEDITOREACCISA;
                    // The same excise code serves as the sender's account code for the record
                    // fields and as the sender identifier.
                    SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
                }
                if (string.IsNullOrEmpty(CODICEUA))
                {
                    this.MessaggioRitorno += "Manca il codice dell'utente abilitato. " + Environment.NewLine;
                    Ret = false;
                }
                else if (CODICEUA.Length != 4)
                {
                    this.MessaggioRitorno += "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    CodiceUA = CODICEUA;
                if (string.IsNullOrEmpty(SEZIONEDOGANALE))
                {
                    this.MessaggioRitorno += "Manca il codice sezione doganale. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SezioneDoganale = SEZIONEDOGANALE;
                if (string.IsNullOrEmpty(UFFICIODOGANALE))
                {
                    this.MessaggioRitorno += "Manca il codice ufficio doganale. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    CodiceUfficioDoganale = UFFICIODOGANALE;
                if (string.IsNullOrEmpty(SPEDITOREDENOMINAZIONE))
                {
                    this.MessaggioRitorno += "Manca la denominazione dello speditore. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();
                if (string.IsNullOrEmpty(SPEDITOREINDIRIZZO))
                {
                    this.MessaggioRitorno += "Manca l'indirizzo dello speditore. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();
                if (string.IsNullOrEmpty(SPEDITORENUMEROCIVICO))
                {
                    this.MessaggioRitorno += "Manca il numero civico dello speditore. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();
                if (string.IsNullOrEmpty(SPEDITORECAP))
                {
                    this.MessaggioRitorno += "Manca il CAP dello speditore. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SpeditoreCAP = SPEDITORECAP.Trim();
                if (string.IsNullOrEmpty(SPEDITORELOCALITA))
                {
                    this.MessaggioRitorno += "Manca la città dello speditore. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    SpeditoreCitta = SPEDITORELOCALITA.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDACCISA))
                {
                    this.MessaggioRitorno += "Manca il codice accisa del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE))
                {
                    this.MessaggioRitorno += "Manca la denominazione del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDINDIRIZZO))
                {
                    this.MessaggioRitorno += "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO))
                {
                    this.MessaggioRitorno += "Manca il numero civico del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDCAP))
                {
                    this.MessaggioRitorno += "Manca il CAP del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();
                if (string.IsNullOrEmpty(LUOGOSPEDLOCALITA))
                {
                    this.MessaggioRitorno += "Manca la città del luogo spedizione. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();
                // The guarantee account and the guarantee type are copied without any check, so
                // they may be null or empty here.
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;
                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;
                if (string.IsNullOrEmpty(TIPOIMBALLAGGIO))
                {
                    this.MessaggioRitorno += "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    TipoImballaggio = TIPOIMBALLAGGIO.Trim();
                if (string.IsNullOrEmpty(UTENTETELEMATICO))
                {
                    this.MessaggioRitorno += "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    UtenteTelematico = UTENTETELEMATICO.Trim();
                if (string.IsNullOrEmpty(PASSWORDTELEMATICO))
                {
                    this.MessaggioRitorno += "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    PasswordTelematico = PASSWORDTELEMATICO.Trim();
                // The certificate must be both configured and present on disk. The existence check
                // uses the untrimmed path, while the stored path is trimmed.
                if (string.IsNullOrEmpty(FILECERTIFICATO) || !File.Exists(FILECERTIFICATO))
                {
                    this.MessaggioRitorno += "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    FileCertificato = FILECERTIFICATO.Trim();
                if (string.IsNullOrEmpty(PASSWORDKEYSTORE))
                {
                    this.MessaggioRitorno += "Manca la password per la firma dei file. " + Environment.NewLine;
                    Ret = false;
                }
                else
                    PasswordKeystore = PASSWORDKEYSTORE.Trim();
            }
            catch (Exception e)
            {
                Ret = false;
                this.MessaggioRitorno += "Errore ControllaParametri: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
            }

            return Ret;
        }
        /// <summary>
        /// Finds the first progressive from 01 to 98 whose .C file does not yet exist for today,
        /// and derives all related names from it. For example, with CodiceUA XY12 on 5 March, where
        /// XY120305.C01 already exists, it picks XY120305.C02. It then sets the signed name
        /// XY120305.C02.p7m, the reply XY120305.D02.p7m and the outcome XY120305.J02.p7m. If all 98
        /// names are taken, it returns false with a "too many files" message.
        /// </summary>
        private bool PreparaNomeFlusso()
        {
            bool Ret = false;
            int NumeroProgressivoFile = 0;
            NomeCompletoFlusso = "";
            try
            {
                // The bound j < 99 limits the progressive to 1 through 98, always two digits.
                for (int j = 1; j < 99; j++)
                {
                    string NomeFileTest = CodiceUA + DataElaborazione.ToString("MMdd") + ESTENSIONE_INVIO + j.ToString("00");
                    if (!File.Exists(Path.Combine(CartellaDestinazione, NomeFileTest)))
                    {
                        NomeCompletoFlusso = Path.Combine(CartellaDestinazione, NomeFileTest);
                        NumeroProgressivoFile = j;
                        break;
                    }
                }
                if (NomeCompletoFlusso != "")
                {
                    NomeFlusso = Path.GetFileName(NomeCompletoFlusso);
                    NomeFlussoP7M = NomeFlusso + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M = NomeCompletoFlusso + ESTENSIONE_FIRMA;
                    // Removing the extension drops only ".C02" and leaves the base, such as
                    // XY120305. Every derived name and the server listing pattern are built from
                    // this base.
                    NomeFlussoSenzaEstensione = Path.GetFileNameWithoutExtension(NomeFlusso);
                    NomeFlussoP7M_RISPOSTA = NomeFlussoSenzaEstensione + ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_RISPOSTA = Path.Combine(CartellaDestinazione, NomeFlussoP7M_RISPOSTA);
                    NomeFlussoP7M_ESITO = NomeFlussoSenzaEstensione + ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO);
                    // The file name is lowercased and ".p7m" is removed. The local outcome file
                    // is therefore the unsigned name, such as abcd0305.j01, in the same folder.
                    NomeCompletoFlusso_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO.ToLower().Replace(ESTENSIONE_FIRMA, ""));

                    Ret = true;
                }
                else
                {
                    Ret = false;
                    MessaggioRitorno += "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }
            }
            catch (Exception e)
            {
                Ret = false;
                this.MessaggioRitorno += "Errore PreparaNomeFlusso: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
            }
            return Ret;
        }
        /// <summary>
        /// Writes the plain file at the path chosen by PreparaNomeFlusso: first the header line,
        /// then the cancellation record. FileMode.Create would overwrite the file, but the name was
        /// chosen because it did not exist. The StreamWriter owns the FileStream and closes it when
        /// disposed.
        /// </summary>
        private bool ScriviFlusso()
        {
            bool Ret = false;
            try
            {
                FileStream fs = new FileStream(NomeCompletoFlusso, FileMode.Create);
                // Encoding.ASCII turns any non-ASCII character, such as an accented letter in a
                // name or address, into '?'.
                using (TextWriter tw = new StreamWriter(fs, Encoding.ASCII))
                {
                    string Record = RecordTesta(Annullamento);
                    tw.WriteLine(Record);
                    // TIPOFILE is fixed to "IE810", so this branch always runs and the file has
                    // exactly the two lines counted in the header.
                    if (TIPOFILE == "IE810")
                    {
                        Record = RecordAnnullamento(Annullamento);
                        tw.WriteLine(Record);
                    }
                    
                    tw.Flush();
                    tw.Close();
                    Ret = true;
                }
            }
            catch (Exception e)
            {
                Ret = false;
                this.MessaggioRitorno += "Errore PreparaFlusso: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
            }
            return Ret;
        }
        /// <summary>
        /// Builds the cancellation record. It has a fixed-width key, then tab-separated fields:
        /// "IE810", the excise code padded to 18, the ARC padded to 21, the transmission date as
        /// yyyyMMdd and record type "D". PadRight only adds spaces, so longer values are kept whole
        /// and move the later columns.
        /// </summary>
        private string RecordAnnullamento(cAnnullamento ele)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1500);
            sb.Append(TIPOFILE);
            sb.Append(this.CodiceAccisa.PadRight(18, ' '));
            sb.Append(ele.ARCRiferimento.PadRight(21, ' '));
            sb.Append(ele.DataTrasmissione.ToString("yyyyMMdd"));
            sb.Append("D");
            sb.Append('\t');
            // The record number is always 2, because this record follows the header in the file.
            sb.Append(2.ToString().PadLeft(4, '0'));
            sb.Append('\t');
            sb.Append(ele.MotivoAnnullamento);
            sb.Append('\t');
            sb.Append(ele.AnnullamentoInformazioni.Trim());
            sb.Append('\t');
            // The language code is written only when there is explanatory text. If the text is
            // blank, its field and the language field are both left empty, but the tabs are still
            // written.
            if (!String.IsNullOrWhiteSpace(ele.AnnullamentoInformazioni))
                sb.Append(ele.LinguaAnnullamentoInformazioni);
            sb.Append('\t');

            return sb.ToString();
        }
        /// <summary>
        /// Builds a receipt-detail record of type "K" with the same key layout as the cancellation
        /// record. The record number is the given index plus 2, so index 0 gives "0002". The
        /// shortage or excess fields (DAA progressive, indicator, quantity and CPA code) are filled
        /// only when CaloEccedenzaRilevati is nonzero. The rejected or accepted quantity is written
        /// only when EsitoGlobaleRicezione is 4.
        /// </summary>
        private string RecordDettaglioRicevimento(cDettagliRicevimento ele, int NumeroRecord, string ARCRiferimento, DateTime DataTrasmissione, short EsitoGlobaleRicezione)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1500);
            sb.Append(TIPOFILE);
            sb.Append(this.CodiceAccisa.PadRight(18, ' '));
            sb.Append(ARCRiferimento.PadRight(21, ' '));
            sb.Append(DataTrasmissione.ToString("yyyyMMdd"));
            sb.Append("K");
            sb.Append('\t');
            sb.Append((NumeroRecord + 2).ToString().PadLeft(4, '0'));
            sb.Append('\t');
            if (ele.CaloEccedenzaRilevati != 0)
            {
                sb.Append(ele.ProgressivoDAAUnivoco.ToString().PadLeft(3, '0'));
            }
            sb.Append('\t');
            if (ele.CaloEccedenzaRilevati != 0)
            {
                sb.Append(ele.IndicatoreCaloEccedenza);
            }
            sb.Append('\t');
            if (ele.CaloEccedenzaRilevati != 0)
            {
                // The number is formatted with the current culture and any comma is then turned
                // into a point. Under an Italian culture, 12.5 gives "12,500" and then "12.500".
                // The format has no group separator, so only the decimal mark changes.
                sb.Append(ele.CaloEccedenzaRilevati.ToString("0.000").Replace(",", "."));
            }
            sb.Append('\t');
            if (ele.CaloEccedenzaRilevati != 0)
            {
                sb.Append(ele.CodiceProdottoCPA);
            }
            sb.Append('\t');
            if (EsitoGlobaleRicezione == 4)
            {
                sb.Append(ele.QuantitaRifiutataAccettata.ToString("0.000").Replace(",", "."));
            }
            sb.Append('\t');
            // The count of reasons is written as 3 digits before the reasons themselves. With two
            // reasons it writes "002", followed by two "Q" sub-records numbered 001 and 002.
            sb.Append(ele.MotiviInsoddisfazione.Count.ToString().PadLeft(3, '0'));
            sb.Append('\t');
            if (ele.MotiviInsoddisfazione.Count > 0)
            {
                for (int i = 0; i <= ele.MotiviInsoddisfazione.Count - 1; i++)
                {
                    sb.Append("Q");
                    sb.Append('\t');
                    sb.Append((i + 1).ToString().PadLeft(3, '0'));
                    sb.Append('\t');
                    sb.Append(ele.MotiviInsoddisfazione[i].MotivoInsoddisfazione.ToString()) ;
                    sb.Append('\t');
                    sb.Append(ele.MotiviInsoddisfazione[i].InformazioniAggiuntive.Trim());
                    sb.Append('\t');
                    if (!String.IsNullOrWhiteSpace(ele.MotiviInsoddisfazione[i].InformazioniAggiuntive))
                        sb.Append(ele.MotiviInsoddisfazione[i].LinguaInformazioniAggiuntive);
                    sb.Append('\t');
                }
            }

            return sb.ToString();
        }
        /// <summary>
        /// Builds the header line. It holds CodiceUA, 12 spaces, the file name, 12 spaces, the
        /// customs section, 4 spaces, the tax code padded to 16, the site progressive as 3 digits
        /// (1 gives "001"), a space and the record count as 5 digits. The method also sets
        /// NumeroRecord, so the header always declares "00002" for IE810.
        /// </summary>
        private string RecordTesta(cAnnullamento Ann)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(500);
            sb.Append(CodiceUA); // CodiceUA (in questi casi uguale a prefisso file nome):
            sb.Append(" ".PadRight(12));
            sb.Append(Path.GetFileName(NomeFlusso));
            sb.Append(" ".PadRight(12));
            sb.Append(SezioneDoganale);
            sb.Append(" ".PadRight(4));
            sb.Append(CodiceFiscalePartitaIva.PadRight(16, ' '));
            sb.Append(ProgressivoSede.ToString().PadLeft(3, '0'));
            sb.Append(" ");
            if (TIPOFILE == "IE810")
            {
                NumeroRecord = 2;
            }
            sb.Append(NumeroRecord.ToString().PadLeft(5, '0'));
            return sb.ToString();
        }
        /// <summary>
        /// Signs the plain file with the P12 certificate and its keystore password, writing the
        /// signed copy to the .p7m path. The signer's message replaces everything already in
        /// MessaggioRitorno, and its boolean result decides whether sending goes ahead.
        /// </summary>
        private bool FirmaFlusso()
        {
            bool Ret = false;
            try
            {
                cFirmaDigitale csign = new cFirmaDigitale();
                string ErrMsg;
                Ret = csign.ApplicaFirmaDigitale( FileCertificato, PasswordKeystore, NomeCompletoFlusso, NomeCompletoFlussoP7M, out ErrMsg);
                this.MessaggioRitorno = ErrMsg;
            }
            catch (Exception e)
            {
                Ret = false;
                this.MessaggioRitorno += "Errore FirmaFlusso: " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine;
            }
            return Ret;
        }
        /// <summary>
        /// Uploads the signed file and waits for the outcome. The upload counts as done only when
        /// the service replies with exactly "caricato con successo.", compared case-insensitively.
        /// The log returned next lets the flow continue only when it is empty or contains "file
        /// inesistente" or "fuori formato"; any other log text is returned as an error. If the
        /// signed file is not on disk, the method returns false without adding a message.
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale)
        {
            bool Ret = false;
         
            try
            {
                // The parameter shadows the field of the same name. PreparaInviaFile passes the
                // field, so both hold the same value.
                cServiziDogane ConnessioneDogane = new cServiziDogane(this.UtenteTelematico, this.PasswordTelematico, AmbienteReale);
                if (File.Exists(NomeCompletoFlussoP7M))
                {
                    string Ritorno = ConnessioneDogane.InviaFile(NomeFlussoP7M, NomeCompletoFlussoP7M);
                    if (Ritorno.ToLower() == "caricato con successo.")
                    {
                        string RitornoLog = ConnessioneDogane.getlog();
                        if (RitornoLog == "" || RitornoLog.ToLower().Contains("file inesistente") || RitornoLog.ToLower().Contains("fuori formato"))
                        {
                            bool EsitoAcquisito = false;
                            // Lists the server files matching the base name up to 10 times, 2
                            // seconds apart, so the wait is about 20 seconds at most. Once the
                            // outcome file name appears, ElaboraFileEsito saves it to the local
                            // lowercase path, and its result becomes the return value.
                            for (int t = 0; t < 10; t++)
                            {
                                string Lista = ConnessioneDogane.ls(NomeFlussoSenzaEstensione + ".*");
                                if (Lista.Contains(NomeFlussoP7M_ESITO))
                                {
                                    string MessaggioEsito;
                                    Ret = ConnessioneDogane.ElaboraFileEsito(NomeFlussoP7M_ESITO, NomeCompletoFlusso_ESITO, this.CodiceUA,  out MessaggioEsito);
                                    MessaggioRitorno = MessaggioEsito;
                                    EsitoAcquisito = true;
                                    break;
                                }
                                Thread.Sleep(2000);
                            }
                            // When no outcome file arrived in time, the method fails. The message
                            // then asks the user to check the website and adds what
                            // ElaboraFileRisposta returns for the reply file.
                            if (!EsitoAcquisito)
                            {
                                Ret = false;
                                MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + Environment.NewLine + ConnessioneDogane.ElaboraFileRisposta(NomeFlussoP7M_RISPOSTA, NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            Ret = false;
                            MessaggioRitorno += "Errore InviaFlusso: " + RitornoLog;
                        }
                    }
                    else
                    {
                        Ret = false;
                        MessaggioRitorno += "Errore InviaFlusso: " + Ritorno;
                    }
                }
            }
            catch (Exception e)
            {
                Ret = false;
                MessaggioRitorno += "Errore InviaFlusso: " + e.Message + "\r\n" + e.StackTrace;
            }
            return Ret;
        }
        #endregion

        /// <summary>
        /// Predispone, firma e invia il file IE810 di annullamento e scrive il risultato in RisultatoEAD.txt
        /// </summary>
        public void PreparaInviaFile()
        {
            // The steps are chained through Ret, so the first step that fails skips all the rest.
            // Whatever failed, RisultatoEAD.txt is still written with the collected messages.
            try
            {
                bool Ret = false;

                Ret = LeggiImpostazioni();
                if (Ret) Ret = ControllaParametri();

                if (Ret) Ret = PreparaNomeFlusso();

                if (Ret) Ret = ScriviFlusso();

                #region Firma e invio
                if (Ret) Ret = FirmaFlusso();

                if (Ret) Ret = InviaFlusso(AmbienteReale);
                #endregion
                // RisultatoEAD.txt in the destination folder (the working folder when a failure
                // comes before the folder is known) is overwritten on every run. A leading "OK|"
                // marks success, and the accumulated messages follow it in both cases.
                if (!Ret)
                {
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione ?? "", "RisultatoEAD.txt")))
                    {
                        tw.WriteLine(this.MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
                else
                {
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione, "RisultatoEAD.txt")))
                    {
                        tw.WriteLine("OK|" + this.MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }

            }
            catch (Exception e)
            {
                // Any exception from writing the result file is passed to the caller. Errors
                // inside the steps are already caught by each step and turned into messages.
                throw e;
            }
        }

    }
}
