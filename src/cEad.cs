/*
 * Builds, signs and uploads a tab-separated excise accompanying-document file for one stock
 * document, and records each goods line in the MOVHHDAA table. PreparaInviaFile runs the steps in
 * a fixed order: LeggiImpostazioni, CaricaDocumento, ControllaParametri, PreparaNomeFlusso,
 * ScriviFlusso, FirmaFlusso, InviaFlusso. Each step runs only if the one before it returned true.
 * The steps pass data through instance fields, not through parameters, so a later step relies on
 * fields an earlier step filled in. Errors are appended to MessaggioRitorno, and the final text
 * goes to RisultatoEAD.txt, prefixed with "OK|" on success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using AcciseAuto.Classi;
using AcciseAuto.ModelDB;

namespace AcciseAuto
{
    public class cEad
    {

        /// <summary>
        /// Used as the first field of every goods record and tested by RecordTesta and
        /// ScriviFlusso. Because it is readonly and set here, the record count and the per-line
        /// goods records depend on this value.
        /// </summary>
        private readonly string TIPOFILE = "IE815";
        /// <summary>
        /// Appended to the plain file name to get the signed file that FirmaFlusso writes and
        /// InviaFlusso uploads; it is also the trailing part of the reply and outcome names.
        /// </summary>
        private readonly string ESTENSIONE_FIRMA = ".p7m";
        /// <summary>
        /// Forms the extension of the outgoing file together with a two-digit progressive, for
        /// example ".C01"; PreparaNomeFlusso probes these names to find a free one.
        /// </summary>
        private readonly string ESTENSIONE_INVIO = ".C";
        /// <summary>
        /// Reply-file marker: PreparaNomeFlusso builds "&lt;base&gt;.D&lt;nn&gt;.p7m", which
        /// InviaFlusso processes when no outcome file appears in time.
        /// </summary>
        private readonly string ESTENSIONE_RISPOSTA = ".D";
        /// <summary>
        /// Outcome-file marker: "&lt;base&gt;.J&lt;nn&gt;.p7m" is the name InviaFlusso waits for in
        /// the remote listing before processing the outcome.
        /// </summary>
        private readonly string ESTENSIONE_ESITO = ".J";
        /// <summary>
        /// Chosen in PreparaInviaFile. When true, CompilaDettaglioEAD writes weight and volume with
        /// six decimals instead of two and adds two extra empty fields to each goods record.
        /// </summary>
        private bool TracciatoFase4 = false;

        /// <summary>
        /// Connection to the program database, read only by LeggiImpostazioni for the REGPROP
        /// option.
        /// </summary>
        private string ConnessioneArcproc = "";
        /// <summary>
        /// Connection to the company database. Every step opens its own AZIENDADB context on it, so
        /// no entity tracking is shared between steps.
        /// </summary>
        private string ConnessioneAzienda = "";

        /// <summary>
        /// True only when the constructor receives exactly "REALE". It selects the target
        /// environment in InviaFlusso and also affects which layout options apply in
        /// PreparaInviaFile and CompilaDettaglioEAD.
        /// </summary>
        private bool AmbienteReale = false;

        /// <summary>
        /// Set by ControllaParametri only after the value checks out at four characters; it starts
        /// the file name and the header record.
        /// </summary>
        private string CodiceUA;

        /// <summary>
        /// These four values, together with CodiceDitta, form the key used to find TESTA and
        /// TESTADAA in CaricaDocumento.
        /// </summary>
        private string TipoDoc = "";
        private int AnnoDoc = 0;
        private string SerieDoc = "";
        private int NumeroDoc = 0;

        /// <summary>
        /// These name fields are all filled together by PreparaNomeFlusso and are only meaningful
        /// after it returns true; ScriviFlusso, FirmaFlusso and InviaFlusso read them.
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

        /// <summary>
        /// Working values used when writing the file. ControllaParametri copies them from the
        /// upper-case staging fields below, each only when its check passes, so they stay unset if
        /// validation fails.
        /// </summary>
        private string SezioneDoganale;
        private string CodiceUfficioDoganale;
        private string CodiceFiscalePartitaIva;
        private short ProgressivoSede;
        private string CartellaDestinazione;
        private string CodiceAccisa;
        private DateTime DataElaborazione;
        private int NumeroRecord;
        private int TipologiaGaranti;
        private string ContoGaranziaSpeditore;
        private string TipologiaGaranziaSpeditore;
        private string TipoImballaggio;
        private string UtenteTelematico;
        private string PasswordTelematico;
        private string FileCertificato;
        private string PasswordKeystore;

        /// <summary>
        /// Sender and place-of-dispatch values that CompilaDatiSpeditore and
        /// CompilaDatiLuogoSpedizione write verbatim; ControllaParametri trims them before storing.
        /// </summary>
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
        /// Entities loaded by CaricaDocumento. ANAGRA and DESTINAZIONE are then overwritten in
        /// memory with the destination data from TESTADAA, and no SaveChanges follows, so the
        /// changes never reach the database.
        /// </summary>
        private testmag TESTA;
        private TESTHHDAA TESTADAA;
        private anagra ANAGRA;
        private destdiv DESTINAZIONE;
        private tabstat STATO;
        private tabstat STATOACCISA;
        private tabvett VETTORE;
        private anagra VETTORE_FORN;
        private tabstat VETTORE_STATO;
        private TABHHAL ALIQUOTE;
        /// <summary>
        /// Only the document lines whose article has product code W200 or W300. The first element
        /// feeds the "A" record and the rest feed "C" records, so ScriviFlusso needs at least one
        /// element.
        /// </summary>
        private List<movmag> CORPO;
        /// <summary>
        /// CaricaDocumento creates these three lists empty. Each matching CompilaDati method writes
        /// the list count padded to three digits, then one lettered block per element.
        /// </summary>
        private List<cGaranti> GARANTI;
        private List<cDAU> DAU;
        private List<cCertificati> CERTIFICATI;
        private List<cTrasporto> TRASPORTO;

        /// <summary>
        /// Error and status text. Most steps append to it, but FirmaFlusso and a successful outcome
        /// lookup in InviaFlusso replace it entirely.
        /// </summary>
        public string MessaggioRitorno { get; set; }
        /// <summary>
        /// Must be set before PreparaInviaFile. Every company-database query filters on it, and its
        /// emptiness check in ControllaParametri runs only after CaricaDocumento has already
        /// queried with it.
        /// </summary>
        public string CodiceDitta { get; set; }

        /// <summary>
        /// Staging values filled by LeggiImpostazioni, either from the TABHHDIBE row or from the
        /// application settings. ControllaParametri validates them and copies them into the working
        /// fields.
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
        /// Running excise total for all qualifying lines. CaricaDocumento resets it to zero and
        /// CalcolaCauzione adds each line's amount unrounded; CompilaDatiGaranzia rounds it up
        /// again when writing.
        /// </summary>
        private decimal ImportoCauzione = 0;
        /// <summary>
        /// Backing field of ImportoCauzioneCalcolato, the cent-rounded guarantee amount reported to
        /// the caller and in RisultatoEAD.txt.
        /// </summary>
        private decimal importoCauzioneCalcolato;
        /// <summary>
        /// Read from the program option UMCartoneScatola, or empty if that option is absent. It is
        /// copied onto each line and article before their Quantita or Litri values are read.
        /// </summary>
        private string ELENCO_UM_SCATOLE;

        /// <summary>
        /// Set at the end of CaricaDocumento by rounding up to the cent: a total of 12.3401 becomes
        /// Ceiling(1234.01) = 1235, divided by 100 gives 12.35. It is also filled when
        /// SoloCalcoloCauzione skips the file steps.
        /// </summary>
        public decimal ImportoCauzioneCalcolato { get => importoCauzioneCalcolato; set => importoCauzioneCalcolato = value; }

        /// <summary>
        /// Only stores the document key and connections; no database is touched here.
        /// DataElaborazione is fixed to today at construction and then used in the file name and
        /// every record date.
        /// </summary>
        public cEad(string pAmbienteReale, string pTipoDoc, int pAnnoDoc, string pSerieDoc, int pNumeroDoc, string pConnessioneArcproc, string pConnessioneAzienda)
        {
            // Any value other than exactly "REALE", including different casing, selects the test
            // environment.
            AmbienteReale = pAmbienteReale == "REALE";
            TipoDoc = pTipoDoc;
            AnnoDoc = pAnnoDoc;
            SerieDoc = pSerieDoc;
            NumeroDoc = pNumeroDoc;
            DataElaborazione = DateTime.Today;
            MessaggioRitorno = "";
            NumeroRecord = 0;
            ConnessioneArcproc = pConnessioneArcproc;
            ConnessioneAzienda = pConnessioneAzienda;
        }

        #region CaricaDati

        /// <summary>
        /// Gestione lettura dati del documento
        /// </summary>
        /// <returns></returns>
        private bool CaricaDocumento()
        {
            // Fills TESTA, TESTADAA, ANAGRA, DESTINAZIONE, the state rows, the rates and CORPO,
            // and computes the guarantee along the way. Any exception, including one rethrown by
            // CalcolaCauzione, ends in the catch and a false result.
            bool Esito = false;
            destdiv DestAlternativa;
            artico Articolo;
            decimal ImportoAccisaUnitario;

            try
            {
                // Reset so that a second call on the same instance does not add to the previous
                // total.
                ImportoCauzione = 0;
                // One context serves all reads here. Entities changed below stay attached to it
                // but are discarded when it is disposed, because SaveChanges is never called.
                using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda))
                {

                    //Carica testata documento
                    TESTA = dbAzienda.dsTestmag.Where(f => f.tm_tipork == TipoDoc & f.tm_anno == AnnoDoc & f.tm_serie == SerieDoc & f.tm_numdoc == NumeroDoc & f.codditt == CodiceDitta).FirstOrDefault();
                    // The header and its DAA extension share the same key. Neither result is
                    // checked for null, so a missing record throws on the next dereference and the
                    // catch returns false.
                    TESTADAA = dbAzienda.dsTESTHHDAA.Where(f => f.tm_hhtipork == TipoDoc & f.tm_hhanno == AnnoDoc & f.tm_hhserie == SerieDoc & f.tm_hhnumdoc == NumeroDoc & f.codditt == CodiceDitta).FirstOrDefault();

                    //Carica destinazione merce
                    if (TESTA.tm_coddest != 0)
                    {
                        // A destination code of 0 on the header means no stored destination; in
                        // that case DESTINAZIONE keeps whatever value it had, which is null on a
                        // new instance.
                        DESTINAZIONE = dbAzienda.dsDestdiv.Where(f => f.dd_conto == TESTA.tm_conto & f.dd_coddest == TESTA.tm_coddest & f.codditt == CodiceDitta).FirstOrDefault();
                    }

                    //Carica anagrafica
                    ANAGRA = dbAzienda.dsAnagra.Where(f => f.an_conto == TESTA.tm_conto & f.codditt == CodiceDitta).FirstOrDefault();

                    //Controlla se c'è destinazione merce alternativa
                    if (ANAGRA.an_hhdestinead != 0)
                    {
                        DestAlternativa = dbAzienda.dsDestdiv.Where(f => f.dd_conto == TESTA.tm_conto & f.dd_coddest == ANAGRA.an_hhdestinead & f.codditt == CodiceDitta).FirstOrDefault();
                        // The alternative destination is applied only when the row exists; a code
                        // that matches no row leaves ANAGRA unchanged.
                        if (DestAlternativa != null)
                        {
                            ANAGRA.an_descr1 = (DestAlternativa.dd_nomdest ?? "").Trim();
                            ANAGRA.an_descr2 = (DestAlternativa.dd_nomdest2 ?? "").Trim();
                            ANAGRA.an_indir = (DestAlternativa.dd_inddest ?? "").Trim();
                            ANAGRA.an_cap = (DestAlternativa.dd_capdest ?? "").Trim();
                            ANAGRA.an_citta = (DestAlternativa.dd_locdest ?? "").Trim();
                            ANAGRA.an_stato = (DestAlternativa.dd_stato ?? "").Trim();
                            ANAGRA.an_hhaccisa = (DestAlternativa.dd_hhaccisa ?? "").Trim();
                        }
                    }
                    //Controlla se c'è luogo spedizione alternativa
                    if (ANAGRA.an_hhluogodestead != 0)
                    {
                        // The stored place of delivery replaces any destination chosen above, and
                        // may be null if the code matches no row; the null case is handled below.
                        DESTINAZIONE = dbAzienda.dsDestdiv.Where(f => f.dd_conto == TESTA.tm_conto & f.dd_coddest == ANAGRA.an_hhluogodestead & f.codditt == CodiceDitta).FirstOrDefault();
                        TESTA.tm_coddest = ANAGRA.an_hhluogodestead;
                    }

                    //Dati destinazione da testata
                    ANAGRA.an_hhtipodestinazione = TESTADAA.tm_hhtipodestinazione;
                    // From here on, the DAA header fields override the destination data on ANAGRA.
                    // Each value is null-coalesced and trimmed, so the record builders can call
                    // Trim on them without further checks.
                    ANAGRA.an_hhtipomessaggio = TESTADAA.tm_hhtipomessaggio;
                    ANAGRA.an_hhcertificatoesenzione = (TESTADAA.tm_hhcertificatoesenzione ?? "").Trim();
                    ANAGRA.an_hhufficiodestinazione = (TESTADAA.tm_hhufficiodestinazione ?? "").Trim();
                    ANAGRA.an_hhstatoaccisa = (TESTADAA.tm_hhstatoaccisa ?? "").Trim();
                    ANAGRA.an_descr1 = (TESTADAA.tm_hhdestdenominazione ?? "").Trim();
                    ANAGRA.an_descr2 = "";
                    ANAGRA.an_indir = (TESTADAA.tm_hhdestindirizzo ?? "").Trim();
                    ANAGRA.an_hhnumerocivico = (TESTADAA.tm_hhdestnumcivico ?? "").Trim();
                    ANAGRA.an_cap = (TESTADAA.tm_hhdestcap ?? "").Trim();
                    ANAGRA.an_citta = (TESTADAA.tm_hhdestcitta ?? "").Trim();
                    ANAGRA.an_stato = (TESTADAA.tm_hhdeststato ?? "").Trim();
                    ANAGRA.an_hhaccisa = (TESTADAA.tm_hhaccisa ?? "").Trim();

                    // An empty destdiv is created when nothing was found, so that the
                    // place-of-delivery fields from TESTADAA can be stored. The header's
                    // destination code is then forced to a non-zero value, which makes
                    // CompilaDatiLuogoDestinazione read DESTINAZIONE.
                    if (DESTINAZIONE == null) DESTINAZIONE = new destdiv();
                    DESTINAZIONE.dd_hhaccisa = (TESTADAA.tm_hhaccisa2 ?? "").Trim();
                    DESTINAZIONE.dd_nomdest = (TESTADAA.tm_hhluogodestdenominazione ?? "").Trim();
                    DESTINAZIONE.dd_nomdest2 = "";
                    DESTINAZIONE.dd_inddest = (TESTADAA.tm_hhluogodestindirizzo ?? "").Trim();
                    DESTINAZIONE.dd_hhnumerocivico = (TESTADAA.tm_hhluogodestnumcivico ?? "").Trim();
                    DESTINAZIONE.dd_capdest = (TESTADAA.tm_hhluogodestcap ?? "").Trim();
                    DESTINAZIONE.dd_locdest = (TESTADAA.tm_hhluogodestcitta ?? "").Trim();
                    DESTINAZIONE.dd_stato = (TESTADAA.tm_hhluogodeststato ?? "").Trim();

                    //Storna eventuale codice destinazione per bypassare controlli
                    TESTA.tm_coddest = 99;

                    //Carica stato di appartenenza
                    if (ANAGRA.an_hhtipodestinazione == 6)
                        STATO = dbAzienda.dsTabstat.Where(f => f.tb_codstat == "EX").FirstOrDefault();
                    else
                        STATO = dbAzienda.dsTabstat.Where(f => f.tb_codstat == ANAGRA.an_stato).FirstOrDefault();
                    // The excise state defaults to the destination state. For destination type 6,
                    // that state is the row with code "EX" rather than the customer's state.
                    if (!String.IsNullOrWhiteSpace(ANAGRA.an_hhstatoaccisa))
                    {
                        STATOACCISA = dbAzienda.dsTabstat.Where(f => f.tb_codstat == ANAGRA.an_hhstatoaccisa).FirstOrDefault();
                    }
                    else
                    {
                        STATOACCISA = STATO;
                    }

                    // The rate row must cover the document date inclusively at both ends. It is
                    // looked up first by the EU abbreviation and then by the internal state code.
                    // If no state row is found, ALIQUOTE stays null and CalcolaCauzione adds
                    // nothing.
                    if (STATOACCISA != null)
                    {
                        ALIQUOTE = dbAzienda.dsTABHHAL.Where(f => f.tb_codstat == STATOACCISA.tb_siglacee && f.tb_iniz <= TESTA.tm_datdoc && f.tb_fine >= TESTA.tm_datdoc & f.codditt == CodiceDitta).FirstOrDefault();
                        if (ALIQUOTE == null)
                        {
                            ALIQUOTE = dbAzienda.dsTABHHAL.Where(f => f.tb_codstat == STATOACCISA.tb_codstat && f.tb_iniz <= TESTA.tm_datdoc & f.codditt == CodiceDitta && f.tb_fine >= TESTA.tm_datdoc).FirstOrDefault();
                        }
                    }


                    //Carica vettore di trasporto
                    VETTORE = dbAzienda.dsTabvett.Where(f => f.tb_codvett == TESTA.tm_vettor & f.codditt == CodiceDitta).FirstOrDefault();
                    // A carrier code of 0 on the carrier row means no linked supplier record, so
                    // no carrier state is loaded.
                    if (VETTORE != null && VETTORE.tb_codforn != 0)
                    {
                        //Se c'è un codice trasportatore cerca l'anagrafica
                        VETTORE_FORN = dbAzienda.dsAnagra.Where(f => f.an_conto == VETTORE.tb_codforn & f.codditt == CodiceDitta).FirstOrDefault();
                        if (String.IsNullOrWhiteSpace(VETTORE_FORN.an_stato) | VETTORE_FORN.an_stato == "I" | VETTORE_FORN.an_stato == "IT") //l'anagrafica del trasportatore non sempre ha lo stato compilato ed è usata "IT" invece che "I"
                            VETTORE_STATO = dbAzienda.dsTabstat.Where(f => f.tb_codstat == VETTORE_FORN.an_stato).FirstOrDefault();
                    }

                    //Ciclo sulle righe per estrapolare le righe della merce
                    CORPO = new List<movmag>();
                    // Iterates the header's line navigation collection. Lines whose article is
                    // missing or has a product code other than W200 or W300 are skipped, so they
                    // appear neither in the file nor in the guarantee.
                    foreach (movmag ele in TESTA.dsMovmag)
                    {
                        // Set before any quantity property of the line is read, both here and
                        // again in ScriviFlusso.
                        ele.ELENCO_UM_SCATOLE = ELENCO_UM_SCATOLE;
                        //Carica indicazioni articolo
                        Articolo = dbAzienda.dsArtico.Where(f => f.ar_codart == ele.mm_codart & f.codditt == ele.codditt).FirstOrDefault();

                        // CalcolaCauzione treats W300 as still wine. Any other code reaching it,
                        // which here can only be W200, takes the sparkling-wine branch.
                        if (Articolo != null && Articolo.ar_hhcpa != null && (Articolo.ar_hhcpa == "W200" | Articolo.ar_hhcpa == "W300"))
                        {
                            ele.artico = Articolo;
                            ele.Unmis = Articolo.ar_unmis;
                            ele.Qtacon2 = Articolo.ar_qtacon2;
                            Articolo.ELENCO_UM_SCATOLE = ELENCO_UM_SCATOLE;

                            // The list holds a reference to the line, so the note and excise
                            // values set after Add still appear in CORPO.
                            CORPO.Add(ele);
                            // The line description becomes the note; CompilaDettaglioEAD writes it
                            // with language "it" whenever it is not empty.
                            ele.mm_note = ele.mm_descr;

                            ImportoAccisaUnitario = 0;
                            // The volume passed is Quantita times the article's Litri, for example
                            // 12 units of 0.75 giving 9 litres. ImportoCauzione accumulates across
                            // lines through ref, while ImportoAccisaUnitario receives only this
                            // line's amount.
                            CalcolaCauzione(Articolo.ar_hhcpa, Articolo.ar_hhgradalc, ele.Quantita * Articolo.Litri, ref ImportoCauzione, ref ImportoAccisaUnitario);

                            // Stored on the line so ScriviRigaEAD can save it as
                            // mm_accisaerariale.
                            ele.ImportoAccisa = ImportoAccisaUnitario;//Accisa calcolata sulla quantità del documento
                        }
                    }

                    // Set before the rounding and list creation below; an exception in those
                    // statements still turns the result false through the catch.
                    Esito = true;
                    // Rounds up, not to nearest: 30.0001 becomes 30.01.
                    ImportoCauzioneCalcolato = Math.Ceiling(ImportoCauzione * 100) / 100;


                    DAU = new List<cDAU>();
                    CERTIFICATI = new List<cCertificati>();
                    GARANTI = new List<cGaranti>();
                    // A single transport entry built from TESTADAA fields. The info and language
                    // fields are trimmed without a null check, so a null there throws and fails
                    // the load.
                    TRASPORTO = new List<cTrasporto>
    {
        new cTrasporto(1, TESTADAA.tm_hhtrasportounita, TESTADAA.tm_hhtrasportotarga,"","","",TESTADAA.tm_hhtrasportoinfo.Trim(),TESTADAA.tm_hhtrasportoinfolingua.Trim()),
    };
                }

            }
            catch (Exception x)
            {
                // The message includes the stack trace, and the caller stops the pipeline on
                // false.
                Esito = false;
                MessaggioRitorno += "Errore CaricaDocumento: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Metodo per calcolare il totale cauzioni secondo aliquote riportate su TABHHAL
        /// </summary>
        private void CalcolaCauzione(string TipoVino, decimal GradoVino, decimal Litri, ref decimal ImportoAccisaTotale, ref decimal ImportoAccisa)
        {
            // Rates of 999 or more are treated as not configured, just like zero or null ones.
            int MAX_ALIQUOTA = 999;
            decimal ImportoAccisaLitroIpotetico;
            ImportoAccisaLitroIpotetico = 0;
            ImportoAccisa = 0;
            try
            {
                if (ALIQUOTE != null)
                {
                    // 999 doubles as the "no band chosen yet" marker. Each band below is applied
                    // only while the marker is still present, so the first band whose range
                    // matches and whose rate lies strictly between 0 and 999 wins.
                    ImportoAccisaLitroIpotetico = 999m;
                    // W300 uses the tb_alvs rate columns; everything else uses the tb_alvt columns
                    // in the same band order.
                    if (TipoVino == "W300")/*VINI*/
                    {
                        /*VINI TRANQUILLI*/
                        if (GradoVino == 0)/*VINI TRANQUILLI*/
                        {
                            // With a grade of exactly zero, the generic rate is applied directly.
                            // The rate is multiplied by litres divided by 1000: 1500 litres at a
                            // rate of 20 gives 1.5 × 20 = 30.0000.
                            ImportoAccisa = Math.Round((Litri / 1000) * ALIQUOTE.tb_alvs.Value, 4, MidpointRounding.AwayFromZero);
                        }
                        else/*VINI TRANQUILLI SOPRA LO 0%*/
                        {
                            // The bands overlap, so order decides. With grade 5.5 and both
                            // tb_alvs4 and tb_alvs5 set, the 2.8–5.5 band is reached first and
                            // wins; with grade 6, band 2 (1.2–6) wins over band 15 if tb_alvs2 is
                            // set.
                            if ((GradoVino <= 8.5m) & (ALIQUOTE.tb_alvs1.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs1 < MAX_ALIQUOTA))/*VINI TRANQUILLI FINO ALL'8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs1.Value;
                            }
                            // The sentinel check uses && while the range checks use the
                            // non-short-circuit &. Every comparison is evaluated, but the nullable
                            // rate comparisons cannot throw.
                            if ((GradoVino >= 1.2m) & (GradoVino <= 6) & (ALIQUOTE.tb_alvs2.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs2 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 1,2% AL 6%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs2.Value;
                            }
                            if ((GradoVino >= 1.2m) & (GradoVino <= 2.8m) & (ALIQUOTE.tb_alvs3.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs3 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 1,2% AL 2,8%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs3.Value;
                            }
                            if ((GradoVino >= 2.8m) & (GradoVino <= 5.5m) & (ALIQUOTE.tb_alvs4.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs4 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 2,8% AL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs4.Value;
                            }
                            if ((GradoVino >= 5.5m) & (GradoVino <= 8) & (ALIQUOTE.tb_alvs5.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs5 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 5,5% AL 8%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs5.Value;
                            }
                            // Bands without a lower bound also match grades below 1.2, so for a
                            // grade of 1.0 the first configured band among tb_alvs1, tb_alvs6,
                            // tb_alvs7 and tb_alvs11 is chosen.
                            if ((GradoVino < 6) & (ALIQUOTE.tb_alvs6.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs6 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DEL 6%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs6.Value;
                            }
                            if ((GradoVino < 5.5m) & (ALIQUOTE.tb_alvs7.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs7 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DEL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs7.Value;
                            }
                            if ((GradoVino >= 1.2m) & (GradoVino <= 4) & (ALIQUOTE.tb_alvs8.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs8 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 1,2% AL 4%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs8.Value;
                            }
                            if ((GradoVino >= 4) & (GradoVino <= 5.5m) & (ALIQUOTE.tb_alvs9.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs9 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 4% AL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs9.Value;
                            }
                            if ((GradoVino >= 5.5m) & (GradoVino <= 8.5m) & (ALIQUOTE.tb_alvs10.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs10 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 5,5% AL 8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs10.Value;
                            }
                            if ((GradoVino < 2.25m) & (ALIQUOTE.tb_alvs11.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs11 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DEL 2,25%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs11.Value;
                            }
                            if ((GradoVino >= 2.25m) & (GradoVino <= 4.5m) & (ALIQUOTE.tb_alvs12.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs12 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 2,25% AL 4,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs12.Value;
                            }
                            if ((GradoVino >= 4.5m) & (GradoVino <= 7) & (ALIQUOTE.tb_alvs13.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs13 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 4,5% AL 7%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs13.Value;
                            }
                            if ((GradoVino >= 7) & (GradoVino <= 8.5m) & (ALIQUOTE.tb_alvs14.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs14 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI MINORI DAL 7% AL 8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs14.Value;
                            }
                            // For a typical grade such as 12, only this band can match: with
                            // tb_alvs15 = 20 and 1500 litres, the amount is 30. Grades above 22
                            // match no band and fall back to the generic rate.
                            if ((GradoVino >= 6) & (GradoVino <= 15) & (ALIQUOTE.tb_alvs15.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs15 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 6% AL 15%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs15.Value;
                            }
                            if ((GradoVino >= 15) & (GradoVino <= 22) & (ALIQUOTE.tb_alvs16.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvs16 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI TRANQUILLI DAL 15% AL 22%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs16.Value;
                            }

                            // If no band matched, the generic rate is used. tb_alvs.Value throws
                            // when it is null, and the catch then fails the document load.
                            if ((ImportoAccisaLitroIpotetico == 999))/*Se non ho selezionato l'importo per fascia uso quello generico*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvs.Value;
                            }
                            // Rounded to four decimals with ties going away from zero: 50 litres
                            // at a rate of 0.001 gives 0.00005, which becomes 0.0001 rather than
                            // the banker's result 0.0000.
                            ImportoAccisa = Math.Round((Litri / 1000) * ImportoAccisaLitroIpotetico, 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    else/*VINI SPUMANTI*/
                    {
                        /*VINI SPUMANTI*/
                        if (GradoVino == 0)/*VINI SPUMANTI*/
                        {
                            // Sparkling wines with a grade of zero use the generic tb_alvt rate
                            // directly; if that column is null, Value throws and the catch
                            // rethrows.
                            ImportoAccisa = Math.Round((Litri / 1000) * ALIQUOTE.tb_alvt.Value, 4, MidpointRounding.AwayFromZero);
                        }
                        else/*VINI SPUMANTI SOPRA LO 0%*/
                        {
                            // Same sixteen bands and the same first-match-wins order as the
                            // still-wine branch, reading the tb_alvt columns.
                            if ((GradoVino <= 8.5m) & (ALIQUOTE.tb_alvt1.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt1 < MAX_ALIQUOTA))/*VINI SPUMANTI FINO ALL'8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt1.Value;
                            }
                            if ((GradoVino >= 1.2m) & (GradoVino <= 6) & (ALIQUOTE.tb_alvt2.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt2 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 1,2% AL 6%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt2.Value;
                            }
                            if ((GradoVino >= 1.2m) & (GradoVino <= 2.8m) & (ALIQUOTE.tb_alvt3.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt3 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 1,2% AL 2,8%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt3.Value;
                            }
                            if ((GradoVino >= 2.8m) & (GradoVino <= 5.5m) & (ALIQUOTE.tb_alvt4.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt4 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 2,8% AL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt4.Value;
                            }
                            if ((GradoVino >= 5.5m) & (GradoVino <= 8) & (ALIQUOTE.tb_alvt5.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt5 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 5,5% AL 8%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt5.Value;
                            }
                            if ((GradoVino < 6) & (ALIQUOTE.tb_alvt6.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt6 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DEL 6%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt6.Value;
                            }
                            if ((GradoVino < 5.5m) & (ALIQUOTE.tb_alvt7.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt7 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DEL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt7.Value;
                            }
                            if ((GradoVino >= 1.2m) & (GradoVino <= 4) & (ALIQUOTE.tb_alvt8.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt8 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 1,2% AL 4%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt8.Value;
                            }
                            if ((GradoVino >= 4) & (GradoVino <= 5.5m) & (ALIQUOTE.tb_alvt9.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt9 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 4% AL 5,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt9.Value;
                            }
                            if ((GradoVino >= 5.5m) & (GradoVino <= 8.5m) & (ALIQUOTE.tb_alvt10.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt10 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 5,5% AL 8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt10.Value;
                            }
                            if ((GradoVino < 2.25m) & (ALIQUOTE.tb_alvt11.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt11 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DEL 2,25%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt11.Value;
                            }
                            if ((GradoVino >= 2.25m) & (GradoVino <= 4.5m) & (ALIQUOTE.tb_alvt12.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt12 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 2,25% AL 4,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt12.Value;
                            }
                            if ((GradoVino >= 4.5m) & (GradoVino <= 7) & (ALIQUOTE.tb_alvt13.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt13 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 4,5% AL 7%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt13.Value;
                            }
                            if ((GradoVino >= 7) & (GradoVino <= 8.5m) & (ALIQUOTE.tb_alvt14.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt14 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI MINORI DAL 7% AL 8,5%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt14.Value;
                            }
                            if ((GradoVino >= 6) & (GradoVino <= 15) & (ALIQUOTE.tb_alvt15.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt15 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 6% AL 15%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt15.Value;
                            }
                            if ((GradoVino >= 15) & (GradoVino <= 22) & (ALIQUOTE.tb_alvt16.GetValueOrDefault() > 0) & (ALIQUOTE.tb_alvt16 < MAX_ALIQUOTA) && (ImportoAccisaLitroIpotetico == 999))/*VINI SPUMANTI DAL 15% AL 22%*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt16.Value;
                            }

                            // As in the still-wine branch, a missing band match falls back to the
                            // generic rate, and a null generic rate throws and fails the load.
                            if ((ImportoAccisaLitroIpotetico == 999))/*Se non ho selezionato l'importo per fascia uso quello generico*/
                            {
                                ImportoAccisaLitroIpotetico = ALIQUOTE.tb_alvt.Value;
                            }
                            // Same four-decimal, away-from-zero rounding as the still-wine branch.
                            ImportoAccisa = Math.Round((Litri / 1000) * ImportoAccisaLitroIpotetico, 4, MidpointRounding.AwayFromZero);
                        }
                    }
                    // Runs only when a rate row exists. Without one, the line's amount stays 0 and
                    // the total is unchanged, and ControllaParametri later reports the missing
                    // rates.
                    ImportoAccisaTotale = ImportoAccisaTotale + ImportoAccisa;/*Per utilizzo chiamante*/
                }
            }
            catch (Exception x)
            {
                // The error is appended here and then rethrown, so CaricaDocumento's catch adds a
                // second message for the same failure.
                MessaggioRitorno += "Errore calcolo cauzione: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
                throw;
            }
        }


        #endregion

        #region Fattorino Documenti
        /// <summary>
        /// Legge le impostazioni di connessione del documento
        /// </summary>
        /// <returns></returns>
        private bool LeggiImpostazioni()
        {
            // Reports false only on an exception. Missing values are not checked here but in
            // ControllaParametri.
            bool Esito = true;
            REGPROP Impostazioni;
            TABHHDIBE parametriEAD;
            try
            {
                //Legge i parametri impostati nel programma
                using (ARCPROCDB dbArcproc = new ARCPROCDB(ConnessioneArcproc))
                {
                    // Lists the units treated as boxes or cartons; an absent option leaves the
                    // list empty rather than null.
                    Impostazioni = dbArcproc.dsREGPROP.Where(f => f.rp_liv1 == "BS15TELE" & f.rp_liv2 == "OPZIONI" & f.rp_nomprop == "UMCartoneScatola").FirstOrDefault();
                    if (Impostazioni != null)
                    {
                        ELENCO_UM_SCATOLE = Impostazioni.rp_valprop;
                    }
                    else
                    {
                        ELENCO_UM_SCATOLE = "";
                    }
                }

                //Cerca nel database i parametri EAD
                using (AZIENDADB dbData = new AZIENDADB(ConnessioneAzienda))
                {
                    // Parameter set 1 for the company takes full precedence. Only when it is
                    // absent are all values read from the application settings instead; the two
                    // sources are never combined.
                    parametriEAD = dbData.dsTABHHDIBE.Where(f => f.tb_coddibe == 1 & f.codditt == CodiceDitta).FirstOrDefault();
                    if (parametriEAD != null)
                    {
                        SPEDITORECFPIVA = parametriEAD.tb_codfiscpariva;
                        SPEDITOREACCISA = parametriEAD.tb_codacc;
                        SPEDITOREDENOMINAZIONE = parametriEAD.tb_speditoredenominazione;
                        SPEDITORELOCALITA = parametriEAD.tb_speditorelocalita;
                        SPEDITORECAP = parametriEAD.tb_speditorecap;
                        SPEDITORENUMEROCIVICO = parametriEAD.tb_speditorenumerocivico;
                        SPEDITOREINDIRIZZO = parametriEAD.tb_speditoreindirizzo;
                        SPEDITORECONTOGARANZIA = parametriEAD.tb_speditorecontogaranzia;
                        // A null guarantor type in the parameter row throws here and the method
                        // returns false.
                        TIPOLOGIAGARANTI = parametriEAD.tb_tipologiagaranti.Value;
                        SPEDITORETIPOLOGIAGARANZIA = parametriEAD.tb_speditoretipologiagaranzia;
                        LUOGOSPEDLOCALITA = parametriEAD.tb_luogospedlocalita;
                        LUOGOSPEDCAP = parametriEAD.tb_luogospedcap;
                        LUOGOSPEDNUMEROCIVICO = parametriEAD.tb_luogospednumerocivico;
                        LUOGOSPEDINDIRIZZO = parametriEAD.tb_luogospedindirizzo;
                        LUOGOSPEDACCISA = parametriEAD.tb_luogospedaccisa;
                        LUOGOSPEDDENOMINAZIONE = parametriEAD.tb_luogospeddenominazione;
                        PROGRESSIVOSEDE = parametriEAD.tb_progressivosede;
                        // A value that does not parse as a short, such as "abc" or an empty
                        // string, falls back to 1. The header record then shows it as "001".
                        if (short.TryParse(PROGRESSIVOSEDE, out short tempProgressivo))
                        {
                            ProgressivoSede = tempProgressivo;
                        }
                        else
                        {
                            ProgressivoSede = 1;
                        }
                        CODICEUA = parametriEAD.tb_codiceua;
                        UTENTETELEMATICO = parametriEAD.tb_utentetelematico;
                        PASSWORDKEYSTORE = parametriEAD.tb_passwordkeystore;
                        PASSWORDTELEMATICO = parametriEAD.tb_passwordtelematico;
                        TIPOIMBALLAGGIO = parametriEAD.tb_tipoimballaggio;
                        FILECERTIFICATO = parametriEAD.tb_filecertificato;
                        CARTELLADESTINAZIONE = parametriEAD.tb_cartelladestinazione;
                        UFFICIODOGANALE = parametriEAD.tb_ufficiodoganale;
                        SEZIONEDOGANALE = parametriEAD.tb_sezionedoganale;
                    }
                    else
                    {
                        //Non ci sono impostazioni nel database uso quelle scritte nella dll
                        CARTELLADESTINAZIONE = Properties.Settings.Default.CartellaDestinazione;
                        // Settings fallback: the progressive and guarantor type arrive here
                        // already typed, so none of the parsing used for the database row applies.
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
            catch (Exception x)
            {
                // Any exception stops the pipeline before the document is loaded.
                Esito = false;
                MessaggioRitorno += "Errore LeggiImpostazioni: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Controllo parametri per sapere se tutto il necessario per preparare il file
        /// </summary>
        /// <returns></returns>
        private bool ControllaParametri()
        {
            // Every check runs even after one fails, so the caller receives the full list of
            // missing items in a single message.
            bool Esito = true;
            try
            {
                // The document has already been loaded with this company code by this point, so
                // this check only reports the problem afterwards.
                if (String.IsNullOrEmpty(CodiceDitta))
                {
                    MessaggioRitorno += "Non è stato impostato il codice ditta" + Environment.NewLine;
                    Esito = false;
                }
                // An empty folder setting also fails the Directory.Exists test that follows, so
                // the same message is added twice.
                if (String.IsNullOrEmpty(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine;
                    Esito = false;
                }
                // A missing folder leaves CartellaDestinazione unset, and the final write of
                // RisultatoEAD.txt then goes to the working folder.
                if (!Directory.Exists(CARTELLADESTINAZIONE))
                {
                    MessaggioRitorno += "Manca la cartella di destinazione" + Environment.NewLine;
                    Esito = false;
                }
                else
                {
                    CartellaDestinazione = CARTELLADESTINAZIONE;
                }
                if (String.IsNullOrEmpty(SPEDITORECFPIVA))
                {
                    MessaggioRitorno += "Manca il codice fiscale/partita iva dell'utente abilitato (speditore). " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceFiscalePartitaIva = SPEDITORECFPIVA;
                if (String.IsNullOrEmpty(SPEDITOREACCISA))
                {
                    MessaggioRitorno += "Manca il codice accisa dell'utente abilitato (speditore). " + Environment.NewLine;
                    Esito = false;
                }
                else
                {
                    CodiceAccisa = SPEDITOREACCISA;
                    SpeditoreCodiceIdentificativo = SPEDITOREACCISA;
                }
                // Exactly four characters are required, so "AB1" and "AB123" are both rejected;
                // the value starts every file name and the header record.
                if (String.IsNullOrEmpty(CODICEUA))
                {
                    MessaggioRitorno += "Manca il codice dell'utente abilitato. " + Environment.NewLine;
                    Esito = false;
                }
                else if (CODICEUA.Length != 4)
                {
                    MessaggioRitorno += "Lunghezza errata codice utente abilitato. Deve essere di 4 caratteri. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceUA = CODICEUA;
                if (String.IsNullOrEmpty(SEZIONEDOGANALE))
                {
                    MessaggioRitorno += "Manca il codice sezione doganale. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SezioneDoganale = SEZIONEDOGANALE;
                if (String.IsNullOrEmpty(UFFICIODOGANALE))
                {
                    MessaggioRitorno += "Manca il codice ufficio doganale. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    CodiceUfficioDoganale = UFFICIODOGANALE;
                if (String.IsNullOrEmpty(SPEDITOREDENOMINAZIONE))
                {
                    MessaggioRitorno += "Manca la denominazione dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreDenominazione = SPEDITOREDENOMINAZIONE.Trim();
                if (String.IsNullOrEmpty(SPEDITOREINDIRIZZO))
                {
                    MessaggioRitorno += "Manca l'indirizzo dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreIndirizzo = SPEDITOREINDIRIZZO.Trim();
                if (String.IsNullOrEmpty(SPEDITORENUMEROCIVICO))
                {
                    MessaggioRitorno += "Manca il numero civico dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreNumeroCivico = SPEDITORENUMEROCIVICO.Trim();
                if (String.IsNullOrEmpty(SPEDITORECAP))
                {
                    MessaggioRitorno += "Manca il CAP dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreCAP = SPEDITORECAP.Trim();
                if (String.IsNullOrEmpty(SPEDITORELOCALITA))
                {
                    MessaggioRitorno += "Manca la città dello speditore. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    SpeditoreCitta = SPEDITORELOCALITA.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDACCISA))
                {
                    MessaggioRitorno += "Manca il codice accisa del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCodiceIdentificativo = LUOGOSPEDACCISA.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDDENOMINAZIONE))
                {
                    MessaggioRitorno += "Manca la denominazione del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneDenominazione = LUOGOSPEDDENOMINAZIONE.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDINDIRIZZO))
                {
                    MessaggioRitorno += "Manca l'indirizzo del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneIndirizzo = LUOGOSPEDINDIRIZZO.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDNUMEROCIVICO))
                {
                    MessaggioRitorno += "Manca il numero civico del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneNumeroCivico = LUOGOSPEDNUMEROCIVICO.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDCAP))
                {
                    MessaggioRitorno += "Manca il CAP del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCAP = LUOGOSPEDCAP.Trim();
                if (String.IsNullOrEmpty(LUOGOSPEDLOCALITA))
                {
                    MessaggioRitorno += "Manca la città del luogo spedizione. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    LuogoSpedizioneCitta = LUOGOSPEDLOCALITA.Trim();
                // Zero is read as "not configured", whether it came from the database row or from
                // the settings.
                if (TIPOLOGIAGARANTI == 0)
                {
                    MessaggioRitorno += "Manca la tipologia dei garanti. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    TipologiaGaranti = TIPOLOGIAGARANTI;
                // Copied without checks. If the account is blank, CompilaDatiGaranzia writes a
                // blank account, no guarantee type and an amount of 0.00.
                ContoGaranziaSpeditore = SPEDITORECONTOGARANZIA;
                TipologiaGaranziaSpeditore = SPEDITORETIPOLOGIAGARANZIA;
                if (String.IsNullOrEmpty(TIPOIMBALLAGGIO))
                {
                    MessaggioRitorno += "Manca il tipo imballaggio per gli articoli. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    TipoImballaggio = TIPOIMBALLAGGIO.Trim();
                if (String.IsNullOrEmpty(UTENTETELEMATICO))
                {
                    MessaggioRitorno += "Manca il nome utente per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    UtenteTelematico = UTENTETELEMATICO.Trim();
                if (String.IsNullOrEmpty(PASSWORDTELEMATICO))
                {
                    MessaggioRitorno += "Manca la password per l'accesso al sistema telematico dell'Agenzia. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    PasswordTelematico = PASSWORDTELEMATICO.Trim();
                // The certificate file must exist on disk at this moment; only then is its path
                // kept for FirmaFlusso.
                if (String.IsNullOrEmpty(FILECERTIFICATO) || !File.Exists(FILECERTIFICATO))
                {
                    MessaggioRitorno += "Manca il file certificato (P12) per la firma dei file. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    FileCertificato = FILECERTIFICATO.Trim();
                if (String.IsNullOrEmpty(PASSWORDKEYSTORE))
                {
                    MessaggioRitorno += "Manca la password per la firma dei file. " + Environment.NewLine;
                    Esito = false;
                }
                else
                    PasswordKeystore = PASSWORDKEYSTORE.Trim();
                // The message adds the destination and excise state codes so the user can see
                // which state coding lacks rates.
                if (ALIQUOTE == null)
                {
                    MessaggioRitorno += "Mancano le aliquote per il calcolo dell'accisa. Controllare la codifica dello stato estero. " + STATO.tb_codstat + " " + STATOACCISA.tb_codstat + Environment.NewLine;
                    Esito = false;
                }
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore ControllaParametri: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Funzione per preparare il nome del file da trasmettere
        /// </summary>
        /// <returns></returns>
        private bool PreparaNomeFlusso()
        {
            // Tries progressives 1 to 98 for today's date and takes the first name not present in
            // the destination folder. If .C01 and .C02 already exist, .C03 is used.
            bool Esito = false;
            int NumeroProgressivoFile = 0; //Conta i file esistenti a parità di giorno

            NomeCompletoFlusso = "";
            try
            {
                //Prepara nome file
                for (int i = 1; i < 99; i++)
                {
                    // With CodiceUA "AB12" and a date in March on day 05, the first candidate is
                    // "AB120305.C01". Only the unsigned file counts as occupying a slot.
                    string NomeFileDaVerificare = CodiceUA + DataElaborazione.ToString("MMdd") + ESTENSIONE_INVIO + i.ToString("00");
                    if (!File.Exists(Path.Combine(CartellaDestinazione, NomeFileDaVerificare)))
                    {
                        NomeCompletoFlusso = Path.Combine(CartellaDestinazione, NomeFileDaVerificare);
                        NumeroProgressivoFile = i;
                        break;
                    }
                }
                // Stays empty only when every probed name was taken.
                if (NomeCompletoFlusso != "")
                {
                    NomeFlusso = Path.GetFileName(NomeCompletoFlusso);
                    NomeFlussoP7M = NomeFlusso + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M = NomeCompletoFlusso + ESTENSIONE_FIRMA;
                    NomeFlussoSenzaEstensione = Path.GetFileNameWithoutExtension(NomeFlusso);
                    // The base name drops the ".C01" extension, so this gives "AB120305.D01.p7m";
                    // the outcome name is "AB120305.J01.p7m" on the same pattern.
                    NomeFlussoP7M_RISPOSTA = NomeFlussoSenzaEstensione + ESTENSIONE_RISPOSTA + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_RISPOSTA = Path.Combine(CartellaDestinazione, NomeFlussoP7M_RISPOSTA);
                    NomeFlussoP7M_ESITO = NomeFlussoSenzaEstensione + ESTENSIONE_ESITO + NumeroProgressivoFile.ToString("00") + ESTENSIONE_FIRMA;
                    NomeCompletoFlussoP7M_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO);
                    // Local outcome path: lower-cased and with ".p7m" removed, for example
                    // "ab120305.j01".
                    NomeCompletoFlusso_ESITO = Path.Combine(CartellaDestinazione, NomeFlussoP7M_ESITO.ToLower().Replace(ESTENSIONE_FIRMA, ""));
                    Esito = true;
                }
                else
                {
                    // The error text says there are too many files for the same day.
                    Esito = false;
                    MessaggioRitorno += "Errore PreparaNomeFlusso: troppi file nello stesso giorno." + Environment.NewLine;
                }
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore PreparaNomeFlusso: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Scrive l'effettivo file IE815 e l'IE819
        /// </summary>
        /// <returns></returns>
        private bool ScriviFlusso()
        {
            bool Esito = false;
            try
            {
                // Removes any MOVHHDAA rows saved by an earlier run for this document, because
                // each goods record written below inserts a fresh row. CORPO[0] throws when no
                // line qualified, and the catch reports it.
                Esito = CancellaRigheEAD(CORPO[0].mm_tipork, CORPO[0].mm_anno, CORPO[0].mm_serie, CORPO[0].mm_numdoc);
                if (Esito)//Cancello le righe del documento
                {
                    // FileMode.Create overwrites a leftover file with the same name. ASCII
                    // encoding replaces any non-ASCII character, such as an accented letter, with
                    // "?".
                    FileStream Flusso = new FileStream(NomeCompletoFlusso, FileMode.Create);
                    using (TextWriter tw = new StreamWriter(Flusso, Encoding.ASCII))
                    {
                        // The header counts CORPO, so CORPO must be complete before this call.
                        string Riga = RecordTesta();
                        tw.WriteLine(Riga);

                        // The first goods line goes into the "A" record together with all
                        // document-level sections; every further line gets its own "C" record.
                        if (TIPOFILE == "IE815")
                        {
                            // An empty string is RecordEAD's error signal.
                            Riga = RecordEAD(CORPO[0], 1);
                            if (Riga == "")
                                throw new Exception("Errore RecordEAD");
                            tw.WriteLine(Riga);

                            if (CORPO.Count() > 1)
                            {
                                // For three lines the file holds the header, an "A" record for
                                // detail 001, then "C" records numbered 0003 and 0004 carrying
                                // details 002 and 003.
                                for (int Item = 1; Item <= CORPO.Count() - 1; Item++)
                                {
                                    movmag Doc = CORPO[Item];
                                    // Set again before CompilaDettaglioEAD reads Quantita and
                                    // Litri for this line.
                                    Doc.ELENCO_UM_SCATOLE = ELENCO_UM_SCATOLE;
                                    Doc.artico.ELENCO_UM_SCATOLE = ELENCO_UM_SCATOLE;
                                    StringBuilder ParzialeRigaEAD = new StringBuilder(500);
                                    ParzialeRigaEAD.Append(TIPOFILE);
                                    ParzialeRigaEAD.Append(CodiceAccisa.PadRight(18, ' '));
                                    ParzialeRigaEAD.Append(TESTADAA.tm_hhnumdaa.PadRight(22, ' '));
                                    ParzialeRigaEAD.Append(DataElaborazione.ToString("yyyyMMdd"));
                                    ParzialeRigaEAD.Append("C");
                                    ParzialeRigaEAD.Append("\t");
                                    // The record number in the prefix runs one ahead of the detail
                                    // number passed below, because record 0001 is the header.
                                    ParzialeRigaEAD.Append((Item + 2).ToString().PadLeft(4, '0'));
                                    ParzialeRigaEAD.Append("\t");

                                    // CompilaDettaglioEAD also inserts the database row, so a
                                    // failing insert stops the file here as well.
                                    Esito = CompilaDettaglioEAD(ParzialeRigaEAD, Doc, Item + 1);
                                    if (!Esito)
                                    {
                                        throw new Exception("Errore CompilaDettaglioEAD");
                                    }
                                    Riga = ParzialeRigaEAD.ToString();
                                    tw.WriteLine(Riga);
                                }
                            }
                        }
                        // The result is set to true only after every record has been written.
                        tw.Flush();
                        tw.Close();
                        Esito = true;
                    }
                }
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore PreparaFlusso: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Cancella le righe di una determinata bolla dalla lista delle partite telematiche
        /// </summary>
        /// <param name="mm_tipork">Tipo del documento</param>
        /// <param name="mm_anno">Anno del documento</param>
        /// <param name="mm_serie">Serie del documento</param>
        /// <param name="mm_numdoc">Numero del documento</param>
        /// <returns>Ritorna true se è andato tutto bene, false in caso di errore</returns>
        private bool CancellaRigheEAD(string mm_tipork, Int16 mm_anno, string mm_serie, int mm_numdoc)
        {
            // Returns true even when there are no rows to remove.
            bool Esito = false;
            try
            {
                //Cancella da azienda
                using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda))
                {
                    // Matches the full document key plus company, and saves all removals in a
                    // single SaveChanges call.
                    foreach (MOVHHDAA ele in dbAzienda.dsMOVHHDAA.Where(f => f.mm_hhtipork == mm_tipork & f.mm_hhanno == mm_anno & f.mm_hhserie == mm_serie & f.mm_hhnumdoc == mm_numdoc & f.codditt == CodiceDitta))
                    {
                        dbAzienda.dsMOVHHDAA.Remove(ele);
                    }
                    dbAzienda.SaveChanges();
                }

                Esito = true;
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore CancellaRigheEAD: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }
        /// <summary>
        /// Scrive la riga elettronica sul database del gestionale all'interno della tabella MOVHHDAA
        /// </summary>
        /// <param name="ele">Riga del documento</param>
        /// <param name="NRec">Numero del corpo delle merci EAD</param>
        /// <returns></returns>
        private bool ScriviRigaEAD(movmag ele, int NRec)
        {
            // Opens its own context and saves at once for each line. Rows already saved stay in
            // the table if a later line fails, until CancellaRigheEAD clears them on the next run.
            bool Esito = false;
            try
            {
                using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda))
                {
                    // Weight and litres use the same formulas as CompilaDettaglioEAD, so the table
                    // matches the file. The package count is the truncated quantity (12.7 becomes
                    // 12), and dots are stripped from the nomenclature code, so "1234.56.78"
                    // becomes "12345678".
                    MOVHHDAA EAD = new MOVHHDAA
                    {
                        codditt = ele.codditt,
                        mm_hhtipork = ele.mm_tipork,
                        mm_hhanno = ele.mm_anno,
                        mm_hhserie = ele.mm_serie,
                        mm_hhnumdoc = ele.mm_numdoc,
                        mm_hhnumdaa = " ",
                        mm_riga = ele.mm_riga,
                        mm_tiporecord = "C",
                        mm_tiporichiesta = "I",
                        mm_tiporegistro = " ",
                        mm_codiceufficio = CodiceUfficioDoganale,
                        mm_annoprotocollo = 0,
                        mm_numeroprotocollo = " ",
                        mm_progressivorecord = 0,
                        mm_datadocumento = TESTA.tm_datdoc,
                        mm_conto = TESTA.tm_conto,
                        mm_descr1 = ANAGRA.an_descr1,
                        mm_codfis = ANAGRA.an_codfis ?? "",
                        mm_accisaintestatario = ANAGRA.an_hhaccisa ?? "",
                        mm_siglacee = STATOACCISA.tb_siglacee ?? "",
                        mm_note = "",
                        mm_tipomovimentazione = "S",
                        mm_causalemovimentazione = 16,
                        mm_codart = ele.mm_codart,
                        mm_quant = ele.mm_quant,
                        mm_dataspedizione = TESTA.tm_dtiniz.Value,
                        mm_prodotto_cpa = ele.artico.ar_hhcpa,
                        mm_prodotto_nc = ele.artico.ar_codnomc.Replace(".", ""),
                        mm_prodotto_taric = ele.artico.ar_hhtaric ?? "",
                        mm_prodotto_cadd = ele.artico.ar_hhcadd ?? "",
                        mm_qta_kg = (ele.mm_quant * ele.artico.ar_pesolor) + CalcoloPesoConfezione(ele.mm_colli, ele.mm_codhhcn, ele.codditt),
                        mm_qta_lt_anidri = 0,
                        mm_qta_lt_idrati = ele.Quantita * ele.artico.Litri,
                        mm_gradoalcolico = ele.artico.ar_hhgradalc,
                        mm_tipostoccaggio = "N",
                        mm_volumeconfezioni = ele.artico.Litri,
                        mm_numeroconfezioni = (int)ele.Quantita,
                        mm_tipodocumento = "EAD",
                        mm_numerodocumento = " ",
                        mm_mostolitriiniziale = 0,
                        mm_mostolitrifinale = 0,
                        mm_ettogrado = 0,
                        mm_numerodas = " ",
                        mm_posizionefiscale = "",
                        mm_accisaerariale = ele.ImportoAccisa,
                        mm_sezioneregistro = " ",
                        mm_descrizione = " ",
                        mm_numprogressivodaa = 1,
                        mm_numlocaledaa = TESTADAA.tm_hhnumdaa,
                        mm_progressivodettaglidaa = NRec,
                        mm_dataemissione = DataElaborazione
                    };
                    // For destination type 6, the holder excise code is replaced by the
                    // destination office, and the EU abbreviation by the destination state code.
                    if (ANAGRA.an_hhtipodestinazione == 6)
                    {
                        EAD.mm_accisaintestatario = ANAGRA.an_hhufficiodestinazione ?? "";
                        // The null-conditional keeps a missing state row from throwing and stores
                        // an empty string instead.
                        EAD.mm_siglacee = STATO?.tb_codstat ?? "";
                    }
                    // Added to the table only after the type-6 adjustments have been applied.
                    dbAzienda.dsMOVHHDAA.Add(EAD);
                    dbAzienda.SaveChanges();

                    Esito = true;
                }
            }
            catch (Exception x)
            {
                StringBuilder errori = new StringBuilder(2000);
                // Entity validation failures list each rejected property and its message, which
                // the exception's Message alone does not show.
                if (x is System.Data.Entity.Validation.DbEntityValidationException)
                {
                    System.Data.Entity.Validation.DbEntityValidationException ll = (System.Data.Entity.Validation.DbEntityValidationException)x;
                    foreach (var eve in ll.EntityValidationErrors)
                    {
                        errori.AppendLine("---------------------------------------");
                        errori.AppendLine("--Validazione entity " + eve.Entry.GetType().FullName);
                        foreach (var ve in eve.ValidationErrors)
                        {
                            errori.AppendLine("Nome: " + ve.PropertyName + " Errore: " + ve.ErrorMessage);
                        }
                        errori.AppendLine("---------------------------------------");
                    }
                }
                Esito = false;
                MessaggioRitorno += "Errore ScriviRigaEAD: " + x.Message + Environment.NewLine + errori.ToString().Trim() + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }


        /// <summary>
        /// Restituisce il record di testata del file EAD
        /// </summary>
        /// <returns></returns>
        string RecordTesta()
        {
            // Fixed layout: user code, 12 spaces, file name, 12 spaces, customs section, 4 spaces,
            // tax code padded to 16, site progressive in 3 digits, one space, record count in 5
            // digits.
            StringBuilder Riga = new StringBuilder(500);
            Riga.Append(CodiceUA);
            Riga.Append(" ".PadRight(12));
            Riga.Append(Path.GetFileName(NomeFlusso));
            Riga.Append(" ".PadRight(12));
            Riga.Append(SezioneDoganale);
            Riga.Append(" ".PadRight(4));
            Riga.Append(CodiceFiscalePartitaIva.PadRight(16, ' '));
            Riga.Append(ProgressivoSede.ToString().PadLeft(3, '0'));
            Riga.Append(" ");
            if (TIPOFILE == "IE815")
            {
                // Overwrites the field with 1 + CORPO.Count, which equals the number of lines in
                // the file including this header; three goods lines give "00004".
                NumeroRecord = 1;
                NumeroRecord += CORPO.Count();
            }
            Riga.Append(NumeroRecord.ToString().PadLeft(5, '0'));

            return Riga.ToString();
        }
        /// <summary>
        /// Restituisce il record di testata
        /// </summary>
        /// <param name="ele"></param>
        /// <param name="NumeroRecord"></param>
        /// <returns></returns>
        string RecordEAD(movmag ele, int NumeroRecord)
        {
            // Builds the "A" record. The parameter named NumeroRecord hides the field of the same
            // name, and its value is written into both numbering fields.
            StringBuilder Riga = new StringBuilder(1500);
            try
            {
                Riga.Append(TIPOFILE);
                Riga.Append(CodiceAccisa.PadRight(18, ' '));
                // The DAA number is padded to 22 characters; a longer value is written in full and
                // widens the record.
                Riga.Append(TESTADAA.tm_hhnumdaa.PadRight(22, ' '));
                Riga.Append(DataElaborazione.ToString("yyyyMMdd"));
                Riga.Append("A");
                Riga.Append("\t");
                Riga.Append((NumeroRecord).ToString().PadLeft(4, '0'));
                Riga.Append("\t");
                Riga.Append((NumeroRecord).ToString().PadLeft(4, '0'));
                Riga.Append("\t");
                Riga.Append("00");
                Riga.Append("\t");
                // The number of further goods lines in 3 digits; three lines in CORPO give "002".
                Riga.Append((CORPO.Count() - 1).ToString().PadLeft(3, '0'));
                Riga.Append("\t");
                Riga.Append(ANAGRA.an_hhtipomessaggio);
                Riga.Append("\t");
                Riga.Append(ANAGRA.an_hhtipodestinazione);
                Riga.Append("\t");
                Riga.Append(TESTADAA.tm_hhumtrasporto);
                Riga.Append("\t");
                // Duration padded to two digits, so 5 becomes "05".
                Riga.Append(TESTADAA.tm_hhduratatrasporto.ToString().PadLeft(2, '0'));
                Riga.Append("\t");
                Riga.Append(TESTADAA.tm_hhresponsabile);
                Riga.Append("\t");
                Riga.Append("0");
                Riga.Append("\t");
                // The sections are appended in a fixed order. Each section ends with its own tab,
                // so the fields after it keep their positions only if every section emits its full
                // field count.
                CompilaDatiSpeditore(Riga);
                CompilaDatiLuogoSpedizione(Riga);
                Riga.Append("\t");
                Riga.Append(CodiceUfficioDoganale);
                Riga.Append("\t");
                CompilaDatiDestinatario(Riga);
                CompilaDatiLuogoDestinazione(Riga);
                // For type 6, CompilaDatiLuogoDestinazione writes only empty fields, and the
                // destination office, padded to 8, goes into the field that follows them.
                if (ANAGRA.an_hhtipodestinazione == 6)
                {
                    Riga.Append(ANAGRA.an_hhufficiodestinazione.PadRight(8, ' '));
                }
                Riga.Append("\t");
                CompilaDatiTrasporto(Riga);
                CompilaDatiEAD(Riga);
                CompilaDatiGaranzia(Riga);
                CompilaDatiDAU(Riga);
                CompilaDatiDettaglioTrasporto(Riga);
                CompilaDatiCertificati(Riga);
                if (!CompilaDettaglioEAD(Riga, ele, 1))
                    throw new Exception("Errore CompilaDettaglioEAD");

            }
            catch (Exception x)
            {
                // Shows the accumulated text in a message box, which needs an interactive desktop
                // session, then clears the record so ScriviFlusso sees an empty string.
                MessaggioRitorno += "Errore RecordEAD: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
                System.Windows.Forms.MessageBox.Show(MessaggioRitorno);
                Riga.Clear();
            }
            return Riga.ToString();
        }

        /// <summary>
        /// Compila la parte dello speditore
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiSpeditore(StringBuilder Riga)
        {
            // Excise code padded to 18, then name, address, street number, postcode and city as
            // plain fields.
            Riga.Append(SpeditoreCodiceIdentificativo.PadRight(18, ' '));
            Riga.Append("\t");
            Riga.Append(SpeditoreDenominazione);
            Riga.Append("\t");
            Riga.Append(SpeditoreIndirizzo);
            Riga.Append("\t");
            Riga.Append(SpeditoreNumeroCivico);
            Riga.Append("\t");
            Riga.Append(SpeditoreCAP);
            Riga.Append("\t");
            Riga.Append(SpeditoreCitta);
            Riga.Append("\t");
            // The language of these fields is written as "it" no matter what the data contains.
            Riga.Append("it".PadRight(2, ' '));
            Riga.Append("\t");
        }

        /// <summary>
        /// Compila la parte del luogo di spedizione
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiLuogoSpedizione(StringBuilder Riga)
        {
            // Same seven-field layout as the sender block, using the place-of-dispatch values.
            Riga.Append(LuogoSpedizioneCodiceIdentificativo.PadRight(18, ' '));
            Riga.Append("\t");
            Riga.Append(LuogoSpedizioneDenominazione);
            Riga.Append("\t");
            Riga.Append(LuogoSpedizioneIndirizzo);
            Riga.Append("\t");
            Riga.Append(LuogoSpedizioneNumeroCivico);
            Riga.Append("\t");
            Riga.Append(LuogoSpedizioneCAP);
            Riga.Append("\t");
            Riga.Append(LuogoSpedizioneCitta);
            Riga.Append("\t");
            Riga.Append("it".PadRight(2, ' '));
            Riga.Append("\t");
        }

        /// <summary>
        /// Compila la parte dei dati del destinatario
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiDestinatario(StringBuilder Riga)
        {
            // The consignee excise code is omitted for destination types 5 and 8 and for message
            // type 2. The tab is still written, so the empty field keeps its position.
            if (ANAGRA.an_hhtipodestinazione != 5 & ANAGRA.an_hhtipodestinazione != 8 & ANAGRA.an_hhtipomessaggio != 2)
            {
                Riga.Append(ANAGRA.an_hhaccisa.PadRight(18, ' '));
            }
            Riga.Append("\t");
            // Message type 2 leaves every descriptive consignee field empty, keeping only the
            // separators.
            if (ANAGRA.an_hhtipomessaggio != 2)
                Riga.Append((ANAGRA.an_descr1.Trim() + " " + ANAGRA.an_descr2).Trim());
            Riga.Append("\t");
            if (ANAGRA.an_hhtipomessaggio != 2)
                Riga.Append(ANAGRA.an_indir.Trim());
            Riga.Append("\t");
            if (ANAGRA.an_hhtipomessaggio != 2)
                Riga.Append((ANAGRA.an_hhnumerocivico ?? "").Trim());
            Riga.Append("\t");
            if (ANAGRA.an_hhtipomessaggio != 2)
            {
                Riga.Append(ANAGRA.an_cap.Trim());
                // A blank postcode is written as "." so the field is not empty.
                if (String.IsNullOrWhiteSpace(ANAGRA.an_cap.Trim()))
                {
                    Riga.Append(".");
                }
            }
            Riga.Append("\t");
            if (ANAGRA.an_hhtipomessaggio != 2)
                Riga.Append(ANAGRA.an_citta.Trim());
            Riga.Append("\t");
            // The language comes from the excise state when one was found, otherwise from the
            // destination state. DaStatoALingua turns an unknown code into "it".
            if (ANAGRA.an_hhtipomessaggio != 2 && (STATO != null || STATOACCISA != null))
            {
                if (STATOACCISA != null)
                {
                    string Lingua1 = DaStatoALingua(STATOACCISA.tb_siglacee);
                    Riga.Append(Lingua1.PadRight(2, ' '));
                }
                else
                {
                    string Lingua1 = DaStatoALingua(STATO.tb_siglacee);
                    Riga.Append(Lingua1.PadRight(2, ' '));
                }
            }
            // Two tabs in a row produce one empty field.
            Riga.Append("\t");
            Riga.Append("\t");
            // Only destination type 5 carries the state abbreviation and, if present, the
            // exemption certificate.
            if (ANAGRA.an_hhtipodestinazione == 5)
            {
                Riga.Append(STATO.tb_siglacee.PadRight(2, ' '));
            }
            Riga.Append("\t");
            // Only destination type 5 with a non-blank exemption certificate writes the
            // certificate here.
            if (ANAGRA.an_hhtipodestinazione == 5 && ANAGRA.an_hhcertificatoesenzione.Trim() != "")
            {
                Riga.Append(ANAGRA.an_hhcertificatoesenzione.Trim());
            }
            Riga.Append("\t");
        }

        /// <summary>
        /// Compila la parte dei dati del luogo di destinazione
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiLuogoDestinazione(StringBuilder Riga)
        {
            // Each handled destination type emits exactly seven tab-terminated fields. A value not
            // listed, such as 7, appends nothing and moves every later field left.
            switch (ANAGRA.an_hhtipodestinazione)
            {
                // Types 1 and 5 write the place of delivery with its excise code.
                case 1:
                case 5:
                    // After CaricaDocumento the destination code is forced to a non-zero value, so
                    // this branch reads the DESTINAZIONE fields filled from TESTADAA.
                    if (TESTA.tm_coddest != 0)
                    {
                        // This fills DESTINAZIONE.dd_hhaccisa from the second excise field on
                        // TESTADAA.
                        Riga.Append(DESTINAZIONE.dd_hhaccisa.PadRight(18, ' '));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ANAGRA.an_hhaccisa2))
                            Riga.Append(ANAGRA.an_hhaccisa.PadRight(18, ' '));
                        else
                            Riga.Append(ANAGRA.an_hhaccisa2.PadRight(18, ' '));
                    }
                    Riga.Append("\t");
                    if (TESTA.tm_coddest != 0)
                    {
                        Riga.Append(DESTINAZIONE.dd_nomdest.Trim());
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_inddest.Trim());
                        Riga.Append("\t");
                        Riga.Append((DESTINAZIONE.dd_hhnumerocivico ?? "").Trim());
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_capdest.Trim());
                        if (String.IsNullOrWhiteSpace(DESTINAZIONE.dd_capdest.Trim()))
                        {
                            Riga.Append(".");
                        }
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_locdest.Trim());
                        Riga.Append("\t");
                        // The language of the place of delivery follows the destination state, not
                        // the excise state used in the consignee block.
                        string Lingua1 = DaStatoALingua(STATO.tb_siglacee);
                        Riga.Append(Lingua1.PadRight(2, ' '));
                        Riga.Append("\t");
                    }
                    else
                    {
                        Riga.Append((ANAGRA.an_descr1.Trim() + " " + ANAGRA.an_descr2).Trim());
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_indir.Trim());
                        Riga.Append("\t");
                        Riga.Append((ANAGRA.an_hhnumerocivico ?? "").Trim());
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_cap.Trim());
                        if (String.IsNullOrWhiteSpace(ANAGRA.an_cap.Trim()))
                        {
                            Riga.Append(".");
                        }
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_citta.Trim());
                        Riga.Append("\t");
                        string Lingua1 = DaStatoALingua(STATO.tb_siglacee);
                        Riga.Append(Lingua1.PadRight(2, ' '));
                        Riga.Append("\t");
                    }
                    break;
                // These types carry no place of delivery: seven empty fields.
                case 2:
                case 3:
                case 6:
                case 8:
                case 9:
                case 10:
                    // One tab for each of the seven fields, so the goods fields that follow keep
                    // their positions.
                    Riga.Append("\t");
                    Riga.Append("\t");
                    Riga.Append("\t");
                    Riga.Append("\t");
                    Riga.Append("\t");
                    Riga.Append("\t");
                    Riga.Append("\t");
                    break;
                // Type 4 leaves the excise code empty and, unlike types 1 and 5, does not turn a
                // blank postcode into ".".
                case 4:
                    Riga.Append("\t");
                    if (TESTA.tm_coddest != 0)
                    {
                        Riga.Append(DESTINAZIONE.dd_nomdest.Trim());
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_inddest.Trim());
                        Riga.Append("\t");
                        Riga.Append((DESTINAZIONE.dd_hhnumerocivico ?? "").Trim());
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_capdest.Trim());
                        Riga.Append("\t");
                        Riga.Append(DESTINAZIONE.dd_locdest.Trim());
                        Riga.Append("\t");
                        string Lingua1 = DaStatoALingua(STATO.tb_siglacee);
                        Riga.Append(Lingua1.PadRight(2, ' '));
                        Riga.Append("\t");
                    }
                    else
                    {
                        // Here descr2 is trimmed too, and the combined name is trimmed again, so
                        // an empty descr2 leaves no trailing space.
                        Riga.Append((ANAGRA.an_descr1.Trim() + " " + ANAGRA.an_descr2.Trim()).Trim());
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_indir.Trim());
                        Riga.Append("\t");
                        Riga.Append((ANAGRA.an_hhnumerocivico ?? "").Trim());
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_cap.Trim());
                        Riga.Append("\t");
                        Riga.Append(ANAGRA.an_citta.Trim());
                        Riga.Append("\t");
                        string Lingua1 = DaStatoALingua(STATO.tb_siglacee);
                        Riga.Append(Lingua1.PadRight(2, ' '));
                        Riga.Append("\t");
                    }
                    break;
            }
        }

        /// <summary>
        /// Compila la parte dei dati del trasporto
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiTrasporto(StringBuilder Riga)
        {
            // The transport mode is written as two digits; mode 0 is the only one that also
            // carries the free-text info and its language.
            Riga.Append(TESTADAA.tm_hhtrasportomod.ToString().PadLeft(2, '0'));
            Riga.Append("\t");
            // For any other mode the two info fields stay empty.
            if (TESTADAA.tm_hhtrasportomod == 0)
            {
                Riga.Append(TESTADAA.tm_hhtrasportoinfo.Trim());
            }
            Riga.Append("\t");
            if (TESTADAA.tm_hhtrasportomod == 0)
            {
                Riga.Append(TESTADAA.tm_hhtrasportoinfolingua.PadRight(2, ' '));
            }
            // These tabs end the language field and then write seven empty fields before the
            // carrier data.
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            // The carrier fields are trimmed without a null check, except the street number, which
            // becomes "." when null.
            Riga.Append(TESTADAA.tm_hhtrasportopiva.Trim());
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtrasportodenominazione.Trim());
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtrasportoindirizzo.Trim());
            Riga.Append("\t");
            // A null street number is written as "."; an empty string stays empty.
            Riga.Append((TESTADAA.tm_hhtrasportoncivico ?? ".").Trim());
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtrasportocap.Trim());
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtrasportocitta.Trim());
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtrasportolingua.PadRight(2, ' '));
            Riga.Append("\t");
        }

        /// <summary>
        /// Compila la parte dei dati che riguardano l'H
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiEAD(StringBuilder Riga)
        {
            // Writes invoice number, invoice date, sender type, then the start date and time of
            // transport.
            Riga.Append(TESTADAA.tm_hhnumfat.ToString());
            Riga.Append("\t");
            // The invoice date must be set; Value throws when it is null.
            Riga.Append(TESTADAA.tm_hhdatfat.Value.ToString("yyyyMMdd"));
            Riga.Append("\t");
            Riga.Append(TESTADAA.tm_hhtipologiaspeditore);
            Riga.Append("\t");
            // The start time is stored as hours.minutes in one decimal: 14.30 gives 14 hours plus
            // 0.30 × 100 = 30 minutes, so 14:30. A fraction of .75 adds 75 minutes, which gives
            // 15:15.
            DateTime DataInizioTrasporto = TESTA.tm_dtiniz.Value;
            // The hours come from the integer part of the start time.
            DataInizioTrasporto = DataInizioTrasporto.AddHours((double)Math.Floor(TESTA.tm_oriniz));
            DataInizioTrasporto = DataInizioTrasporto.AddMinutes((double)(TESTA.tm_oriniz - Math.Floor(TESTA.tm_oriniz)) * 100);
            // A start time that is not in the future is replaced by now plus ten minutes: at 10:20
            // a planned 09:00 start is written as about 10:30.
            if (DataInizioTrasporto > DateTime.Now)
            {
                Riga.Append(DataInizioTrasporto.ToString("yyyyMMdd"));
                Riga.Append('\t');
                Riga.Append(DataInizioTrasporto.ToString("HHmmss"));
                Riga.Append('\t');
            }
            else
            {
                // The replacement time keeps today's seconds, and both date and time come from the
                // same value.
                DataInizioTrasporto = DateTime.Now.AddMinutes(10);
                Riga.Append(DataInizioTrasporto.ToString("yyyyMMdd"));
                Riga.Append("\t");
                Riga.Append(DataInizioTrasporto.ToString("HHmmss"));
                Riga.Append("\t");
            }
        }

        /// <summary>
        /// Compila la parte dei dati che riguardano la garanzia
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiGaranzia(StringBuilder Riga)
        {
            // Guarantor type in four digits, so 3 becomes "0003".
            Riga.Append(TipologiaGaranti.ToString().PadLeft(4, '0'));
            Riga.Append("\t");
            // A blank account becomes 17 spaces so the field keeps its width.
            if (ContoGaranziaSpeditore.Trim() != "")
                Riga.Append(ContoGaranziaSpeditore.PadRight(17, ' '));
            else
                Riga.Append("".PadRight(17, ' '));
            Riga.Append("\t");
            if (ContoGaranziaSpeditore.Trim() != "")
                Riga.Append(TipologiaGaranziaSpeditore);
            else
                Riga.Append("");
            Riga.Append("\t");
            // Rounded up to the cent and forced to a dot separator: 30.001 is written as "30.01",
            // even in a culture that uses a comma.
            if (ContoGaranziaSpeditore.Trim() != "")
                Riga.Append((Math.Ceiling(ImportoCauzione * 100) / 100).ToString("0.00").Replace(",", "."));
            else
                Riga.Append((0).ToString("0.00").Replace(",", "."));
            // This tab ends the amount field; the nine that follow are empty fields before the
            // guarantor count.
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            Riga.Append("\t");
            // The count is written even when zero, as "000", and then no "H" blocks follow.
            Riga.Append(GARANTI.Count().ToString().PadLeft(3, '0'));
            Riga.Append("\t");
            if (GARANTI.Count() > 0)
            {
                for (int Item = 0; Item <= GARANTI.Count() - 1; Item++)
                {
                    // Each guarantor block uses fixed widths: excise code 13, VAT number 35, name
                    // 182, address 65, street number 11, postcode 10, city 50, language 2.
                    Riga.Append("H"); //Nome record
                    Riga.Append("\t");
                    Riga.Append((Item + 1).ToString().PadLeft(3, '0')); //Progressivo
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].CodiceAccisa.PadRight(13, ' ')); //Codice accise
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].PartitaIVA.PadRight(35, ' ')); //Partita iva
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].Denominazione.PadRight(182, ' '));//Denominazione
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].Indirizzo.PadRight(65, ' '));//Indirizzo
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].NumeroCivico.PadRight(11, ' '));//Numero civico
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].CAP.PadRight(10, ' '));//CAP
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].Citta.PadRight(50, ' '));//Località
                    Riga.Append("\t");
                    Riga.Append(GARANTI[Item].LinguaDescrizioni.PadRight(2, ' '));//Lingua dei dati descrittivi
                    Riga.Append("\t");
                }
            }
        }
        /// <summary>
        /// Compila la parte dei dati che riguardano le DAU
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiDAU(StringBuilder Riga)
        {
            // Count in three digits, then one "G" block per entry, with the document reference
            // padded to 21.
            Riga.Append(DAU.Count().ToString().PadLeft(3, '0'));
            Riga.Append("\t");
            if (DAU.Count() > 0)
            {
                for (int Item = 0; Item <= DAU.Count() - 1; Item++)
                {
                    Riga.Append("G");
                    Riga.Append("\t");
                    Riga.Append((Item + 1).ToString().PadLeft(3, '0'));
                    Riga.Append("\t");
                    Riga.Append(DAU[Item].DAUImportazione.PadRight(21, ' '));
                    Riga.Append("\t");
                }
            }
        }

        /// <summary>
        /// Compila la parte dei dati che riguardano i dettagli trasporto
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiDettaglioTrasporto(StringBuilder Riga)
        {
            // The transport list built in CaricaDocumento holds one entry, so this normally writes
            // "001" and one "I" block.
            Riga.Append(TRASPORTO.Count().ToString().PadLeft(3, '0'));
            Riga.Append("\t");
            if (TRASPORTO.Count() > 0)
            {
                for (int Item = 0; Item <= TRASPORTO.Count() - 1; Item++)
                {
                    Riga.Append("I");
                    Riga.Append("\t");
                    Riga.Append((Item + 1).ToString().PadLeft(3, '0'));
                    Riga.Append("\t");
                    Riga.Append(TRASPORTO[Item].UnitaTrasporto.ToString().PadLeft(2, '0'));
                    Riga.Append("\t");
                    // Unit type 5 leaves the unit identifier empty; any other type pads it to 35.
                    if (TRASPORTO[Item].UnitaTrasporto != 5)
                    {
                        Riga.Append(TRASPORTO[Item].IdentificativoUnitaTrasporto.PadRight(35, ' '));
                    }
                    Riga.Append("\t");
                    Riga.Append(TRASPORTO[Item].IdentificazioneCommercialeSigilli.Trim());
                    Riga.Append("\t");
                    Riga.Append(TRASPORTO[Item].InformazioniSigilli.Trim());
                    Riga.Append("\t");
                    // Seal and additional-info languages are written only when the text they
                    // describe is not blank.
                    if (TRASPORTO[Item].InformazioniSigilli.Trim() != "")
                        Riga.Append(TRASPORTO[Item].LinguaSigilli.PadRight(2, ' '));
                    Riga.Append("\t");

                    Riga.Append(TRASPORTO[Item].InformazioniAggiuntive.Trim());
                    Riga.Append("\t");
                    if (TRASPORTO[Item].InformazioniAggiuntive.Trim() != "")
                        Riga.Append(TRASPORTO[Item].LinguaInformazioniAggiuntive.PadRight(2, ' '));
                    Riga.Append("\t");
                }
            }
        }

        /// <summary>
        /// Compila la parte dei dati riguardanti i certificati
        /// </summary>
        /// <param name="Riga"></param>
        private void CompilaDatiCertificati(StringBuilder Riga)
        {
            // Count in three digits, then one "L" block per certificate, with description,
            // reference and identifier each padded to 350.
            Riga.Append(CERTIFICATI.Count().ToString().PadLeft(3, '0'));
            Riga.Append("\t");
            if (CERTIFICATI.Count() > 0)
            {
                for (int Item = 0; Item <= CERTIFICATI.Count() - 1; Item++)
                {
                    Riga.Append("L");
                    Riga.Append("\t");
                    Riga.Append((Item + 1).ToString().PadLeft(3, '0'));
                    Riga.Append("\t");
                    // The description is padded to 350 characters; a longer value is written in
                    // full.
                    Riga.Append(CERTIFICATI[Item].DescrizioneDocumento.PadRight(350, ' '));
                    Riga.Append("\t");
                    Riga.Append(CERTIFICATI[Item].LinguaDocumento.PadRight(2, ' '));
                    Riga.Append("\t");
                    Riga.Append(CERTIFICATI[Item].RiferimentoDocumento.PadRight(350, ' '));
                    Riga.Append("\t");
                    Riga.Append(CERTIFICATI[Item].LinguaRiferimento.PadRight(2, ' '));
                    Riga.Append("\t");
                    Riga.Append(CERTIFICATI[Item].TipoDocumento.PadRight(4, ' '));
                    Riga.Append("\t");
                    Riga.Append(CERTIFICATI[Item].IdentificativoDocumento.PadRight(350, ' '));
                    Riga.Append("\t");
                }
            }
        }

        /// <summary>
        /// Compila la sezione del flusso del dettaglio delle merci EAD
        /// </summary>
        /// <param name="Riga"></param>
        /// <param name="ele"></param>
        /// <param name="NumeroRecord"></param>
        /// <returns></returns>
        private bool CompilaDettaglioEAD(StringBuilder Riga, movmag ele, int NumeroRecord)
        {
            bool Esito;
            try
            {
                // Used both for the "A" record's first line and for each "C" record. The record
                // text is built first, and ScriviRigaEAD then saves the matching database row.
                Riga.Append(NumeroRecord.ToString().PadLeft(3, '0'));
                Riga.Append("\t");
                // Product code padded to 4, which is exact for W200 and W300.
                Riga.Append(ele.artico.ar_hhcpa.PadRight(4, ' '));
                Riga.Append("\t");
                // Dots are removed and zeros are added on the left up to 8 characters: "1234.56"
                // becomes "00123456".
                Riga.Append(ele.artico.ar_codnomc.Replace(".", "").PadLeft(8, '0'));
                Riga.Append("\t");
                // Volume in litres with three decimals and a dot separator: 12 × 0.75 gives
                // "9.000".
                Riga.Append((ele.Quantita * ele.artico.Litri).ToString("0.000").Replace(",", "."));
                Riga.Append("\t");
                // Gross weight is the quantity times the article's gross weight, plus the
                // packaging weight from CalcoloPesoConfezione; it is 0 when there is no packaging
                // code.
                decimal PesoDaIndicare = ((ele.mm_quant * ele.artico.ar_pesolor) + CalcoloPesoConfezione(ele.mm_colli, ele.mm_codhhcn, ele.codditt));

                // The newer layout writes six decimals ("9.000000"); the older one writes two
                // ("9.00").
                if (TracciatoFase4)
                {
                    Riga.Append(PesoDaIndicare.ToString("0.000000").Replace(",", "."));
                    Riga.Append('\t');
                }
                else
                {
                    Riga.Append(PesoDaIndicare.ToString("0.00").Replace(",", "."));
                    Riga.Append('\t');
                }

                // The same volume is written a second time, here with six decimals or two
                // according to the layout.
                if (TracciatoFase4)
                {
                    Riga.Append((ele.Quantita * ele.artico.Litri).ToString("0.000000").Replace(",", "."));
                    Riga.Append("\t");
                }
                else
                {
                    Riga.Append((ele.Quantita * ele.artico.Litri).ToString("0.00").Replace(",", "."));
                    Riga.Append("\t");
                }
                Riga.Append("\t");
                // A grade of zero leaves the field empty instead of writing "0.00".
                if (ele.artico.ar_hhgradalc != 0)
                {
                    Riga.Append(ele.artico.ar_hhgradalc.ToString("0.00").Replace(",", "."));
                }
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                // A fixed "0" sits between the empty fields.
                Riga.Append("0");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                // TARIC is written trimmed, and the additional code is upper-cased and trimmed;
                // absent values leave empty fields.
                if (!String.IsNullOrEmpty(ele.artico.ar_hhtaric))
                {
                    Riga.Append(ele.artico.ar_hhtaric.Trim());
                }
                Riga.Append("\t");
                if (!String.IsNullOrEmpty(ele.artico.ar_hhcadd))
                {
                    Riga.Append(ele.artico.ar_hhcadd.ToUpper().Trim());
                }
                Riga.Append("\t");
                Riga.Append("\t");
                // The note is the line description copied in CaricaDocumento.
                if (!String.IsNullOrEmpty(ele.mm_note))
                {
                    Riga.Append(ele.mm_note.Trim());
                }
                Riga.Append("\t");
                // The language "it" is written only when there is a note.
                if (!String.IsNullOrEmpty(ele.mm_note))
                {
                    Riga.Append("it".PadRight(2, ' '));
                }
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                //Le righe seguenti inserite al cambio del nuovo tracciato ricevuto a settembre 2022
                if (TracciatoFase4)
                {
                    // The newer layout adds two empty fields at this position.
                    Riga.Append("\t");
                    Riga.Append("\t");
                }
                //7 dicembre 2023 aggiunti due parametri per il codice PND per il vino formato in damigiane
                if (DateTime.Today >= new DateTime(2024, 2, 13) || (DateTime.Today > new DateTime(2023, 12, 7) && !AmbienteReale))
                {
                    // Two more empty fields are added from a fixed date onward, or outside the
                    // real environment already from an earlier date, so the same data gives
                    // different records depending on the day.
                    Riga.Append("\t");
                    Riga.Append("\t");
                }
                //Sezione imballaggi
                Riga.Append(1.ToString().PadLeft(3, '0')); //num. imballi
                Riga.Append("\t");
                // One package block numbered "001" with the configured package type and the
                // quantity as a whole number padded to 15, so 24 is written as "000000000000024".
                Riga.Append("M"); //Imballi
                Riga.Append("\t");
                Riga.Append(1.ToString().PadLeft(3, '0'));
                Riga.Append("\t");
                Riga.Append(TipoImballaggio.PadRight(2, ' '));
                Riga.Append("\t");
                // Quantita is formatted with no decimals.
                Riga.Append(ele.Quantita.ToString("0").PadLeft(15, '0'));
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                //Codice prodotto ed accompagnamento
                Riga.Append("\t");
                Riga.Append("\t");
                Riga.Append("\t");
                // The final "000" is the count of the block that follows it, written as zero.
                Riga.Append(0.ToString().PadLeft(3, '0'));
                Riga.Append("\t");

                // The record counts as written only if the database insert succeeds, so file and
                // table stay line-for-line in step.
                Esito = ScriviRigaEAD(ele, NumeroRecord);
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore CompilaDettaglioEAD: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Calcola il peso del confezionamento
        /// </summary>
        /// <param name="NumeroColli"></param>
        /// <param name="CodConfezione"></param>
        /// <param name="Codditt"></param>
        /// <returns></returns>
        private decimal CalcoloPesoConfezione(decimal NumeroColli, short CodConfezione, string Codditt)
        {
            // Returns number of packages times the weight per package, for example 10 × 0.8 = 8.
            // Code 0, an unknown code, a zero weight or any error gives 0.
            decimal Peso = 0;
            try
            {
                // Code 0 returns 0 without opening a connection.
                if (CodConfezione != 0)
                {
                    using (AZIENDADB dbAzienda = new AZIENDADB(ConnessioneAzienda))
                    {
                        TABHHCN Conf = dbAzienda.dsTABHHCN.Where(f => f.tb_codhhcn == CodConfezione & f.codditt == Codditt).FirstOrDefault();
                        if (Conf != null)
                        {
                            // A zero weight per package leaves the result at 0.
                            if (Conf.tb_peso != 0)
                            {
                                Peso = NumeroColli * Conf.tb_peso;
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // The message is labelled with CompilaDettaglioEAD even though the failure
                // happened here. The caller goes on with a weight of 0.
                Peso = 0;
                MessaggioRitorno += "Errore CompilaDettaglioEAD: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Peso;
        }

        /// <summary>
        /// Restituisce la lingua da una sotto stringa
        /// </summary>
        /// <param name="Stato"></param>
        /// <returns></returns>
        private string DaStatoALingua(string Stato)
        {
            // Maps an EU state code, in any case, to a two-letter language code. Both "EL" and
            // "CY" map to "gr".
            string Lingua = "";
            // ToUpper makes the lookup case-insensitive, so "be" gives "fr".
            switch (Stato.ToUpper())
            {
                case "AT":
                    Lingua = "de";
                    break;
                case "BE":
                    Lingua = "fr";
                    break;
                case "BG":
                    Lingua = "bg";
                    break;
                case "CY":
                    Lingua = "gr";
                    break;
                case "CZ":
                    Lingua = "cs";
                    break;
                case "DE":
                    Lingua = "de";
                    break;
                case "DK":
                    Lingua = "da";
                    break;
                case "EE":
                    Lingua = "et";
                    break;
                case "EL":
                    Lingua = "gr";
                    break;
                case "ES":
                    Lingua = "es";
                    break;
                case "FI":
                    Lingua = "fi";
                    break;
                case "FR":
                    Lingua = "fr";
                    break;
                case "GB":
                    Lingua = "en";
                    break;
                case "HR":
                    Lingua = "hr";
                    break;
                case "HU":
                    Lingua = "hu";
                    break;
                case "IE":
                    Lingua = "en";
                    break;
                case "IT":
                    Lingua = "it";
                    break;
                case "LT":
                    Lingua = "lt";
                    break;
                case "LU":
                    Lingua = "fr";
                    break;
                case "LV":
                    Lingua = "lv";
                    break;
                case "MT":
                    Lingua = "mt";
                    break;
                case "NL":
                    Lingua = "nl";
                    break;
                case "PL":
                    Lingua = "pl";
                    break;
                case "PT":
                    Lingua = "pt";
                    break;
                case "RO":
                    Lingua = "ro";
                    break;
                case "SE":
                    Lingua = "sv";
                    break;
                case "SI":
                    Lingua = "sl";
                    break;
                case "SK":
                    Lingua = "sk";
                    break;
                default:
                    Lingua = "";
                    break;
            }
            // Unmapped codes such as "CH", and an empty code, fall back to "it".
            if (String.IsNullOrWhiteSpace(Lingua))
            {
                Lingua = "it";
            }
            return Lingua;
        }

        /// <summary>
        /// Firma il flusso IE815
        /// </summary>
        /// <returns></returns>
        private bool FirmaFlusso()
        {
            // Signs the plain file with the certificate and password validated earlier, and writes
            // the signed copy next to it with ".p7m" appended.
            bool Esito = false;
            try
            {
                cFirmaDigitale Firma = new cFirmaDigitale();
                String ErrFirma = "";
                // The signer's message comes back through the out parameter.
                Esito = Firma.ApplicaFirmaDigitale(FileCertificato, PasswordKeystore, NomeCompletoFlusso, NomeCompletoFlussoP7M, out ErrFirma);
                // This replaces any text accumulated before, rather than appending to it.
                MessaggioRitorno = ErrFirma;
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore FirmaFlusso: " + x.Message + Environment.NewLine + x.StackTrace + Environment.NewLine;
            }
            return Esito;
        }

        /// <summary>
        /// Invia il flusso EAD
        /// </summary>
        private bool InviaFlusso(bool AmbienteReale)
        {
            // The parameter hides the field of the same name, and PreparaInviaFile passes the
            // field's value.
            bool Esito = false;
            try
            {
                cServiziDogane ConnessioneDogane;

                // The credentials checked by ControllaParametri are used here, together with the
                // environment flag.
                ConnessioneDogane = new cServiziDogane(UtenteTelematico, PasswordTelematico, AmbienteReale);
                // If the signed file is absent, nothing is sent and the method returns false with
                // no message added.
                if (File.Exists(NomeCompletoFlussoP7M))
                {
                    // Uploads under the short name; the full path is where the file is read from.
                    string Ritorno = ConnessioneDogane.InviaFile(NomeFlussoP7M, NomeCompletoFlussoP7M);
                    string RitornoLog;
                    // The upload counts as accepted only on an exact, case-insensitive match of
                    // the reply text. The log that follows counts as fine when it is empty or
                    // mentions "file inesistente" or "fuori formato".
                    if (Ritorno.ToLower() == "caricato con successo.")
                    {
                        //Controlla la risposta di ritorno del log
                        RitornoLog = ConnessioneDogane.getlog();
                        //Controlla se è andato tutto bene
                        if (RitornoLog == "" | RitornoLog.ToLower().Contains("file inesistente") | RitornoLog.ToLower().Contains("fuori formato"))
                        {
                            //Aspetta che il dato sia elaborato
                            bool EsitoTrovato = false;
                            // Polls up to ten times, two seconds apart (about twenty seconds in
                            // total), for the outcome file to appear in the remote listing.
                            for (int i = 0; i < 10; i++)
                            {
                                // Lists the remote files that share the base name, so the outcome
                                // can be found by its name.
                                string ListaFile = ConnessioneDogane.ls(NomeFlussoSenzaEstensione + ".*");
                                if (ListaFile.Contains(NomeFlussoP7M_ESITO))
                                {
                                    // The outcome handler decides the result, and its message
                                    // replaces everything accumulated so far.
                                    Esito = ConnessioneDogane.ElaboraFileEsito(NomeFlussoP7M_ESITO, NomeCompletoFlusso_ESITO, CodiceUA, out string ResultMessage);
                                    MessaggioRitorno = ResultMessage;
                                    EsitoTrovato = true;
                                    break;
                                }
                                // The pause comes after a miss, so the first listing happens right
                                // after the upload.
                                Thread.Sleep(2000);
                            }
                            // With no outcome after all polls, the reply file is processed and its
                            // text is attached to a failure message that asks the user to check
                            // the outcome on the site.
                            if (!EsitoTrovato)
                            {
                                Esito = false;
                                // The reply file's text is appended after the failure message.
                                MessaggioRitorno = "Errore trasmissione: Controllare esito sul sito. " + Environment.NewLine + ConnessioneDogane.ElaboraFileRisposta(NomeFlussoP7M_RISPOSTA, NomeCompletoFlussoP7M_RISPOSTA) + Environment.NewLine;
                            }
                        }
                        else
                        {
                            Esito = false;
                            MessaggioRitorno += "Errore InviaFlusso: " + RitornoLog;
                        }
                    }
                    else
                    {
                        Esito = false;
                        MessaggioRitorno += "Errore InviaFlusso: " + Ritorno;
                    }
                }
            }
            catch (Exception x)
            {
                Esito = false;
                MessaggioRitorno += "Errore InviaFlusso: " + x.Message + "\r\n" + x.StackTrace;
            }
            return Esito;
        }


        #endregion
        #region Gestione Fattorino
        /// <summary>
        /// Entry point. With SoloCalcoloCauzione set, only the settings and the document are
        /// loaded, which is enough to compute ImportoCauzioneCalcolato; no file is built, signed or
        /// sent.
        /// </summary>
        public void PreparaInviaFile(string pTracciatoFase4, bool SoloCalcoloCauzione)
        {
            try
            {
                //Imposta le variabili iniziali
                bool Esito = false;
                // Starts from false on every call, so a previous call on the same instance does
                // not carry over.
                TracciatoFase4 = false;
                if (pTracciatoFase4 == "R") TracciatoFase4 = true;
                if (pTracciatoFase4 == "P" && !AmbienteReale) TracciatoFase4 = true;
                // "R" selects the newer layout, "P" does so only in the test environment, and from
                // a fixed date onward it is selected whatever the argument says.
                if (DateTime.Today >= new DateTime(2023, 2, 13))
                {
                    TracciatoFase4 = true;
                }

                //Esegue le operazioni una per volta se le varie parti sono andati a buon fine
                Esito = LeggiImpostazioni();
                // In calculation-only mode the folder is taken unchecked, because
                // ControllaParametri, which normally sets it, is skipped.
                if (SoloCalcoloCauzione) CartellaDestinazione = CARTELLADESTINAZIONE;
                // Each step runs only if all previous steps succeeded, so the first failure leaves
                // the later steps unrun.
                if (Esito)
                    Esito = CaricaDocumento();
                // The remaining file steps are all skipped in calculation-only mode.
                if (Esito && !SoloCalcoloCauzione)
                    Esito = ControllaParametri();
                if (Esito && !SoloCalcoloCauzione)
                    Esito = PreparaNomeFlusso();
                if (Esito && !SoloCalcoloCauzione)
                    Esito = ScriviFlusso();
                if (Esito && !SoloCalcoloCauzione)
                    Esito = FirmaFlusso();
                if (Esito && !SoloCalcoloCauzione)
                    Esito = InviaFlusso(AmbienteReale);
                // Added after every step has run, so the guarantee amount is reported even when a
                // step failed.
                MessaggioRitorno += Environment.NewLine;
                // N2 uses the current culture, so the separators may differ from the dot format
                // used in the file.
                MessaggioRitorno += string.Format("Cauzione calcolata: {0:N2}", ImportoCauzioneCalcolato) + Environment.NewLine;
                // The result file starts with "OK|" only on success. Otherwise it holds the
                // accumulated messages, in the working folder when a failure comes before the
                // destination folder is known. Both cases end with the computed guarantee.
                if (!Esito)
                {
                    // The null-coalescing only covers an unset folder; an empty name resolves to
                    // the process's working folder.
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione ?? "", "RisultatoEAD.txt")))
                    {
                        tw.WriteLine(MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
                else
                {
                    // In calculation-only mode a successful run also lands here, writing "OK|"
                    // with the computed guarantee.
                    using (TextWriter tw = File.CreateText(Path.Combine(CartellaDestinazione, "RisultatoEAD.txt")))
                    {
                        tw.WriteLine("OK|" + MessaggioRitorno);
                        tw.Flush();
                        tw.Close();
                    }
                }
            }
            catch (Exception x)
            {
                // Failures outside the steps' own catches, such as writing RisultatoEAD.txt, reach
                // the caller as exceptions.
                throw x;
            }
        }
        #endregion
    }
}
