/*
 * Drives ECanPort through open, send, receive and close, and checks its ring indexes and status
 * reporting. Sent frames are expected to come back in RecBuffer, so each test polls RecBufferHead
 * with SpinUntil and a timeout rather than reading at once.
 */
using System.Threading;
using UtilTools.Enums;
using UtilTools.Structs;
using Xunit;

namespace UtilTools.Tests
{
    public class ECanPortTests
    {
        /// <summary>
        /// Builds a standard frame with eight data bytes whose first byte is set by the caller, so
        /// tests can tell frames apart by ID and Data[0].
        /// </summary>
        static CAN_OBJ Frame(uint id, byte first)
        {
            return new CAN_OBJ { ID = id, DataLen = 8, Data = new byte[] { first, 2, 3, 4, 5, 6, 7, 8 } };
        }

        [Fact]
        public void SentFramesComeBackInRecBuffer()
        {
            // EnableProc is turned off here and in the next two tests; only the status test leaves
            // it at its default.
            using (var port = new ECanPort { EnableProc = false })
            {
                Assert.Equal(SEND_STATUS.SEND_SUCCESS, port.Open(new INIT_CONFIG { AccMask = 0xFFFFFFFF, Timing0 = 0x00, Timing1 = 0x1C }));
                port.Send(Frame(0x123, 0xA1));
                port.Send(Frame(0x456, 0xB2));

                // Two sends should advance RecBufferHead to 2 while RecBufferTail stays 0, because
                // nothing reads the buffer in between.
                Assert.True(SpinWait.SpinUntil(() => port.RecBufferHead == 2, 5000));
                Assert.Equal(0x123u, port.RecBuffer[0].ID);
                Assert.Equal(new byte[] { 0xA1, 2, 3, 4, 5, 6, 7, 8 }, port.RecBuffer[0].Data);
                Assert.Equal(0x456u, port.RecBuffer[1].ID);
                Assert.Equal(0xB2, port.RecBuffer[1].Data[0]);
                Assert.Equal(0u, port.RecBufferTail);
                port.Close();
            }
        }

        [Fact]
        public void EachFrameKeepsItsOwnFormat()
        {
            using (var port = new ECanPort { EnableProc = false })
            {
                port.Open(new INIT_CONFIG());
                var extended = Frame(0x1, 1);
                extended.ExternFlag = 1;
                port.Send(extended);
                // Waiting after each send fixes the arrival order, so index 0 holds the extended
                // frame and index 1 the standard one.
                Assert.True(SpinWait.SpinUntil(() => port.RecBufferHead == 1, 5000));
                port.Send(Frame(0x2, 2));
                Assert.True(SpinWait.SpinUntil(() => port.RecBufferHead == 2, 5000));
                // The extended frame comes back with bit 31 set in its ID, so 0x1 becomes
                // 0x80000001, while the standard frame keeps its plain ID.
                Assert.Equal((0x80000001u, (byte)1), (port.RecBuffer[0].ID, port.RecBuffer[0].ExternFlag));
                Assert.Equal((0x2u, (byte)0), (port.RecBuffer[1].ID, port.RecBuffer[1].ExternFlag));
                port.Close();
            }
        }

        [Fact]
        public void SendRingIsEmptyAfterWrapping()
        {
            using (var port = new ECanPort { EnableProc = false })
            {
                port.Open(new INIT_CONFIG());
                // Starting both send indexes at the last slot makes this single send wrap the
                // write index back to the start; the ring counts as drained once the tail catches
                // up with the head.
                port.SendBufferHead = port.SendBufferTail = ECanPort.SEND_MSG_BUF_MAX - 1;
                port.Send(Frame(0x3, 3));
                Assert.True(SpinWait.SpinUntil(() => port.RecBufferHead == 1, 5000));
                Assert.True(SpinWait.SpinUntil(() => port.SendBufferTail == port.SendBufferHead, 1000));
                port.Close();
            }
        }

        [Fact]
        public void StatusFollowsTheDevice()
        {
            // Without an open port, the static status read reports SEND_FAIL, both before Open and
            // after Close.
            Assert.Equal(SEND_STATUS.SEND_FAIL, ECanPort.read_can_status());
            using (var port = new ECanPort())
            {
                var success = new ManualResetEventSlim();
                port.StatesChanged += status => { if (status == SEND_STATUS.SEND_SUCCESS) success.Set(); };
                Assert.Equal(SEND_STATUS.SEND_SUCCESS, port.Open(new INIT_CONFIG()));
                Assert.True(success.Wait(5000));
                Assert.Equal(SEND_STATUS.SEND_SUCCESS, port.Close());
            }
            Assert.Equal(SEND_STATUS.SEND_FAIL, ECanPort.read_can_status());
        }
    }
}
