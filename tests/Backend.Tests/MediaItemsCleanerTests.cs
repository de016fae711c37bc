/*
 * Checks that MediaItemsCleaner keeps the first root of each type, moves the children of the later
 * roots under it and deletes those roots, all as one unit. Roots have level 0, and children carry
 * their root's compteur as level, as the seeded rows show. The first test follows the report, the
 * script text and the executed result. The second makes one statement fail and checks that earlier
 * statements were undone.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using QuaviZo.sources;
using Xunit;

namespace Backend.Tests
{
    public class MediaItemsCleanerTests
    {
        [Fact]
        public void MergesDuplicateRootsIntoTheFirstOne()
        {
            var db = TestDb.Create();
            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                // 1 and 2 are roots of type 1 (2 has children 3 and 4); 5 is a child of 1;
                // 6 and 7 are roots of type 3 (7 has no child); 8 is the only root of type 2.
                new SqlCommand("INSERT INTO MediaItems (compteur, type, level, name) VALUES (1,1,0,'a'),(2,1,0,'b'),(3,1,2,'c'),(4,1,2,null)," +
                    "(5,1,1,'e'),(6,3,0,'f'),(7,3,0,'g'),(8,2,0,'h');", conn).ExecuteNonQuery();
            }
            // The cleaner gets only the connection string and opens its own connections.
            var cleaner = new MediaItemsCleaner(db.myConnectionString);

            // Only types 1 and 3 have two roots, so type 2's single root is not listed. Roots 1
            // and 6 are kept, and only the later roots, 2 and 7, appear with their children.
            Dictionary<int, List<MediaItemInfo>> dups = cleaner.FindDuplicateRoots();
            Assert.Equal(new[] { 1, 3 }, dups.Keys.OrderBy(k => k));
            var d = Assert.Single(dups[1]);
            Assert.Equal((2, "b"), (d.Compteur, d.Name));
            Assert.Equal(new[] { 3, 4 }, d.Children.Select(c => c.Compteur));
            Assert.Empty(Assert.Single(dups[3]).Children);

            // The script's lines are joined with Environment.NewLine, so the expected text uses it
            // too. Root 7 has no child, so it gets a DELETE but no UPDATE.
            string script = cleaner.GenerateCleanupScript();
            string nl = Environment.NewLine;
            Assert.Contains("UPDATE MediaItems" + nl + "SET level = 1" + nl + "WHERE level = 2;", script);
            Assert.DoesNotContain("WHERE level = 7", script);
            Assert.Contains("DELETE FROM MediaItems WHERE compteur = 2;", script);
            Assert.Contains("DELETE FROM MediaItems WHERE compteur = 7;", script);

            Assert.True(cleaner.ExecuteCleanup());
            Assert.EndsWith("Nettoyage exécuté avec succès!" + nl, cleaner.GetLog());
            Assert.Contains("Racine dupliquée", cleaner.GetLog());
            var rows = new List<(int, int)>();
            using (var conn = new SqlConnection(db.myConnectionString))
            {
                conn.Open();
                using (var r = new SqlCommand("SELECT compteur, level FROM MediaItems ORDER BY compteur", conn).ExecuteReader())
                    while (r.Read())
                        rows.Add((r.GetInt32(0), r.GetInt32(1)));
            }
            // Rows 3 and 4 now sit under root 1, row 4 even with its null name, and the duplicate
            // roots 2 and 7 are gone.
            Assert.Equal(new[] { (1, 0), (3, 1), (4, 1), (5, 1), (6, 0), (8, 0) }, rows);
            Assert.Empty(cleaner.FindDuplicateRoots());
        }

        [Fact]
        public void CleanupWithAFailingStatementChangesNothing()
        {
            var db = TestDb.Create();
            // Duplicate root 2 merges into root 1; then root 9's child 'c' cannot join root 1, which has a 'c' already.
            TestDb.Scalar(db, "CREATE UNIQUE INDEX IX_MediaItems_LevelName ON MediaItems(level, name)");
            TestDb.Scalar(db, "INSERT INTO MediaItems (compteur, type, level, name) VALUES (1,1,0,'a'),(2,1,0,'b'),(3,1,1,'c'),(4,1,2,'x'),(9,1,0,'i'),(10,1,9,'c')");
            var cleaner = new MediaItemsCleaner(db.myConnectionString);

            // The cleanup reports false and all six rows remain. Row 4 still has level 2, so the
            // merge of root 2, which ran before the failing statement, was undone too.
            Assert.False(cleaner.ExecuteCleanup());
            Assert.Equal(6, (int)TestDb.Scalar(db, "SELECT COUNT(*) FROM MediaItems"));
            Assert.Equal(2, (int)TestDb.Scalar(db, "SELECT level FROM MediaItems WHERE compteur = 4"));
        }
    }
}
