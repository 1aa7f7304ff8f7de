// Stand-in for the third-party CryptoUpgNet library (signing with a key held in a Windows CSP),
// which no registry serves. Only the member AcciseAuto calls: MyAddSigner hands on to
// BouncyCastle's AddSigner with the software key it is given; the CSP argument is not used.
using System.Security.Cryptography;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace CryptoUpgNet.NonExportablePK
{
    public class CmsSignedDataGenWithRsaCsp : CmsSignedDataGenerator
    {
        public void MyAddSigner(RSACryptoServiceProvider csp, X509Certificate cert, AsymmetricKeyParameter privateKey,
            string encryptionOid, string digestOid, Org.BouncyCastle.Asn1.Cms.AttributeTable signedAttr, Org.BouncyCastle.Asn1.Cms.AttributeTable unsignedAttr)
        {
            AddSigner(privateKey, cert, encryptionOid, digestOid, signedAttr, unsignedAttr);
        }
    }
}
