// Stand-in for the backends' real TLS certificates: one self-signed certificate made at start for every host
// name the server answers, written as PEM so the app trusts it (SSL_CERT_FILE).
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace BackendServer
{
    public static class Certificates
    {
        /// <summary>Makes a certificate valid for the given host names and writes its public part to pemPath.</summary>
        public static X509Certificate2 Create(IEnumerable<string> hostNames, string pemPath)
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=Alvevo backend stand-in", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            foreach (var host in hostNames.Distinct(StringComparer.OrdinalIgnoreCase))
                names.AddDnsName(host);
            names.AddIpAddress(System.Net.IPAddress.Loopback);
            request.CertificateExtensions.Add(names.Build());
            request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, false));
            request.CertificateExtensions.Add(new X509KeyUsageExtension(
                X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment | X509KeyUsageFlags.KeyCertSign, false));
            request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
            var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(pemPath)));
            File.WriteAllText(pemPath, certificate.ExportCertificatePem() + "\n");
            // Kestrel on Linux takes the key as exported and imported again.
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pkcs12), null);
        }
    }
}
