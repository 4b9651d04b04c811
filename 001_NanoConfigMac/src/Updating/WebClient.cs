/*
 * Fetches one item from the update server by program name and request kind, trying up to three
 * times. For ver and md5 requests it returns the first line of the reply. For file requests it
 * streams the body into a new temp file and returns that path, or null when the content type lacks
 * "application" or there is no stream. Each attempt closes its response and streams in finally,
 * and a failed attempt removes its partial temp file before the next one. After three failed
 * attempts the result is null, so callers treat null or empty as failure.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;

namespace NanoConfig.Updating
{
    class WebClient
    {
        #region constants
        const int MD5Length = 32;
        const string BaseAddress = "http://updates.example/downloads/software/download.php";
        #endregion

        #region main methods

        /// <summary>
        /// Values are returned from inside the try, so the finally block still closes the response
        /// and streams before the caller gets the result.
        /// </summary>
        public static string GetResponse(string filename, RequestType reqType)
        {
            #region constants
            // Checked and decremented in the while condition, so 3, 2 and 1 pass and at most three
            // requests are made.
            int tryCount = 3;
            // tempName holds the name of the temporarily file being downloaded 
            bool err = false;
            string tempName = null;
            #endregion
            #region disposed
            WebResponse resp = null;
            StreamReader sr = null;
            Stream fileStream = null, responseStream = null;
            #endregion

            // execute maximum 3 times
            while (tryCount-- > 0)
            {
                try
                {
                    #region configurate and start web request for file
                    // creates an HttpWebRequest for the specified URL. 
                    WebRequest myWebRequest = WebRequest.Create(BaseAddress + "?prog=" + filename + "&req=" + reqType.ToString());

                    // File downloads get 360000 ms, which is 6 minutes; ver and md5 lookups get
                    // 20000 ms.
                    if (reqType == RequestType.file)
                        myWebRequest.Timeout = 360000;   // timeout =  6.0 minuts to download a file
                    else
                        myWebRequest.Timeout = 20000;   // timeout = 20 sek for ver/md5 request

                    // sends the request and waits for the openesse. 		                    
                    resp = myWebRequest.GetResponse();
                    #endregion

                    #region task depended handling
                    // look at the type type
                    switch (reqType)
                    {
                        #region is version/md5 request
                        case RequestType.ver:
                        case RequestType.md5:
                            // readout the version number/md5
                            sr = new StreamReader(resp.GetResponseStream());
                            // Only the first line of the reply is returned, and an empty body
                            // gives null.
                            return sr.ReadLine();
                        #endregion

                        #region is file request
                        case RequestType.file:
                            // Any other content type gives null at once, without a retry.
                            if (resp.ContentType.Contains("application"))
                            {
                                responseStream = resp.GetResponseStream();
                                if (responseStream != null)
                                {
                                    // Path.GetTempFileName creates an empty file, which
                                    // File.Create then overwrites.
                                    tempName = Path.GetTempFileName();
                                    fileStream = File.Create(tempName);
                                    // create a temp file and read original file to it. 
                                    byte[] buffer = new byte[4096];
                                    int bytesRead;
                                    do
                                    {
                                        // Copies in 4096-byte chunks until Read returns 0 at the
                                        // end of the stream; the last Write then writes nothing.
                                        bytesRead = responseStream.Read(buffer, 0, buffer.Length);
                                        fileStream.Write(buffer, 0, bytesRead);
                                    } while (bytesRead > 0);

                                    
                                    // fileStream is closed by the finally block before the caller
                                    // gets the path.
                                    return tempName;
                                   
                                }
                            }
                            return null;
                        #endregion
                    }
                    #endregion
                }
                #region catch errors
                catch (Exception ex)
                {
                    err = true;
                    // The error is only written to the console; the caller sees null after the
                    // last attempt.
                    Console.WriteLine(ex.Message);
                }
                #endregion
                #region cleanup
                finally
                {
                    // Each handle is set to null after closing, so the next attempt starts without
                    // stale handles and nothing is closed twice.
                    if (resp != null)
                    {
                        resp.Close();
                        resp = null;
                    }
                    if (sr != null)
                    {
                        sr.Close();
                        sr = null;
                    }
                    if (responseStream != null)
                    {
                        responseStream.Close();
                        responseStream = null;
                    }
                    if (fileStream != null)
                    {
                        fileStream.Close();
                        fileStream = null;
                    }
                }
                #endregion
                if (!err)
                    break;
                // A partial download from the failed attempt is deleted before the next try.
                if (tempName != null)
                {
                    if (File.Exists(tempName))
                    {
                        File.Delete(tempName);
                        tempName = null;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
