/*
 * Signs a small ASCII file with a chain-bearing test certificate through cFirmaDigitale. It opens
 * the .p7m with BouncyCastle to check that exactly one signer is present, that it is the key's own
 * certificate and that the signature verifies. It then reads the content back both as a file and
 * as bytes. Signing with a wrong password must fail, report why, and leave no output file.
 */
using System.IO;
using System.Linq;
using System.Text;
using AcciseAuto.Classi;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Xunit;

namespace AcciseAuto.Tests
{
    public class FirmaDigitaleTest
    {
        [Fact]
        public void FirmaUnFileERileggeIlContenuto()
        {
            string cartella = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            // With catena true, the PKCS#12 also holds a CA certificate, so signing must choose
            // the key's own certificate from two.
            string p12 = Certificato.Crea(cartella, catena: true);
            string file = Path.Combine(cartella, "IE815.txt");
            // ASCII text, so the later byte comparisons check the exact original content.
            File.WriteAllText(file, "IE815 riga di prova\r\n", Encoding.ASCII);
            var fd = new cFirmaDigitale();

            Assert.True(fd.ApplicaFirmaDigitale(p12, Certificato.Password, file, file + ".p7m", out string esito), esito);
            // The signature is the key's own certificate's, not the chain's CA.
            var firmato = new CmsSignedData(File.ReadAllBytes(file + ".p7m"));
            // Single fails unless the envelope carries exactly one signer.
            SignerInformation firmatario = firmato.GetSignerInfos().GetSigners().Cast<SignerInformation>().Single();
            // The signer's ID selects its certificate among those embedded in the envelope.
            X509Certificate certificato = firmato.GetCertificates("Collection").GetMatches(firmatario.SignerID).Cast<X509Certificate>().Single();
            Assert.Equal("CN=AcciseAuto-test", certificato.SubjectDN.ToString());
            Assert.True(firmatario.Verify(certificato));
            string letto = Path.Combine(cartella, "letto.txt");
            Assert.True(fd.LeggiFirmatoDigitale(file + ".p7m", ref letto));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(letto));
            Assert.Equal(File.ReadAllBytes(file), fd.LeggiFirmatoDigitaleInByte(File.ReadAllBytes(file + ".p7m")));

            // The wrong password must give false and a message, and must not write the second
            // .p7m.
            Assert.False(fd.ApplicaFirmaDigitale(p12, "sbagliata", file, file + ".2.p7m", out esito));
            Assert.StartsWith("Errore nella fase di codifica file:", esito);
            Assert.False(File.Exists(file + ".2.p7m"));
        }
    }
}
