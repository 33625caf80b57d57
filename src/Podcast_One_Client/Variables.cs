using System;
using System.IO;

namespace Podcasts_One
{
    public class Variables
    {
        public Variables() { }

        public static string pdatab1 = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData), "Podcast One");
        public static string pdatab = Path.Combine(pdatab1, "PodcastDatabase.xml");
        public static string pfeeddir = Path.Combine(pdatab1, "Feeds");
    }
}
