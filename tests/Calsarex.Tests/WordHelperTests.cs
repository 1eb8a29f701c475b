using Calsarex.Service;
using Xunit;

namespace Calsarex.Tests
{
    public class WordHelperTests
    {
        [Fact]
        public void WordContentWrapsRowsInTheWordDocument()
        {
            string doc = WordHelper.Instance.GetWordContent("<tr><td>标题</td></tr>");
            Assert.StartsWith("<html", doc.TrimStart());
            Assert.Contains("<tr><td>标题</td></tr>", doc);
            Assert.EndsWith("</html>", doc.TrimEnd());
        }

        [Fact]
        public void DbTypeComesFromUseDbType()
        {
            Assert.Equal(EnumType.DbType.MySql, CurrentDbType.CurDbType);
        }
    }
}
