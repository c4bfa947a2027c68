/*
 * Stores phrases as character tries and tests text against them. AddWord follows the children that
 * already match the input and then appends a new chain for the remaining characters.
 * CheckIfFilteredWord walks down from a node and succeeds once every requested character is
 * matched along one path. PhraseUtility keeps one root node per first character for each language
 * key, and FilterWordSlow tries each language in turn. s_stack is shared by all
 * CheckIfFilteredWord calls and is cleared on entry.
 */
namespace Chiji.Game.Data
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Phrase node
    /// </summary>
    public class PhraseNode
    {
        /// <summary>
        /// The node token.
        /// </summary>
        public char token;

        /// <summary>
        /// The children.
        /// </summary>
        public List<PhraseNode> children = new List<PhraseNode>();
    }

    public static class PhraseNodeExtension
    {
        /// <summary>
        /// Here count is an exclusive end index, not a length, and the node's own token is never
        /// compared, only its children's. The result is the number of characters matched plus
        /// added. For example, under a root with path a-b, adding "abc" from 0 to 3 matches a and
        /// b, hangs a new c node under b and returns 3. If the whole word is already present,
        /// nothing is added.
        /// </summary>
        unsafe public static int AddWord(this PhraseNode node, char* instr, int startIndex, int count)
        {
            if (node == null)
                return 0;
            int addedCharCount = 0;
            PhraseNode firstCharNode = null;
            PhraseNode cur = node;
            int i = startIndex;
            while (i < count)
            {
                int prevIdx = i;
                for (int j = 0; j < cur.children.Count; j++)
                {
                    if (cur.children[j].token == *(instr + i))
                    {
                        cur = cur.children[j];
                        i++;
                        addedCharCount++;
                        break;
                    }
                }
                // No child matched this character, so the new chain starts at the current node.
                if (prevIdx == i)
                {
                    firstCharNode = cur;
                    break;
                }
            }
            for (; i < count; i++)
            {
                cur = new PhraseNode();
                cur.token = (char)(*(instr + i));
                firstCharNode.children.Add(cur);
                firstCharNode = cur;
                addedCharCount++;
            }
            return addedCharCount;
        }

        private static List<PhraseNode> s_stack = new List<PhraseNode>(128);

        // count may <= the instr's length
        unsafe public static bool CheckIfFilteredWord(this PhraseNode node, char* instr, int startIndex, int count)
        {
            if (node == null || instr == null || count <= 0)
                return false;
            // Unlike AddWord, count is the number of characters read from startIndex, and the
            // start node's own token must equal the first one. A match replaces the candidates
            // with that node's children, while a mismatch only drops the candidate, so siblings
            // are tried in order. Nodes carry no end-of-word mark, so any prefix of a stored path
            // matches. With a → b → c, "ab" returns true and "ax" returns false.
            s_stack.Clear();
            s_stack.Add(node);
            int i = 0;
            PhraseNode passNode = null;
            while (s_stack.Count > 0 && i < count)
            {
                PhraseNode candidateNode = s_stack[0];
                s_stack.RemoveAt(0);
                passNode = candidateNode;
                char ch = (char)(*(instr + i + startIndex));
                if (candidateNode.token == ch)
                {
                    if (++i >= count)
                        break;
                    s_stack.Clear();
                    for (int j = 0; j < candidateNode.children.Count; j++)
                        s_stack.Add(candidateNode.children[j]);
                }
            }
            return i >= count;
        }
    }

    static public partial class PhraseUtility
    {
        private static Dictionary<string, Dictionary<char, PhraseNode>> s_phraseLangTree = new Dictionary<string, Dictionary<char, PhraseNode>>();
        private static Dictionary<string, int> s_phraseDepthTable = new Dictionary<string, int>();
        private static Dictionary<string, List<uint>> s_phraseCRCTable = new Dictionary<string, List<uint>>();
        private static byte[] s_swap_buffer = new byte[512];

        /// <summary>
        /// Returns null when the language or the first character has no entry.
        /// </summary>
        private static PhraseNode FindNode(string lang, char ch)
        {
            Dictionary<char, PhraseNode> langFirstCharDict = null;
            if (s_phraseLangTree.TryGetValue(lang, out langFirstCharDict))
            {
                PhraseNode firstCharNode = null;
                if (langFirstCharDict.TryGetValue(ch, out firstCharNode))
                {
                    return firstCharNode;
                }
            }
            return null;
        }

        static public bool FilterWordSlow(string word, char blockSymbolic = '*')
        {
            var i = s_phraseLangTree.GetEnumerator();
            while (i.MoveNext())
            {
                // Stops at the first language whose FilterWord returns true; with no languages
                // loaded the result is false.
                if (FilterWord(i.Current.Key, word, blockSymbolic))
                    return true;
            }
            return false;
        }
    }
}
