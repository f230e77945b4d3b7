/*
 * Pins the server certificate for UnityWebRequest: a connection is accepted only when the
 * certificate's public key, as the hex string X509Certificate2 produces, matches PUB_KEY character
 * for character.
 */
using System;
using UnityEngine.Networking;
using System.Security.Cryptography.X509Certificates;


///check ssl 
class AcceptAllCertificatesSignedWithASpecificKeyPublicKey : CertificateHandler
{

    // Encoded RSAPublicKey
    private static string PUB_KEY = "3082010A0282010100BC97BF70CB684C50AC8792FA7C7D50BAF73132C6CC4FFD92D5CE2D714593836B341E469FA5C27831BF9173EF5B1F173590354D05E9D356B5EF3CB76285085AD173E1E0B44F528FC19592542779B245CE0393A59779A125217D69DA3792A7BE42143D019E780954260B763DEDBBAEB7AC3F5A73526B2D399D5405BE886CC12FF813671CBB2A8432758ACECD24DC73A6A6C54CC35519061402BA1B1DBD5D2FA8B14AC9FC23138C37AD66CDDF7D81BB840CC4590F31F6A8A0E57C98D9265CFEEDC954A0AA7FA29754E46BFE90F601B73F237684DB965E8C76C101B7DA0F2808C8ED7041FD7354144552414E7C926D1BB2657ADAA145F8FD817F2B04D3607F2117F50203010001";

    /// <summary>
    /// Unity calls this for each request that uses this handler; returning false makes that request
    /// fail with a certificate error.
    /// </summary>
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        X509Certificate2 certificate = new X509Certificate2(certificateData);
        string pk = certificate.GetPublicKeyString();

        // string.Equals compares ordinally and case-sensitively, so PUB_KEY must use the same
        // uppercase hex form that GetPublicKeyString returns.
        if (pk.Equals(PUB_KEY))
            return true;
        return false;
    }
}
