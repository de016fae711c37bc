/*
 * Holds the details of one uploaded chunk: its index, the chunk count, and the whole file's size,
 * name, type and identifier.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using ICSharpCode.SharpZipLib.Zip;


namespace devextreme_chunkUploadingCore {
    public class ChunkMetadata {
        public long Index { get; set; }
        public int TotalCount { get; set; }
        public long FileSize { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string FileGuid { get; set; }
    }
}
