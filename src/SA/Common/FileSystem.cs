using System.IO;
using UnityEngine;

namespace SA.Common
{
    /// <summary>File helpers of the data loaders.</summary>
    public static class FileSystem
    {
        /// <summary>
        /// The folder the game's data files were extracted to; the static data lies in its "staticdata"
        /// subfolder. It is the program's streaming-assets folder ("StreamingAssets" beside the program).
        /// </summary>
        public static string s_ifsExtractPath = Application.streamingAssetsPath;

        // Key of EasyCrypt's byte stream.
        private static readonly byte[] s_cryptKey = System.Text.Encoding.ASCII.GetBytes("CtiStaticData");

        /// <summary>The file name of a path, with its extension ("a/b/Name.flat" gives "Name.flat").</summary>
        public static string GetFullName(string path)
        {
            return Path.GetFileName(path.Replace('\\', '/'));
        }

        /// <summary>A name or path without its extension ("Name.flat" gives "Name").</summary>
        public static string EraseExtension(string name)
        {
            int dot = name.LastIndexOf('.');
            int slash = name.LastIndexOfAny(new char[] { '/', '\\' });
            return dot > slash ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// Scrambles or unscrambles data in place: byte i is XOR-ed with key[i % 13] ^ (i &amp; 0xFF), where key
        /// is the ASCII text "CtiStaticData". Applying it twice gives the data back.
        /// </summary>
        public static void EasyCrypt(ref byte[] data)
        {
            if (data == null)
            {
                return;
            }
            for (int i = 0; i < data.Length; ++i)
            {
                data[i] ^= (byte)(s_cryptKey[i % s_cryptKey.Length] ^ (i & 0xFF));
            }
        }
    }
}
