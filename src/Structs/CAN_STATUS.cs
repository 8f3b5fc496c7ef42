/*
 * Native controller-status record: eight single-byte fields followed by a 32-bit reserved word,
 * kept in declaration order for marshalling.
 */
using System.Runtime.InteropServices;

namespace UtilTools.Structs
{
    /// <summary>
    /// CAN 控制器状态
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CAN_STATUS
    {
        public byte ErrInterrupt;
        public byte regMode;
        public byte regStatus;
        public byte regALCapture;
        public byte regECCapture;
        public byte regEWLimit;
        public byte regRECounter;
        public byte regTECounter;
        public uint Reserved;
    }
}
