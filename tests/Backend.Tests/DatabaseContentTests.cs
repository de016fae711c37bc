/*
 * Exercises the content tables through the database object. These are customers, statsMDB and its
 * sub rows, statsDiffs, mapBox and mapBoxMT items, MediasI and MediasInfo, refresh tokens and
 * registration codes, and the Besat tables. Most tests run insert, list, save and delete on one
 * table. They check how unset values come back: null strings are read as "", and a null date on
 * save keeps the stored one. One test removes the mainOptions rows to show that jobs do nothing
 * while ok is 0. In a new database the row ids start at 1 and rise by one per insert.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using everyWhereDatabase;
using QuaviZo.sources;
using Xunit;

namespace Backend.Tests
{
    public class DatabaseContentTests
    {
        [Fact]
        public void CustomersInsertListByStatusAndSave()
        {
            var db = TestDb.Create();
            string errorT = null;
            var start = new DateTime(2024, 3, 1, 8, 30, 0);
            int id = db.insertCustomer(new TVToolsResponseCustomerEVW { Title = 1, FirstName = "Ann", LastName = "Zed", Status = 2, Tariff = 4, PIN = "12", RightStart = start }, ref errorT);
            // Both customers go in one after the other, so the second id is the first plus one.
            int other = db.insertCustomer(new TVToolsResponseCustomerEVW { FirstName = "Bob", LastName = "Abel", Status = 3 }, ref errorT);
            Assert.Null(errorT);
            Assert.True(id > 0 && other == id + 1);

            // Status 0 lists every customer, ordered by last name: Abel comes first even though it
            // was inserted second.
            Assert.Equal(new[] { "Abel", "Zed" }, db.getCustomerList(0, ref errorT).Select(c => c.LastName));
            var c2 = Assert.Single(db.getCustomerList(2, ref errorT));
            // Town was never set and reads back "", while the unset RightEnd reads back null.
            Assert.Equal((id, 1, "Ann", 4, "12", "", start), (c2.counter, c2.Title, c2.FirstName, c2.Tariff, c2.PIN, c2.Town, c2.RightStart.Value));
            Assert.Null(c2.RightEnd);

            // An unset RightStart keeps the stored date; a set RightEnd is written.
            var end = new DateTime(2024, 12, 31);
            c2.FirstName = "Anna"; c2.Status = 3; c2.RightStart = null; c2.RightEnd = end;
            Assert.True(db.saveCustomer(c2, ref errorT));
            // After the save moves Ann to status 3, she is found under status 3 and the status 2
            // list is empty.
            var saved = db.getCustomerList(3, ref errorT).Single(c => c.counter == id);
            Assert.Equal(("Anna", start, end), (saved.FirstName, saved.RightStart.Value, saved.RightEnd.Value));
            Assert.Empty(db.getCustomerList(2, ref errorT));
            Assert.Null(errorT);
        }

        [Fact]
        public void JobsRefuseWhenTheOptionsRowIsMissing()
        {
            string folder = TestDb.NewDatabase();
            string errorT = null;
            // The first Open only creates the database, and the connection string is taken from
            // it. The second Open below then starts with no options row, so ok is 0.
            var db = TestDb.Open(folder, ref errorT);
            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                new SqlCommand("DELETE FROM mainOptions;", conn).ExecuteNonQuery();
            }
            db = TestDb.Open(folder, ref errorT);
            Assert.Null(errorT);
            Assert.Equal(0, db.ok);
            // Each refused job returns its empty value (0, 0 and null), and errorT stays null. The
            // refusal is silent, so only the return values show it.
            Assert.Equal(0, db.insertCustomer(new TVToolsResponseCustomerEVW { LastName = "X" }, ref errorT));
            Assert.Equal(0, db.insertStatsDiffsSQL(1, 1, 0, DateTime.Now, ref errorT));
            Assert.Null(db.chercheBesatLogs(0, 0, ref errorT));
            Assert.Null(errorT);
            // The sum of both table counts being 0 confirms that neither insert reached the
            // database.
            Assert.Equal(0, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM Customers") + (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM statsDiffs"));
        }

        [Fact]
        public void StatsMdbAndSubCrud()
        {
            var db = TestDb.Create();
            string errorT = null;
            int id = db.insertStatsMDBSQL(new statsMDB { mdbId = 5, mdbName = "base", mdbRecordId = 9, Title = "News" }, ref errorT);
            Assert.True(id > 0);
            var r = Assert.Single(db.getStatsMDBSQL(id, ref errorT));
            Assert.Equal((5, "base", 9, "News"), (r.mdbId, r.mdbName, r.mdbRecordId, r.Title));
            // The insert stamps lastModified with the local clock, checked here to within five
            // minutes.
            Assert.True((DateTime.Now - r.lastModified).TotalMinutes < 5);

            // After the update, mdbName still reads "base" while the null Title is written as "".
            // This update does not write mdbName.
            r.Title = null; r.mdbName = "changed";
            Assert.True(db.updateStatsMDBSQL(r, ref errorT));
            // Id 0 lists every statsMDB row, and there is only one here.
            r = Assert.Single(db.getStatsMDBSQL(0, ref errorT));
            Assert.Equal(("base", ""), (r.mdbName, r.Title));

            int s1 = db.insertStatsMDBSubSQL(new statsMDBSub { statsMDBId = id, idComputer = 3, version = 2 }, ref errorT);
            db.insertStatsMDBSubSQL(new statsMDBSub { statsMDBId = id, idComputer = 4 }, ref errorT);
            // This sub row points at id + 1, a parent that does not exist, and is still stored.
            // The counts below include it.
            db.insertStatsMDBSubSQL(new statsMDBSub { statsMDBId = id + 1, idComputer = 4 }, ref errorT);
            var subs = db.getStatsMDBSubSQL(id, ref errorT);
            // Asking by parent id returns only that parent's two rows, in idComputer order 3 then
            // 4. Id 0 returns all three.
            Assert.Equal(new[] { 3, 4 }, subs.Select(s => s.idComputer));
            Assert.Equal((s1, id, 2), (subs[0].counter, subs[0].statsMDBId, subs[0].version));
            Assert.Equal(3, db.getStatsMDBSubSQL(0, ref errorT).Count);

            // Deleting by parent id removes its two sub rows. The one under id + 1 survives, which
            // is why one sub row is left after the parent is gone.
            Assert.True(db.deleteStatsMDBSubSQL(id, ref errorT));
            Assert.True(db.deleteStatsMDBSQL(id, ref errorT));
            Assert.Single(db.getStatsMDBSubSQL(0, ref errorT));
            Assert.Empty(db.getStatsMDBSQL(0, ref errorT));
            Assert.Null(errorT);
        }

        [Fact]
        public void StatsDiffsQueryShapesAndPurges()
        {
            var db = TestDb.Create();
            string errorT = null;
            // The arguments are diffId, mdbId, mdbType and date. The rows get counters 1 to 5:
            // diff 1 at 10:00 on March 1, diff 2 at 23:00 on March 31, diff 1 type 3 on March 15,
            // diff 1 on April 1, and diff 1 on mdbId 6 yesterday.
            db.insertStatsDiffsSQL(1, 5, 0, new DateTime(2024, 3, 1, 10, 0, 0), ref errorT);
            db.insertStatsDiffsSQL(2, 5, 0, new DateTime(2024, 3, 31, 23, 0, 0), ref errorT);
            db.insertStatsDiffsSQL(1, 5, 3, new DateTime(2024, 3, 15), ref errorT);
            db.insertStatsDiffsSQL(1, 5, 0, new DateTime(2024, 4, 1), ref errorT);
            int recent = db.insertStatsDiffsSQL(1, 6, 0, DateTime.Now.AddDays(-1), ref errorT);
            Assert.Equal(5, recent);
            DateTime from = new DateTime(2024, 3, 1), to = new DateTime(2024, 3, 31, 10, 0, 0);

            // The dates are compared by day: the row at 23:00 on the 31st is in, the 1st of April is out.
            Assert.Equal(new[] { 1, 2, 3 }, db.getStatsDiffsSQL(5, 0, 0, from, to, ref errorT).Select(d => d.counter));
            // With the start moved to 10:00 on March 1, counter 1, stamped exactly 10:00, is no
            // longer returned.
            Assert.Equal(new[] { 2, 3 }, db.getStatsDiffsSQL(5, 0, 0, from.AddHours(10), to, ref errorT).Select(d => d.counter));
            // With diffId 1 and the third argument 1, March's rows for mdbId 5 give the entries
            // (1,5,0) and (1,5,3). The first keeps counter 1's date.
            var byDiff = db.getStatsDiffsSQL(5, 1, 1, from, to, ref errorT);
            Assert.Equal(new[] { (1, 5, 0), (1, 5, 3) }, byDiff.Select(d => (d.diffId, d.mdbId, d.mdbType)));
            Assert.Equal(new DateTime(2024, 3, 1, 10, 0, 0), byDiff[0].lastModified);
            // The third argument 3 with diffId 1 returns only counter 1 out of diff 1's March
            // rows, counters 1 and 3.
            Assert.Equal(new[] { 1 }, db.getStatsDiffsSQL(5, 1, 3, from, to, ref errorT).Select(d => d.counter));
            // The third argument 2 gives the distinct (diffId, mdbId) pairs. The default dates
            // exclude nothing, since the April row and yesterday's row both count.
            var pairs = db.getStatsDiffsSQL(0, 0, 2, default, default, ref errorT);
            Assert.Equal(new[] { (1, 5), (1, 6), (2, 5) }, pairs.Select(d => (d.diffId, d.mdbId)).OrderBy(p => p));
            Assert.Null(errorT);

            // An unknown third argument returns an empty list and sets errorT. errorT is reset so
            // the later null checks still mean something.
            Assert.Empty(db.getStatsDiffsSQL(5, 1, 9, from, to, ref errorT));
            Assert.NotNull(errorT);
            errorT = null;

            Assert.True(db.deleteStatsDiffsSQL(ref errorT));
            // Of the five rows, one is left after deleteStatsDiffsSQL.
            Assert.Equal(1, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM statsDiffs"));
            db.insertStatsDiffsSQL(1, 6, 0, DateTime.Now.AddDays(-1), ref errorT);
            Assert.True(db.menageStatsDiffsSQL(ref errorT));
            // After a second row for diffId 1 on mdbId 6 and menageStatsDiffsSQL, the last two
            // days give one entry, with mdbType 0.
            Assert.Equal(new[] { 0 }, db.getStatsDiffsSQL(6, 1, 1, DateTime.Now.AddDays(-2), DateTime.Now, ref errorT).Select(d => d.mdbType));
            Assert.Null(errorT);
        }

        [Fact]
        public void MapBoxAndMapBoxMtInsertGetUpdateDelete()
        {
            var db = TestDb.Create();
            string errorT = null;
            // After the insert, param2 set to null reads back "", and param3 reads back null: this
            // insert does not store param3.
            int id = db.insertMapboxItemSQL(new mapBoxItem { type = 2, param1 = "paris", param2 = null, param3 = "ignored" }, ref errorT);
            db.insertMapboxItemSQL(new mapBoxItem { type = 1, param1 = "lyon" }, ref errorT);
            var m = Assert.Single(db.getMapboxItemSQL("paris", ref errorT));
            Assert.Equal((id, 2, "", null), (m.counter, m.type, m.param2, m.param3));
            // On insert the asked and last dates are equal.
            Assert.Equal(m.asked, m.last);
            var asked = new DateTime(2024, 5, 6, 7, 8, 9);
            m.param3 = "p3"; m.asked = asked; m.type = 7;
            Assert.True(db.updateMapboxItemSQL(m, ref errorT));
            // The argument filters on param1. "" lists every item, and the Single picks out the
            // updated row by counter.
            m = db.getMapboxItemSQL("", ref errorT).Single(x => x.counter == id);
            // The update writes type, param3 and asked, while param4, never set, reads "".
            Assert.Equal((7, "p3", "", asked), (m.type, m.param3, m.param4, m.asked));
            Assert.True(db.deleteMapboxItemSQL(id, ref errorT));
            Assert.Equal("lyon", Assert.Single(db.getMapboxItemSQL("", ref errorT)).param1);

            int mt = db.insertMapBoxMTItemSQL(new mapBoxMTItem { type = 3, param1 = "k", param4 = "v", authorized = 1, refreshEvery = 60, maxCallsPerDay = 100, iparam4 = 8 }, ref errorT);
            var t = Assert.Single(db.getMapBoxMTItem("k", ref errorT));
            // param2, never set, reads "". Every field given to the insert comes back as given.
            Assert.Equal((mt, 3, "", "v", 1, 60, 100, 8), (t.counter, t.type, t.param2, t.param4, t.authorized, t.refreshEvery, t.maxCallsPerDay, t.iparam4));
            t.asked = asked; t.maxCallsPerDay = 5; t.iparam1 = 2;
            Assert.True(db.updateMapBoxMTItemSQL(t, ref errorT));
            t = Assert.Single(db.getMapBoxMTItem("", ref errorT));
            // The update writes asked, maxCallsPerDay and iparam1, and refreshEvery keeps its
            // inserted 60.
            Assert.Equal((asked, 5, 2, 60), (t.asked, t.maxCallsPerDay, t.iparam1, t.refreshEvery));
            Assert.True(db.deleteMapBoxMTItemSQL(mt, ref errorT));
            Assert.Empty(db.getMapBoxMTItem("", ref errorT));
            Assert.Null(errorT);
        }

        [Fact]
        public void MediasIAndMediasInfoInsertListSaveDelete()
        {
            var db = TestDb.Create();
            string errorT = null;
            var day = new DateTime(2024, 6, 1, 9, 0, 0);
            int a = db.insertMediasI(new TVToolsResponseMediasIEVW { idTVT = 4, Title = "Zoo", filename = "z.mp4", startD = day, maxCount = 3, param2 = "x" }, ref errorT);
            db.insertMediasI(new TVToolsResponseMediasIEVW { Title = "Arch" }, ref errorT);
            var list = db.getMediasIList(0, ref errorT);
            // The list is ordered by Title, so Zoo, though inserted first, is at index 1.
            Assert.Equal(new[] { "Arch", "Zoo" }, list.Select(x => x.Title));
            var z = list[1];
            // The unset param1 reads "", and the unset endD reads null.
            Assert.Equal((a, 4, "z.mp4", day, 3, "", "x"), (z.compteur, z.idTVT, z.filename, z.startD.Value, z.maxCount, z.param1, z.param2));
            Assert.Null(z.endD);
            z.startD = null; z.endD = day.AddDays(7); z.Title = "Bar";
            Assert.True(db.saveMediasI(z, ref errorT));
            z = db.getMediasIList(0, ref errorT)[1];
            // The save kept the stored startD, because it was given null, and wrote the new endD
            // and Title.
            Assert.Equal(("Bar", day, day.AddDays(7)), (z.Title, z.startD.Value, z.endD.Value));

            int old = db.insertMediasInfoSQL(new TVToolsResponseMediasInfoEVW { Title = "old", startD = DateTime.Now.AddDays(-20) }, ref errorT);
            db.insertMediasInfoSQL(new TVToolsResponseMediasInfoEVW { Title = "new", startD = DateTime.Now.AddDays(-1), endD = DateTime.Now }, ref errorT);
            db.insertMediasInfoSQL(new TVToolsResponseMediasInfoEVW { Title = "undated", idTVT = 2 }, ref errorT);
            // The row with no startD comes first, then the older start before the newer one.
            Assert.Equal(new[] { "undated", "old", "new" }, db.getMediasInfoListSQL(0, ref errorT).Select(x => x.Title));
            // A save given only compteur, Title and maxCount writes those. The unset filename
            // reads "" and the stored startD stays.
            Assert.True(db.saveMediasInfoSQL(new TVToolsResponseMediasInfoEVW { compteur = old, Title = "older", maxCount = 6 }, ref errorT));
            var o = db.getMediasInfoListSQL(0, ref errorT).Single(x => x.compteur == old);
            Assert.Equal(("older", 6, ""), (o.Title, o.maxCount, o.filename));
            Assert.NotNull(o.startD);

            // Mode 1 drops only rows that started over 15 days ago; any other mode empties the table.
            db.deleteMediasInfoSQL(ref errorT, 1);
            Assert.Equal(new[] { "undated", "new" }, db.getMediasInfoListSQL(0, ref errorT).Select(x => x.Title));
            db.deleteMediasInfoSQL(ref errorT, 0);
            Assert.Empty(db.getMediasInfoListSQL(0, ref errorT));
            Assert.Null(errorT);
        }

        [Fact]
        public void RefreshTokensAndRegistrationCodesLifecycle()
        {
            var db = TestDb.Create();
            var now = DateTime.UtcNow;
            // T builds a token for one user: Username is "u" plus the user id, JwtId is "j" plus
            // the token, and the token expires the given number of days from now. A negative count
            // gives an already expired token.
            RefreshToken T(string token, int user, double days) => new RefreshToken { Token = token, UserId = user, Username = "u" + user, IssuedAt = now, ExpiresAt = now.AddDays(days), JwtId = "j" + token };
            var t1 = T("t1", 7, 1);
            t1.IpAddress = "10.0.0.1";
            Assert.True(db.StoreRefreshToken(t1));
            Assert.True(db.StoreRefreshToken(T("t2", 7, 1)));
            Assert.True(db.StoreRefreshToken(T("t3", 8, -1)));
            // A token string already stored is refused with false, even for another user.
            Assert.False(db.StoreRefreshToken(T("t1", 9, 1)));

            var r = db.GetRefreshToken("t1");
            // DeviceInfo was never set and comes back null, not "" as in the other tables.
            Assert.Equal((7, "u7", "10.0.0.1", null, "jt1", false), (r.UserId, r.Username, r.IpAddress, r.DeviceInfo, r.JwtId, r.IsRevoked));
            Assert.Equal(t1.ExpiresAt, r.ExpiresAt);
            Assert.Null(db.GetRefreshToken("none"));

            Assert.True(db.RevokeRefreshToken("t1"));
            // Revoking an unknown token returns false.
            Assert.False(db.RevokeRefreshToken("none"));
            Assert.True(db.GetRefreshToken("t1").IsRevoked);
            Assert.True(db.RevokeAllUserRefreshTokens(7));
            Assert.True(db.GetRefreshToken("t2").IsRevoked);
            // t3 belongs to user 8, so revoking all of user 7's tokens leaves it alone.
            Assert.False(db.GetRefreshToken("t3").IsRevoked);

            // Cleanup removes the expired t3 even though it was never revoked, and keeps t1, which
            // is revoked but not yet expired.
            db.CleanupExpiredTokens();
            Assert.Null(db.GetRefreshToken("t3"));
            Assert.NotNull(db.GetRefreshToken("t1"));

            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                // The codes are inserted with only ExpiresAt, one five minutes past and one five
                // minutes ahead, so cleanup should leave exactly one.
                var cmd = new SqlCommand("INSERT INTO DeviceRegistrationCodes (ExpiresAt) VALUES (@a), (@b);", conn);
                cmd.Parameters.AddWithValue("@a", now.AddMinutes(-5));
                cmd.Parameters.AddWithValue("@b", now.AddMinutes(5));
                cmd.ExecuteNonQuery();
            }
            db.CleanupExpiredRegistrationCodes();
            Assert.Equal(1, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM DeviceRegistrationCodes"));
        }

        [Fact]
        public void BesatInfosUpsertSearchAndLogs()
        {
            var db = TestDb.Create();
            string errorT = null;
            db.metBesatInfos(0, 10, 3, 1, 4, ref errorT);
            // The same first, second and fourth arguments as the call above update that row
            // instead of adding one, which is why four calls leave three rows.
            db.metBesatInfos(0, 10, 5, 1, 6, ref errorT);
            db.metBesatInfos(0, 10, 9, 0, 0, ref errorT);
            db.metBesatInfos(0, 11, 7, 0, 0, ref errorT);
            Assert.Equal(3, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM Besat"));
            int p = -1, n = -1;
            Assert.True(db.chercheBesatInfos(0, 10, ref p, 1, ref n, ref errorT));
            Assert.Equal((5, 6), (p, n));
            p = n = -1;
            // Media 11 has no row with 1 as the fourth argument. The call returns false and leaves
            // both ref values at -1.
            Assert.False(db.chercheBesatInfos(0, 11, ref p, 1, ref n, ref errorT));
            Assert.Equal((-1, -1), (p, n));

            // idSEI 0 rows fill in the media that have no row of their own, with nbreR = nbreP.
            var full = db.chercheBesatInfosFull(1, null, ref errorT);
            // Media 10 has its own row (5, 6), so its 0 row with 9 is not used. Media 11 has only
            // a 0 row, so its 7 is copied into both values.
            Assert.Equal(new[] { (10, 5, 6), (11, 7, 7) }, full.Select(b => (b.idME, b.nbreP, b.nbreR)));
            // A list of media ids keeps only those ids.
            Assert.Equal(new[] { 11 }, db.chercheBesatInfosFull(1, new List<int> { 11 }, ref errorT).Select(b => b.idME));

            var dt = new DateTime(2024, 2, 3, 4, 5, 6);
            db.metBesatLogs(10, 1, dt, 2, ref errorT);
            db.metBesatLogs(10, 2, dt, 1, ref errorT);
            db.metBesatLogs(12, 1, dt, 1, ref errorT);
            // A 0 for either filter leaves that filter off. All three logs, then both logs of
            // media 10, then the one for computer 1.
            Assert.Equal(3, db.chercheBesatLogs(0, 0, ref errorT).Count);
            Assert.Equal(2, db.chercheBesatLogs(10, 0, ref errorT).Count);
            var log = Assert.Single(db.chercheBesatLogs(10, 1, ref errorT));
            Assert.Equal((10, 1, dt, 2), (log.idMediasI, log.idComputer, log.startD, log.maxCount));
            Assert.Null(errorT);
        }
    }
}
