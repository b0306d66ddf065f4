/*
 * Builds and parses XMODEM frames as packets. The raw constructor checks the length, the header
 * and the complemented block number, then copies the 128- or 1024-byte payload and verifies either
 * an 8-bit sum or a CRC-16. The outgoing constructor lays out the header, the block number, its
 * complement, the payload and the check bytes.
 */
using System;
using Solvario;

namespace Level
{

public class XModemPkt : Packet
    {
    public const byte SOH = 0x01;
    public const byte STX = 0x02;
    public const byte EOT = 0x04;
    public const byte ACK = 0x06;
    public const byte NAK = 0x15;
    public const byte CAN = 0x18;
    public const byte CCC = 0x43;
    public const byte EOF = 0x1a;

    protected internal byte hdr;
    protected internal byte blk;

    // check write is done in CheckWrite()  //
    public byte HeaderByte { get { return hdr; } set { CheckWrite(); hdr = value; } }
    public byte BlockNumber { get { return blk; } set { CheckWrite(); blk = value; } }

    /// <summary>
    /// Only SOH and STX frames carry data, so any other header, including every control byte, gives
    /// 0.
    /// </summary>
    public int BlockSize 
        { 
        get 
        {
        if (hdr == STX) return 1024;
        if (hdr == SOH) return 128;
        return 0;
        }
        }

    /// <summary>Raw packet constructor.</summary>
    public
    XModemPkt(ILink link, byte [] raw) : this(link, raw, false) {}

    /// <summary>Raw packet constructor.</summary>
    public
    XModemPkt(ILink link, byte [] raw, bool forceCrc)
        {
        state = PacketState.Received;
        this.link = link;
        stime = time = DateTime.UtcNow;
        this.raw = raw;
        data = TYPE<byte>.EmptyArray;

        if (raw == null || raw.Length < 1) TooShort();

        hdr = raw[0];

        // Control frames are one byte long, so they keep the empty data set above and a BlockSize
        // of 0.
        if (hdr == CCC || hdr == ACK || hdr == NAK || hdr == EOT || hdr == CAN) return;

        // 132 is the smallest full block (3 header bytes, 128 data, 1 sum).
        if (raw.Length < 132) TooShort();

        blk = raw[1];

        // An STX frame needs 3 + 1024 + 2 = 1029 bytes, and an SOH frame checked by CRC needs 133
        // instead of 132.
        if (hdr == STX) { if (raw.Length < 1029) TooShort(); }
        else if (forceCrc && raw.Length < 133) TooShort();

        // The third byte must be the one's complement of the block number, so block 5 needs 0xFA.
        // Any header other than 1 or 2 is rejected here.
        if (hdr < SOH || hdr > STX || blk != (byte)~raw[2]) BadHead();

        data = new byte[BlockSize];
        ARR.copy(raw, 3, data, 0, data.Length);

        if (hdr == STX || forceCrc)
            {
            checksum = CRC.crc16c(data);
            if (checksum != ARR.bigw(raw, 3 + data.Length)) BadCrc();
            }
        else
            {
            // Plain SOH frames compare only the low byte of the sum, so 128 padding bytes of 0x1A
            // add up to 0xD00 and the expected byte is 0x00.
            checksum = 0;
            foreach (byte d in data) checksum += d;
            if ((byte)checksum != raw[3 + data.Length]) BadCrc();
            }
        }

    /// <summary>Outgoing packet constructor.</summary>
    public 
    XModemPkt(byte hdr, byte idx, byte [] data) : this(hdr, idx, data, false) {}

    /// <summary>Outgoing packet constructor.</summary>
    public 
    XModemPkt(byte hdr, byte idx, byte [] data, bool forceCrc)
        {
        stime = time = DateTime.UtcNow;
        lsec = LevelSecurity.XModem;
        service = SERVICE.XMODEM;
        this.data = data;

        if (hdr == SOH)
            {
            // A CRC needs two check bytes, so the buffer is 133 bytes instead of 132.
            raw = new byte[(forceCrc?3+2:3+1) + 128];
            raw[0] = hdr;
            raw[1] = idx;
            raw[2] = (byte)~idx;

            ARR.copy(data, 0, raw, 3, 128);

            if (forceCrc)
                {
                checksum = CRC.crc16c(raw, 3, 128);
                ARR.bigw(raw, 3+128, checksum);
                }
            else
                {
                checksum = 0;
                for (int i=3 ; i<3+128 ; i++) checksum += raw[i];
                raw[3+128] = (byte)checksum;
                }
            }
        else if (hdr == STX)
            {
            // STX frames always use CRC-16 whatever forceCrc says, which gives 1029 bytes.
            raw = new byte[3+2+1024];
            raw[0] = hdr;
            raw[1] = idx;
            raw[2] = (byte)~idx;

            ARR.copy(data, 0, raw, 3, 1024);

            checksum = CRC.crc16c(raw, 3, 1024);
            ARR.bigw(raw, 3+1024, checksum);
            }
        else if (hdr == EOT)
            {
            raw = new byte [] { hdr };
            }
        else
            {
            // Control bytes other than EOT, such as ACK or NAK, cannot be built by this
            // constructor.
            Throw.Arg("hdr", "Must be either SOH=1 or STX=2 or EOT=4");
            }
        }
    }
}
