/*
 * Covers file and key helpers: chargeEmission reading a tagged text file into a Design and its
 * pages, the two CryptorEngine classes, and the licence key checks of extraitMatru. Test files are
 * built with Block, which frames each section as "$TAG,length" on one line followed by the body.
 */
using System.IO;
using QuaviZo.sources;
using Xunit;

namespace Backend.Tests
{
    public class ToolsTests
    {
        /// <summary>
        /// The length is body.Length, a count of chars; every body here is ASCII, so it also equals
        /// the byte count.
        /// </summary>
        static string Block(string tag, string body) => "$" + tag + "," + body.Length + "\n" + body;

        [Fact]
        public void ChargeEmissionReadsHeaderAndPages()
        {
            string file = Path.GetTempFileName();
            // The header's first line ends in "\r\n", yet Version reads "1.0". The asserted condJ
            // values are 12 from "a*12;b" and 3 from the page's "x*3;y", and the unknown "$XXXX"
            // line is skipped without an error.
            File.WriteAllText(file, Block("EMIS", "$VERS,1.0\r\n$ALIA,Hall\n$NPAG,2\n$PDDE,a*12;b\n")
                + Block("PAGE", "$PTEM,30\n$VA14,Accueil\n$PDDE,x*3;y\n")
                + Block("PAGE", "$PTEM,45\n$XXXX,skipped\n$VA14,Menu\n"));
            string error = "";
            Design d = BraraLinCode.chargeEmission(file, ref error);
            Assert.Equal("", error);
            Assert.Equal(("1.0", "Hall", 2, 12), (d.Version, d.Alias, d.nbrePage, d.condJ));
            Assert.Equal(2, d.lp.Count);
            Assert.Equal((30, "Accueil", 3), (d.lp[0].myTemps, d.lp[0].nomPage, d.lp[0].condJ));
            Assert.Equal((45, "Menu"), (d.lp[1].myTemps, d.lp[1].nomPage));

            // The file's last line, a number or a text, may lack its newline.
            foreach (string page in new[] { "$VA14,Menu\n$PTEM,45", "$PTEM,45\n$VA14,Menu" })
            {
                File.WriteAllText(file, Block("EMIS", "$NPAG,1\n") + Block("PAGE", page));
                d = BraraLinCode.chargeEmission(file, ref error);
                Assert.Equal("", error);
                Assert.Equal((45, "Menu"), (Assert.Single(d.lp).myTemps, d.lp[0].nomPage));
            }

            // A missing file sets error and still returns a Design, with an empty page list.
            d = BraraLinCode.chargeEmission(Path.Combine(Path.GetTempPath(), "absent", "none.emi"), ref error);
            Assert.NotEqual("", error);
            Assert.Empty(d.lp);
        }

        [Fact]
        public void BothCryptorEnginesRoundTripAndKeepSpecialValues()
        {
            string c1 = everyWhereDatabase.CryptorEngine.TVTEncrypt("server=db;user=a");
            Assert.NotEqual("server=db;user=a", c1);
            Assert.Equal("server=db;user=a", everyWhereDatabase.CryptorEngine.TVTDecrypt(c1));
            string c2 = devextreme_chunkUploadingCore.Controllers.CryptorEngine.Encrypt("été", true);
            Assert.Equal("été", devextreme_chunkUploadingCore.Controllers.CryptorEngine.Decrypt(c2, true));
            // These two inputs come back unchanged from both TVTEncrypt and TVTDecrypt.
            foreach (string s in new[] { "", "melusine" })
            {
                Assert.Equal(s, everyWhereDatabase.CryptorEngine.TVTEncrypt(s));
                Assert.Equal(s, everyWhereDatabase.CryptorEngine.TVTDecrypt(s));
            }
        }

        [Fact]
        public void LicenceKeyParsingRefusesBadKeys()
        {
            string err = null;
            var db = new everyWhereDatabase.TVToolsEveryWhereDatabase("", 0, "", "", ref err);
            string n = "", a = "", b = "", c = "", d = "", e = "", f = "";

            // extraitMatru reports the first three refusals through n, its first ref output, while
            // err stays null.
            Assert.False(db.extraitMatru("", ref n, ref a, ref b, ref c, ref d, ref e, ref f, ref err));
            Assert.Equal("no datas", n);
            Assert.False(db.extraitMatru(everyWhereDatabase.CryptorEngine.Encrypt("", true), ref n, ref a, ref b, ref c, ref d, ref e, ref f, ref err));
            Assert.Equal("decrypt problem", n);
            // This key decrypts, but its hash check fails, giving "Bad Hash"; the next line pins
            // calculeHash's result for "abc".
            Assert.False(db.extraitMatru(everyWhereDatabase.CryptorEngine.Encrypt("sku,2,3", true), ref n, ref a, ref b, ref c, ref d, ref e, ref f, ref err));
            Assert.Equal("Bad Hash", n);
            Assert.Equal(294u, db.calculeHash("abc"));
            Assert.Null(err);
            // Text that does not decrypt at all is reported through err instead, with the "Error
            // extraitMatru:" prefix.
            Assert.False(db.extraitMatru("not a key", ref n, ref a, ref b, ref c, ref d, ref e, ref f, ref err));
            Assert.StartsWith("Error extraitMatru:", err);
        }
    }
}
