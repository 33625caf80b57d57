/*
 * Command-line entry point that takes the first argument as a command and makes sure the database
 * exists before running it. It then hands the remaining arguments to a PodcastManager for
 * subscriptions and lookups, or to a DownloadManager for fetching feeds and episodes, and prints
 * each result to the console.
 */
using System;
using System.Xml;

namespace Podcasts_One
{
    public class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            PodcastManager pm = new PodcastManager();
            DownloadManager dm = new DownloadManager();
            pm.VerifyDatabase();
            // A missing command becomes the empty string, which matches no branch and falls
            // through to the usage text.
            string command = args.Length > 0 ? args[0] : "";
            if (command == "add" && args.Length > 1)
            {
                Console.WriteLine(pm.AddFeed(args[1]));
            }
            else if (command == "delete" && args.Length > 1)
            {
                Console.WriteLine(pm.DeleteFeed(args[1]));
            }
            else if (command == "list")
            {
                XmlNodeList pods = pm.ListAllFeeds();
                if (pods != null)
                {
                    foreach (XmlNode pod in pods)
                    {
                        Console.WriteLine(pod["name"].InnerText + "\t" + pod["feed"].InnerText);
                    }
                }
            }
            else if (command == "refresh" && args.Length == 1)
            {
                dm.DownloadAllFeeds();
            }
            else if (command == "refresh")
            {
                // Reached only with at least two arguments, because the one-argument refresh is
                // taken by the branch above.
                string url = pm.GetUrlFromName(args[1]);
                // When the looked-up url is empty, the && skips the download and False is printed.
                Console.WriteLine(url != "" && dm.DownloadSingleFeed(args[1], url));
            }
            else if (command == "episodes" && args.Length > 1)
            {
                XmlNodeList items = pm.ReloadLocalFeed(args[1]);
                if (items != null)
                {
                    foreach (XmlNode item in items)
                    {
                        Console.WriteLine(item["title"].InnerText);
                    }
                }
            }
            else if (command == "download" && args.Length > 2)
            {
                // Only an episode that is found gets downloaded, and its podcast folder is ensured
                // before the download starts.
                if (pm.ShowEpisodeInfo(args[1], args[2]) != null)
                {
                    pm.CheckPodcastFolder(args[1]);
                    Console.WriteLine(dm.DownloadEpisode(args[1], args[2]));
                }
            }
            else
            {
                Console.WriteLine("usage: PodcastOne.exe add URL | delete NAME | list | refresh [NAME] | episodes NAME | download NAME EPISODE");
            }
        }
    }
}
