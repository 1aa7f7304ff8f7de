/*
 * Wraps two generated SOAP clients, one for the test endpoint and one for the real endpoint,
 * behind one object that picks one of them at construction and sends every later call to it. The
 * constructor sets up an MTOM basic-HTTP binding with transport security, basic credentials and a
 * 25-second send timeout. The methods put, ls, dir, get and getlog forward to the chosen client,
 * and put also pauses after each upload. The higher-level methods build on these. InviaFile reads
 * a local file and uploads it through put. ElaboraFileEsito and ElaboraFileRisposta download a
 * signed file through get, extract its content with the signature helper, write it to a given
 * path, then read it back line by line to build a text result.
 */
using System;
using System.IO;
using System.Text;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using TPW = AcciseAuto.TelematicoProva;
using TRW = AcciseAuto.TelematicoReale;

namespace AcciseAuto.Classi
{
    class cServiziDogane
    {
        // WebService PROVA
        TPW.TelematicoFtpWsBindingImplClient wsProva;
        
        // WebService REALE
        TRW.TelematicoFtpWsBindingImplClient wsReale;

        /// <summary>
        /// Set once in the constructor and never changed. Only the client field matching this flag
        /// is created; the other stays null, so every call must branch on it.
        /// </summary>
        private bool _wUsaAmbienteReale = false;
        /// <summary>
        /// Signature helper that turns a downloaded signed payload into its inner content bytes;
        /// both Elabora methods depend on it.
        /// </summary>
        private cFirmaDigitale fd;

        /// <summary>
        /// The two-argument form always targets the test environment.
        /// </summary>
        public cServiziDogane(string UtenteTelematico, string PasswordTelematico)
          : this(UtenteTelematico, PasswordTelematico, false){ }
 
        /// <summary>
        /// Pause in milliseconds after each upload, so every put call takes at least two seconds
        /// more than the network call.
        /// </summary>
        private int ATTESA_INVIO = 2000;

        public cServiziDogane(string UtenteTelematico, string PasswordTelematico, bool bUsaAmbienteReale)
        {
            fd = new cFirmaDigitale();

            // This is a process-wide setting, so it applies to every later HTTP connection in the
            // program, not only to these clients.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

            _wUsaAmbienteReale = bUsaAmbienteReale;

            // Both branches build the same binding; they differ only in the endpoint address read
            // from settings and in the client type created.
            if (bUsaAmbienteReale)
            {
                EndpointAddress wEndpointAddress = new EndpointAddress(Properties.Settings.Default.IndirizzoTelematicoReale);
                BasicHttpBinding wBasicHttpBinding = new BasicHttpBinding()
                {
                    MessageEncoding = WSMessageEncoding.Mtom,
                    SendTimeout = TimeSpan.FromSeconds(25),
                };

                // With transport security the endpoint address must use https, and the user name
                // and password set below travel as HTTP basic authentication.
                wBasicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                wBasicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                wBasicHttpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Basic;
                wBasicHttpBinding.Security.Transport.Realm = "";

                this.wsReale = new TRW.TelematicoFtpWsBindingImplClient(wBasicHttpBinding, wEndpointAddress);

                this.wsReale.ClientCredentials.UserName.UserName = UtenteTelematico;
                this.wsReale.ClientCredentials.UserName.Password = PasswordTelematico;
          }
            else
            {
                EndpointAddress wEndpointAddress = new EndpointAddress(Properties.Settings.Default.IndirizzoTelematicoProva);
                BasicHttpBinding wBasicHttpBinding = new BasicHttpBinding()
                {
                    MessageEncoding = WSMessageEncoding.Mtom,
                    SendTimeout = TimeSpan.FromSeconds(25),
                };

                wBasicHttpBinding.Security.Mode = BasicHttpSecurityMode.Transport;
                wBasicHttpBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                wBasicHttpBinding.Security.Transport.ProxyCredentialType = HttpProxyCredentialType.Basic;
                wBasicHttpBinding.Security.Transport.Realm = "";

                this.wsProva = new TPW.TelematicoFtpWsBindingImplClient(wBasicHttpBinding, wEndpointAddress);

                this.wsProva.ClientCredentials.UserName.UserName = UtenteTelematico;
                this.wsProva.ClientCredentials.UserName.Password = PasswordTelematico;
            }
        }

        /// <summary>
        /// Returns the server's reply string as is. The thread is blocked for ATTESA_INVIO after
        /// the upload, so callers on a UI thread freeze for that time.
        /// </summary>
        public string put(Byte [] fileMsg_Content, string fileMsg_Nome)
        {
            string wRitorno="";

            if (_wUsaAmbienteReale)
            {
                wRitorno = wsReale.put(fileMsg_Content, fileMsg_Nome);
            }
            else
            {
                wRitorno = wsProva.put(fileMsg_Content, fileMsg_Nome);
            }

            // aspetta 2 secondi dopo put per evitare negare buona esecuzione scrittura
            Thread.Sleep(ATTESA_INVIO);

            return wRitorno;
        }

        public string ls(string pattern)
        {
            string wRitorno = "";

            if (_wUsaAmbienteReale)
            {
                wRitorno = wsReale.ls(pattern);
            }
            else
            {
                wRitorno = wsProva.ls(pattern);
            }

            return wRitorno;
        }

        public string dir(string pattern)
        {
            string wRitorno = "";

            if (_wUsaAmbienteReale)
            {
                wRitorno = wsReale.dir(pattern);
            }
            else
            {
                wRitorno = wsProva.dir(pattern);
            }

            return wRitorno;
        }

        /// <summary>
        /// Returns whatever the client yields; the callers below treat null and zero-length arrays
        /// alike as a failed read.
        /// </summary>
        public Byte[] get(string fileName)
        {
            Byte[] wRitorno;

            if (_wUsaAmbienteReale)
            {
                wRitorno = wsReale.get(fileName);
            }
            else
            {
                wRitorno = wsProva.get(fileName);
            }

            return wRitorno;
        }

        /// <summary>
        /// A null or empty log gives "". Otherwise the bytes are decoded with Encoding.Default, the
        /// machine's default code page, not a fixed encoding.
        /// </summary>
        public string getlog()
        {
            string wRitorno = "";

            if (_wUsaAmbienteReale)
            {
                Byte[] wLog = wsReale.getlog();

                if (wLog != null && wLog.Length > 0)
                    wRitorno = Encoding.Default.GetString(wLog);
            }
            else
            {
                Byte[] wLog = wsProva.getlog();
                if (wLog != null && wLog.Length > 0)
                    wRitorno = Encoding.Default.GetString(wLog);
            }

            return wRitorno;
        }

        /// <summary>
        /// The result comes from the lines of the extracted file. For TipoFile "ALCOAV", every line
        /// is copied and the result is true. For other types, only lines starting "IE815" decide
        /// the result, and the last such line wins. Every failure returns false with a message in
        /// esito, including exceptions from Substring on lines shorter than 111 characters.
        /// </summary>
        public bool ElaboraFileEsito(string NomeFlussoP7M_ESITO, string NomeCompletoFlusso_ESITO, string TipoFile, out string esito)
        {
            // restituisce true se contegna ARC (controllo logico) o se sono nel controllo formale

            bool wRitorno = false;
            esito = "";

            try
            {
                // recupera file P7M
                Byte[] vBytePieno = get(NomeFlussoP7M_ESITO);

                if (vBytePieno != null && vBytePieno.Length > 0)
                {
                    // recupero dal p7m i byte
                    byte[] vByteFile = fd.LeggiFirmatoDigitaleInByte(vBytePieno);

                    if (vByteFile != null && vByteFile.Length > 0)
                    {
                        // salvo su disco il file
                        using (FileStream wFs = new FileStream(NomeCompletoFlusso_ESITO, FileMode.Create))
                        {
                            wFs.Write(vByteFile, 0, vByteFile.Length);
                            wFs.Close();
                        }

                        //carico il file esito nel testo
                        using (StreamReader sr = new StreamReader(NomeCompletoFlusso_ESITO))
                        {
                            // Because the loop is do-while, one ReadLine happens before
                            // EndOfStream is checked.
                            do
                            {
                                string line = sr.ReadLine();

                                // The comparison is exact and case-sensitive; any other value
                                // takes the IE815 parsing path.
                                if (TipoFile == "ALCOAV")
                                {
                                    esito += line + Environment.NewLine;
                                    wRitorno = true;
                                }
                                else
                                {
                                    if (line.StartsWith("IE815"))
                                    {
                                        // Fixed-width record. Example: a line with 'P' at index 50
                                        // and a 21-character code at indexes 90 to 110 sets esito
                                        // to "ARC:" plus that code, discarding any text gathered
                                        // so far.
                                        if (line.Substring(50, 1) == "P")
                                        {
                                            // LE apertura idonea contenente ARC (codice riferimento) allora ricevuto positivo
                                            esito = "ARC:" + line.Substring(90, 21) + Environment.NewLine;
                                            wRitorno = true;
                                        }
                                        else
                                        {
                                            // A negative IE815 line is appended and resets the
                                            // result to false, even if an earlier line had set it
                                            // to true.
                                            esito += "ESITO: " + line + Environment.NewLine;
                                            wRitorno = false;
                                        }
                                    }
                                    else
                                    {
                                        esito += line + Environment.NewLine;
                                    }
                                }
                            } while (sr.EndOfStream == false);
                        }

                    }
                    else
                    {
                        wRitorno = false;
                        esito = "Errore nella decodifica del file esito. Controllare sul sito dell'Agenzia.";
                    }
                }
                else
                {
                    wRitorno = false;
                    esito = "Errore nella lettura del file esito. Controllare sul sito dell'Agenzia.";
                }
            }
            catch (Exception e)
            {
                wRitorno = false;
                esito = "Errore nell'elaborazione del file esito. Controllare sul sito dell'Agenzia. " + e.Message;
            }

            return wRitorno;
        }

        /// <summary>
        /// Runs the same download, extract, save and reread steps as ElaboraFileEsito, but returns
        /// a single string. It holds the bare 21-character code for a positive IE815 line, the
        /// gathered text otherwise, or an error message; all of these come back through the same
        /// return value.
        /// </summary>
        public string ElaboraFileRisposta(string NomeFlussoP7M_RISPOSTA, string NomeCompletoFlusso_RISPOSTA)
        {
            string wRitorno = "";
            try
            {
                // recupera file P7M
                Byte[] vBytePieno = get(NomeFlussoP7M_RISPOSTA);
 
                if (vBytePieno != null && vBytePieno.Length > 0)
                {
                    // recupero dal p7m i byte
                    byte[] vByteFile = fd.LeggiFirmatoDigitaleInByte(vBytePieno);

                    if (vByteFile != null && vByteFile.Length > 0)
                    {
                        // salvo su disco il file
                        using (FileStream wFs = new FileStream(NomeCompletoFlusso_RISPOSTA, FileMode.Create))
                        {
                            wFs.Write(vByteFile, 0, vByteFile.Length);
                            wFs.Close();
                        }

                        //carico il file risposta nel testo
                        using (StreamReader sr = new StreamReader(NomeCompletoFlusso_RISPOSTA))
                        {
                            do
                            {
                                string line = sr.ReadLine();

                                if (line.StartsWith("IE815"))
                                {
                                    // A positive line replaces everything gathered before it.
                                    // Later lines are still appended after the code.
                                    if (line.Substring(50, 1) == "P")
                                    {
                                        // LE apertura idonea contenente ARC (codice riferimento) allora ricevuto positivo
                                        wRitorno = line.Substring(90, 21);
                                    }
                                    else
                                    {
                                        // No newline is added here, so the next line's text
                                        // continues on the same line of the result.
                                        wRitorno += "RISPOSTA: " + line;
                                    }
                                }
                                else
                                {
                                    wRitorno += line + Environment.NewLine;
                                }
                            } while (sr.EndOfStream == false);
                        }
                    }
                    else
                    {
                        wRitorno = "Errore nella decodifica del file risposta. Controllare sul sito dell'Agenzia.";
                    }
                }
                else
                {
                    wRitorno = "Errore nella lettura del file risposta. Controllare sul sito dell'Agenzia.";
                }
            }
            catch (Exception e)
            {
                wRitorno = "Errore nell'elaborazione del file risposta. Controllare sul sito dell'Agenzia. " + e.Message;
            }

            return wRitorno;
        }

        /// <summary>
        /// Returns put's reply, an error message if an exception is thrown, or "" when the file
        /// could not be read in one pass.
        /// </summary>
        public string InviaFile(string NomeFlussoP7M, string NomeCompletoFlussoP7M)
        {
            string wRitorno = "";

            try
            {
                // This reader is only held open around the FileStream; its content is never read.
                using (StreamReader sr = new StreamReader(NomeCompletoFlussoP7M))
                {
                    FileInfo flInfo = new FileInfo(NomeCompletoFlussoP7M);
                    using (FileStream fsSource = flInfo.OpenRead())
                    {
                        // The buffer is sized from the file length at this moment; a file that
                        // changes size between these steps can fail the check below.
                        Byte[] byteBytes = new byte[flInfo.Length];
                        // A single Read must return every byte. If it returns fewer, put is
                        // skipped and the result stays empty.
                        if (fsSource.Read(byteBytes, 0, byteBytes.Length) == flInfo.Length)
                        {
                            wRitorno = put(byteBytes, NomeFlussoP7M);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                wRitorno = "Errore nell'invio del file al sito dell'Agenzia. " + e.Message;
            }

            return wRitorno;
        }
    }
}
