/*
 * Sends uploads to the running program of one WebProcess, shared by all tests of this class. A
 * file split into chunks must arrive whole in medias, a bad or missing token gives 401 and missing
 * metadata gives 400. Swagger must list the upload route. Each test uses its own FileGuid so their
 * uploads do not mix.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Xunit;

namespace Backend.Tests
{
    public class WebUploadTests : IClassFixture<WebProcess>
    {
        readonly WebProcess web;
        public WebUploadTests(WebProcess web) { this.web = web; }

        [Fact]
        public void FileInThreeChunksArrivesWhole()
        {
            byte[] data = RandomNumberGenerator.GetBytes(300000);
            string token = web.Token(web.Key, DateTime.UtcNow.AddMinutes(5));
            // 300000 bytes go as three 100000-byte chunks, indexes 0 to 2 of TotalCount 3, under
            // one FileGuid.
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(HttpStatusCode.OK, web.Post(token, data.Skip(i * 100000).Take(100000).ToArray(),
                    "{\"Index\":" + i + ",\"TotalCount\":3,\"FileName\":\"clip.bin\",\"FileGuid\":\"g3\"}"));
            }
            // After the last chunk, the file sits in medias under its FileName, and the temporary
            // g3.tmp in upload is gone.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(web.Dir, "medias", "clip.bin")));
            Assert.False(File.Exists(Path.Combine(web.Dir, "upload", "g3.tmp")));
        }

        [Fact]
        public void BadTokensAre401AndMissingMetadataIs400()
        {
            string meta = "{\"Index\":0,\"TotalCount\":2,\"FileName\":\"x.bin\",\"FileGuid\":\"g4\"}";
            // No token, a token signed by a new key, and one that expired an hour ago are each
            // refused.
            Assert.Equal(HttpStatusCode.Unauthorized, web.Post(null, new byte[1], meta));
            Assert.Equal(HttpStatusCode.Unauthorized, web.Post(web.Token(RSA.Create(2048), DateTime.UtcNow.AddMinutes(5)), new byte[1], meta));
            Assert.Equal(HttpStatusCode.Unauthorized, web.Post(web.Token(web.Key, DateTime.UtcNow.AddHours(-1)), new byte[1], meta));
            Assert.Equal(HttpStatusCode.BadRequest, web.Post(web.Token(web.Key, DateTime.UtcNow.AddMinutes(5)), new byte[1], null));
        }

        [Fact]
        public void SwaggerListsTheUpload()
        {
            Assert.Contains("\"/api/Upload\"", web.Http.GetStringAsync("/swagger/v1/swagger.json").Result);
        }
    }
}
