/*
 * Display item for subject or subsite lists, with no table attributes. It carries an id value,
 * name, result type, class, subject and function ids.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// 专题/子站显示项
    /// </summary>
    public class SubjectShow
    {
        public int IdValue { get; set; }
        public string Name { get; set; }
        public string ResultType { get; set; }
        public int ClassId { get; set; }
        public int SubjectId { get; set; }
        public string FunctionIDs { get; set; }
    }
}
