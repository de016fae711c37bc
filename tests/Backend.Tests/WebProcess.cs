/*
 * Starts the upload web program as a child process on a free loopback port, waiting until its
 * swagger document answers. Its build output is copied into a temp folder next to a generated
 * config and certificate. Tests share one instance through a class fixture, build tokens with
 * Token and send chunks with Post. Dispose kills the process and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Microsoft.IdentityModel.Tokens;
using Xunit;

namespace Backend.Tests
{
    /// <summary>
    /// The built upload API run as a process on 127.0.0.1 with a temp config: temp/config.xml,
    /// temp/app (the build output) with its configNv.xml, and a certificate made here.
    /// </summary>
    public sealed class WebProcess : IDisposable
    {
        /// <summary>
        /// The root of everything the program sees: app, upload, medias, signin.pfx and config.xml.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("web").FullName;
        /// <summary>
        /// Its public part goes into the certificate below; tokens signed with it are the ones the
        /// upload tests expect to be accepted.
        /// </summary>
        public readonly RSA Key = RSA.Create(2048);
        public readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Process process;

        public WebProcess()
        {
            string app = Path.Combine(Dir, "app");
            // The web project's output is found by replacing tests/Backend.Tests with
            // src/devextreme_chunkUploadingCore in this test's own output path. Both projects must
            // therefore build to the same configuration and framework subfolders.
            string build = AppContext.BaseDirectory.Replace(Path.Combine("tests", "Backend.Tests"), Path.Combine("src", "devextreme_chunkUploadingCore"));
            foreach (string f in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
            {
                string to = Path.Combine(app, Path.GetRelativePath(build, f));
                Directory.CreateDirectory(Path.GetDirectoryName(to));
                File.Copy(f, to);
            }
            Directory.CreateDirectory(Path.Combine(Dir, "upload"));
            Directory.CreateDirectory(Path.Combine(Dir, "medias"));
            // Self-signed and valid from one day ago to one day ahead. It is exported with the
            // same password as config.xml's secretKey.
            var request = new CertificateRequest("CN=signin", Key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            File.WriteAllBytes(Path.Combine(Dir, "signin.pfx"), request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx, "secret"));
            File.WriteAllText(Path.Combine(Dir, "config.xml"), $"<configuration><mediasDir>{Dir}/medias</mediasDir><applicationDir>{Dir}</applicationDir>"
                + "<secretKey>secret</secretKey><pfxName>signin.pfx</pfxName><audience>aud</audience><issuer>iss</issuer></configuration>");
            File.WriteAllText(Path.Combine(app, "configNv.xml"), $"<configNv><UploadPath>{Dir}/upload</UploadPath></configNv>");

            // Port 0 lets the OS pick a free port. The listener is stopped right after reading it
            // so that the program can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Http.BaseAddress = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            // DOTNET_HOST_PATH, when the test host sets it, names the dotnet executable in use;
            // otherwise "dotnet" is looked up on the PATH. Output and error are redirected and
            // read asynchronously so the child does not block on a full pipe.
            var psi = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet") { WorkingDirectory = app, RedirectStandardOutput = true, RedirectStandardError = true };
            psi.ArgumentList.Add(Path.Combine(app, "devextreme_chunkUploadingCore.dll"));
            psi.ArgumentList.Add("--urls");
            psi.ArgumentList.Add(Http.BaseAddress.ToString());
            process = Process.Start(psi);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Polls up to 60 times with 500 ms pauses, about 30 seconds in all. A refused
            // connection surfaces as AggregateException through .Result and is retried, but a
            // process that has exited fails the test at once.
            for (int i = 0; i < 60; i++)
            {
                try
                {
                    if (Http.GetAsync("/swagger/v1/swagger.json").Result.IsSuccessStatusCode) return;
                }
                catch (AggregateException) { }
                Assert.False(process.HasExited, "the program stopped");
                Thread.Sleep(500);
            }
            // A constructor that throws leaves no object for the fixture to dispose, so the
            // process and folder are cleaned up here before the timeout is thrown.
            Dispose();
            throw new TimeoutException("the program did not answer");
        }

        /// <summary>
        /// Tokens carry issuer "iss" and audience "aud", as config.xml names them, with no claims
        /// and no not-before time. The caller chooses the expiry and signing key, so tests can make
        /// expired or foreign tokens.
        /// </summary>
        public string Token(RSA key, DateTime expires) => new JwtSecurityTokenHandler().WriteToken(
            new JwtSecurityToken("iss", "aud", null, null, expires, new SigningCredentials(new RsaSecurityKey(key), SecurityAlgorithms.RsaSha256)));

        /// <summary>
        /// Sends one chunk as the multipart part "file", with file name "blob", plus chunkMetadata
        /// when given. A null token or null metadata leaves that part out, and the status code is
        /// returned unchecked.
        /// </summary>
        public HttpStatusCode Post(string token, byte[] chunk, string chunkMetadata)
        {
            var form = new MultipartFormDataContent { { new ByteArrayContent(chunk), "file", "blob" } };
            if (chunkMetadata != null) form.Add(new StringContent(chunkMetadata), "chunkMetadata");
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/Upload") { Content = form };
            if (token != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return Http.Send(request).StatusCode;
        }

        public void Dispose()
        {
            // Kill(true) ends the whole process tree, and the exception from an already exited
            // process is ignored. The wait lets its files be released before the folder is
            // deleted.
            try { process.Kill(true); } catch { }
            process.WaitForExit(10000);
            Directory.Delete(Dir, true);
        }
    }
}
