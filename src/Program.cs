/*
 * Entry point that takes a single pipe-separated argument and parses its fields. It passes them
 * either to cEad for one document or to CAccise for a date. Both get two named connection strings
 * and the company code from settings, then PreparaInviaFile is called. Any exception ends in a
 * message box.
 */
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
            try
            {
                // An argument with spaces must be quoted to arrive as one element; with none, or
                // more than one, nothing runs.
                if (args.Length == 1)
                {
                    String[] lArg;
                    String lAmbiente = "";
                    String lTipoDoc = "";
                    String lTipoFile = "";
                    DateTime lData;
                    int lAnno = 0;
                    String lSerie = "";
                    int lNumero = 0;

                    lArg = args[0].Split('|');

                    // Five fields select the e-AD of one document; three fields select the
                    // daily account file; any other count does nothing.
                    if (lArg.Length == 5)
                    {
                        //Ambiente|Tipo documento|Anno|Serie|Numero
                        lAmbiente = lArg[0];
                        lTipoDoc = lArg[1];
                        // Convert.ToInt32 throws on non-numeric year or number text, which the
                        // catch below reports.
                        lAnno = Convert.ToInt32(lArg[2]);
                        // An underscore stands for an empty series, passed on as "".
                        lSerie = (lArg[3] == "_") ? "" : lArg[3];
                        lNumero = Convert.ToInt32(lArg[4]);
                        cEad mEad = new cEad(lAmbiente, lTipoDoc, lAnno, lSerie, lNumero, "name=ARCPROCDB", "name=AZIENDADB");
                        mEad.CodiceDitta = Properties.Settings.Default.CodiceDitta;
                        mEad.PreparaInviaFile("", false);
                    }

                    if (lArg.Length == 3)
                    {

                        lAmbiente = lArg[0];
                        lTipoFile = lArg[1];
                        // The third field is read as eight digits: four for the year, two for the
                        // month, two for the day. A shorter string makes Substring throw, and an
                        // impossible date makes the DateTime constructor throw.
                        lData = new System.DateTime(Convert.ToInt32(lArg[2].Substring(0, 4)), Convert.ToInt32(lArg[2].Substring(4, 2)), Convert.ToInt32(lArg[2].Substring(6, 2)));
                        CAccise lAccise = new CAccise(lAmbiente, lTipoFile, lData, "name=ARCPROCDB", "name=AZIENDADB");
                        lAccise.CodiceDitta = Properties.Settings.Default.CodiceDitta;
                        lAccise.PreparaInviaFile();
                    }
                }
            }
            catch (Exception e)
            {

                // Only the message is shown, then Main returns.
                MessageBox.Show(e.Message);
            }
        }
    }
}
