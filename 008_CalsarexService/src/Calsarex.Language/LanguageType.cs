namespace Calsarex.Language
{
    /// <summary>
    /// 后台界面语言（值即登录时写入 Language cookie 的 Users.SystemLanguage）
    /// 同一语言在各处有不同的名称，值相同
    /// </summary>
    public enum LanguageType
    {
        /// <summary>
        /// 简体中文（默认，语言文件的原文）
        /// </summary>
        cn = 0,

        /// <summary>
        /// 繁体中文
        /// </summary>
        hk_cn = 1,
        TraditionalChinese = 1,
        ChineseBig5 = 1,

        /// <summary>
        /// 英文
        /// </summary>
        en = 2,
        English = 2
    }
}
