using System;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using System.Runtime;
using System.Net;
using Podcasts_One;
namespace Podcasts_One
{  
    public class PodcastManager
    {
        /// <summary>
        /// Turns a feed or episode title into a file name. Colons are replaced first, and every
        /// invalid character then becomes a dash.
        /// </summary>
        internal static string ReplaceEscape(string str) {
            if (str.Contains(":"))
                str = str.Replace(":", "-");
            // Each invalid file-name character becomes a dash. For example, "News: 1/2" becomes
            // "News- 1-2".
            return string.Join("-", str.Split(Path.GetInvalidFileNameChars()));
        }
        internal static string XPathLiteral(string value)
        {
            // A null value is queried as the empty string.
            if (value == null)
                value = "";
            if (!value.Contains("'"))
                return "'" + value + "'";
            if (!value.Contains("\""))
                return "\"" + value + "\"";
            // A value holding both quote kinds is split at each single quote and rejoined with
            // concat, each quote written as a double-quoted literal. For example, a'b"c becomes
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }
        public bool AddFeed(string url)
        {
            // Feeds are matched by exact URL text. A database that cannot be read counts as not
            // containing the feed.
            if (!CheckFeedExists(url))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Variables.pdatab);
                    XmlElement elem = doc.CreateElement("pod");
                    XmlElement elemtitle = doc.CreateElement("name");
                    XmlElement elemfeed = doc.CreateElement("feed");

                    elemtitle.InnerText = FetchNewFeedName(url);
                    // "ERROR!" is the failure marker from FetchNewFeedName, and nothing is written
                    // to the database when it appears.
                    if (elemtitle.InnerText == "ERROR!")
                        return false;
                    elemfeed.InnerText = url;
                    elem.AppendChild(elemtitle);
                    elem.AppendChild(elemfeed);
                    doc.DocumentElement.AppendChild(elem);
                    doc.Save(Variables.pdatab);
                    return true;
                }
                catch
                {
                    
                    return false;
                }
            }
            else
            {
                return false;
                
            }
        }
        public bool DeleteFeed(string name)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.Load(Variables.pdatab);
                // Quoting through XPathLiteral keeps quotes in a name from breaking the query. If
                // no pod matches, oldNode is null and the method returns false without touching
                // the cached file.
                XmlNode oldNode = document.SelectSingleNode("/podcasts/pod[name=" + XPathLiteral(name) + "]");
                oldNode.ParentNode.RemoveChild(oldNode);
                // The database is saved before the cached feed file is removed. If that delete
                // fails, the entry is already gone but the result is still false.
                document.Save(Variables.pdatab);
                if (System.IO.File.Exists(Path.Combine(Variables.pfeeddir, name + ".xml")))
                {
                    System.IO.File.Delete(Path.Combine(Variables.pfeeddir, name + ".xml"));
                }
                return true;
            }
            catch
            {
                return false;
                
            }
        }
        private static string FetchNewFeedName(string feedaddr)
        {
            string PodTitle = "";
            try
            {
                XmlDocument Rss = new XmlDocument();
                Rss.Load(feedaddr);
                XmlNodeList feedcollchannel = Rss.SelectNodes("rss/channel");
                // When several channels exist, the last title wins. With no channel, the name
                // stays empty.
                foreach (XmlNode node in feedcollchannel)
                {
                    PodTitle = ReplaceEscape(node.SelectSingleNode("title").InnerText);
                }
            }
            catch
            {
                Console.WriteLine("{0} Caught exception #1.");
                PodTitle = "ERROR!";
            }
            return PodTitle;
        }
        private static bool CheckFeedExists(string url)
        {
            try
            {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Variables.pdatab);
                    XmlNodeList nodeslist = doc.SelectNodes("/podcasts/pod/feed");
                    int i = 0;
                    foreach (XmlNode node in nodeslist)
                    {
                        if (node.InnerText == url)
                        {
                            i = 1;
                        }
                    }
                    if (i == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                
            }
            catch
            {
                return false;
            }
            
                
        }
        public XmlNodeList ListAllFeeds()
        {
            XmlNodeList feedcollchannel=null;
            try
            {
                XmlDocument Rss = new XmlDocument();
                Rss.Load(Variables.pdatab);
                feedcollchannel = Rss.SelectNodes("podcasts/pod");
                return feedcollchannel;
            }
            catch
            {
                Console.WriteLine("{0} Caught exception #1.");
                // Null is returned when the database cannot be loaded.
                return feedcollchannel;
            }
        }
        public XmlNodeList ShowEpisodeInfo(string pod, string episode)
        {
            try {
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(Variables.pfeeddir, pod + ".xml"));
            // The nodes returned are title elements, not whole items.
            XmlNodeList nchild = doc.SelectNodes("rss/channel/item/title[.=" + XPathLiteral(episode) + "]");
            MessageBox.Show(pod + ", episode " + episode + "is on it's way");
            return nchild;
        }
        catch
        {
            MessageBox.Show("Error getting Episode Information");
            return null;
        }}
        public XmlNodeList ReloadLocalFeed(string feedName)
        {

            try
            {
                XmlDocument doc = new XmlDocument();
                string loadDoc = Path.Combine(Variables.pfeeddir, feedName); 
                // A missing cache file triggers a download of every feed in the database, not just
                // this one. If the file is still missing afterwards, Load throws and null is
                // returned.
                if(!System.IO.File.Exists(loadDoc+".xml"))
                {
                    DownloadManager dm = new DownloadManager();
                    dm.DownloadAllFeeds();
                }
                doc.Load(loadDoc+".xml");
                XmlNodeList items = doc.SelectNodes("rss/channel/item");
                return items;
            }
            catch
            {
                MessageBox.Show("Error reloading local xml feed");
                return null;
            }
        }
        public string GetUrlFromName(string feedName)
        {
            string url="";
            XmlDocument feedlist = new XmlDocument();
            feedlist.Load(Variables.pdatab);
            XmlNodeList feedChannels = feedlist.SelectNodes("podcasts/pod");
            // The last pod with this name wins. If none matches, the result is an empty string.
            foreach (XmlNode item in feedChannels)
            {
                if (item["name"] != null && item["name"].InnerText == feedName)
                {
                    url = item["feed"].InnerText;
                }
            }
            return url;
        }
        
        public void CheckPodcastFolder(string feedName)
        {
            Environment.SpecialFolder itunesPath = Environment.SpecialFolder.MyMusic;
            Environment.GetFolderPath(itunesPath);
            if (!System.IO.Directory.Exists(Path.Combine(Variables.pdatadir, feedName)))
            {
                try
                {
                   System.IO.Directory.CreateDirectory(Path.Combine(Variables.pdatadir, feedName));
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        public string GetEpisodeEnclosureUrl(string feedName, string episodeName)
        {
            string url = "";
            XmlDocument feedlist = new XmlDocument();
            string loadDoc = Path.Combine(Variables.pfeeddir, feedName);
            feedlist.Load(loadDoc + ".xml");
            XmlNodeList feedChannels = feedlist.SelectNodes("rss/channel/item");
            foreach (XmlNode item in feedChannels)
            {
                // Every item must have a title, and the matching one must have an enclosure with a
                // url attribute. Otherwise the exception reaches the caller. The last matching
                // item wins.
                if (item["title"].InnerText == episodeName)
                {
                    url = item["enclosure"].Attributes["url"].Value;
                }
            }
            return url;
        }
        public void VerifyDatabase()
        {
            if (!System.IO.File.Exists(Variables.pdatab))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(Variables.pdatadir);
                    // Copies the bundled template the first time the program runs. Only
                    // IOException is caught.
                    System.IO.File.Copy("PodcastDatabase.xml", Variables.pdatab);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }
    }
    public class DownloadManager
    {
        public void DownloadAllFeeds()
        {
            try{
                    XmlDocument doc = new XmlDocument();
                    doc.Load(Variables.pdatab);
                    XmlNodeList nodelist = doc.SelectNodes("podcasts/pod");
                    foreach (XmlNode node in nodelist)
                    {
                        // A pod without a name or feed throws and ends the loop, so the remaining
                        // pods are not downloaded.
                        string nameofpod = node.SelectSingleNode("name").InnerText;
                        string urlofpod = node.SelectSingleNode("feed").InnerText;
                        this.DownloadSingleFeed(nameofpod, urlofpod);

                        
                    }
                }
            
            catch (Exception ex)
            {
                 MessageBox.Show(ex.Message);
            }

        }
        public bool DownloadSingleFeed(string feedName, string url)
        {
            if(!System.IO.Directory.Exists(Variables.pfeeddir))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(Variables.pfeeddir);
                }
                catch { }
            }
            string destDoc = Path.Combine(Variables.pfeeddir, feedName);
            // The old copy is deleted before downloading, so a failed download leaves no cached
            // feed.
            if (System.IO.File.Exists(destDoc + ".xml"))
            {
                this.DeleteTheFile(destDoc + ".xml");

            }
            
            try
            {
                WebClient dl = new WebClient();
                
                dl.DownloadFile(new System.Uri(url), destDoc + ".xml");
                return true;
            }
            
            
            catch (WebException)
            {
                // Only WebException is caught. A malformed url throws UriFormatException to the
                // caller.
                return false;
            }
        }
        

        public bool DeleteTheFile(string file)
        {
            try
            {
                System.IO.File.Delete(file);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
        public bool DownloadEpisode(string podcast, string episode)
        {
            // This path is relative to the working directory, as is the template file in
            // VerifyDatabase.
            if (!System.IO.Directory.Exists("shows/" + podcast))
            {
                try
                {
                    System.IO.Directory.CreateDirectory("shows/" + podcast);
                }
                catch (IOException ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
            // find download url from feed
            string url = new PodcastManager().GetEpisodeEnclosureUrl(podcast, episode);
            System.Windows.Forms.MessageBox.Show("downloading from " + url);
            try
            {
                WebClient dl = new WebClient();
                dl.Headers.Add("User-Agent", "Mozilla/4.0 (compatible; MSIE 8.0)");
                // The extension comes from the URL path alone, so a query string is ignored. For
                // example, /audio/ep1.mp3?id=3 gives ".mp3".
                string ext = Path.GetExtension(new System.Uri(url).AbsolutePath);
                MessageBox.Show(ext);
                // Only the file-name part is escaped, because a slash in the "shows/" prefix would
                // otherwise become a dash.
                string fileSave = "shows/" + PodcastManager.ReplaceEscape(podcast + "-" + episode + ext);
                MessageBox.Show(fileSave);
                dl.DownloadProgressChanged += new DownloadProgressChangedEventHandler(ProgressChanged);
                dl.DownloadFile(new System.Uri(url), fileSave);
                MessageBox.Show(podcast + ", episode " + episode + " has downloaded successfully!");
                return true;
            }
            catch { return false; }

        }
        private void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
        }
    }
}
