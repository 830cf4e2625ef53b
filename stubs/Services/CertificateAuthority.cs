// Stand-in for the servers the app talks to: the certificate authority of the proxy's TLS tunnels,
// made once, kept under the user's local application data and trusted in the user's root store.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Services
{
    internal static class CertificateAuthority
    {
        private static readonly object Sync = new object();
        private static readonly ConcurrentDictionary<string, X509Certificate2> Certificates =
            new ConcurrentDictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);

        private static X509Certificate2 _authority;

        /// <summary>
        /// Loads the authority (making it the first time) and adds it to the current user's root
        /// store when it is not there yet.
        /// </summary>
        internal static void Trust()
        {
            lock (Sync)
            {
                if (_authority != null)
                {
                    return;
                }

                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "MediaDownloader", "Services");
                var file = Path.Combine(folder, "authority.pfx");
                if (File.Exists(file))
                {
                    _authority = X509CertificateLoader.LoadPkcs12FromFile(file, null, X509KeyStorageFlags.Exportable);
                }
                else
                {
                    using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
                    {
                        var request = new CertificateRequest("CN=Services stand-in authority", key, HashAlgorithmName.SHA256);
                        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                        request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                        request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                        _authority = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(20));
                    }
                    Directory.CreateDirectory(folder);
                    File.WriteAllBytes(file, _authority.Export(X509ContentType.Pkcs12));
                }

                using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, _authority.Thumbprint, false).Count == 0)
                    {
                        store.Add(X509CertificateLoader.LoadCertificate(_authority.RawData));
                    }
                }
            }
        }

        /// <summary>
        /// Gets the server certificate of a host name (or address), signed by the authority.
        /// </summary>
        internal static X509Certificate2 For(string host)
        {
            return Certificates.GetOrAdd(host, name =>
                {
                    using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
                    {
                        var request = new CertificateRequest("CN=" + name, key, HashAlgorithmName.SHA256);
                        var alternativeNames = new SubjectAlternativeNameBuilder();
                        IPAddress address;
                        if (IPAddress.TryParse(name, out address))
                        {
                            alternativeNames.AddIpAddress(address);
                        }
                        else
                        {
                            alternativeNames.AddDnsName(name);
                        }
                        request.CertificateExtensions.Add(alternativeNames.Build());
                        request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                        request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                        request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(_authority, true, false));
                        using (var certificate = request.Create(_authority, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1), RandomNumberGenerator.GetBytes(12)))
                        using (var withKey = certificate.CopyWithPrivateKey(key))
                        {
                            return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                        }
                    }
                });
        }
    }
}
