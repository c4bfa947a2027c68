namespace Chiji.Game.Data
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Banned-phrase lookup by language, filled from the static data's ContrabandWords table (AddLang) at load.
    /// Each language has a tree of phrase nodes keyed by first character, the length of its longest phrase, and the
    /// CRC-32 of each whole phrase; a span of text is a banned phrase when its characters follow a path of the tree
    /// and its checksum is one of the language's phrases (the tree alone also matches a phrase's prefixes).
    /// </summary>
    static public partial class PhraseUtility
    {
        private static readonly char[] s_wordSeparators = { '\n', '\r', ',', ';', '|' };

        /// <summary>Adds the banned phrases of <paramref name="lang"/>: <paramref name="words"/> holds them one per line (or separated by ',', ';', '|').</summary>
        static public void AddLang(string lang, string words)
        {
            if (lang == null)
                lang = string.Empty;
            if (string.IsNullOrEmpty(words))
                return;

            Dictionary<char, PhraseNode> firstChars;
            if (!s_phraseLangTree.TryGetValue(lang, out firstChars))
            {
                firstChars = new Dictionary<char, PhraseNode>();
                s_phraseLangTree.Add(lang, firstChars);
            }
            List<uint> crcs;
            if (!s_phraseCRCTable.TryGetValue(lang, out crcs))
            {
                crcs = new List<uint>();
                s_phraseCRCTable.Add(lang, crcs);
            }
            int depth;
            s_phraseDepthTable.TryGetValue(lang, out depth);

            string[] list = words.Split(s_wordSeparators, System.StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < list.Length; i++)
            {
                string word = list[i].Trim();
                if (word.Length == 0)
                    continue;
                PhraseNode first;
                if (!firstChars.TryGetValue(word[0], out first))
                {
                    first = new PhraseNode();
                    first.token = word[0];
                    firstChars.Add(word[0], first);
                }
                unsafe
                {
                    fixed (char* p = word)
                    {
                        first.AddWord(p, 1, word.Length);
                    }
                }
                uint crc = PhraseCRC(word, 0, word.Length);
                if (!crcs.Contains(crc))
                    crcs.Add(crc);
                if (word.Length > depth)
                    depth = word.Length;
            }
            s_phraseDepthTable[lang] = depth;
        }

        /// <summary>True when <paramref name="word"/> contains a banned phrase of <paramref name="lang"/>.</summary>
        static public bool FilterWord(string lang, string word, char blockSymbolic = '*')
        {
            if (string.IsNullOrEmpty(word) || lang == null)
                return false;
            int depth;
            List<uint> crcs;
            if (!s_phraseDepthTable.TryGetValue(lang, out depth) || !s_phraseCRCTable.TryGetValue(lang, out crcs))
                return false;
            unsafe
            {
                fixed (char* p = word)
                {
                    for (int start = 0; start < word.Length; start++)
                    {
                        PhraseNode first = FindNode(lang, word[start]);
                        if (first == null)
                            continue;
                        int longest = System.Math.Min(depth, word.Length - start);
                        for (int count = longest; count > 0; count--)
                        {
                            if (first.CheckIfFilteredWord(p, start, count) && crcs.Contains(PhraseCRC(word, start, count)))
                                return true;
                        }
                    }
                }
            }
            return false;
        }

        // CRC-32 of the UTF-8 bytes of word[start, start + count).
        private static uint PhraseCRC(string word, int start, int count)
        {
            byte[] buffer = s_swap_buffer;
            if (Encoding.UTF8.GetMaxByteCount(count) > buffer.Length)
                buffer = new byte[Encoding.UTF8.GetMaxByteCount(count)];
            int length = Encoding.UTF8.GetBytes(word, start, count, buffer, 0);
            return Chiji.Util.CtiUtility.CRC32.Crc32(buffer, length);
        }
    }
}
