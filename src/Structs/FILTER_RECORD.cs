/*
 * Three 32-bit fields passed to native code in declaration order.
 */
using System.Runtime.InteropServices;

namespace UtilTools.Structs
{
    /// <summary>
    /// 滤波范围
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct FILTER_RECORD
    {
        public uint ExtFrame;
        public uint Start;
        public uint End;
    }
}
