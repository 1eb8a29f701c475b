/*
 * Stores three words and checks that the service and the static BadWordsFilter agree. Matches are
 * found regardless of case, reported comma-joined in the order they occur, and removed on replace.
 * A one-character word and two words split by a space serve as edge cases.
 */
using System;
using System.Linq;
using Calsarex.Domain;
using Calsarex.Framework;
using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class SensitiveWordTests
    {
        [Fact]
        public void BothFiltersFindAndReplaceTheStoredWords()
        {
            var words = ServiceFactory.SensitiveWordService;
            foreach (string w in new[] { "赌博", "Casino", "毒" })
                words.Insert(new SensitiveWord { SensitiveWordName = w, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            const string text = "网上赌博，不要casino广告";

            // InitBadWords loads the word list, so it has to run after the inserts.
            words.InitBadWords();
            ActionResult found = words.HasBadWord(text);
            Assert.True(found.Success);
            Assert.Equal("赌博,casino", found.Message);
            Assert.False(words.HasBadWord("正常的内容").Success);
            Assert.Equal("网上，不要广告", words.ReplaceBadWord(text));
            // 单字的敏感词；隔一个空格的两个敏感词
            Assert.Equal("毒", words.HasBadWord("不碰毒品").Message);
            Assert.Equal("不碰品", words.ReplaceBadWord("不碰毒品"));
            Assert.Equal("赌博,casino", words.HasBadWord("赌博 casino").Message);
            // Only the separating space is left.
            Assert.Equal(" ", words.ReplaceBadWord("赌博 casino"));
            Assert.True(words.IsWord("赌"));
            Assert.False(words.IsWord("正常"));
            // The SQL condition matches regardless of case and returns the stored spelling.
            Assert.Equal("Casino", words.GetList("SensitiveWordName='casino'").Single().SensitiveWordName);
            words.Insert(new SensitiveWord { SensitiveWordName = "已删", IsDel = true, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            // GetList leaves out soft-deleted words.
            Assert.DoesNotContain(words.GetList(""), w => w.IsDel);

            // The static filter is loaded by its own InitBadWords call.
            BadWordsFilter.InitBadWords();
            Assert.Equal("赌博,casino", BadWordsFilter.HasBadWord(text).Message);
            Assert.False(BadWordsFilter.HasBadWord("正常的内容").Success);
            Assert.Equal("网上，不要广告", BadWordsFilter.ReplaceBadWord(text));
            Assert.Equal("毒", BadWordsFilter.HasBadWord("不碰毒品").Message);
            Assert.Equal("不碰品", BadWordsFilter.ReplaceBadWord("不碰毒品"));
            Assert.Equal("赌博,casino", BadWordsFilter.HasBadWord("赌博 casino").Message);
            Assert.Equal(" ", BadWordsFilter.ReplaceBadWord("赌博 casino"));
        }
    }
}
