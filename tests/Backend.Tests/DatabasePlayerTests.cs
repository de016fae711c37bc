/*
 * Exercises the player queries of TVToolsEveryWhereDatabase, each test on a fresh database. The
 * areas are registering PCs, Android tablets and other devices, the per-type device limits without
 * a key, reading and saving a player, and what happens when options are not loaded. Each test
 * first sends the given company names through WithCompanies, then passes company ids 1 or 2 to the
 * calls. Results are checked both from return values and by reading the Computers table directly
 * through Column. errorT is shared across calls and is cleared by hand where a later assertion
 * must see one call's message only.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using everyWhereDatabase;
using Xunit;

namespace Backend.Tests
{
    public class DatabasePlayerTests
    {
        /// <summary>
        /// Each name is sent, in the given order, as one sendCommandDatabase command, and the reply
        /// must start with "ok:" or the test fails here.
        /// </summary>
        private static TVToolsEveryWhereDatabase WithCompanies(params string[] names)
        {
            var db = TestDb.Create();
            string errorT = null;
            foreach (string name in names)
                Assert.StartsWith("ok:", db.sendCommandDatabase("1!0!" + name + "!pw", ref errorT));
            return db;
        }

        /// <summary>
        /// Opens its own connection on each call and gives the first column of every row as text,
        /// in the order the query returns them. An empty result gives an empty list, so Single() in
        /// the callers fails the test when a row is missing or doubled.
        /// </summary>
        private static List<string> Column(TVToolsEveryWhereDatabase db, string sql)
        {
            var list = new List<string>();
            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                using (var reader = new SqlCommand(sql, conn).ExecuteReader())
                    while (reader.Read())
                        list.Add(reader[0].ToString());
            }
            return list;
        }

        [Fact]
        public void InsertPlayerPCSplitsNamesReusesRowAndLimitsWithoutKey()
        {
            var db = WithCompanies("Acme");
            string errorT = null;
            // The name "Hall¤A¤B" becomes three rows, Hall, Hall-A and Hall-B, and the returned id
            // is that of the first row, Hall.
            string id = db.insertPlayerPC("MC1", "Hall¤A¤B", 1, 1, ref errorT);
            Assert.Null(errorT);
            Assert.Equal(new[] { "Hall", "Hall-A", "Hall-B" }, Column(db, "SELECT PCName FROM Computers ORDER BY counterID"));
            Assert.Equal(id, Column(db, "SELECT counterID FROM Computers WHERE PCName = 'Hall'").Single());
            // The same machine code and name again give back the same id without adding rows, so
            // the count stays at 3.
            Assert.Equal(id, db.insertPlayerPC("MC1", "Hall¤A¤B", 1, 1, ref errorT));
            Assert.Equal(3, Column(db, "SELECT counterID FROM Computers").Count);

            // no key: at most 2 devices of a type
            Assert.NotEqual("0", db.insertPlayerPC("P1", "One", 3, 1, ref errorT));
            Assert.NotEqual("0", db.insertPlayerPC("P2", "Two", 3, 1, ref errorT));
            // A successful call leaves errorT null, so an error here could only come from the two
            // inserts above.
            Assert.Null(errorT);
            Assert.Equal("0", db.insertPlayerPC("P3", "Three", 3, 1, ref errorT));
            Assert.Contains("too many devices! (2/2)", errorT);
        }

        [Fact]
        public void FindAndroidRegistersThenRecognisesByName()
        {
            var db = WithCompanies("Acme");
            string errorT = null;
            bool mustSetIP = false;
            // An unknown name with empty UID and MAC registers a new row whose machineCode is
            // "Android", and mustSetIP comes back true.
            string id = db.findAndroid("Tab1", "", "", 1, "", ref mustSetIP, ref errorT);
            Assert.NotEqual("0", id);
            Assert.True(mustSetIP);
            Assert.Equal("Android", Column(db, "SELECT machineCode FROM Computers").Single());

            // mustSetIP is cleared first so that the false checked below reflects this call and
            // not the first one.
            mustSetIP = false;
            // The same name, now with a UID, still finds the same row.
            Assert.Equal(id, db.findAndroid("Tab1", "UID9", "", 1, "", ref mustSetIP, ref errorT));
            Assert.False(mustSetIP);
            Assert.Null(errorT);
            Assert.Equal(id, db.findAndroid("Tab1", "UID9", "aa:bb", 1, "", ref mustSetIP, ref errorT));
            Assert.True(mustSetIP);   // another MAC than the stored one

            // A second tablet under another name fits; the same name with another UID is then
            // refused with "0".
            Assert.NotEqual("0", db.findAndroid("Tab2", "UID2", "", 1, "", ref mustSetIP, ref errorT));
            Assert.Equal("0", db.findAndroid("Tab2", "UID3", "", 1, "", ref mustSetIP, ref errorT));
            Assert.Contains("same device name", errorT);
            // Cleared so that the message checked next can only come from the third tablet's call.
            errorT = null;
            // Tab1 and Tab2 already make two tablets, so Tab3 is over the limit of 2.
            Assert.Equal("0", db.findAndroid("Tab3", "UID4", "", 1, "", ref mustSetIP, ref errorT));
            Assert.Contains("too many android devices! (2/2)", errorT);
        }

        [Fact]
        public void FindDeviceInsertsFindsAndSyncsScheduleLevel()
        {
            var db = WithCompanies("Acme");
            string errorT = null;
            bool mustSetIP = false;
            int level = 0;
            string schedule = "3";
            // Type 4 with only a name makes a new row with machineCode "Samsung" and S1 taken from
            // schedule, "3". The UNION ALL query reads that single row's machineCode, then its S1.
            string id = db.findDevice(4, "Screen", "", "", "", "", ref schedule, 1, "", ref mustSetIP, ref level, "", "", "", ref errorT);
            Assert.NotEqual("0", id);
            Assert.True(mustSetIP);
            Assert.Equal(new[] { "Samsung", "3" }, Column(db, "SELECT machineCode FROM Computers UNION ALL SELECT S1 FROM Computers"));

            // another type: found by name within the company, the stored S1 wins
            schedule = "9";
            // "SCREEN" with type 5 finds the type 4 "Screen" row, so this lookup ignores case and
            // type. The call writes the stored S1, "3", back into schedule in place of "9".
            Assert.Equal(id, db.findDevice(5, "SCREEN", "", "", "", "", ref schedule, 1, "", ref mustSetIP, ref level, "", "", "", ref errorT));
            Assert.Equal("3", schedule);
            Assert.Null(errorT);

            // a registered device with no S1 takes the caller's schedule level
            string hall = db.insertPlayerPC("MC", "Hall", 4, 1, ref errorT);
            schedule = "5";
            // Found by name and machine code "MC". Since its S1 is empty, the caller's "5" is
            // written to the row.
            Assert.Equal(hall, db.findDevice(4, "Hall", "MC", "", "", "", ref schedule, 1, "", ref mustSetIP, ref level, "", "", "", ref errorT));
            Assert.Equal("5", Column(db, "SELECT S1 FROM Computers WHERE counterID = " + hall).Single());

            // types 2, 4 and 5 share the limit of 2 without a key
            Assert.Equal("0", db.findDevice(2, "Tab", "", "", "", "", ref schedule, 1, "", ref mustSetIP, ref level, "", "", "", ref errorT));
            Assert.Contains("too many android devices! (2/2)", errorT);
        }

        [Fact]
        public void PlayerJobsRefuseWithoutOptions()
        {
            var db = WithCompanies("Acme");
            string errorT = null;
            // This insert runs while options are loaded and gives the row that every later check
            // reads.
            int id = int.Parse(db.insertPlayerPC("MC", "Lobby", 3, 1, ref errorT));
            db.ok = 0;   // as after an open whose options did not load
            // With ok at 0, each call below does nothing: insert gives "0", reading gives null,
            // renaming gives false, and the activity update writes no S3.
            Assert.Equal("0", db.insertPlayerPC("MC", "Other", 3, 1, ref errorT));
            Assert.Null(db.getPlayerPC(id, ref errorT));
            Assert.False(db.saveComputerName(id, "X", ref errorT));
            db.metAJourDateDerniereActivite(id, false, ref errorT);
            // The row keeps its first name, and S3 stays null, read as "" through IFNULL. errorT
            // stays null, so these refusals are silent.
            Assert.Equal(new[] { "Lobby", "" }, Column(db, "SELECT PCName FROM Computers UNION ALL SELECT IFNULL(S3, '') FROM Computers"));
            Assert.Null(errorT);
        }

        [Fact]
        public void PlayersReadSaveAndScheduleLevel()
        {
            var db = WithCompanies("Acme", "Beta");
            string errorT = null;
            // Lobby and Other are type 3 in companies 1 and 2, and Hall is type 1 in company 1.
            // The ids are counterIDs parsed from the returned text.
            int lobby = int.Parse(db.insertPlayerPC("MC", "Lobby", 3, 1, ref errorT));
            int hall = int.Parse(db.insertPlayerPC("MC2", "Hall", 1, 1, ref errorT));
            int other = int.Parse(db.insertPlayerPC("MC3", "Other", 3, 2, ref errorT));

            QuaviZo.sources.TVToolsResponseComputersEVW t = null;
            // findPlayerPC needs both the id and the matching machine code. It returns the name
            // and fills t, whose type is the one given at insert.
            Assert.Equal("Lobby", db.findPlayerPC(lobby, "MC", ref t, ref errorT));
            Assert.Equal(3, t.type);
            Assert.Null(errorT);
            // A wrong machine code gives "" and an error starting "cannot find PlayerPC", which is
            // cleared before the next steps.
            Assert.Equal("", db.findPlayerPC(lobby, "XX", ref t, ref errorT));
            Assert.StartsWith("cannot find PlayerPC", errorT);
            errorT = null;

            // Fields set on the object are written by saveComputer, and the name goes separately
            // through saveComputerName. The read-back shows both, with S1 read as "" and
            // company_ID 1.
            var pc = db.getPlayerPC(lobby, ref errorT);
            pc.MaintenanceType = 2;
            pc.MaintenanceLogin = "admin";
            pc.level = 4;
            pc.S2 = "s2";
            Assert.True(db.saveComputer(pc, ref errorT));
            Assert.True(db.saveComputerName(lobby, "Lobby2", ref errorT));
            var back = db.getPlayerPC(lobby, ref errorT);
            Assert.Equal(("Lobby2", 2, "admin", 4, "s2", "", 1), (back.PCName, back.MaintenanceType, back.MaintenanceLogin, back.level, back.S2, back.S1, back.company_ID));
            // An id with no row gives null.
            Assert.Null(db.getPlayerPC(999, ref errorT));

            // Sets level and S1 together. The activity update with true then writes S3 as
            // two-digit day and month, four-digit year, hour and minute, followed by ", Stop".
            Assert.True(db.saveComputerScheduleLevel(lobby, 7, "Level seven", ref errorT));
            db.metAJourDateDerniereActivite(lobby, true, ref errorT);
            back = db.getPlayerPC(lobby, ref errorT);
            Assert.Equal((7, "Level seven"), (back.level, back.S1));
            Assert.Matches(@"^\d\d-\d\d-\d{4} \d\d:\d\d, Stop$", back.S3);

            string name = null;
            int nbre = 0;
            // With one player at level 7, the search returns its counterID and fills its current
            // name and a count of 1; no player at level 8 gives 0.
            Assert.Equal(lobby, db.chercheDiffuseurForCurrentScheduleLevel(7, ref name, ref nbre, ref errorT));
            Assert.Equal(("Lobby2", 1), (name, nbre));
            Assert.Equal(0, db.chercheDiffuseurForCurrentScheduleLevel(8, ref name, ref nbre, ref errorT));

            // Given companies 1 and 2, all three rows come back in the order Hall, Lobby, Other,
            // which is not their insertion order.
            Assert.Equal(new[] { hall, lobby, other }, db.getPlayerPCList1(new[] { 1, 2 }, ref errorT).Select(c => c.counterID));
            // type 1 devices are left out; the list starts with bufVX[8], 60 when unset
            Assert.Equal("60!Lobby2!" + lobby + "!1!Other!" + other + "!2", db.getPlayerPCList(new[] { 1, 2 }, ref errorT));
            Assert.Null(errorT);
        }
    }
}
