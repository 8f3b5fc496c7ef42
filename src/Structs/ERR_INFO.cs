/*
 * Native error record: a 32-bit code, an inline 3-byte block and one trailing byte, in declaration
 * order.
 */
using System.Runtime.InteropServices;

namespace UtilTools.Structs
{
    /// <summary>
    /// 错误信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ERR_INFO
    {
        public uint ErrCode;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public byte[] Passive_ErrData;
        public byte ArLost_ErrData;
    }
}
