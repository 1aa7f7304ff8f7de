/*
 * Builds a throwaway self-signed PKCS#12 file in a given folder by running the openssl command
 * line, optionally with a second self-signed certificate added as its CA.
 */
using System.Diagnostics;
using System.IO;

namespace AcciseAuto.Tests
{
    /// <summary>A PKCS#12 signing certificate made with openssl for the tests, never a real one.</summary>
    static class Certificato
    {
        public const string Password = "prova123";

        /// <param name="catena">Also a CA certificate, under its own alias, as a chain brings.</param>
        public static string Crea(string cartella, bool catena = false)
        {
            string p12 = Path.Combine(cartella, "firma.p12");
            // The -nodes option writes the key unencrypted, so the export step needs only the
            // output password; -days 2 keeps the certificate short-lived.
            Openssl(cartella, "req -x509 -newkey rsa:2048 -nodes -keyout chiave.pem -out cert.pem -days 2 -subj /CN=AcciseAuto-test");
            if (catena)
                Openssl(cartella, "req -x509 -newkey rsa:2048 -nodes -keyout ca-chiave.pem -out ca.pem -days 2 -subj /CN=AcciseAuto-CA");
            // Asks for SHA1/3DES key and certificate encryption and a SHA1 MAC instead of this
            // openssl's defaults; with catena, the key's entry is named firma and the CA's entry
            // ca.
            Openssl(cartella, "pkcs12 -export -in cert.pem -inkey chiave.pem -out firma.p12 -passout pass:" + Password
                + " -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" + (catena ? " -name firma -certfile ca.pem -caname ca" : ""));
            return p12;
        }

        static void Openssl(string cartella, string argomenti)
        {
            var psi = new ProcessStartInfo("openssl", argomenti) { WorkingDirectory = cartella, UseShellExecute = false, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                // Standard error is read to the end before WaitForExit, so a full pipe cannot
                // leave the child blocked.
                string err = p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new IOException("openssl " + argomenti + ": " + err);
            }
        }
    }
}
