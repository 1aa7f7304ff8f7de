/*
 * Holds plain record classes (cAnnullamento, cCambioDestinazione, cRicevimento with its
 * cDettagliRicevimento and cMotiviInsoddisfazione lines, cGaranti, cTrasporto, cCertificati, cDAU)
 * and one class, cFirmaDigitale, that produces and reads CMS signed data. ApplicaFirmaDigitale
 * opens a PKCS#12 store and looks for aliases holding a private key. For each one it passes the
 * certificate and key to FirmaFileBouncy, which builds an attached SHA-256/RSA signature, and it
 * writes the result to disk. LeggiFirmatoDigitale and LeggiFirmatoDigitaleInByte go the other way:
 * they decode CMS bytes with SignedCms and hand back the embedded content. The record classes
 * share no state. Those holding child lists create them empty in their constructors.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Cms;
using System.Data.Common;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Nist;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.Asn1.Pkcs;
using CryptoUpgNet.NonExportablePK;
using System.Windows.Forms;



namespace AcciseAuto.Classi
{
    /// <summary>
    /// Public fields only, with no constructor: strings start as null and DataTrasmissione starts
    /// as DateTime.MinValue until a caller sets them.
    /// </summary>
    public class cAnnullamento
    {
        public string ARCRiferimento;
        public DateTime DataTrasmissione;
        public string MotivoAnnullamento;
        public string AnnullamentoInformazioni;
        public string LinguaAnnullamentoInformazioni;
    }

    /// <summary>
    /// Auto-properties with no checks, so any string may be null or of any length, and
    /// ProgressivoCertificati defaults to 0.
    /// </summary>
    public class cCertificati
    {
        public int ProgressivoCertificati { get; set; }
        public string DescrizioneDocumento { get; set; }
        public string LinguaDocumento { get; set; }
        public string RiferimentoDocumento { get; set; }
        public string LinguaRiferimento { get; set; }
        public string TipoDocumento { get; set; }
        public string IdentificativoDocumento { get; set; }
    }

    public class cDAU
    {
        public int ProgressivoDAU { get; set; }
        public string DAUImportazione { get; set; }
    }

    /// <summary>
    /// Plain public fields with no validation. Codes are held as short and amounts as decimal. Date
    /// fields that are never assigned stay at DateTime.MinValue.
    /// </summary>
    public class cCambioDestinazione
    {
        public string ARCRiferimento;
        public DateTime DataTrasmissione;
        public DateTime DataArrivoProdotti;
        public short NumeroProgressivoDAA;
        public string UmDurataTrasporto;
        public short DurataTrasporto;
        public short ResponsabileTrasporto;
        public string DAANumeroFattura;
        public DateTime DAADataFattura;
        public short TrasportoCodiceModalita;
        public string TrasportoInformazioniAggiuntive;
        public string LinguaTrasportoInformazioniAggiuntive;
        public short TipoDestinazione;
        public string DestinatarioCodiceIdentificativo;
        public string DestinatarioDenominazione;
        public string DestinatarioIndirizzo;
        public string DestinatarioNumeroCivico;
        public string DestinatarioCAP;
        public string DestinatarioCitta;
        public string DestinatarioLinguaDescrizioni;
        public string LuogoDestinazioneCodiceIdentificativo;
        public string LuogoDestinazioneDenominazione;
        public string LuogoDestinazioneIndirizzo;
        public string LuogoDestinazioneNumeroCivico;
        public string LuogoDestinazioneCAP;
        public string LuogoDestinazioneCitta;
        public string LuogoDestinazioneLinguaDescrizioni;
        public string DestinazioneCodiceUfficio;
        public string AziendaTrasportoPartitaIVA;
        public string AziendaTrasportoDenominazione;
        public string AziendaTrasportoIndirizzo;
        public string AziendaTrasportoNumeroCivico;
        public string AziendaTrasportoCAP;
        public string AziendaTrasportoCitta;
        public string AziendaTrasportoLinguaDescrizioni;
        public string TrasportatorePartitaIVA;
        public string TrasportatoreDenominazione;
        public string TrasportatoreIndirizzo;
        public string TrasportatoreNumeroCivico;
        public string TrasportatoreCAP;
        public string TrasportatoreCitta;
        public string TrasportatoreLinguaDescrizioni;
        public string GaranziaCodiceTipologia;
        public string GaranziaDestinatarioTipologia;
        public string GaranziaProprietarioTipologia;
        public string GaranziaSpeditoreTipologia;
        public string GaranziaTrasportatoreTipologia;
        public string GaranziaDestinatarioCodiceConto;
        public decimal GaranziaDestinatarioImportoCauzione;
        public string GaranziaProprietarioCodiceConto;
        public decimal GaranziaProprietarioImportoCauzione;
        public string GaranziaSpeditoreCodiceConto;
        public decimal GaranziaSpeditoreImportoCauzione;
        public string GaranziaTrasportatoreCodiceConto;
        public decimal GaranziaTrasportatoreImportoCauzione;
        /// <summary>
        /// The constructor creates this list so callers can Add at once; it is a public field, so a
        /// caller can still replace it with null.
        /// </summary>
        public List<cDettagliTrasporto> DettagliTrasporto;

        public cCambioDestinazione()
        {
            DettagliTrasporto = new List<cDettagliTrasporto>();
        }
    }

    /// <summary>
    /// Its destination and place-of-destination fields have the same names and types as those in
    /// cCambioDestinazione, so values can be copied across field by field.
    /// </summary>
    public class cRicevimento
    {
        public string ARCRiferimento;
        public DateTime DataTrasmissione;
        public DateTime DataArrivoProdotti;
        public short NumeroProgressivoDAA;
        public short EsitoGlobaleRicezione;
        public short TipoDestinazione;
        public string DestinatarioCodiceIdentificativo;
        public string DestinatarioDenominazione;
        public string DestinatarioIndirizzo;
        public string DestinatarioNumeroCivico;
        public string DestinatarioCAP;
        public string DestinatarioCitta;
        public string DestinatarioLinguaDescrizioni;
        public string LuogoDestinazioneCodiceIdentificativo;
        public string LuogoDestinazioneDenominazione;
        public string LuogoDestinazioneIndirizzo;
        public string LuogoDestinazioneNumeroCivico;
        public string LuogoDestinazioneCAP;
        public string LuogoDestinazioneCitta;
        public string LuogoDestinazioneLinguaDescrizioni;
        public string DestinazioneCodiceUfficio;
        public string RicevimentoInformazioni;
        public string LinguaRicevimentoInformazioni;
        public List<cDettagliRicevimento> DettagliRicevimento;

        /// <summary>
        /// Creating the list here lets code add receipt lines without first checking for null.
        /// </summary>
        public cRicevimento()
        {
            DettagliRicevimento = new List<cDettagliRicevimento>();
        }
    }

    /// <summary>
    /// One receipt line; each line carries its own MotiviInsoddisfazione list, which starts empty.
    /// </summary>
    public class cDettagliRicevimento
    {
        public short ProgressivoDAAUnivoco;
        public string IndicatoreCaloEccedenza;
        public decimal CaloEccedenzaRilevati;
        public string CodiceProdottoCPA;
        public decimal QuantitaRifiutataAccettata;
        public List<cMotiviInsoddisfazione> MotiviInsoddisfazione;

        public cDettagliRicevimento()
        {
            MotiviInsoddisfazione = new List<cMotiviInsoddisfazione>();
        }
    }

    /// <summary>
    /// The properties only pass values through to private fields, so any number or string is
    /// accepted as given.
    /// </summary>
    public class cMotiviInsoddisfazione
    {
        private Int32 mProgressivoMotiviInsoddisfazione;
        private short mMotivoInsoddisfazione;
        private string mInformazioniAggiuntive;
        private string mLinguaInformazioniAggiuntive;

        public Int32 ProgressivoMotiviInsoddisfazione
        {
            get { return mProgressivoMotiviInsoddisfazione; }
            set { mProgressivoMotiviInsoddisfazione = value; }
        }

        public short MotivoInsoddisfazione
        {
            get { return mMotivoInsoddisfazione; }
            set { mMotivoInsoddisfazione = value; }
        }

        public string InformazioniAggiuntive
        {
            get { return mInformazioniAggiuntive; }
            set { mInformazioniAggiuntive = value; }
        }

        public string LinguaInformazioniAggiuntive
        {
            get { return mLinguaInformazioniAggiuntive; }
            set { mLinguaInformazioniAggiuntive = value; }
        }
    }

    /// <summary>
    /// Has no fields. Each method depends only on its arguments and the files they name, so one
    /// instance can serve any number of calls.
    /// </summary>
    public class cFirmaDigitale
    {
        /// <summary>
        /// Signs a file with the key and certificate from a PKCS#12 file and writes the CMS result
        /// to wPosFileFirmato. It returns false with the message in esito on failure; exceptions
        /// are turned into esito instead of being thrown. Only aliases holding a private key sign:
        /// CA certificates of the chain under their own aliases are passed over.
        /// </summary>
        public bool ApplicaFirmaDigitale(string wp12Path, string wPWD, string wNomeFileDaFirmare, string wPosFileFirmato, out string esito)
        {
            // ret is set to true only after a successful write. If the store has no key entry, or
            // wPosFileFirmato is null or empty, the method returns false with esito still empty.
            bool ret = false;
            esito = "";
            try
            {
            
                // A null wPWD throws here; the catch below turns that into esito like any other
                // failure.
                char[] certPass = wPWD.ToCharArray();
                Org.BouncyCastle.Crypto.AsymmetricKeyParameter BCPrivKey = null;

                using (FileStream fs = File.OpenRead(wp12Path))
                {
                    Org.BouncyCastle.Pkcs.Pkcs12Store store = new Org.BouncyCastle.Pkcs.Pkcs12Store(fs, certPass);
                    // The loop does not stop after a signature. Each key alias signs again into
                    // the same output file, and ret and esito describe the last alias handled. For
                    // example, with two key aliases where the first signs and the second fails,
                    // the method returns false even though the first signature was written.
                    foreach (object alias in store.Aliases)
                    {
                        // A null alias becomes an empty string, so IsKeyEntry is never called with
                        // null.
                        string wStringAlias = System.Convert.ToString(alias ?? "");
                        if (!store.IsKeyEntry(wStringAlias))
                            continue;

                        if (store.GetCertificate(wStringAlias) != null)
                        {
                            // The BouncyCastle certificate is re-encoded to DER to build the .NET
                            // type that FirmaFileBouncy takes. FirmaFileBouncy hashes its RawData
                            // and converts it back.
                            X509Certificate2 cert = new X509Certificate2(store.GetCertificate(wStringAlias).Certificate.GetEncoded());
                            AsymmetricKeyEntry keyEntry = store.GetKey(wStringAlias);
                            // If GetKey gives null, BCPrivKey keeps the key from an earlier alias,
                            // or null on the first one.
                            if (keyEntry != null)
                                BCPrivKey = keyEntry.Key;

                            if (!string.IsNullOrEmpty(wPosFileFirmato))
                            {
                                string RisultatoFirma = "";
                                // FirmaFileBouncy does not throw: on failure it returns null and
                                // fills RisultatoFirma. An empty message is therefore the only
                                // success test.
                                byte[] FileFirmato = FirmaFileBouncy(wNomeFileDaFirmare, cert, BCPrivKey, ref RisultatoFirma);

                                if (!string.IsNullOrEmpty(RisultatoFirma))
                                {
                                    ret = false;
                                    esito = "Errore nella fase di codifica file: " + RisultatoFirma;
                                }
                                else
                                {
                                    // WriteAllBytes creates the file or overwrites an existing
                                    // one.
                                    System.IO.File.WriteAllBytes(wPosFileFirmato, FileFirmato);
                                    esito = "";
                                    ret = true;
                                }
                            }
                        }
                        else
                        {
                            // Reached for a key entry that has no certificate. A later alias in
                            // the loop can still overwrite this result.
                            ret = false;
                            esito = "Errore nella fase di codifica file: Problemi con la lettura del certificato.";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures in opening or parsing the store (missing file, wrong password) and in
                // writing the output all end here with the same prefix.
                ret = false;
                esito = "Errore nella fase di codifica file: " + ex.Message;
            }
            return ret;
        }

        /// <summary>
        /// Reads the whole file, decodes it as CMS signed data and writes the encapsulated content
        /// to the path in wResultFileDecrittazione; that ref argument is read but never changed. It
        /// returns true or throws, never false.
        /// </summary>
        public bool LeggiFirmatoDigitale(string wNomeFileCrittato, ref string wResultFileDecrittazione)
        {
            try
            {

                using (FileStream f = File.Open(wNomeFileCrittato, FileMode.Open))
                {
                    // The file length is cast to int, so the whole file is read into memory in one
                    // call.
                    byte[] fileContent = new System.IO.BinaryReader(f).ReadBytes((int)f.Length);
                    SignedCms signedCms = new SignedCms();
                    signedCms.Decode(fileContent);
                    // For data produced by FirmaFileBouncy, which encapsulates the content,
                    // Content holds the original file bytes. Any existing target file is
                    // overwritten.
                    File.WriteAllBytes(wResultFileDecrittazione, signedCms.ContentInfo.Content);
                }

                return true;
            }
            catch (Exception ex)
            {
                // Rethrows, so callers of this method must handle exceptions rather than a false
                // result.
                throw ex;
            }

        }

        /// <summary>
        /// In-memory counterpart of LeggiFirmatoDigitale: decodes the given bytes and returns the
        /// encapsulated content. Decoding errors reach the caller as exceptions.
        /// </summary>
        public byte[] LeggiFirmatoDigitaleInByte(byte[] wByteCrittati)
        {
            try
            {
                byte[] ret = null;
                SignedCms signedCms = new SignedCms();
                signedCms.Decode(wByteCrittati);
                ret = signedCms.ContentInfo.Content;
                return ret;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }




        /// <summary>
        /// Builds a CMS signature over the file's bytes with the given certificate and key.
        /// Failures are reported through RisFirma with a null return, not through exceptions.
        /// </summary>
        private byte[] FirmaFileBouncy(string NomeFileDaFirmare, X509Certificate2 cert, AsymmetricKeyParameter key, ref string RisFirma)
        {
            byte[] Ret = null;
            try
            {

                // The SigningCertificateV2 value holds a SHA-256 hash of the signer certificate's
                // DER bytes, tying the signature to that exact certificate.
                SigningCertificateV2 wPropSCV2 = new SigningCertificateV2(new[] { new EssCertIDv2(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(NistObjectIdentifiers.IdSha256), new SHA256Managed().ComputeHash(cert.RawData)) });
                // Wraps that value as the single signed attribute, under the
                // id-aa-signingCertificateV2 identifier, inside a DER set.
                Org.BouncyCastle.Asn1.Cms.AttributeTable wSignedAttrGenByUs = new Org.BouncyCastle.Asn1.Cms.AttributeTable(new Asn1EncodableVector(new Asn1Encodable[] { new Org.BouncyCastle.Asn1.Cms.Attribute(PkcsObjectIdentifiers.IdAASigningCertificateV2, new DerSet(wPropSCV2)) }));

                CmsSignedDataGenWithRsaCsp wGen = new CmsSignedDataGenWithRsaCsp();

                Org.BouncyCastle.X509.X509Certificate BouncyCertificato = DotNetUtilities.FromX509Certificate(cert);

                // RSAcsp stays null, so MyAddSigner receives no CSP object and only the
                // BouncyCastle key read from the store.
                System.Security.Cryptography.RSACryptoServiceProvider RSAcsp = null;
                // The arguments name RSA as the signature algorithm and SHA-256 as the digest, and
                // pass the attribute table built above.
                wGen.MyAddSigner(RSAcsp, BouncyCertificato, key, CmsSignedDataGenerator.EncryptionRsa, CmsSignedDataGenerator.DigestSha256, wSignedAttrGenByUs, null);


                // Inserire i Certificati da allegare
                IX509Store x509Certs = X509StoreFactory.Create("CERTIFICATE/COLLECTION", new X509CollectionStoreParameters(new ArrayList { BouncyCertificato }));
                // Only the signer's own certificate goes into the output; other certificates from
                // the store are not added.
                wGen.AddCertificates(x509Certs);


                CmsProcessableFile wFileDaFirmare = new CmsProcessableFile(new FileInfo(NomeFileDaFirmare));
                // Passing true encapsulates the file in the output. LeggiFirmatoDigitale depends
                // on this to get the file back from ContentInfo.Content.
                byte[] result = wGen.Generate(wFileDaFirmare, true).GetEncoded();

                RisFirma = "";
                Ret = result;
            }
            catch (Exception ex)
            {
                // Ret stays null here, so the caller must check RisFirma before using the bytes.
                RisFirma = ex.Message;
            }
            return Ret;
        }

        private string EstraeEsitoControlliDAA(string Sel_EsitoDAA)
        {
            // Splits only on CRLF. Text using bare LF line ends stays one element, so the overload
            // below returns an empty string. A null argument throws at Split.
            return EstraeEsitoControlliDAA(Sel_EsitoDAA.Split(new string[] { "\r\n" }, StringSplitOptions.None));
        }

        private string EstraeEsitoControlliDAA(string[] Sel_EsitoDAA)
        {
            //******* Per estrarre l'esito occorre estrarlo dalla stringa 'Sel_EsitoDAA' come segue:
            //******* riga 3, carattere 51 
            string EsitoDAA = "";
            // The rule is: take the 51st character of the third line, uppercased. If there are
            // fewer than three lines or that line is shorter than 51 characters, return an empty
            // string. For example, a third line of 60 characters with 'x' at index 50 gives "X".
            if (Sel_EsitoDAA != null && Sel_EsitoDAA.Length >= 3)
            {
                string wRiga3 = Sel_EsitoDAA[2];

                if (wRiga3.Length >= 51)
                    EsitoDAA = wRiga3.Substring(50, 1).ToUpper();
            }
            return EsitoDAA;
        }



    }

    public class cGaranti
    {
        public int ProgressivoGaranti { get; set; }
        public string CodiceAccisa { get; set; }
        public string PartitaIVA { get; set; }
        public string Denominazione { get; set; }
        public string Indirizzo { get; set; }
        public string NumeroCivico { get; set; }
        public string CAP { get; set; }
        public string Citta { get; set; }
        public string LinguaDescrizioni { get; set; }
    }

    public class cTrasporto
    {
        public int ProgressivoTrasporto { get; set; }
        public short UnitaTrasporto { get; set; }
        public string IdentificativoUnitaTrasporto { get; set; }
        public string IdentificazioneCommercialeSigilli { get; set; }
        public string InformazioniSigilli { get; set; }
        public string LinguaSigilli { get; set; }
        public string InformazioniAggiuntive { get; set; }
        public string LinguaInformazioniAggiuntive { get; set; }


        /// <summary>
        /// This is the only constructor, so a cTrasporto cannot be made without all eight values;
        /// there is no parameterless form.
        /// </summary>
        public cTrasporto(int pProgressivoTrasporto, short pUnitaTrasporto, string pIdentificativoUnitaTrasporto, string pIdentificazioneCommercialeSigilli, string pInformazioniSigilli, string pLinguaSigilli, string pInformazioniAggiuntive, string pLinguaInformazioniAggiuntive)
        {
            ProgressivoTrasporto = pProgressivoTrasporto;
            UnitaTrasporto = pUnitaTrasporto;
            IdentificativoUnitaTrasporto = pIdentificativoUnitaTrasporto;
            IdentificazioneCommercialeSigilli = pIdentificazioneCommercialeSigilli;
            InformazioniSigilli = pInformazioniSigilli;
            LinguaSigilli = pLinguaSigilli;
            InformazioniAggiuntive = pInformazioniAggiuntive;
            LinguaInformazioniAggiuntive = pLinguaInformazioniAggiuntive;
        }
    }
}
