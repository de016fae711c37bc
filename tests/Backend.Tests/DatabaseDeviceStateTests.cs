/*
 * Tests the device-state, PPC command and master DB version calls. A device state is one row per
 * DeviceId, with its Extra fields kept as XML in StateData. The counts, notification and
 * pending-command updates read and change values inside that XML, and the tests check them by
 * reading rows back through the Full getters. Device builds states for company 5 with a given
 * type, room, schedule level and optional pending command. The last tests cover what
 * cleanDatabaseSQL and deletePlayerPCTableSQL each empty, and the defaults returned when no
 * database was opened.
 */
using System;
using System.Data.SqlClient;
using everyWhereDatabase;
using QuaviZo.sources;
using Xunit;

namespace Backend.Tests
{
    /// <summary>Device states, PPC commands and master DB versions, through TVToolsEveryWhereDatabase on the SQL stand-in.</summary>
    public class DatabaseDeviceStateTests
    {
        /// <summary>
        /// CurrentState is "play" plus the id, so an assertion can tell which row it read.
        /// </summary>
        private static DeviceState Device(int id, int type, int room, int level, string pending = null)
        {
            var s = new DeviceState { DeviceId = id, CompanyId = 5, CurrentState = "play" + id };
            s.Extra.DeviceType = type;
            s.Extra.RoomId = room;
            s.Extra.scheduleLevel = level;
            s.Extra.PendingCommand = pending;
            return s;
        }

        [Fact]
        public void UpdateDeviceStateInsertsThenUpdatesOneRowAndReadsItBack()
        {
            var db = TestDb.Create();
            var s = Device(7, 2, 3, 4, "reboot");
            s.StartTime = DateTime.UtcNow.AddHours(-1);
            db.UpdateDeviceStateSQL(s, 0);      // mode 0 restarts the clock; LastUpdateTime unset is set to now

            // Even though StartTime was an hour back, mode 0 restarted the clock, so the delay is
            // between 0 and 5.
            Assert.InRange(db.GetOneDeviceStateSQL(7).delay, 0, 5);
            var full = db.GetOneDeviceStateFullSQL(7);
            Assert.InRange(full.LastUpdateTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("reboot", full.Extra.PendingCommand);
            Assert.Equal(4, full.Extra.scheduleLevel);

            full.CurrentState = "stopped";
            full.ErrorState = null;
            full.StartTime = DateTime.UtcNow.AddSeconds(-90);
            full.Extra.RoomId = 9;
            // This call updates the same DeviceId, so the count stays 1.
            db.UpdateDeviceStateSQL(full, 1);   // other modes keep the caller's StartTime

            Assert.Equal(1, TestDb.Scalar(db, "SELECT COUNT(*) FROM DeviceStates"));
            PlayerPCState one = db.GetOneDeviceStateSQL(7);
            // delay is the seconds since StartTime: set 90 seconds back, it reads between 89 and
            // 95.
            Assert.InRange(one.delay, 89, 95);
            // The null ErrorState reads "" in this short form, while the Full getter below keeps
            // it null.
            Assert.Equal(("stopped", "", ""), (one.state, one.stateE, one.stateD));
            full = db.GetOneDeviceStateFullSQL(7);
            // CompanyId and DeviceType were not changed and keep their saved values, while RoomId
            // takes the new 9.
            Assert.Equal((5, 9, 2), (full.CompanyId, full.Extra.RoomId, full.Extra.DeviceType));
            Assert.Null(full.ErrorState);

            PlayerPCState none = db.GetOneDeviceStateSQL(8);
            // An unknown id gives a filled default carrying that id, with empty strings and delay
            // 0. The Full getter returns null instead.
            Assert.Equal((8, 0, "", ""), (none.id, none.delay, none.state, none.mess));
            Assert.Null(db.GetOneDeviceStateFullSQL(8));
        }

        [Fact]
        public void AllDeviceStatesAreListedAndAFutureStartGivesNoDelay()
        {
            var db = TestDb.Create();
            db.UpdateDeviceStateSQL(Device(1, 2, 1, 1), 0);
            var later = Device(2, 1, 1, 1);
            later.StartTime = DateTime.UtcNow.AddHours(1);
            db.UpdateDeviceStateSQL(later, 1);

            var full = db.GetAllDeviceStateFullSQL();
            Assert.Equal(2, full.Count);
            Assert.Equal(1, full.Find(d => d.DeviceId == 2).Extra.DeviceType);
            var list = db.GetAllDeviceStatesSQL();
            Assert.Equal(2, list.Count);
            // With StartTime an hour ahead, the delay is 0 rather than negative.
            Assert.Equal(0, list.Find(p => p.id == 2).delay);
            // The dictionary is keyed by DeviceId.
            var dic = db.GetAllDeviceStatesDicSQL();
            Assert.Equal("play1", dic[1].state);
            Assert.Equal(0, dic[2].delay);
        }

        [Fact]
        public void CountsAndNotificationStatusFollowTheXmlValues()
        {
            var db = TestDb.Create();
            db.UpdateDeviceStateSQL(Device(1, 1, 1, 2), 0);
            db.UpdateDeviceStateSQL(Device(2, 3, 1, 2), 0);
            db.UpdateDeviceStateSQL(Device(3, 3, 2, 5), 0);
            // Device 4 is inserted with raw SQL and has no StateData, so no XML count or update
            // can match it.
            TestDb.Scalar(db, "INSERT INTO DeviceStates (DeviceId, LastUpdateTime, CompanyId) VALUES (4, @p0, 5)", DateTime.UtcNow);

            Assert.Equal(2, db.CountDevicesByScheduleLevelSQL(2));
            Assert.Equal(2, db.CountDevicesOfTypeSQL(3));
            Assert.Equal(0, db.CountDevicesOfTypeSQL(9));
            Assert.NotNull(db.GetOneDeviceStateFullSQL(4).Extra);   // NULL StateData still gives an Extra

            // Only devices 1 and 2 are at level 2 and get status 1. Device 3, at level 5, stays 0.
            db.UpdateNotificationStatusForLevelSQL(2);
            Assert.Equal(1, db.GetOneDeviceStateFullSQL(2).Extra.NotificationStatus);
            Assert.Equal(0, db.GetOneDeviceStateFullSQL(3).Extra.NotificationStatus);

            // The update for all devices sets 7 in every XML. Device 4 keeps its null StateData,
            // which reads back as status 0.
            db.UpdateAllDevicesNotificationStatusSQL(7);
            foreach (var d in db.GetAllDeviceStateFullSQL())
                Assert.Equal(d.DeviceId == 4 ? 0 : 7, d.Extra.NotificationStatus);
            Assert.Equal(1, TestDb.Scalar(db, "SELECT COUNT(*) FROM DeviceStates WHERE StateData IS NULL"));

            // A scheduleLevel that is no int fails the whole statement: nothing counted, nothing updated.
            TestDb.Scalar(db, "UPDATE DeviceStates SET StateData = '<ExtraDeviceState><scheduleLevel>x</scheduleLevel></ExtraDeviceState>' WHERE DeviceId = 1");
            Assert.Equal(0, db.CountDevicesByScheduleLevelSQL(2));
            db.UpdateNotificationStatusForLevelSQL(2);
            // Device 2 keeps the 7 from the update for all devices.
            Assert.Equal(7, db.GetOneDeviceStateFullSQL(2).Extra.NotificationStatus);
        }

        [Fact]
        public void PendingCommandsSkipType1AndKeepACommandAlreadyPending()
        {
            var db = TestDb.Create();
            db.UpdateDeviceStateSQL(Device(1, 1, 1, 0), 0);
            db.UpdateDeviceStateSQL(Device(2, 2, 1, 0), 0);
            db.UpdateDeviceStateSQL(Device(3, 2, 1, 0, "old"), 0);
            db.UpdateDeviceStateSQL(Device(4, 2, 2, 0), 0);

            // The room update skips device 1, which is type 1, and device 3, which already has
            // "old". It sets "room" and the current CommandTime on device 2 only, since device 4
            // is in room 2.
            db.UpdatePendingCommandForRoomSQL(1, "room");
            Assert.Null(db.GetOneDeviceStateFullSQL(1).Extra.PendingCommand);
            var two = db.GetOneDeviceStateFullSQL(2).Extra;
            Assert.Equal("room", two.PendingCommand);
            Assert.InRange(two.CommandTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            Assert.Equal("old", db.GetOneDeviceStateFullSQL(3).Extra.PendingCommand);
            Assert.Null(db.GetOneDeviceStateFullSQL(4).Extra.PendingCommand);

            // The update for all devices follows the same rules. Only device 4, type 2 with
            // nothing pending, takes "all".
            db.UpdatePendingCommandForAllDevicesSQL("all");
            Assert.Null(db.GetOneDeviceStateFullSQL(1).Extra.PendingCommand);
            Assert.Equal("room", db.GetOneDeviceStateFullSQL(2).Extra.PendingCommand);
            Assert.Equal("old", db.GetOneDeviceStateFullSQL(3).Extra.PendingCommand);
            Assert.Equal("all", db.GetOneDeviceStateFullSQL(4).Extra.PendingCommand);
        }

        [Fact]
        public void DeleteDeviceStatesRemovesOneOrAll()
        {
            var db = TestDb.Create();
            for (int i = 1; i <= 3; i++)
                db.UpdateDeviceStateSQL(Device(i, 2, 1, 0), 0);

            db.DeleteDeviceStateSQL(2);
            // Deleting an id with no row does nothing and throws nothing, and two rows remain.
            db.DeleteDeviceStateSQL(99);
            Assert.Null(db.GetOneDeviceStateFullSQL(2));
            Assert.Equal(2, db.GetAllDeviceStatesSQL().Count);
            db.DeleteAllDeviceStatesSQL();
            Assert.Empty(db.GetAllDeviceStateFullSQL());
        }

        [Fact]
        public void PPCCommandIsUpsertedReadAndDeleted()
        {
            var db = TestDb.Create();
            var ppc = new PPCCommand { PPCID = 4, EndFlag = 0 };
            db.InsertOrUpdatePPCCommand(ppc);
            // Even a command saved with an empty Extra reads back with a non-null Extra.
            Assert.NotNull(db.GetPPCCommand(4).Extra);

            ppc.EndFlag = 1;
            ppc.Extra.DeviceIds = new System.Collections.Generic.List<int> { 7, 8 };
            ppc.Extra.DeviceStates = new System.Collections.Generic.List<string> { "ok", "ko" };
            db.InsertOrUpdatePPCCommand(ppc);

            // The second save for PPCID 4 updates the one row. Its two lists come back in the
            // order they were saved.
            Assert.Equal(1, TestDb.Scalar(db, "SELECT COUNT(*) FROM PPCCommands"));
            PPCCommand got = db.GetPPCCommand(4);
            Assert.Equal((4, 1), (got.PPCID, got.EndFlag));
            Assert.Equal(new[] { 7, 8 }, got.Extra.DeviceIds);
            Assert.Equal(new[] { "ok", "ko" }, got.Extra.DeviceStates);

            db.DeletePPCCommand(4);
            Assert.Null(db.GetPPCCommand(4));
        }

        [Fact]
        public void MasterDBVersionIsUpsertedAndRead()
        {
            var db = TestDb.Create();
            db.InsertOrUpdateMasterDBVersion(1, 10, 11);
            db.InsertOrUpdateMasterDBVersion(2, 20, 21);
            // A second save for id 1 replaces Count and CurrentValue. GetMasterDBVersionAll is
            // keyed by id, and an unknown id gives null.
            db.InsertOrUpdateMasterDBVersion(1, 12, 13);

            MasterDBVersion one = db.GetMasterDBVersion(1);
            Assert.Equal((12, 13), (one.Count, one.CurrentValue));
            var all = db.GetMasterDBVersionAll();
            Assert.Equal(2, all.Count);
            Assert.Equal((20, 21), (all[2].Count, all[2].CurrentValue));
            Assert.Null(db.GetMasterDBVersion(3));
        }

        [Fact]
        public void CleanupEmptiesItsTablesAndLeavesTheRest()
        {
            var db = TestDb.Create();
            db.UpdateDeviceStateSQL(Device(1, 2, 1, 0), 0);
            db.InsertOrUpdateMasterDBVersion(1, 1, 1);
            db.InsertOrUpdatePPCCommand(new PPCCommand { PPCID = 1 });
            foreach (int days in new[] { -1, 1 })
                db.StoreRefreshToken(new RefreshToken { Token = "t" + days, Username = "u", JwtId = "j", ExpiresAt = DateTime.UtcNow.AddDays(days) });
            TestDb.Scalar(db, "INSERT INTO DeviceRegistrationCodes (ExpiresAt) VALUES (@p0), (@p1)", DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));

            // cleanDatabaseSQL empties the device states and drops the expired token and code. It
            // keeps the master versions and PPC commands.
            db.cleanDatabaseSQL();
            Assert.Empty(db.GetAllDeviceStatesSQL());
            Assert.NotNull(db.GetMasterDBVersion(1));
            Assert.NotNull(db.GetPPCCommand(1));
            Assert.Equal("t1", TestDb.Scalar(db, "SELECT GROUP_CONCAT(token) FROM RefreshTokens"));
            Assert.Equal(1, TestDb.Scalar(db, "SELECT COUNT(*) FROM DeviceRegistrationCodes"));

            db.UpdateDeviceStateSQL(Device(1, 2, 1, 0), 0);
            string errorT = null;
            // deletePlayerPCTableSQL empties the device states, master versions and PPC commands,
            // and leaves the refresh tokens.
            db.deletePlayerPCTableSQL(ref errorT);
            Assert.Null(errorT);
            Assert.Empty(db.GetAllDeviceStatesSQL());
            Assert.Empty(db.GetMasterDBVersionAll());
            Assert.Null(db.GetPPCCommand(1));
            Assert.Equal(1, TestDb.Scalar(db, "SELECT COUNT(*) FROM RefreshTokens"));
        }

        [Fact]
        public void ClosedDatabaseGivesTheDefaults()
        {
            string errorT = null;
            // A new folder with no database leaves ok at 0, and each getter returns its empty
            // value.
            var db = TestDb.Open(TestDb.NewFolder(), ref errorT);
            Assert.Equal(0, db.ok);
            Assert.Equal("", db.GetOneDeviceStateSQL(1).state);
            Assert.Null(db.GetOneDeviceStateFullSQL(1));
            // The short list getter gives null here, while the Full getter gives an empty list.
            Assert.Null(db.GetAllDeviceStatesSQL());
            Assert.Empty(db.GetAllDeviceStateFullSQL());
            Assert.Equal(0, db.CountDevicesOfTypeSQL(2));
            Assert.Empty(db.GetMasterDBVersionAll());
        }
    }
}
