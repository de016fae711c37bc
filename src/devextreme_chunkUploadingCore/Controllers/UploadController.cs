/*
 * Rebuilds an uploaded file from pieces that arrive in separate requests: each piece is appended
 * to one temporary file, and the last piece moves that file into the media folder.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;

namespace devextreme_chunkUploadingCore.Controllers
{
    /// <summary>
    /// Chunk-upload entry point: each chunk is appended to FileGuid.tmp in UploadPath, and the
    /// last one (Index == TotalCount - 1) moves the file to MediasDir under FileName.
    /// </summary>
    [Authorize]
    [Route("api/[controller]")]
    public class UploadController : ControllerBase
    {
        [HttpPost]
        public ActionResult UploadChunk(IFormFile file, [FromForm] string chunkMetadata)
        {
            myViewBag viewBag = new myViewBag();
            viewBag.setTVTBookingElt = true;
            ChunkMetadata metaDataObject = null;
            try
            {
                metaDataObject = JsonConvert.DeserializeObject<ChunkMetadata>(chunkMetadata);
            }
            catch (Exception ex)
            {
                TVTApplication.Instance.AjouteDebug(0, "UploadChunk chunkMetadata error: " + ex.Message);
            }
            // Missing or unreadable metadata ends the request with a 400 before anything is
            // written to disk.
            if (metaDataObject == null)
            {
                return BadRequest();
            }
            string tempFilePath = Path.Combine(TVTApplication.Instance.UploadPath, metaDataObject.FileGuid + ".tmp");
            // Append creates the file on the first chunk and adds every later chunk at its end, so
            // pieces land in the order their requests arrive, and a chunk sent twice is written
            // twice.
            using (FileStream stream = new FileStream(tempFilePath, FileMode.Append, FileAccess.Write))
            {
                file.CopyTo(stream);
            }
            // With TotalCount 4, the chunk with Index 3 triggers the move. File.Move throws if a
            // file of that name already exists in MediasDir.
            if (metaDataObject.Index == metaDataObject.TotalCount - 1)
            {
                System.IO.File.Move(tempFilePath, Path.Combine(viewBag.MediasDir, metaDataObject.FileName));
                TVTApplication.Instance.AjouteDebug(0, "UploadChunk done " + metaDataObject.FileName);
            }
            return Ok();
        }
    }
}
