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
        private readonly string temp = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        private readonly PodcastManager pm = new PodcastManager();
        private readonly DownloadManager dm = new DownloadManager();

        public PodcastOneTests()
        {
            Variables.pdatab1 = Path.Combine(temp, "Podcast One");
            Variables.pdatab = Path.Combine(Variables.pdatab1, "PodcastDatabase.xml");
            Variables.pfeeddir = Path.Combine(Variables.pdatab1, "Feeds");
            Directory.CreateDirectory(temp);
            pm.VerifyDatabase();
        }

        // Writes a feed whose episodes each enclose a file of their own, and returns the feed's file:// URI.
        private string WriteFeed(string title, params string[] episodes)
        {
            string items = "";
            foreach (string episode in episodes)
            {
                string audio = Path.Combine(temp, episode + ".mp3");
                File.WriteAllText(audio, "audio of " + episode);
                items += "<item><title>" + episode + "</title><link>http://localhost/page</link><enclosure url=\"" + new Uri(audio) + "\" /></item>";
            }
            string feed = Path.Combine(temp, title + ".xml");
            File.WriteAllText(feed, "<rss><channel><title>" + title + "</title>" + items + "</channel></rss>");
            return new Uri(feed).ToString();
        }

        // Runs the call while a timer closes each dialog that it opens.
        private static T CloseDialogs<T>(Func<T> call)
        {
            using (Timer timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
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
            Assert.False(pm.AddFeed(url));
            XmlNode pod = Assert.Single(pm.ListAllFeeds().Cast<XmlNode>());
            Assert.Equal("Bob's Show", pod["name"].InnerText);
            Assert.Equal(url, pod["feed"].InnerText);
        }

        [Fact]
        public void DeleteRemovesThePodAndItsFeedFile()
        {
            pm.AddFeed(WriteFeed("Bob's Show", "One"));
            dm.DownloadAllFeeds();
            Assert.True(pm.DeleteFeed("Bob's Show"));
            Assert.Empty(pm.ListAllFeeds());
            Assert.Empty(Directory.GetFiles(Variables.pfeeddir));
            Assert.False(pm.DeleteFeed("Bob's Show"));
        }

        [Fact]
        public void RefreshWritesEachSubscribedFeed()
        {
            pm.AddFeed(WriteFeed("Show A", "One"));
            pm.AddFeed(WriteFeed("Show B", "Two"));
            dm.DownloadAllFeeds();
            Assert.Contains("<title>One</title>", File.ReadAllText(Path.Combine(Variables.pfeeddir, "Show A.xml")));
            Assert.Contains("<title>Two</title>", File.ReadAllText(Path.Combine(Variables.pfeeddir, "Show B.xml")));
            Assert.True(dm.DownloadSingleFeed("Show A", pm.GetUrlFromName("Show A")));
            Assert.False(dm.DownloadSingleFeed("Gone", new Uri(Path.Combine(temp, "gone.xml")).ToString()));
        }

        [Fact]
        public void EpisodesDownloadsAMissingFeedAndFailsForAnUnknownName()
        {
            pm.AddFeed(WriteFeed("Show A", "One", "Two"));
            XmlNodeList items = pm.ReloadLocalFeed("Show A");
            Assert.Equal(new[] { "One", "Two" }, items.Cast<XmlNode>().Select(item => item["title"].InnerText));
            Assert.Null(CloseDialogs(() => pm.ReloadLocalFeed("Nobody")));
        }

        [Fact]
        public void DownloadShowsTheEpisodeMakesItsFolderAndSavesTheEnclosure()
        {
            pm.AddFeed(WriteFeed("Show A", "One", "It's Two"));
            dm.DownloadAllFeeds();
            XmlNode title = Assert.Single(CloseDialogs(() => pm.ShowEpisodeInfo("Show A", "It's Two")).Cast<XmlNode>());
            Assert.Equal("It's Two", title.InnerText);
            pm.CheckPodcastFolder("Show A");
            Assert.True(Directory.Exists(Path.Combine(Variables.pdatab1, "Show A")));
            string saved = Path.Combine("shows", "Show A-It's Two.mp3");
            File.Delete(saved);
            Assert.True(CloseDialogs(() => dm.DownloadEpisode("Show A", "It's Two")));
            Assert.Equal("audio of It's Two", File.ReadAllText(saved));
            Assert.False(CloseDialogs(() => dm.DownloadEpisode("Show A", "Nine")));
        }
    }
}
