/*
 * Native initialisation record: three 32-bit words, then four single bytes, in declaration order;
 * the tests pass it to ECanPort.Open.
 */
using System.Runtime.InteropServices;

namespace UtilTools.Structs
{
    /// <summary>
    /// CAN 初始化参数
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct INIT_CONFIG
    {
        public uint AccCode;
        public uint AccMask;
        public uint Reserved;
        public byte Filter;
        public byte Timing0;
        public byte Timing1;
        public byte Mode;
    }
}
