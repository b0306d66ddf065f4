using System.Runtime.CompilerServices;

namespace Solvario
{
    /// <summary>
    /// SetBit and SetBits behave the same; each sets or clears every bit in mask and returns the
    /// new value, so with modify 0x0F and mask 0x03 cleared, the result is 0x0C.
    /// </summary>
    public static class BitUtils
    {
        /// <summary>
        /// Setzen/Loeschen von Bits im Byte
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte SetBit(ref byte modify, byte mask, bool value = true)
            => value ? (modify |= mask) : (modify &= (byte)~mask);

        /// <summary>
        /// Setzen/Loeschen von Bits im Byte
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static byte SetBits(ref byte modify, byte mask, bool value = true)
            => value ? (modify |= mask) : (modify &= (byte)~mask);

        /// <summary>
        /// Setzen/Loeschen von Bits im uint
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint SetBit(ref uint modify, uint mask, bool value = true)
            => value ? (modify |= mask) : (modify &= ~mask);

        /// <summary>
        /// Setzen/Loeschen von Bits im uint
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint SetBits(ref uint modify, uint mask, bool value = true)
            => value ? (modify |= mask) : (modify &= ~mask);

        /// <summary>
        /// Setzen/Loeschen von Bits im int
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int SetBit(ref int modify, int mask, bool value = true)
            => value ? (modify |= mask) : (modify &= ~mask);

        /// <summary>
        /// Setzen/Loeschen von Bits im int
        /// </summary>
        /// <param name="modify">Zu aendernder Wert</param>
        /// <param name="mask">MASK der zu aendernden Bits</param>
        /// <param name="value">Wert auf den das Bit gesetzt werden soll</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int SetBits(ref int modify, int mask, bool value = true)
            => value ? (modify |= mask) : (modify &= ~mask);
    }
}
