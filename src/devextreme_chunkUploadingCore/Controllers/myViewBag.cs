/*
 * Holds per-request view settings: myViewBag copies directory and URL settings from
 * Program.Configuration at construction and carries user emails, an optional user and booking
 * element, and an int-keyed dictionary of base64Cache entries, each holding an id, a name and a
 * DateTime.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Security.Cryptography;
using System.Threading.Channels;
using QuaviZo.Helper;
using QuaviZo.sources;


namespace devextreme_chunkUploadingCore.Controllers
{
    public class myViewBag
    {
        public helper myTVTHelper;
        public string TVToolsDir { get; set; }

        public string MediasDir { get; set; }
        public string MediasURL { get; set; }
        public string tvtslideDir { get; set; }
        public string tvtslideURL { get; set; }
        public string applicationDir { get; set; }

		public string userEmail { get; set; }
		public string logasEmail { get; set; }
		public TVTUser? tvtUser { get; set; }
		public Dictionary<int, base64Cache> ids { get; set; }
		public bool setTVTBookingElt { get; set; } // spécialisation pour l'entrée dans le chunckupload
		public TVTBookingElt? tvtBookingElt { get; set; }
		public int databaseEmergencyId { get; set; }

		public myViewBag()
		{
			// Configuration is read only here, so an instance keeps the values seen when it was
			// built.
			TVToolsDir = Program.Configuration.TVToolsDir;
			MediasDir = Program.Configuration.mediasDir;
			MediasURL = Program.Configuration.mediasURL;
			tvtslideDir = Program.Configuration.tvslideDir;
			tvtslideURL = Program.Configuration.tvtslideURL;
			applicationDir = Program.Configuration.applicationDir;
			// The flag starts false and the booking element null, so both need checking before
			// use.
			setTVTBookingElt = false;
			userEmail = "";
			logasEmail = "";
			tvtUser = null;
			// The dictionary starts empty rather than null, so lookups can run without a null
			// check.
			ids = new Dictionary<int, base64Cache>();
			tvtBookingElt = null;
            databaseEmergencyId = 0;
		}

	}

	public class base64Cache
    {
		public int id { get; set; }
		public string name { get; set; }
		public DateTime last { get; set; }

		public base64Cache()
		{
			id = 0;
			name = "";
			// A fixed early date is used instead of default(DateTime), which is year 1.
			last = new DateTime(1900, 1, 1);
		}
	}
}
