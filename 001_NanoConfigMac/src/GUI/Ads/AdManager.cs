using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Net;
using System.ComponentModel;

namespace NanoConfig.GUI.Ads
{

    /// <summary>
    /// One loaded ad: a platform image object and the link opened on click.
    /// </summary>
    class Ad
    {
        public Object Image;
        public string Http;

        public Ad(Object img, string http)
        {
            Image = img;
            Http = http;
        }
    }

    /// <summary>
    /// Keeps ad images and their list in a NanoConfig folder under the current directory, refreshes
    /// them from the server in the background, and hands out loaded Ads.
    /// </summary>
    static class AdManager
    {
        public enum AdsDownloadStatus
        {
            IDLE,
            DOWNLOADING,
            DOWNLOAD_FAILED
        }

        const int MAX_TRIES = 3;             // number of tries to download file
        const int BUFFER_SIZE = 1024;        // buffer for downloading
        static String httpAdsXml = "http://www.vendor.example/banners/NanoConfig/banners.xml";     // link for ads images
        const String httpAdsImgPath = "http://www.vendor.example/banners/NanoConfig/win/";          // path for images    
        static String elementTag = "nanoconfig_win";                                           // parent tag in xml file
        static String ouputDir = "/NanoConfig/";        // output files and directories
        static String tempXml = ouputDir + "/img_temp.xml";
        static String imgXml = ouputDir + "/img.xml";
        public static AdsDownloadStatus status = AdsDownloadStatus.IDLE; // status of downloading

        /// <summary>
        /// Key is the full local image path and Value is the click link from the src attribute.
        /// Guarded by adLock.
        /// </summary>
        static List<KeyValuePair<String, String>> imgList = new List<KeyValuePair<string, string>>(); // list with paths of images and links

        /// <summary>
        /// Held while imgList is read or changed, and while an image file that is already listed
        /// gets overwritten.
        /// </summary>
        static Object adLock = new object();    // lock for adding new img tags
        /// <summary>
        /// Held while img.xml is read, pruned or replaced.
        /// </summary>
        static Object xmlLock = new object();   // lock when writing/reading xml file

        public static event EventHandler DownloadFinished;

        static AdManager() {
            // read existing images firs then check for updates
            ParseAds(Environment.CurrentDirectory + imgXml); 
            UpdateAds();            
        }

        private static void OnDownloadFinished()
        {
            if (DownloadFinished != null)
            {
                // Raised with null sender and args, and from the worker thread, so subscribers
                // have to marshal to their UI thread themselves.
                DownloadFinished(null, null);
            }
        }

        /// <summary>
        /// Parse xml file for ads path and links
        /// </summary>
        /// <param name="xmlFile">Path to xml file</param>
        private static void ParseAds(String xmlFile)
        {
            // A missing file leaves the current imgList as it is.
            if (!File.Exists(xmlFile))
            {
                return;
            }

            lock (xmlLock)
            {
                lock (adLock)
                {
                    try
                    {
                        string currentDir = Environment.CurrentDirectory + ouputDir; ;
                        XmlDocument doc = new XmlDocument();
                        // With no resolver, external entities and DTDs referenced by the file are
                        // not fetched.
                        doc.XmlResolver = null;
                        doc.Load(xmlFile);
                        XmlNode parentNode = doc.GetElementsByTagName(elementTag).Item(0);
                        // Cleared only after the file loaded. If the tag is missing, the next loop
                        // throws and the list stays empty. A child without src stops the loop and
                        // keeps only the entries before it.
                        imgList.Clear();

                        foreach (XmlNode node in parentNode.ChildNodes)
                        {
                            // The element text is the file name relative to the output directory.
                            imgList.Add(new KeyValuePair<string, string>(currentDir + node.InnerText, node.Attributes["src"].Value));
                        }

                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Update adds - download new images and the xml file with the image list
        /// </summary>
        public static void UpdateAds()
        {
            // A call made while a download is running is ignored.
            if (status != AdsDownloadStatus.DOWNLOADING)
            {
                status = AdsDownloadStatus.DOWNLOADING;
                BackgroundWorker bw = new BackgroundWorker();
                bw.DoWork += new DoWorkEventHandler(DownloadImageList);
                // a list that cannot be read ends the download as failed
                bw.RunWorkerCompleted += (sender, e) => { if (e.Error != null) { status = AdsDownloadStatus.DOWNLOAD_FAILED; OnDownloadFinished(); } };
                bw.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Get information about ads
        /// </summary>
        /// <returns>List of Ad</returns>
        public static List<Ad> GetAds()
        {
            // Each call decodes the images again into a new list. Files that are missing,
            // unreadable or not decodable are skipped, so the result can be shorter than imgList
            // or empty.
            List<Ad> ads = new List<Ad>();
            lock (adLock)
            {
                foreach (KeyValuePair<string, string> imgEntry in imgList)
                {
                    string path = imgEntry.Key;                    
                    if (File.Exists(path))
                    {
                        try
                        {
                            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
                            byte[] data = new Byte[fs.Length];
                            fs.Read(data, 0, data.Length);
                            fs.Close();
                            fs.Dispose();
                            Object img = UtilAbstract.ImageFromData(data, path);
                            if (img != null)
                            {
                                ads.Add(new Ad(img, imgEntry.Value));
                            }                            
                        }
                        catch
                        {
                        }
                    }
                }
            }
            return ads;
        }

        /// <summary>
        /// Check that a path stays inside the output directory
        /// </summary>
        /// <param name="path">Path of a file in the output directory</param>
        /// <returns>True if the path is inside the output directory</returns>
        private static bool InOutputDir(String path)
        {
            // Both sides go through GetFullPath, so a name such as "../x.png" resolves above the
            // folder and is rejected.
            String dir = Path.GetFullPath(Environment.CurrentDirectory + ouputDir);
            return Path.GetFullPath(path).StartsWith(dir);
        }

        /// <summary>
        /// Get size of file on server
        /// </summary>
        /// <param name="url">url path to file</param>
        /// <returns>File size on server, -1 if fail</returns>
        private static long GetFileSizeOnServer(String url)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // A HEAD request with a 5 s limit is enough to read the size. ContentLength is -1
                // when the server sends no length, which looks the same as a failure.
                req.Timeout = 5000;
                req.Method = "HEAD";
                HttpWebResponse response = (HttpWebResponse)req.GetResponse();
                response.Close();
                return response.ContentLength;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Downloads file from web page
        /// </summary>
        /// <param name="url">File url</param>
        /// <param name="filePath">Path to store file</param>
        /// <param name="tries">Number of tries to download</param>
        /// <returns>True if success</returns>
        private static bool DownloadFile(String url, String filePath, int tries)
        {
            Stream readStream = null;
            Stream writeStream = null;
            int count = 0;
            int start = 0;
            Byte[] buffer = new Byte[BUFFER_SIZE];

            bool success;

            do
            {
                try
                {
                    writeStream = new FileStream(filePath, FileMode.Create);
                    WebRequest req = WebRequest.Create(url);
                    // 60 s limit per attempt, separate from the 5 s size check.
                    req.Timeout = 60000;

                    using (WebResponse response = req.GetResponse())
                    {
                        readStream = response.GetResponseStream();
                        do
                        {
                            count = readStream.Read(buffer, 0, BUFFER_SIZE);
                            writeStream.Write(buffer, start, count);
                        } while (count != 0 || count == BUFFER_SIZE);
                        writeStream.Close();
                        readStream.Close();
                        success = true;
                    }
                }
                catch (Exception)
                {
                    try
                    {
                        if (writeStream != null)
                        {
                            writeStream.Close();
                        }
                    }
                    catch { }
                    try
                    {
                        //delete file
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                    }
                    catch { }
                    success = false;
                }
                if (success == true) break;
            } while (--tries > 0);

            return success;
        }
        
        /// <summary>
        /// Asynchroniusly download ads and xml file where is information about ads, handle thread
        /// </summary>
        /// <param name="sender">Source of event</param>
        /// <param name="e">Event</param>
        private static void DownloadImageList(object sender, DoWorkEventArgs e)
        {
            //create directory NanoConfig if not exists
            String currentDir = Environment.CurrentDirectory;
            if (!System.IO.Directory.Exists(currentDir + ouputDir))
            {
                System.IO.Directory.CreateDirectory(currentDir + ouputDir);
            }

            //download xml to temporary file
            if (!DownloadFile(httpAdsXml, currentDir + tempXml, MAX_TRIES))
            {
                status = AdsDownloadStatus.DOWNLOAD_FAILED;
            }
            else
            {
                //parse downloaded file
                XmlDocument doc = new XmlDocument();                
                doc.XmlResolver = null;
                // The list goes to a temporary file first, so img.xml is only replaced once this
                // file has parsed.
                doc.Load(currentDir + tempXml);
                XmlNode newRoot = doc.GetElementsByTagName(elementTag).Item(0);

                //download new images
                foreach (XmlNode node in newRoot.ChildNodes)
                {
                    String path = node.InnerText;
                    // Entries that resolve outside the output directory are neither downloaded nor
                    // touched.
                    if (!InOutputDir(currentDir + ouputDir + path))
                    {
                        //file name leads out of the output directory
                        continue;
                    }
                    if (File.Exists(currentDir+ouputDir+path))
                    {
                        //compare file sizes
                        long size = GetFileSizeOnServer(httpAdsImgPath+path);
                        // When the size is unknown (-1), the local copy is kept.
                        if (size != -1)
                        {
                            if (size != new FileInfo(currentDir + ouputDir + path).Length)
                            {
                                //file size is different
                                lock (adLock)
                                {
                                    // Runs under adLock so GetAds does not read a listed image
                                    // while it is being rewritten.
                                    DownloadFile(httpAdsImgPath + path, currentDir + ouputDir + path, MAX_TRIES);
                                }
                            }
                        }
                    }
                    else
                    {
                        //file doesn't exist
                        DownloadFile(httpAdsImgPath + path, currentDir + ouputDir + path, MAX_TRIES);
                    }
                }

                // Both locks are held while old images are deleted and the list is replaced, so
                // ParseAds and GetAds never see a half-pruned state.
                lock (adLock)
                {
                    //xml file lock
                    lock(xmlLock)
                    {
                        //compare existing img file with new one and remove old images
                        if (File.Exists(currentDir + imgXml))
                        {
                            XmlDocument oldDoc = new XmlDocument();
                            oldDoc.XmlResolver = null;
                            oldDoc.Load(currentDir + imgXml);
                            XmlNode oldRoot = oldDoc.GetElementsByTagName(elementTag).Item(0);

                            //go throught all old nodes, and if the node does not exist in new list delete file
                            for (int i = 0; i < oldRoot.ChildNodes.Count; i++)
                            {
                                XmlNode oldNode = oldRoot.ChildNodes[i];
                                bool found = false;
                                for (int j = 0; j < newRoot.ChildNodes.Count; j++)
                                {
                                    XmlNode newNode = newRoot.ChildNodes[j];
                                    // Entries match on their exact text, case-sensitive.
                                    if (oldNode.InnerText.Equals(newNode.InnerText))
                                    {
                                        found = true;
                                        break;
                                    }
                                }
                                // Old entries that resolve outside the output directory are not
                                // deleted.
                                if (!found && InOutputDir(currentDir + ouputDir + oldNode.InnerText))
                                {
                                    try
                                    {
                                        File.Delete(currentDir + ouputDir + oldNode.InnerText);
                                    }
                                    catch { }
                                    // Removing a child shifts the later ones down, so i is stepped
                                    // back to check the same index again.
                                    oldRoot.RemoveChild(oldNode);
                                    i--;
                                }
                            }
                        }

                        //copy new image list
                        try
                        {
                            // Overwrites img.xml with the new list; a failure keeps the old list
                            // file.
                            File.Copy(currentDir + tempXml, currentDir + imgXml, true);
                        }
                        catch { }
                    
                    }
                }

                //delete temporary file
                try
                {
                    File.Delete(currentDir + tempXml);
                }
                catch { }

                /* parse new ads */
                ParseAds(currentDir + imgXml);
                // Reached only on success. After a failed list download the status stays
                // DOWNLOAD_FAILED until the next UpdateAds.
                status = AdsDownloadStatus.IDLE;

            }
            // Raised after success and after a failed list download alike; subscribers then reload
            // through GetAds.
            OnDownloadFinished();
        }
    }
}
