/*
 * Mirrors a native device-information record field for field, in declaration order, so marshalling
 * fills it directly. The serial number and hardware type are inline character buffers of 20 and
 * 40, and Reserved is an inline block of four ushorts.
 */
using System.Runtime.InteropServices;

namespace UtilTools.Structs
{
    /// <summary>
    /// 设备信息
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BOARD_INFO
    {
        public ushort hw_Version;
        public ushort fw_Version;
        public ushort dr_Version;
        public ushort in_Version;
        public ushort irq_Num;
        public byte can_Num;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)]
        public string str_Serial_Num;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 40)]
        public string str_hw_Type;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public ushort[] Reserved;
    }
}
