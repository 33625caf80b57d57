/*
 * Builds the app's storage paths once, all under the current user's application-data folder.
 */
using System;
using System.IO;

namespace Podcasts_One
{
    public class Variables
    {
        public Variables() { }

        public static string pdatadir = Path.Combine(Environment.GetFolderPath(
            Environment.SpecialFolder.ApplicationData), "Podcast One");
        /// <summary>
        /// These initializers depend on pdatadir being declared earlier, since static fields
        /// initialize in textual order.
        /// </summary>
        public static string pdatab = Path.Combine(pdatadir, "PodcastDatabase.xml");
        public static string pfeeddir = Path.Combine(pdatadir, "Feeds");
    }
}
