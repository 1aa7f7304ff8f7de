/*
 * Sets up a test data folder as a working copy of the program and runs it there. It copies the
 * executable and its libraries in, rewrites the settings so the company code comes from Dati and
 * both telematic addresses point at a local endpoint, then runs it under mono with one argument
 * for up to two minutes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace AcciseAuto.Tests
{
    /// <summary>Runs AcciseAuto.exe as its user does, from the data folder with its own config.</summary>
    static class Programma
    {
        public static void Avvia(Dati dati, string argomento)
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory;
            // Cartella is joined by plain concatenation, so it must end with a path separator;
            // existing copies are overwritten.
            foreach (string f in new[] { "AcciseAuto.exe", "EntityFramework.dll", "BouncyCastle.Crypto.dll", "Stubs.dll" })
                File.Copy(Path.Combine(bin, f), dati.Cartella + f, true);
            XDocument config = XDocument.Load(Path.Combine(bin, "AcciseAuto.exe.config"));
            // Values are the value elements themselves, so assigning them edits the loaded
            // document; a duplicate name throws here, and a missing one throws at the indexers
            // below.
            var valori = config.Descendants("setting").ToDictionary(s => s.Attribute("name").Value, s => s.Element("value"));
            valori["CodiceDitta"].Value = Dati.Ditta;
            valori["IndirizzoTelematicoProva"].Value = "https://localhost:8443/prova";
            valori["IndirizzoTelematicoReale"].Value = "https://localhost:8443/reale";
            config.Save(dati.Cartella + "AcciseAuto.exe.config");
            // The argument is wrapped in quotes so that a path with spaces reaches the program as
            // one argument.
            using (Process p = Process.Start(new ProcessStartInfo("mono", "AcciseAuto.exe \"" + argomento + "\"") { WorkingDirectory = dati.Cartella, UseShellExecute = false }))
            {
                // A failing run shows a message box and waits: it counts as a failure.
                if (!p.WaitForExit(120000))
                {
                    // Killed before throwing so that a hung run does not linger into later tests.
                    p.Kill();
                    throw new TimeoutException("AcciseAuto.exe " + argomento + " did not end (message box?)");
                }
            }
        }
    }
}
