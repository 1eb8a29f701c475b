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
            foreach (string w in new[] { "赌博", "Casino" })
                words.Insert(new SensitiveWord { SensitiveWordName = w, CreateDate = DateTime.Now, UpdateDate = DateTime.Now });
            const string text = "网上赌博，不要casino广告";

            words.InitBadWords();
            ActionResult found = words.HasBadWord(text);
            Assert.True(found.Success);
            Assert.Equal("赌博,casino", found.Message);
            Assert.False(words.HasBadWord("正常的内容").Success);
            Assert.Equal("网上，不要广告", words.ReplaceBadWord(text));
            Assert.True(words.IsWord("赌"));
            Assert.False(words.IsWord("正常"));
            Assert.Equal("Casino", words.GetList("SensitiveWordName='casino'").Single().SensitiveWordName);

            BadWordsFilter.InitBadWords();
            Assert.Equal("赌博,casino", BadWordsFilter.HasBadWord(text).Message);
            Assert.False(BadWordsFilter.HasBadWord("正常的内容").Success);
            Assert.Equal("网上，不要广告", BadWordsFilter.ReplaceBadWord(text));
        }
    }
}
