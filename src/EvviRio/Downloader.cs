/*
 * Downloads one named file from a server over HTTP into a local directory and reports success as a
 * bool. Download builds the URL as serverUrl plus "/" plus softName and rejects any name whose
 * resolved path leaves the download directory. It then creates the directory if needed, blocks on
 * the request and writes the whole body to disk.
 */
using System;
using System.IO;
using Serilog;
using System.Net.Http;

namespace EvviRio
{
    public class Downloader
    {
        public Downloader()
        { 

        }

        /// <summary>
        /// log
        /// </summary>
        private static readonly ILogger log = Log.ForContext(typeof(Downloader));


        public static bool Download(string softName, string serverUrl,  string downPath)
        {
            Serilog.Log.Information("Downloading " + softName);


            string softDownloadUrl = serverUrl + "/" + softName;
            Uri uri = new Uri(softDownloadUrl);
            Serilog.Log.Information(softDownloadUrl);

            string basePath = Path.GetFullPath(downPath);
            // The trailing separator keeps a sibling such as "/tmp/down2" from passing a prefix
            // check against "/tmp/down"; softName "../x" resolves to "/tmp/x" and is rejected.
            string baseWithSeparator = Path.EndsInDirectorySeparator(basePath) ? basePath : basePath + Path.DirectorySeparatorChar;
            string targetPath = Path.GetFullPath(Path.Combine(basePath, softName));
            if (!targetPath.StartsWith(baseWithSeparator, StringComparison.Ordinal))
            {
                Serilog.Log.Error("Download " + softName + " Error");
                Serilog.Log.Error("Target path is outside of " + basePath);
                return false;
            }

            // Only HttpRequestException is caught, so errors from the Uri constructor or from file
            // writes reach the caller.
            try
            {
                using HttpClient httpClient = new HttpClient();

                if (!Directory.Exists(downPath))
                {
                    Directory.CreateDirectory(downPath);
                }

                // The entire response is held in memory before being written in one call.
                byte[] contents = httpClient.GetByteArrayAsync(uri).GetAwaiter().GetResult();
                File.WriteAllBytes(targetPath, contents);
                Serilog.Log.Information("Download " + softName + " Done");

                return true;

            }
            catch (HttpRequestException e)
            {
                Serilog.Log.Information(uri.ToString());
                Serilog.Log.Information("\nException Caught!");

                Serilog.Log.Error("Download " + softName + " Error");

                Serilog.Log.Error(e.Message);

                return false;
            }

        }

    }
}
