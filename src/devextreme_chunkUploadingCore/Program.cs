/*
 * Loads an XML configuration from two directories above the application base directory into the
 * static Configuration property, logs whether it loaded, then builds and runs the ASP.NET Core
 * host with Startup. Log lines are timestamped and appended to a fixed text file, and a static
 * counter shared across calls decides when that file's size is checked and the file deleted.
 */
using System;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace devextreme_chunkUploadingCore
{
    public class Program
    {
        /// <summary>
        /// Counts appends to an existing log; once it passes 10000 it resets to zero and the file
        /// size is checked.
        /// </summary>
        static int logfileFois;
        public static QuaviZo.sources.configuration Configuration { get; private set; }
        public static void Main (string[] args)
        {

            string webroot = (AppContext.BaseDirectory);
            // For a base directory such as C:\app\bin\ the first call only drops the trailing
            // separator, giving C:\app\bin, and the second gives C:\app, so config.xml is read
            // from C:\app.
            webroot = Path.GetDirectoryName (webroot);
            webroot = Path.GetDirectoryName (webroot);
            webroot = Path.Combine (webroot, "config.xml");
            QuaviZo.sources.configuration scheduler = new QuaviZo.sources.configuration ();
            Configuration = scheduler.load (webroot);
            if (scheduler.error != "")
            {
                AjouteDebug ("cannot load config error=" + scheduler.error);
            }
            else
            {
                AjouteDebug ("config loaded");
            }
            // The host starts whether or not the configuration loaded.
            CreateHostBuilder (args).Build ().Run ();
        }
        public static IHostBuilder CreateHostBuilder (string[] args) =>
            Host.CreateDefaultBuilder (args)
                .ConfigureWebHostDefaults (webBuilder =>
                {
                    webBuilder.UseStartup<Startup> ();
                });

        //===============================
        static void AjouteDebug (string mes)
        {
            // Any failure is swallowed, so logging never stops startup.
            try
            {
                StreamWriter writer;
  
                string file = @"c:\braralin\webaccessAPI\LogUpload.txt";
                if (File.Exists (file))
                {
                    logfileFois = logfileFois + 1;
                    if (logfileFois > 10000)
                    {
                        logfileFois = 0;
                        // on efface le fichier
                        long tailleFichier = 0;
                        FileInfo fic = new FileInfo (file);

                        tailleFichier = fic.Length;
                        // Over 5,242,880 bytes (5 MiB) the file is deleted, and the AppendText
                        // call below then starts a new one.
                        if (tailleFichier > 5242880)
                        {
                            File.Delete (file);
                        }

                    }

                    writer = File.AppendText (file);
                }
                else
                {
                    writer = File.CreateText (file);
                }
                writer.WriteLine (System.DateTime.Now.ToString () + ":" + mes);
                writer.Flush ();
                writer.Close ();
            }
            catch
            {

            }
        }
    }
}
