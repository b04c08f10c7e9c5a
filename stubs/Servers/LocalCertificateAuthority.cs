// Stand-in of the browser-stream relay's certificate: a local certificate authority, made once for
// this user (kept in the user's application data) and trusted in the .NET current user's root
// store, which needs no rights, so a client's strict TLS check accepts the relay on 127.0.0.1.
// The authority may only sign 127.0.0.1 (a critical name constraint).
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace MivenoServers
{
    public static class LocalCertificateAuthority
    {
        private static readonly object Gate = new object();
        private static X509Certificate2 authority;

        /// <summary>The authority's file (certificate and key, readable by this user only).</summary>
        public static string AuthorityFile
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Miveno", "stand-in-ca.pfx");
            }
        }

        /// <summary>A new certificate with its key for the server at 127.0.0.1, signed by the trusted authority.</summary>
        public static X509Certificate2 IssueFor127001()
        {
            X509Certificate2 ca = TrustedAuthority();
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256);
                SubjectAlternativeNameBuilder names = new SubjectAlternativeNameBuilder();
                names.AddIpAddress(IPAddress.Loopback);
                request.CertificateExtensions.Add(names.Build());
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, true));
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(
                    new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                request.CertificateExtensions.Add(X509AuthorityKeyIdentifierExtension.CreateFromCertificate(ca, true, false));
                byte[] serial = new byte[16];
                RandomNumberGenerator.Fill(serial);
                serial[0] &= 0x7F;
                using (X509Certificate2 issued = request.Create(ca, DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30), serial))
                using (X509Certificate2 withKey = issued.CopyWithPrivateKey(key))
                {
                    return X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pkcs12), null);
                }
            }
        }

        /// <summary>The authority (made on first use, shared by every process of this user) in the user's root store.</summary>
        private static X509Certificate2 TrustedAuthority()
        {
            lock (Gate)
            {
                if (authority != null)
                {
                    return authority;
                }
                if (!File.Exists(AuthorityFile))
                {
                    Create();
                }
                authority = X509CertificateLoader.LoadPkcs12FromFile(AuthorityFile, null);
                using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    if (store.Certificates.Find(X509FindType.FindByThumbprint, authority.Thumbprint, false).Count == 0)
                    {
                        store.Add(X509CertificateLoader.LoadCertificate(authority.RawData));
                    }
                }
                return authority;
            }
        }

        /// <summary>Writes a new authority; another process that wrote one first wins.</summary>
        private static void Create()
        {
            using (ECDsa key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
            {
                CertificateRequest request = new CertificateRequest("CN=Miveno stand-in local CA", key, HashAlgorithmName.SHA256);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, true, 0, true));
                request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign, true));
                request.CertificateExtensions.Add(new X509SubjectKeyIdentifierExtension(request.PublicKey, false));
                // NameConstraints: permitted subtree iPAddress 127.0.0.1/255.255.255.255.
                request.CertificateExtensions.Add(new X509Extension("2.5.29.30",
                    Convert.FromHexString("300EA00C300A87087F000001FFFFFFFF"), true));
                using (X509Certificate2 ca = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(10)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(AuthorityFile));
                    string temp = AuthorityFile + "." + Guid.NewGuid().ToString("N");
                    FileStreamOptions options = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
                    if (!OperatingSystem.IsWindows())
                    {
                        options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
                    }
                    using (FileStream file = new FileStream(temp, options))
                    {
                        file.Write(ca.Export(X509ContentType.Pkcs12));
                    }
                    try
                    {
                        File.Move(temp, AuthorityFile);
                    }
                    catch (IOException)
                    {
                        File.Delete(temp);
                    }
                }
            }
        }
    }
}
