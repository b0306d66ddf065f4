/*
 * Declares command, text-casing and Windows-version enums.
 */
namespace Solvario
{
    public enum TunnelCommand : byte
    {
        CLOSE,
        OK,
        UDP,
        TcpOpen,
        TcpClose,
        TcpData,
        SrvStatus,
        SrvStart,
        SrvStop,
        SrvRestart,
        LvlOpen,
        LvlClose,
        LvlData,
        TxtCmd,
        EchoReq,
        EchoAck,
        GET,
        SET,
        ADD,
        DEL,
        GETMY,
        SETMY,
        /// <summary>
        /// Numbering jumps after SETMY (21): RcState is 24, the following members run up to SmsSend
        /// at 29, and Schedule restarts at 32.
        /// </summary>
        RcState = 24,
        RcData,
        RcStateEx,
        RcDataEx,
        SmsRead, SmsSend,
        Schedule = 32, SchedCheck = 33,
        ListTachoDevs,
        RemoteApdu,
        CardStatus,
        /// <summary>
        /// From 244, the twelve members here count up to STATUS at 255, the largest value a byte
        /// holds.
        /// </summary>
        UniCommand = 244,
        UniNotify, Provide, Request,
        INFO, NACK, HOOK, UNHOOK, SYNC_DBGLOG, SYNC_TRACE, DBGLOG, STATUS
    }

    public enum TextLower: int
    {
        None = 0,
        First = 1,
        All = 2,
        Dashed = 3,
        TwistFirst = 4,
    }

    public enum WinVer : int
    {
        Unknown,
        Unix,
        WinCE,
        Win9x,
        NT, XP, Vista, Seven, Eight, Eight1, Ten,
        /// <summary>
        /// These aliases share values with the main names; for example, Win81 and Win8_1 both equal
        /// Eight1, which is 9.
        /// </summary>
        Win10 = Ten,
        Win8 = Eight,
        Win81 = Eight1, Win8_1 = Eight1,
        Win7 = Seven
    }
}
