/*
 * Plain holder for shared content (title, description, image URL and link), with no table
 * attributes.
 */
namespace Calsarex.Domain
{
    /// <summary>
    /// 分享内容
    /// </summary>
    public class Share
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Url { get; set; }
    }
}
