namespace Calsarex.Service
{
    /// <summary>
    /// 文件系统对象类型：1 文件夹；2 文件；0 文件和文件夹
    /// </summary>
    public enum FsoMethod
    {
        Folder = 1,
        File = 2
    }
}
