/*
 * Detects and replaces sensitive words in text using static lookup tables built from the
 * sensitive-word list. InitBadWords loads the words, lowercases and de-duplicates them, and fills
 * per-character bit tables plus a list of multi-character words. HasBadWord and ReplaceBadWord
 * share the same scan, which uses those tables to reject most candidate substrings before any
 * string comparison. The tables are static and shared by all callers, so InitBadWords must run
 * first; until then every table is empty and nothing is reported or replaced.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Calsarex.Framework;
using Calsarex.Domain;
using Calsarex.Service;
using Calsarex.Repository;

namespace Calsarex.Service
{
    public class BadWordsFilter
    {
        //要过滤的单词列表
        private static IList<string> _hash = new List<string>();
        /// <summary>
        /// Replacement values, kept at the same index as the matching entry in _hash so
        /// ReplaceBadWord can pick one by position.
        /// </summary>
        private static IList<string> _replaceWord = new List<string>();
        /// <summary>
        /// Indexed by character: bit j (0 to 6) is set when some word has that character at
        /// position j, and bit 7 when it occurs at position 7 or later, so bit 0 marks characters
        /// that can start a word.
        /// </summary>
        private static byte[] _fastCheck = new byte[char.MaxValue];
        /// <summary>
        /// Indexed by a word's first character: bit n is set for a word of length n+2, with bit 7
        /// covering every length of 9 or more.
        /// </summary>
        private static byte[] _fastLength = new byte[char.MaxValue];
        /// <summary>
        /// Characters that are themselves a complete one-character word.
        /// </summary>
        private static BitArray _charCheck = new BitArray(char.MaxValue);
        /// <summary>
        /// Characters that end at least one multi-character word.
        /// </summary>
        private static BitArray _endCheck = new BitArray(char.MaxValue);
        /// <summary>
        /// Start at the extremes so the first word processed sets both.
        /// </summary>
        private static int _minWordLength = int.MaxValue, _maxWordLength = 0;

        //初始化过滤器
        public static void InitBadWords()
        {
            // Only _hash starts empty on each call; the bit tables below are only OR-ed into.
            _hash = new List<string>();
            IList<SensitiveWord> sensitiveWords = ServiceFactory.SensitiveWordService.GetList().ToList();
            IList<string> list = new List<string>();//只存查找单词
            IList<string> replaceWordList = new List<string>();//单词的替换值
            foreach (var item in sensitiveWords)
            {
                // Lowercasing before the Contains check makes the de-duplication case-insensitive.
                if (!list.Contains(item.SensitiveWordName.ToLower()))
                {
                    list.Add(item.SensitiveWordName.ToLower());
                }
            }
            string[] words = new string[list.Count];//敏感单词
            string[] replaceWords = new string[list.Count];
            list.CopyTo(words, 0);
            replaceWordList.CopyTo(replaceWords, 0);
            int i = 0;
            // For "abc": _fastCheck['a'] gets bit 0, 'b' bit 1 and 'c' bit 2, _fastLength['a']
            // gets bit 1 (length 3), _endCheck['c'] is set and "abc" is added to _hash.
            foreach (string word in words)
            {
                //一些全局操作
                _maxWordLength = Math.Max(_maxWordLength, word.Length);
                _minWordLength = Math.Min(_minWordLength, word.Length);
                //处理 快速检测 数组
                //对1-7号二进制位设置标志
                for (int j = 0; (j < 7) && (j < word.Length); j++)
                    _fastCheck[word[j]] |= (byte)(1 << j);
                //对8号二进制位依词的长度设置标志
                for (int j = 7; j < word.Length; j++)
                    _fastCheck[word[j]] |= 128;
                //定位字符过滤
                if (word.Length == 1)
                    _charCheck[word[0]] = true;
                else
                {
                    //处理词长度 快速检测 数组
                    _fastLength[word[0]] |= (byte)(1 << Math.Min(7, word.Length - 2));
                    //存储处理词的尾字符过滤信息，和Hash表
                    _endCheck[word[word.Length - 1]] = true;
                    _hash.Add(word.ToLower());
                    _replaceWord.Add(replaceWords[i]);
                }
                i++;
            }
        }

        /// <summary>
        /// Scans the lowercased text left to right; from each start position it extends a candidate
        /// one character at a time and stops once _fastCheck shows no word has that character at
        /// that offset. Success is true and Message holds the found words joined by commas when at
        /// least one is found; a word found at two positions is listed twice.
        /// </summary>
        public static ActionResult HasBadWord(string word)
        {
            ActionResult msg = new ActionResult();
            msg.Success = false;
            int index = 0;
            StringBuilder foundWords = new StringBuilder();

            word = word.ToLower();//过滤的单词全部转换为小写
            while (index < word.Length)
            {
                int k = 1;
                // Characters without bit 0 cannot start a word, so skip ahead to the next one that
                // can; if none remains, index stops on the last character.
                if ((_fastCheck[word[index]] & 1) == 0)
                {
                    while ((index < (word.Length - 1)) &&
                                ((_fastCheck[word[++index]] & 1) == 0)) ;
                }
                char ch = word[index];
                // Single-character words are only checked when the shortest word has length 1, and
                // a hit moves on by one character without trying longer words from here.
                if ((_minWordLength == 1) && _charCheck[ch]) { foundWords.AppendFormat("{0},", ch); index += k; continue; }
                for (int j = 1; j <= Math.Min(_maxWordLength, word.Length - index - 1); j++)
                {
                    char ch1 = word[index + j];
                    if ((_fastCheck[ch1] & 1) == 0) k++;//如果出现非英文字符则略过不进行计数，对于多词只判断前缀
                    // Bit min(j,7) of ch1 says whether any word has this character at offset j; if
                    // not, no longer candidate from this start can match either.
                    if ((_fastCheck[ch1] & (1 << Math.Min(j, 7))) == 0)//判断快速监测中对词长的验证
                        break;
                    // The candidate length is j+1; it must reach the shortest word, have its
                    // length bit (j-1) set in _fastLength for the first character, and end on a
                    // character in _endCheck before _hash is searched.
                    if ((j + 1 < _minWordLength)) continue;
                    //判断长度快速计算中的词长判断
                    if ((_fastLength[ch] & (1 << Math.Min(j - 1, 7))) <= 0) continue;
                    //单词的尾字符是否能组成一个合法的词
                    if (!_endCheck[ch1]) continue;
                    string s = word.Substring(index, (j + 1));
                    // _hash is a list, so this is a linear search.
                    if (_hash.Contains(s.ToLower()))
                    {
                        foundWords.AppendFormat("{0},", s);
                    }
                }
                // For "xabcy" with only "abc" listed: 'x' is skipped, "abc" is found at j=2 from
                // index 1, 'y' fails the bit-3 test, and 'b', 'c', 'y' each added to k, so index
                // moves from 1 to 5.
                index = index + k;
            }
            if (foundWords.Length > 0)
            {
                msg.Message = foundWords.ToString().TrimEnd(',');
                msg.Success = true;
                return msg;
            }
            return msg;
        }

        /// <summary>
        /// 替换敏感词
        /// </summary>
        public static string ReplaceBadWord(string word)
        {
            // Runs the same scan as HasBadWord over word, but writes into replaceStr, so positions
            // in word stay valid while replacements change the length.
            string replaceStr = word;
            ActionResult msg = new ActionResult();
            msg.Success = false;
            int index = 0;
            while (index < word.Length)
            {
                int k = 1;
                if ((_fastCheck[word[index]] & 1) == 0)
                {
                    while ((index < (word.Length - 1)) &&
                                ((_fastCheck[word[++index]] & 1) == 0)) ;
                }
                char ch = word[index];
                // A single-character word is removed from the whole string rather than replaced.
                if ((_minWordLength == 1) && _charCheck[ch]) { replaceStr = replaceStr.Replace(ch.ToString(), ""); index += k; continue; }
                for (int j = 1; j <= Math.Min(_maxWordLength, word.Length - index - 1); j++)
                {
                    char ch1 = word[index + j];
                    if ((_fastCheck[ch1] & 1) == 0) k++;//如果出现非英文字符则略过不进行计数，对于多词只判断前缀
                    if ((_fastCheck[ch1] & (1 << Math.Min(j, 7))) == 0)//判断快速监测中对词长的验证
                        break;
                    if ((j + 1 < _minWordLength)) continue;
                    //判断长度快速计算中的词长判断
                    if ((_fastLength[ch] & (1 << Math.Min(j - 1, 7))) <= 0) continue;
                    //单词的尾字符是否能组成一个合法的词
                    if (!_endCheck[ch1]) continue;
                    string s = word.Substring(index, (j + 1));

                    for (int i = 0; i < _hash.Count; i++)
                    {
                        // On a match the value at the same index in _replaceWord is used;
                        // String.Replace changes every ordinal, case-sensitive occurrence of the
                        // substring anywhere in replaceStr, not only the one at index.
                        if (_hash[i].ToLower() == s.ToLower())
                        {
                            replaceStr=replaceStr.Replace(word.Substring(index, (j + 1)), _replaceWord[i]);
                        }
                    }
                }
                index = index + k;
            }
            return replaceStr;
        }
    }
}
