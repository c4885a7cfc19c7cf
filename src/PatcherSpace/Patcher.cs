/*
 * Reads the update text table and the local resource version, and builds cache-busting URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace PatcherSpace
{
    /// <summary>Update texts keyed by their English phrase, from "phrase = text" lines; an unknown phrase reads as itself.</summary>
    public class StringTable
    {
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();

        public StringTable(string text)
        {
            foreach (string line in text.Split('\n'))
            {
                int sep = line.IndexOf(" = ");
                // For example, downloading = Fetching... maps downloading to Fetching...; the
                // split is at the first " = ", and Trim drops the carriage return of CRLF lines.
                // Lines starting with # or without text before " = " are skipped, and a repeated
                // key keeps its last text.
                if (sep > 0 && !line.StartsWith("#"))
                {
                    m_texts[line.Substring(0, sep).Trim()] = line.Substring(sep + 3).Trim();
                }
            }
        }

        public string this[string key]
        {
            get
            {
                string text;
                return m_texts.TryGetValue(key, out text) ? text : key;
            }
        }
    }

    public class Patcher
    {
        public class VersionInfo
        {
            public int ver;

            public static VersionInfo FromString(string s)
            {
                VersionInfo v = new VersionInfo();
                // Text that is not a whole number throws FormatException.
                v.ver = Convert.ToInt32(s.Trim());
                return v;
            }
        }

        private static readonly Patcher s_instance = new Patcher();

        public static Patcher instance()
        {
            return s_instance;
        }

        /// <summary>The resource version in config/res_version.txt (0 when there is none).</summary>
        public VersionInfo loadLocalVersion()
        {
            try
            {
                return VersionInfo.FromString(StreamingAssetHelper.ReadFileText(Path.Combine("config", "res_version.txt")));
            }
            catch (IOException)
            {
                return new VersionInfo();
            }
        }
    }

    public static class Utility
    {
        private static readonly Random s_random = new Random();

        /// <summary>Adds a random query parameter so no cache answers the request.</summary>
        public static string AddRandomParamToUrl(string url)
        {
            // For example, a/b becomes a/b?r=42, and a/b?x=1 becomes a/b?x=1&r=42.
            return url + (url.IndexOf('?') >= 0 ? "&" : "?") + "r=" + s_random.Next();
        }
    }
}
