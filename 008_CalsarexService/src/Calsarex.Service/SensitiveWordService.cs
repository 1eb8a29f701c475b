/*
 * Keeps an in-memory filter of sensitive words, built from stored records, and uses it to find or
 * replace those words in text. InitBadWords fills shared static tables: per-character position bit
 * masks, a length mask for each first character, a set of one-character words, a set of last
 * characters, and the list of multi-character words with their replacement list. HasBadWord and
 * ReplaceBadWord scan text against those tables, so InitBadWords has to run first. Until it runs
 * the masks are all zero and the scan finds nothing. GetList and IsWord query the database
 * directly instead.
 */
namespace Calsarex.Service
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Web;
    using Calsarex.Domain;
    using Calsarex.Framework;
    using Calsarex.Repository;

    public class SensitiveWordService : DbBase<SensitiveWord>
    {

        /// <summary>
        /// Holds the multi-character words, lowercased, for the final exact check. Each entry is
        /// added together with the entry at the same index in ReplaceWord.
        /// </summary>
        private static IList<string> hash = new List<string>();
        private static IList<string> ReplaceWord = new List<string>();
        /// <summary>
        /// Per character, bit i (i from 0 to 6) is set when some word has that character at
        /// position i. Bit 7 is set when it appears at position 7 or later. For example, "abc" sets
        /// bit 0 on 'a', bit 1 on 'b' and bit 2 on 'c'.
        /// </summary>
        private static byte[] fastCheck = new byte[char.MaxValue];
        /// <summary>
        /// Per first character, bit n is set when a multi-character word starting with it has
        /// length n+2. Lengths of 9 and above share bit 7. For example, "abc" sets bit 1 on 'a'.
        /// </summary>
        private static byte[] fastLength = new byte[char.MaxValue];
        /// <summary>
        /// Marks characters that are themselves one-character words.
        /// </summary>
        private static BitArray charCheck = new BitArray(char.MaxValue);
        /// <summary>
        /// Marks characters that end some multi-character word.
        /// </summary>
        private static BitArray endCheck = new BitArray(char.MaxValue);
        /// <summary>
        /// The length bounds over all loaded words. minWordLength starts at Int32.MaxValue so that
        /// the first word sets it.
        /// </summary>
        private static int maxWordLength = 0;
        private static int minWordLength = Int32.MaxValue;

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="where"></param>
        /// <returns></returns>
        public IList<SensitiveWord> GetList(string where)
        {
            where = " WHERE IsDel=0" + (String.IsNullOrEmpty(where) ? "" : " AND " + where);
            // Only rows with IsDel=0 are returned, highest Sort first and newest first within the
            // same Sort. A non-empty where is ANDed in as raw SQL; for example, "Sort>5" gives "
            // WHERE IsDel=0 AND Sort>5 ORDER BY Sort DESC, CreateDate DESC".
            return this.Query<SensitiveWord>(where + " ORDER BY Sort DESC, CreateDate DESC").ToList();
        }

        /// <summary>
        /// Builds the static lookup tables from the stored words. The scanners rely on these tables
        /// and see nothing until this has run.
        /// </summary>
        public void InitBadWords()
        {
            hash = new List<string>();

            IList<SensitiveWord> list = ServiceFactory.SensitiveWordService.GetList().ToList();

            IList<string> wordList = new List<string>();
            IList<string> replaceWordList = new List<string>();

            foreach (SensitiveWord model in list)
            {
                // Words are lowercased and deduplicated, because HasBadWord lowercases its input
                // and hash is compared in lowercase.
                if (!wordList.Contains(model.SensitiveWordName.ToLower()))
                    wordList.Add(model.SensitiveWordName.ToLower());
            }
            string[] words = new string[wordList.Count];
            string[] replaceWords = new string[wordList.Count];
            wordList.CopyTo(words, 0);
            replaceWordList.CopyTo(replaceWords, 0);
            int wordIndex = 0;
            foreach (string x in words)
            {
                // maxWordLength limits how far the scanner looks ahead from a start character.
                // minWordLength lets the scanner skip candidates too short to match.
                maxWordLength = Math.Max(maxWordLength, x.Length);
                minWordLength = Math.Min(minWordLength, x.Length);
                // The first 7 letters are special-cased
                for (int i = 0; i < 7 && i < x.Length; i++)
                    fastCheck[x[i]] |= (byte)(1 << i);
                // Everything else goes together
                for (int i = 7; i < x.Length; i++)
                    fastCheck[x[i]] |= 0x80;
                // Mark the first and last letters
                if (x.Length == 1)
                    charCheck[x[0]] = true;
                else
                {

                    // One-character words only mark charCheck. Longer words also record their
                    // length under the first character, mark their last character, and go into
                    // hash. For example, "bad" sets bit 1 of fastLength['b'] and marks
                    // endCheck['d'].
                    fastLength[x[0]] |= (byte)(1 << Math.Min(7, x.Length - 2));
                    endCheck[x[x.Length - 1]] = true;
                    hash.Add(x.ToLower());
                    ReplaceWord.Add(replaceWords[wordIndex]);
                }
                // wordIndex also advances for one-character words, so it follows words and
                // replaceWords rather than hash.
                wordIndex++;
            }
        }

        /// <summary>
        /// Lowercases the text and scans it. Every match is reported as a comma-separated list in
        /// Message with Success set to true, and Success stays false when nothing is found. A null
        /// word throws at ToLower.
        /// </summary>
        public ActionResult HasBadWord(string word)
        {
            ActionResult result = new ActionResult();
            result.Success = false;
            int ci = 0; StringBuilder sbsenwords = new StringBuilder();
            word = word.ToLower();
            while (ci < word.Length)
            {
                int jump = 1;
                // Characters with bit 0 clear cannot start a word and are skipped. If the skip
                // reaches the last character, that character is examined anyway.
                if ((fastCheck[word[ci]] & 0x1) == 0)
                {
                    while (ci < word.Length - 1 &&
                           (fastCheck[word[++ci]] & 0x1) == 0)
                    {
                        /* Nothing to do here */
                    }
                }

                char startChar = word[ci];
                // When one-character words exist and startChar is one of them, it is reported, and
                // longer words starting here are not tried.
                if (minWordLength == 1 && charCheck[startChar])
                {
                    sbsenwords.AppendFormat("{0},", startChar);
                    ci += jump;
                }
                else
                {
                    // Loop through all the possible substrings, shortest to longest.
                    for (int j = 1; j <= Math.Min(maxWordLength, word.Length - ci - 1); j++)
                    {
                        // The candidate runs from ci to ci+j, so its length is j+1, and it can
                        // reach the end of the text. jump counts the examined characters that
                        // cannot start a word, and the scan later advances by that count.
                        char curChar = word[ci + j];
                        if ((fastCheck[curChar] & 0x1) == 0)
                        {
                            // We can jump as many letters as the shortest match is long
                            jump++;
                        }
                        // Was this a potential match?
                        if ((fastCheck[curChar] & (1 << Math.Min(j, 7))) == 0)
                        {

                            // The scan from this start ends when the character at offset j never
                            // appears at that position in any word; offsets past 7 share bit 7.
                            // For example, with "abc" loaded, the text "abx" stops at 'x' because
                            // 'x' lacks bit 2.
                            break;
                        }

                        // Does the length fall within the correct range?
                        if (j + 1 < minWordLength)
                        {

                            // Candidates shorter than the shortest word are skipped, but longer
                            // ones are still tried.
                            continue;
                        }

                        // Is there a word of the right length?
                        if ((fastLength[startChar] & (1 << Math.Min(j - 1, 7))) == 0)
                        {
                            // Bit min(j-1, 7) matches the length j+1 recorded at load time; for
                            // "abc", j is 2 and bit 1 is tested.
                            continue;
                        }

                        // Does it end on a good character?
                        if (!endCheck[curChar])
                        {
                            continue;
                        }

                        // Only here is the exact substring checked against hash. Each hit is
                        // appended, so a word that occurs twice appears twice in Message.
                        string maybeBad = word.Substring(ci, j + 1);
                        if (hash.Contains(maybeBad.ToLower()))
                        {
                            sbsenwords.AppendFormat("{0},", maybeBad);
                        }
                    }
                    ci += jump;
                }
            }
            if (sbsenwords.Length > 0)
            {
                // The trailing comma is trimmed; for example, "bad,worse," becomes "bad,worse".
                result.Message = sbsenwords.ToString().TrimEnd(',');
                result.Success = true;
                return result;
            }
            else return result;

        }

        /// <summary>
        /// Runs the same scan as HasBadWord, but the input is not lowercased, so fastCheck is
        /// looked up with the characters as given. One-character words are removed, and each
        /// matched multi-character word is replaced by the ReplaceWord entry at its index in hash.
        /// </summary>
        public string ReplaceBadWord(string word)
        {
            // Matches are found in word but applied to the copy oldword. Positions in word
            // therefore stay valid while replacements change the length of the copy.
            string oldword=word;
            ActionResult result = new ActionResult();
            result.Success = false;
            int ci = 0;
            while (ci < word.Length)
            {
                int jump = 1;
                if ((fastCheck[word[ci]] & 0x1) == 0)
                {
                    while (ci < word.Length - 1 &&
                           (fastCheck[word[++ci]] & 0x1) == 0)
                    {
                        /* Nothing to do here */
                    }
                }

                char startChar = word[ci];
                if (minWordLength == 1 && charCheck[startChar])
                {
                    // Every occurrence of this character anywhere in the text is removed, not only
                    // the one at ci.
                    oldword = oldword.Replace(startChar.ToString(), "");
                    ci += jump;
                }
                else
                {
                    // Loop through all the possible substrings, shortest to longest.
                    for (int j = 1; j <= Math.Min(maxWordLength, word.Length - ci - 1); j++)
                    {
                        char curChar = word[ci + j];
                        if ((fastCheck[curChar] & 0x1) == 0)
                        {
                            // We can jump as many letters as the shortest match is long
                            jump++;
                        }
                        // Was this a potential match?
                        if ((fastCheck[curChar] & (1 << Math.Min(j, 7))) == 0)
                        {

                            break;
                        }

                        // Does the length fall within the correct range?
                        if (j + 1 < minWordLength)
                        {

                            continue;
                        }

                        // Is there a word of the right length?
                        if ((fastLength[startChar] & (1 << Math.Min(j - 1, 7))) == 0)
                        {
                            continue;
                        }

                        // Does it end on a good character?
                        if (!endCheck[curChar])
                        {
                            continue;
                        }

                        string maybeBad = word.Substring(ci, j + 1);
                        for (int i = 0; i < hash.Count; i++)
                        {
                            if (hash[i].ToLower() == maybeBad.ToLower())
                            {
                                // String.Replace changes every occurrence of the matched text in
                                // its original casing, so the same word written in a different
                                // casing is left as it is.
                                oldword = oldword.Replace(word.Substring(ci, j + 1), ReplaceWord[i]);
                            }
                        }
                       
                    }
                    ci += jump;
                }

            }

            return oldword;
        }

        /// <summary>
        /// 判断是否有敏感词
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public bool IsWord(string word)
        {
            // Tests whether the given text is contained in a stored word name, ignoring case, not
            // whether the text contains a stored word. For example, "ba" gives true when "bad" is
            // stored.
            var list = GetList();
            int wordCnt = list.Count(p => p.SensitiveWordName.ToLower().Contains(word.ToLower()));
            return wordCnt > 0;
        }

        /// <summary>
        /// 添加日志
        /// </summary>
        /// <param name="model"></param>
        /// <param name="cmd"></param>
        public void SaveLog(SensitiveWord model, string cmd)
        {
            // Logs only for a non-null model, and the command is compared ignoring case; any other
            // command writes nothing.
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("添加敏感词，名称【{0}】", model.SensitiveWordName));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("删除敏感词，名称【{0}】", model.SensitiveWordName));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("修改敏感词，名称【{0}】", model.SensitiveWordName));
            }
        }

        public void SaveLog(int primaryKey, string cmd)
        {
            // Loads the record by key and writes the same messages as the model overload. Nothing
            // is logged for a missing key or an unknown command.
            var model = this.SingleOrDefault<SensitiveWord>(primaryKey);
            if (model != null)
            {
                if (cmd.Equals("insert", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("添加敏感词，名称【{0}】", model.SensitiveWordName));
                else if (cmd.Equals("delete", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("删除敏感词，名称【{0}】", model.SensitiveWordName));
                else if (cmd.Equals("update", StringComparison.OrdinalIgnoreCase)) ServiceFactory.OperateLogService.Save(string.Format("修改敏感词，名称【{0}】", model.SensitiveWordName));
            }
        }
    }
}
