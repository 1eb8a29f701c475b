namespace Calsarex.Framework
{
    /// <summary>
    /// 字段类型（值同 FieldService.FieldTypeDictionary）
    /// </summary>
    public enum FieldType
    {
        None = 0,             //隐藏（传参）
        Text = 1,             //单行文本
        MultipleText = 2,     //多行文本
        MultipleHtmlText = 3, //HTML
        ListBox = 4,          //选项
        Number = 5,           //数字
        Money = 6,            //货币
        DateTime = 7,         //日期和时间
        Link = 8,             //超链接
        Bool = 9,             //是/否
        Picture = 10,         //图片
        File = 11,            //文件
        Color = 12,           //颜色代码
        Area = 13,            //地区
        PassWord = 14,        //密码型字段
        Label = 15,           //纯字符串显示
        Video = 16            //视频
    }

    /// <summary>
    /// 比较方式：= &gt;= &gt; &lt;= &lt;
    /// </summary>
    public enum CompareType
    {
        Eq,
        Ge,
        Gt,
        Le,
        Lt
    }

    /// <summary>
    /// 当前系统（appSettings 的 SystemType）
    /// </summary>
    public enum CurrentSystemType
    {
        EzEIP,
        EzMobile,
        EzCompany
    }

    /// <summary>
    /// 页面模式
    /// </summary>
    public enum EnumPageMode
    {
        Create,
        NewItem
    }

    /// <summary>
    /// 编辑器类型（值同 EditorUtil.changeContent：1eWebEditor 2kindeditor 3UEditor）
    /// </summary>
    public enum EditorType
    {
        ewebeditor = 1,
        KindEditor = 2,
        ueditor = 3,
        wueditor = 4
    }

    /// <summary>
    /// 主体栏目类型
    /// </summary>
    public enum SubjectColumnType
    {
        Common = 0,
        Special = 1,
        Subject = 2
    }

    /// <summary>
    /// 选项绑定方式（FormOption.BindType；2 按SQL、3 按表）
    /// </summary>
    public enum FormBindType
    {
        自定义属性 = 1,
        系统配置 = 4
    }

    /// <summary>
    /// 上传方式（FormUpload.UploadMode；2 为多文件）
    /// </summary>
    public enum UploadMode
    {
        单文件上传 = 1
    }

    /// <summary>
    /// 会员类型（SubmitForm.MemberType；0 为全部会员）
    /// </summary>
    public enum MemberType
    {
        Fonter = 1
    }
}
