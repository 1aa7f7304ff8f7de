using System;
using System.Windows.Forms;

namespace AcciseAuto
{
    class Program
    {

        /// <summary>
        /// Punto di ingresso principale dell'applicazione.
        /// </summary>
        static void Main(string[] args)
        {
            // Any parse or send failure is only shown as a message.
            try
            {
                if (args.Length == 1)
                {
                    String[] lArg;
                    String lUserID = "";
                    String lAccount = "";
                    String lDeposito = "";
                    DateTime lData;
                    int lAnno = 0;
                    String lMese = "";
                    int lTipoFile = 0;

                    lArg = args[0].Split('|');

                    // Five fields select the monthly account file; three fields select the
                    // single-day warehouse file; any other count does nothing.
                    if (lArg.Length == 5)
                    {
                        //UserID|AccountElettronico|Anno|Mese|Tipo file
                        lUserID = lArg[0];
                        lAccount = lArg[1];
                        lAnno = Convert.ToInt32(lArg[2]);
                        // An underscore stands for an empty month, passed on as "".
                        lMese = (lArg[3] == "_") ? "" : lArg[3];
                        lTipoFile = Convert.ToInt32(lArg[4]);
                        cEad mEad = new cEad(lUserID, lAccount, lAnno, lMese, lTipoFile, "name=ARCPROCDB", "name=AZIENDADB");
                        mEad.CodiceDitta = Properties.Settings.Default.CodiceDitta;
                        mEad.PreparaInviaFile("", false);
                    }

                    if (lArg.Length == 3)
                    {

                        lUserID = lArg[0];
                        lDeposito = lArg[1];
                        // Expects the date as yyyyMMdd, e.g. "20240315" gives year 2024, month 3,
                        // day 15; a shorter string or a non-digit part throws and ends in the
                        // message box.
                        lData = new System.DateTime(Convert.ToInt32(lArg[2].Substring(0, 4)), Convert.ToInt32(lArg[2].Substring(4, 2)), Convert.ToInt32(lArg[2].Substring(6, 2)));
                        CAccise lInc = new CAccise(lUserID, lDeposito, lData, "name=ARCPROCDB", "name=AZIENDADB");
                        lInc.CodiceDitta = Properties.Settings.Default.CodiceDitta;
                        lInc.PreparaInviaFile();
                    }
                }
            }
            catch (Exception e)
            {

                MessageBox.Show(e.Message);
            }
        }
    }
}
