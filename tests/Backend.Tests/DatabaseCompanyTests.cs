/*
 * Checks the company and options calls of the database object that TestDb builds. Options rows are
 * saved and reloaded per company. The ok flag keeps company jobs refused until an options row
 * loads. Logins, keys and register passwords are looked up by company. The company list is read
 * from a master or a child company, and sendCommandDatabase takes "!"-separated admin commands.
 * Within a test the calls depend on earlier ones: Connect only answers with an id after
 * sendCommandDatabase has created that company. Errors come back through the ref errorT string,
 * which the tests check after each group of calls.
 */
using System.Data.SqlClient;
using everyWhereDatabase;
using Xunit;

namespace Backend.Tests
{
    public class DatabaseCompanyTests
    {
        [Fact]
        public void CompanyOptionsRoundTrip()
        {
            var db = TestDb.Create();
            string errorT = null;
            // Company 0's options are loaded first, so the save below works on a complete object
            // rather than one built by hand.
            var opts = db.chargeOptions(0, ref errorT);
            Assert.Null(errorT);
            opts.tvtoolsLocalDir = "/srv/tvtools";
            // The test treats slot 29 as the last bufSX entry, so both ends of the array go
            // through the save and the load.
            opts.bufSX[0] = "first";
            opts.bufSX[29] = "last";
            opts.bufSX[1] = null;
            opts.bufVX[8] = 45;
            // Both the save and the later reload use company 0, so the values are read from the
            // row this call writes.
            db.sauveOptions(opts, 0, ref errorT);
            Assert.Null(errorT);

            var back = db.chargeOptions(0, ref errorT);
            Assert.Null(errorT);
            Assert.Equal("/srv/tvtools", back.tvtoolsLocalDir);
            Assert.Equal("first", back.bufSX[0]);
            Assert.Equal("last", back.bufSX[29]);
            Assert.Equal("", back.bufSX[1]);      // a null string option is stored as ""
            Assert.Equal(45, back.bufVX[8]);

            // a company with no mainOptions row gets the defaults, without an error
            var none = db.chargeOptions(7, ref errorT);
            Assert.Null(errorT);
            // With no row at all, the defaults are a null string and a 0 value, unlike the "" that
            // a saved null comes back as.
            Assert.Null(none.bufSX[0]);
            Assert.Equal(0, none.bufVX[8]);
        }

        [Fact]
        public void CompanyJobsRefuseUntilOptionsLoad()
        {
            string folder = TestDb.NewDatabase();
            string errorT = null;
            // The folder is opened directly, before any database object exists, so TestDb.Open
            // below starts with an empty mainOptions table.
            using (var conn = new SqlConnection("Data Source = " + folder + "; Initial Catalog = tvtoolsEVW"))
            {
                conn.Open();
                new SqlCommand("DELETE FROM mainOptions", conn).ExecuteNonQuery();
            }
            var db = TestDb.Open(folder, ref errorT);
            Assert.Equal(0, db.ok);
            // While ok is 0 the insert command replies "" and writes nothing, and errorT is not
            // the signal; the COUNT check below confirms the Companies table stays empty.
            Assert.Equal("", db.sendCommandDatabase("1!0!Acme!secret", ref errorT));
            Assert.Equal("not ok", db.changeCompany(1, "A", "p", ref errorT));
            Assert.Equal("error", db.getCompaniesListEVW(1, ref errorT).error);
            Assert.Equal(0, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM Companies"));

            // a company's options row, once loaded, opens the jobs
            TestDb.Scalar(db, "INSERT INTO mainOptions (company_ID, bufVX1) VALUES (@p0, 5)", 3);
            // The mainOptions column bufVX1 comes back in bufVX[0]. Loading a company's row also
            // turns ok from 0 to 1, which is what lets the same insert command succeed next.
            Assert.Equal(5, db.chargeOptions(3, ref errorT).bufVX[0]);
            Assert.Equal(1, db.ok);
            Assert.Equal("ok:1", db.sendCommandDatabase("1!0!Acme!secret", ref errorT));
            Assert.Equal("1", db.Connect("secret", "Acme", ref errorT));
        }

        [Fact]
        public void ConnectAndCompanyKeys()
        {
            var db = TestDb.Create();
            string errorT = null;
            // The command "1!0!Name!password" inserts a company and replies "ok:" plus the new id.
            // Here the ids are 1 and then 2, in insert order.
            Assert.Equal("ok:1", db.sendCommandDatabase("1!0!Acme!secret", ref errorT));
            Assert.Equal("ok:2", db.sendCommandDatabase("1!0!Beta!pw", ref errorT));
            Assert.Equal("1", db.Connect("secret", "Acme", ref errorT));
            // A wrong password gives "0" rather than an error, and errorT stays null.
            Assert.Equal("0", db.Connect("wrong", "Acme", ref errorT));
            Assert.Null(errorT);

            Assert.Equal("", db.searchKey(1, ref errorT));   // NULL key
            Assert.Equal("0", db.searchKey(99, ref errorT)); // no company
            // Company 1 gets "ALL" from the call with id 0. Company 2 keeps "K2" from the call
            // made after it.
            db.changeKey(0, "ALL", ref errorT);
            db.changeKey(2, "K2", ref errorT);
            Assert.Equal("ALL", db.searchKey(1, ref errorT));
            Assert.Equal("K2", db.searchKey(2, ref errorT));

            // Only company 2 is renamed and given a new password; Acme's login below still works.
            Assert.Equal("OK changeCompany", db.changeCompany(2, "Beta2", "pw2", ref errorT));
            Assert.Null(errorT);
            Assert.Equal("2", db.Connect("pw2", "Beta2", ref errorT));
            Assert.Equal("1", db.Connect("secret", "Acme", ref errorT));

            // No call in this test writes passwordforRegister, so the column is set with raw SQL.
            // The lookup then returns it, or "0" for an unknown id.
            TestDb.Scalar(db, "UPDATE Companies SET passwordforRegister = @p0 WHERE companyID = 1", "reg1");
            Assert.Equal("reg1", db.findCompanyRegisterPassword(1, ref errorT));
            Assert.Equal("0", db.findCompanyRegisterPassword(99, ref errorT));

            // forceCompany rewrites every row
            Assert.True(db.forceCompany("One", "pwx", "KEY", ref errorT));
            // On success forceCompany leaves errorT as "", not null.
            Assert.Equal("", errorT);
            Assert.Equal(2, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM Companies WHERE Name = 'One' AND password = 'pwx' AND [key] = 'KEY'"));
        }

        [Fact]
        public void CompaniesListFromMasterAndFromChild()
        {
            var db = TestDb.Create();
            string errorT = null;
            // The second field is the master's id: 0 makes a top-level company, and 1 or 2 hangs
            // the new company under that id.
            db.sendCommandDatabase("1!0!Master!m", ref errorT);   // 1
            db.sendCommandDatabase("1!1!ChildA!a", ref errorT);   // 2
            db.sendCommandDatabase("1!1!ChildB!b", ref errorT);   // 3
            db.sendCommandDatabase("1!2!Grand!g", ref errorT);    // 4, under ChildA

            var all = db.getCompaniesListEVW(1, ref errorT);
            Assert.Null(all.error);
            // Listing from company 1 returns all four companies, and the expected array is in name
            // order.
            Assert.Equal(new[] { "ChildA", "ChildB", "Grand", "Master" }, all.name);

            var child = db.getCompaniesListEVW(2, ref errorT);
            Assert.Null(child.error);
            // Listing from company 2 returns only company 2 and its child 4, with master ids 1 and
            // 2. Sibling 3 and master 1 are left out.
            Assert.Equal(new[] { 2, 4 }, child.id);
            Assert.Equal(new[] { 1, 2 }, child.master);

            Assert.Equal("cannot find master company", db.getCompaniesListEVW(9, ref errorT).error);
        }

        [Fact]
        public void AdminCommandsInsertModifyDeleteCompany()
        {
            var db = TestDb.Create();
            string errorT = null;
            Assert.Equal("ok:1", db.sendCommandDatabase("1!0!Acme!secret", ref errorT));
            // "2!id!name!password" rewrites company 1, and the reply starts with "ok myQuery:".
            Assert.StartsWith("ok myQuery:", db.sendCommandDatabase("2!1!Acme2!new", ref errorT));
            Assert.Null(errorT);
            Assert.Equal("1", db.Connect("new", "Acme2", ref errorT));
            // "5!id" replies "com:5!" followed by that company's password.
            Assert.Equal("com:5!new", db.sendCommandDatabase("5!1", ref errorT));

            // "3!id" deletes the company. After that, Connect returns "0" and "5!1" replies with
            // "id not found".
            Assert.Equal("ok", db.sendCommandDatabase("3!1", ref errorT));
            Assert.Equal("0", db.Connect("new", "Acme2", ref errorT));
            Assert.StartsWith("com:5!error:id not found", db.sendCommandDatabase("5!1", ref errorT));
            // A string that is no known command gives "" and sets no error.
            Assert.Equal("", db.sendCommandDatabase("no command", ref errorT));
            Assert.Null(errorT);
        }
    }
}
