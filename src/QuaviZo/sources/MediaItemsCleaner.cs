/*
 * Finds level-0 MediaItems rows that share a type with an earlier level-0 row, keeps the lowest
 * compteur of each type, and builds or runs a T-SQL script that moves the other roots' direct
 * children onto the kept root and then deletes those roots. FindDuplicateRoots checks each type
 * from 0 to 5, fills the shared log, and loads children only for the extra roots.
 * GenerateCleanupScript calls it, so each call resets that log. ExecuteCleanup sends the generated
 * script as one batch. Each query helper opens and closes its own connection, so the log is the
 * only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace QuaviZo.sources
{
    /// <summary>
    /// Classe utilitaire pour détecter et nettoyer les racines dupliquées dans la table MediaItems
    /// </summary>
    public class MediaItemsCleaner
    {
        private readonly string _connectionString;
        /// <summary>
        /// Analysis log shared by FindDuplicateRoots and ExecuteCleanup; it is cleared at the start
        /// of every search, so GetLog only shows the latest run.
        /// </summary>
        private readonly StringBuilder _log = new StringBuilder();
        
        public MediaItemsCleaner(string connectionString)
        {
            _connectionString = connectionString;
        }
        
        /// <summary>
        /// Détecte toutes les racines dupliquées dans la table MediaItems
        /// </summary>
        public Dictionary<int, List<MediaItemInfo>> FindDuplicateRoots()
        {
            _log.Clear();
            _log.AppendLine("=== Recherche des racines dupliquées dans MediaItems ===");
            
            // Keyed by type; a type is added only when it had at least two level-0 rows, and its
            // list holds every row after the first, never the kept one.
            var duplicateRoots = new Dictionary<int, List<MediaItemInfo>>();
            
            // Trouver les racines pour chaque type (0, 1, 2, 3, 4, 5)
            for (int rootType = 0; rootType <= 5; rootType++)
            {
                _log.AppendLine($"\r\n--- Analyse du type {rootType} ---");
                
                var rootsOfType = GetRootsByType(rootType);
                
                // Zero or one root of a type means nothing to clean, so that type is left out of
                // the result.
                if (rootsOfType.Count <= 1)
                {
                    _log.AppendLine($"Aucune racine dupliquée trouvée pour le type {rootType}");
                    continue;
                }
                
                // Il y a potentiellement des racines dupliquées
                // On considère que la première occurrence est la légitime
                var legitimateRoot = rootsOfType[0];
                // rootsOfType is sorted by compteur ascending, so index 0 holds the lowest id; for
                // roots 7, 12 and 30 of one type, 7 is kept and 12 and 30 become duplicates.
                _log.AppendLine($"Racine légitime: {legitimateRoot}");
                
                var duplicates = new List<MediaItemInfo>();
                
                for (int i = 1; i < rootsOfType.Count; i++)
                {
                    var duplicate = rootsOfType[i];
                    duplicates.Add(duplicate);
                    _log.AppendLine($"Racine dupliquée: {duplicate}");
                    
                    // Récupérer tous les enfants de cette racine dupliquée
                    duplicate.Children = GetChildrenForRoot(duplicate.Compteur);
                    // Children come from a separate query per duplicate that matches rows whose
                    // level equals the duplicate's compteur; only that direct layer is loaded
                    // here.
                    _log.AppendLine($"  -> {duplicate.Children.Count} enfants trouvés");
                    
                    foreach (var child in duplicate.Children)
                    {
                        _log.AppendLine($"    * {child}");
                    }
                }
                
                if (duplicates.Count > 0)
                {
                    duplicateRoots[rootType] = duplicates;
                }
            }
            
            return duplicateRoots;
        }
        
        /// <summary>
        /// Récupère toutes les racines de niveau 0 pour un type donné
        /// </summary>
        private List<MediaItemInfo> GetRootsByType(int rootType)
        {
            var roots = new List<MediaItemInfo>();
            
            // Level 0 marks a root, and ORDER BY compteur is what makes the first row the kept
            // root both here and in GetLegitimateRootId, so the two queries must keep the same
            // filter and order.
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                
                string query = @"
                SELECT compteur, type, level, name, title, dirType
                FROM MediaItems
                WHERE type = @RootType AND level = 0
                ORDER BY compteur ASC";
                
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@RootType", rootType);
                    
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by position, so the SELECT list order must match; a
                            // NULL name or title becomes null and a NULL dirType becomes 0, while
                            // a NULL compteur, type or level makes GetInt32 throw.
                            roots.Add(new MediaItemInfo
                            {
                                Compteur = reader.GetInt32(0),
                                Type = reader.GetInt32(1),
                                Level = reader.GetInt32(2),
                                Name = reader.IsDBNull(3) ? null : reader.GetString(3),
                                Title = reader.IsDBNull(4) ? null : reader.GetString(4),
                                DirType = reader.IsDBNull(5) ? 0 : reader.GetInt32(5)
                            });
                        }
                    }
                }
            }
            
            return roots;
        }
        
        /// <summary>
        /// Récupère tous les enfants directs d'une racine
        /// </summary>
        private List<MediaItemInfo> GetChildrenForRoot(int rootId)
        {
            var children = new List<MediaItemInfo>();
            
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                
                // Here level holds the parent's compteur rather than a depth: a row with level 12
                // is a direct child of row 12. Type is not filtered, so any row pointing at that
                // id counts.
                string query = @"
                SELECT compteur, type, level, name, title, dirType
                FROM MediaItems
                WHERE level = @RootId
                ORDER BY compteur ASC";
                
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@RootId", rootId);
                    
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Same column mapping as GetRootsByType, so a change to one SELECT or
                            // reader block must be mirrored in the other.
                            children.Add(new MediaItemInfo
                            {
                                Compteur = reader.GetInt32(0),
                                Type = reader.GetInt32(1),
                                Level = reader.GetInt32(2),
                                Name = reader.IsDBNull(3) ? null : reader.GetString(3),
                                Title = reader.IsDBNull(4) ? null : reader.GetString(4),
                                DirType = reader.IsDBNull(5) ? 0 : reader.GetInt32(5)
                            });
                        }
                    }
                }
            }
            
            return children;
        }
        
        /// <summary>
        /// Génère un script SQL pour nettoyer les racines dupliquées
        /// </summary>
        public string GenerateCleanupScript()
        {
            // Runs the full analysis again, which clears and rewrites the log and reissues every
            // query.
            var duplicateRoots = FindDuplicateRoots();
            
            var script = new StringBuilder();
            script.AppendLine("-- Script de nettoyage des racines dupliquées");
            script.AppendLine("-- ATTENTION: Sauvegardez votre base de données avant d'exécuter ce script");
            // The whole cleanup sits in one transaction, and XACT_ABORT rolls it back and ends the
            // batch at the first failing statement, so either every move and deletion applies or
            // none does.
            script.AppendLine("SET XACT_ABORT ON;");
            script.AppendLine("BEGIN TRANSACTION;");
            script.AppendLine();
            
            // With no duplicates this loop adds nothing, and the script is just an empty
            // transaction that commits.
            foreach (var kvp in duplicateRoots)
            {
                int rootType = kvp.Key;
                var duplicates = kvp.Value;
                
                script.AppendLine($"-- Traitement des racines dupliquées de type {rootType}");
                
                // Récupérer la racine légitime (la première)
                var legitimateRootId = GetLegitimateRootId(rootType);
                // The kept id comes from a fresh query rather than from the analysis result; it is
                // -1 when that query finds no root of this type.
                script.AppendLine($"-- Racine légitime pour type {rootType}: ID={legitimateRootId}");
                
                foreach (var duplicate in duplicates)
                {
                    script.AppendLine($"-- Traitement de la racine dupliquée: {duplicate}");
                    script.AppendLine($"-- Cette racine a {duplicate.Children.Count} enfants");
                    
                    // Mettre à jour tous les enfants directs pour qu'ils pointent vers la racine légitime
                    if (duplicate.Children.Count > 0)
                    {
                        // The ids appear only in a script comment line; the UPDATE below matches
                        // on level when the script runs, so it also moves children added after the
                        // analysis.
                        var childrenIds = string.Join(", ", GetAllChildIds(duplicate.Children));
                        script.AppendLine($"-- Mise à jour des enfants: {childrenIds}");
                        
                        // Mettre à jour tous les enfants directs
                        script.AppendLine("UPDATE MediaItems");
                        // For duplicate 12 and kept root 7 this emits UPDATE MediaItems SET level
                        // = 7 WHERE level = 12; the move comes before the DELETE, so no row is
                        // left pointing at a removed id.
                        script.AppendLine($"SET level = {legitimateRootId}");
                        script.AppendLine($"WHERE level = {duplicate.Compteur};");
                        script.AppendLine();
                    }
                    
                    // Supprimer la racine dupliquée
                    script.AppendLine($"-- Suppression de la racine dupliquée");
                    // The root is deleted even when it had no children; both interpolated values
                    // are ints, written directly into the SQL text.
                    script.AppendLine($"DELETE FROM MediaItems WHERE compteur = {duplicate.Compteur};");
                    script.AppendLine();
                }
            }
            
            script.AppendLine("-- Fin du nettoyage");
            script.AppendLine("COMMIT;");
            // This line is only a comment inside the script; the COMMIT above still runs unless
            // someone edits the text.
            script.AppendLine("-- Pour annuler les changements, utilisez ROLLBACK à la place de COMMIT");
            
            return script.ToString();
        }
        
        /// <summary>
        /// Récupère l'ID de la racine légitime pour un type donné
        /// </summary>
        private int GetLegitimateRootId(int rootType)
        {
            // ExecuteScalar yields null when no row matches, and the guard below maps that, or a
            // NULL value, to -1.
            using (SqlConnection connection = new SqlConnection(_connectionString))
            {
                connection.Open();
                
                string query = @"
                SELECT TOP 1 compteur
                FROM MediaItems
                WHERE type = @RootType AND level = 0
                ORDER BY compteur ASC";
                
                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    command.Parameters.AddWithValue("@RootType", rootType);
                    
                    var result = command.ExecuteScalar();
                    return result != null && result != DBNull.Value ? Convert.ToInt32(result) : -1;
                }
            }
        }
        
        /// <summary>
        /// Récupère récursivement tous les IDs des enfants
        /// </summary>
        private List<int> GetAllChildIds(List<MediaItemInfo> children)
        {
            // Walks each child's Children depth first, adding a parent's id before its
            // descendants' ids; the result only feeds the script's comment line.
            var ids = new List<int>();
            
            foreach (var child in children)
            {
                ids.Add(child.Compteur);
                ids.AddRange(GetAllChildIds(child.Children));
            }
            
            return ids;
        }
        
        /// <summary>
        /// Retourne le log de l'analyse
        /// </summary>
        public string GetLog()
        {
            // Holds the latest analysis and, after ExecuteCleanup, its outcome line.
            return _log.ToString();
        }
        
        /// <summary>
        /// Exécute directement le nettoyage (attention: irréversible sans backup)
        /// </summary>
        public bool ExecuteCleanup()
        {
            // Script generation runs outside the try, so failures in the analysis queries reach
            // the caller as exceptions rather than as a false return.
            var script = GenerateCleanupScript();
            
            try
            {
                using (SqlConnection connection = new SqlConnection(_connectionString))
                {
                    connection.Open();
                    
                    using (SqlCommand command = new SqlCommand(script, connection))
                    {
                        // The whole script is sent as one batch; with XACT_ABORT set inside it, a
                        // failing statement rolls back every change before the exception reaches
                        // the catch below.
                        command.ExecuteNonQuery();
                    }
                }
                
                _log.AppendLine("Nettoyage exécuté avec succès!");
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is kept, appended after the analysis entries already
                // in the log.
                _log.AppendLine($"Erreur lors de l'exécution du nettoyage: {ex.Message}");
                return false;
            }
        }
    }
}
