/*
 * Names a set of common input patterns, such as email, URL and phone; Never, listed first, is the
 * zero default.
 */
namespace Calsarex.Controls.UI.Controls
{
    /// <summary>
    /// 常用正则表达式
    /// </summary>
    public enum  RegularEnum
    {
        Never,
        Intege,
        Number,
        UnsignedNumber,
        Email,
        Url,
        Zipcode,
        Ipv4,
        Phone,
        Mobile,
        PhoneOrMobile,
        IdCard,
        UserName,
        Money,
        Password,
        Custom
    }

    
}
