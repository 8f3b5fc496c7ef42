namespace UtilTools.Enums
{
    /// <summary>
    /// ECANVCI.DLL 函数返回的状态值
    /// </summary>
    public enum SEND_STATUS
    {
        SEND_FAIL = 0,
        SEND_SUCCESS = 1,
        READ_SUCCESS = 1
    }
}
