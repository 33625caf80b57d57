using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Podcasts_One
{
    public class PodcastOneTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder and
        /// database.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly PodcastManager pm = new PodcastManager();
        private readonly DownloadManager dm = new DownloadManager();

        public PodcastOneTests()
        {
            // The static paths must be set before VerifyDatabase so that the database is created
            // under the temp folder.
            Variables.pdatadir = Path.Combine(temp, "Podcast One");
            Variables.pdatab = Path.Combine(Variables.pdatadir, "PodcastDatabase.xml");
            Variables.pfeeddir = Path.Combine(Variables.pdatadir, "Feeds");
            Directory.CreateDirectory(temp);
            pm.VerifyDatabase();
        }

        // Writes a feed whose episodes each enclose a file of their own by a url with a query, and returns the feed's file:// URI.
        private string WriteFeed(string title, params string[] episodes)
        {
            string items = "";
            foreach (string episode in episodes)
            {
                string audio = Path.Combine(temp, Path.GetRandomFileName() + ".mp3");
                File.WriteAllText(audio, "audio of " + episode);
                // The enclosure is the audio file's URI with a query appended, and the download
                // test still expects the saved file to hold that file's text.
                items += "<item><title>" + episode + "</title><link>http://localhost/page</link><enclosure url=\"" + new Uri(audio) + "?id=1\" /></item>";
            }
            string feed = Path.Combine(temp, Path.GetRandomFileName() + ".xml");
            File.WriteAllText(feed, "<rss><channel><title>" + title + "</title>" + items + "</channel></rss>");
            return new Uri(feed).ToString();
        }

        // Runs the call while a timer closes each dialog that it opens.
        private static T CloseDialogs<T>(Func<T> call)
        {
            // A Windows Forms timer raises Tick only through a message loop, such as the one a
            // modal dialog runs, and each tick closes every open form.
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToArray takes a snapshot because closing a form removes it from
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                    {
                        form.Close();
                    }
                };
                timer.Start();
                return call();
            }
        }

        [Fact]
        public void FirstRunMakesTheDatabaseFromTheTemplate()
        {
            Assert.True(File.Exists(Variables.pdatab));
            Assert.Empty(pm.ListAllFeeds());
        }

        [Fact]
        public void AddNamesThePodcastByItsChannelTitleOnceAndListReturnsIt()
        {
            string url = WriteFeed("Bob's Show", "One");
            Assert.True(pm.AddFeed(url));
            // Adding the same url twice fails, and so does a url whose file does not exist.
            Assert.False(pm.AddFeed(url));
            Assert.False(pm.AddFeed(new Uri(Path.Combine(temp, "gone.xml")).ToString()));
            XmlNode pod = Assert.Single(pm.ListAllFeeds().Cast<XmlNode>());
            Assert.Equal("Bob's Show", pod["name"].InnerText);
            Assert.Equal(url, pod["feed"].InnerText);
            Assert.True(pm.AddFeed(WriteFeed("Talk: Tech", "One")));
            // The colon in the channel title is stored as a dash in the podcast name.
            Assert.Equal("Talk- Tech", pm.ListAllFeeds()[1]["name"].InnerText);
        }

        [Fact]
        public void DeleteRemovesThePodAndItsFeedFile()
        {
            pm.AddFeed(WriteFeed("Bob's Show", "One"));
            dm.DownloadAllFeeds();
            Assert.True(pm.DeleteFeed("Bob's Show"));
            Assert.Empty(pm.ListAllFeeds());
            // Deleting also removes the feed file that the refresh wrote.
            Assert.Empty(Directory.GetFiles(Variables.pfeeddir));
            Assert.False(pm.DeleteFeed("Bob's Show"));
        }

        [Fact]
        public void RefreshWritesEachSubscribedFeed()
        {
            pm.AddFeed(WriteFeed("Show A", "One"));
            pm.AddFeed(WriteFeed("Show B", "Two"));
            pm.AddFeed(WriteFeed("AC/DC Weekly", "Three"));
            dm.DownloadAllFeeds();
            // A slash in the podcast name becomes a dash in its feed file name, so AC/DC Weekly is
            // saved as AC-DC Weekly.xml.
            Assert.Contains("<title>Three</title>", File.ReadAllText(Path.Combine(Variables.pfeeddir, "AC-DC Weekly.xml")));
            Assert.Contains("<title>One</title>", File.ReadAllText(Path.Combine(Variables.pfeeddir, "Show A.xml")));
            Assert.Contains("<title>Two</title>", File.ReadAllText(Path.Combine(Variables.pfeeddir, "Show B.xml")));
            Assert.True(dm.DownloadSingleFeed("Show A", pm.GetUrlFromName("Show A")));
            Assert.False(dm.DownloadSingleFeed("Gone", new Uri(Path.Combine(temp, "gone.xml")).ToString()));
        }

        [Fact]
        public void EpisodesDownloadsAMissingFeedAndFailsForAnUnknownName()
        {
            pm.AddFeed(WriteFeed("Show A", "One", "Two"));
            // The feed has not been refreshed, so the titles come back only if ReloadLocalFeed
            // fetches it, and they arrive in feed order.
            XmlNodeList items = pm.ReloadLocalFeed("Show A");
            Assert.Equal(new[] { "One", "Two" }, items.Cast<XmlNode>().Select(item => item["title"].InnerText));
            Assert.Null(CloseDialogs(() => pm.ReloadLocalFeed("Nobody")));
        }

        [Fact]
        public void DownloadShowsTheEpisodeMakesItsFolderAndSavesTheEnclosure()
        {
            pm.AddFeed(WriteFeed("Show A", "One", "It's Two", "Part 1/2"));
            dm.DownloadAllFeeds();
            XmlNode title = Assert.Single(CloseDialogs(() => pm.ShowEpisodeInfo("Show A", "It's Two")).Cast<XmlNode>());
            Assert.Equal("It's Two", title.InnerText);
            pm.CheckPodcastFolder("Show A");
            Assert.True(Directory.Exists(Path.Combine(Variables.pdatadir, "Show A")));
            // The episode is saved as podcast-episode.mp3 under a shows folder relative to the
            // working directory, and deleting it first means the assertion sees a fresh write.
            string saved = Path.Combine("shows", "Show A-It's Two.mp3");
            File.Delete(saved);
            Assert.True(CloseDialogs(() => dm.DownloadEpisode("Show A", "It's Two")));
            Assert.Equal("audio of It's Two", File.ReadAllText(saved));
            Assert.True(CloseDialogs(() => dm.DownloadEpisode("Show A", "Part 1/2")));
            // The slash in Part 1/2 becomes a dash in the saved file name.
            Assert.Equal("audio of Part 1/2", File.ReadAllText(Path.Combine("shows", "Show A-Part 1-2.mp3")));
            // An episode that is not in the feed makes the download return false.
            Assert.False(CloseDialogs(() => dm.DownloadEpisode("Show A", "Nine")));
        }
    }
}
