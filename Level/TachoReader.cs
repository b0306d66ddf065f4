/*
 * Carries tacho-reader service messages. The first payload byte is a command, and the rest depends
 * on that command. Build writes the command byte and hands the rest to whichever typed object sits
 * in CommandData. Parse picks the matching type by command byte and gives it the whole payload, so
 * each type reads at fixed offsets counted from the command byte. Accepts pairs a received reply
 * with the message that was sent: it checks the command and, for Read, Write and Info, the packet
 * number or info keys.
 */
using System;
using System.IO;
using Solvario;

namespace Level
{
	public class TachoReader : Payload
	{
		public override SERVICE SERVICE { get { return SERVICE.tachoReader; } }
		public CMD Command { get; set; }
		public object CommandData { get; set; }


		public TachoReader() {}
		public TachoReader(CMD command) { Command = command; }
		public TachoReader(CMD command, object data) : this(command) { CommandData = data; }


		/// <summary>
		/// CommandData must already hold the type that matches Command, or the cast throws.
		/// Version, Status and Drivers have no case here, so only the command byte is sent for
		/// them.
		/// </summary>
		public override void Build(Stream s)
		{
			s.Write((byte)Command);
			switch (Command)
			{
				case CMD.Request: ((TachoReaderRequest)CommandData).Build(s); break;
				case CMD.Read:    ((TachoReaderData)CommandData).BuildRead(s); break;
				case CMD.Write:   ((TachoReaderData)CommandData).BuildWrite(s); break;
				case CMD.Info:    ((TachoReaderInfo)CommandData).Build(s); break;
			}
		}

		/// <summary>
		/// An unknown command byte leaves CommandData as it was, because no case resets it.
		/// </summary>
		public override void Parse(byte[] data)
		{
			Command = (CMD)data.getb(0);
			switch (Command)
			{
				case CMD.Version: CommandData = new TachoReaderVersion(data); break;
				case CMD.Status:  CommandData = new TachoReaderStatus(data); break;
				case CMD.Request: CommandData = new TachoReaderRequest(data); break;
				case CMD.Read:    CommandData = new TachoReaderData(data); break;
				case CMD.Write:   CommandData = new TachoReaderData(data); break;
				case CMD.Info:    CommandData = new TachoReaderInfo(data); break;
				case CMD.Drivers: CommandData = new TachoReaderDrivers(data); break;
			}
		}

		/// <summary>
		/// this is the request that was sent and rx is the candidate reply, so both must carry the
		/// same command before the per-command checks run.
		/// </summary>
		public override bool Accepts(Packet rx)
		{
			if (rx.Service != Service || !(rx.Payload is TachoReader) || ((TachoReader)rx.Payload).Command != this.Command)
				return false;
			TachoReader reader = (TachoReader)rx.Payload;
			switch (reader.Command)
			{
				case CMD.Read:
				case CMD.Write:
					var data = (TachoReaderData)this.CommandData;
					var data2 = (TachoReaderData)reader.CommandData;
					// A request with PacketNumber 0xFFFF accepts a reply with any packet number,
					// and 0xFFFF is what the parameterless and type-only TachoReaderData
					// constructors set.
					return data.PacketNumber == data2.PacketNumber || data.PacketNumber == 0xFFFF;
				case CMD.Info:
					var info = (TachoReaderInfo)this.CommandData;
					var info2 = (TachoReaderInfo)reader.CommandData;
					return info.Type == info2.Type && info.Info == info2.Info;
				default: return true;
			}
		}

		public enum CMD : byte
		{
			Version = 1,
			Status  = 2,
			Request = 3,
			Read    = 4,
			Write   = 5,
			Info    = 6,
			Drivers = 7
		}
	}

	public class TachoReaderVersion
	{
		public byte FwMajor { get; private set; }
		public byte FwMinor { get; private set; }
		public byte FwBuild { get; private set; }
		public byte FwExten { get; private set; }
		public byte HwMajor { get; private set; }
		public byte HwMinor { get; private set; }
		public uint SerialNum { get; private set; }
		public byte ModelType { get; private set; }
		public string ModelName { get; private set; }
		public uint TcoFlags { get; set; }
		public string Driver1 { get; set; }
		public string Driver2 { get; set; }

		/// <summary>
		/// Byte 0 is the command and byte 1 is skipped. Version bytes hold major and minor in their
		/// two nibbles, so 0x35 gives 3.5.
		/// </summary>
		public TachoReaderVersion(byte[] data)
		{
			byte x = data.getb(2);
			FwMajor = (byte)(x >> 4);
			FwMinor = (byte)(x & 0x0F);
			FwBuild = data.getb(3);
			FwExten = data.getb(4);

			x = data.getb(5);
			HwMajor = (byte)(x >> 4);
			HwMinor = (byte)(x & 0x0F);

			SerialNum = data.getu(6);
			ModelType = data.getb(10);
			int pos = 11;
			// str advances pos past the model name, so TcoFlags and the driver text sit right
			// after it. The driver text starts 4 bytes past pos.
			ModelName = data.str(ref pos).Trim();
			TcoFlags = data.bigu(pos);

			// Drivers are separated by '*'. "A*B" gives A and B, while text with no '*' goes
			// entirely to Driver1 and leaves Driver2 empty.
			var lines = data.str(pos+4).Split('*');
			Driver1 = lines.Length > 0 ? lines[0] : "";
			Driver2 = lines.Length > 1 ? lines[1] : "";
		}
	}

	public class TachoReaderStatus
	{
		public readonly byte s1, s2, s3, s3a;

		public TachoReaderStatus(byte[] data)
		{
			s1  = data.getb(1);
			s2  = data.getb(2);
			s3  = data.getb(3);
			s3a = data.getb(4);
		}

		/// <summary>
		/// Bits 0–4 of s1 are flags and bits 5–7 form ErrorCode (0–7). For example, s1 = 0x62 gives
		/// ErrorCode 3 with AuthenticationOk set.
		/// </summary>
		public bool AuthenticationInProgress { get { return (s1 & 0x01) != 0; } }
		public bool AuthenticationOk         { get { return (s1 & 0x02) != 0; } }
		public bool AuthenticationError      { get { return (s1 & 0x04) != 0; } }
		public bool LoadingFile              { get { return (s1 & 0x08) != 0; } }
		public bool DataReady                { get { return (s1 & 0x10) != 0; } }
		public byte ErrorCode                { get { return (byte)(s1 >> 5); } }
		public bool FileLoaded               { get { return (s2 & 0x01) != 0; } }
		public bool File1Loaded              { get { return (s2 & 0x02) != 0; } }
		public bool File2Loaded              { get { return (s2 & 0x04) != 0; } }
		public bool CardFileLoaded           { get { return (s2 & 0x08) != 0; } }
		public bool FileSent                 { get { return (s2 & 0x10) != 0; } }
		public bool File1Sent                { get { return (s2 & 0x20) != 0; } }
		public bool File2Sent                { get { return (s2 & 0x40) != 0; } }
		public bool CardFileSent             { get { return (s2 & 0x80) != 0; } }
		public byte ExtErrorCode             { get { return s3; } }
		public byte PrevExtErrorCode         { get { return s3a; } }

		/// <summary>
		/// Starts with the four raw bytes in hex, e.g. "01:00:00:00". ErrorCode 0 adds the first
		/// flag that is set, in the order listed. ErrorCode 7 adds a label from ExtErrorCode, and
		/// extended codes not listed leave only the hex text.
		/// </summary>
		public override string ToString()
		{
			string str = FormattableString.Invariant($"{s1:X2}:{s2:X2}:{s3:X2}:{s3a:X2}");
			switch (ErrorCode)
			{
			case  0: return str + (LoadingFile ? " loading" : AuthenticationError ? " auth. error" : AuthenticationInProgress ? (DataReady ? " auth. data" : " auth. in progress") : AuthenticationOk ? " auth. done" : FileLoaded ? " tacho loaded" : File1Loaded ? " card loaded" : File2Loaded ? " card2 loaded" : "");
			case  1: return str + " ign. off 24h";
			case  2: return str + " no auth. in 2h";
			case  3: return str + " no CAN";
			case  4: return str + " can't open";
			case  5: return str + " no auth.";
			case  6: return str + " transfer error";
			case  7: switch (ExtErrorCode){
				case  2: return str + " no comm.";
				case  6: return str + " ign. off";
				case 24: case 48: return str + " timeout";
				case 49: case 50: case 52: return str + " req. error";
				case 51: return str + " tx error";
				case 53: return str + " close error";
				case 54: case 55: case 56: case 57: case 64: return str + " no card";
				}break;
			}
			return str;
		}
	}

	public class TachoReaderRequest
	{
		/// <summary>
		/// The low four bits choose what to read and the high nibble carries options. Several names
		/// share bits: NoTechnical and CancelAll are both 0x80, Confirmed is 0x90 and Refused is
		/// 0xF0.
		/// </summary>
		[Flags]
		public enum R : byte
		{
			Memory =  1 << 0,
			Card1  =  1 << 1,
			Card2  =  1 << 2,
			ExtCard=  1 << 3,
			NoActivities = 1 << 4,
			NoErrors     = 1 << 5,
			NoSpeed      = 1 << 6,
			NoTechnical  = 1 << 7,
			CancelAll    = 1 << 7,
			Confirmed    = 1 << 4 | 1 << 7,
			Refused      = 0xF << 4,
		}
		public R Request { get; set; }
		public DateTime Start { get; set; }
		public DateTime End { get; set; }

		public bool Refused   { get { return Request == R.Refused; } }
		/// <summary>
		/// Refused compares the whole byte, while Confirmed masks only the high nibble. So 0x91
		/// counts as Confirmed, and 0xF0 counts as Refused but not Confirmed.
		/// </summary>
		public bool Confirmed { get { return (Request & R.Refused) == R.Confirmed; } }

		public TachoReaderRequest() { Request = R.Memory; Start = End = Packet.UnixEpoch; }
		public TachoReaderRequest(R request) { Request = request; Start = End = Packet.UnixEpoch; }
		public TachoReaderRequest(byte[] data)
		{
			Request = (R)data.getb(1);
			Start = Packet.UnixEpoch.AddSeconds(data.getu(2));
			End = Packet.UnixEpoch.AddSeconds(data.getu(6));
		}

		/// <summary>
		/// Writes one request byte and then Start and End as 4-byte seconds since the Unix epoch.
		/// The constructors set both to the epoch by default, which writes 0.
		/// </summary>
		public void Build(Stream s)
		{
			s.b((byte)Request);
			s.u((uint)(Start - Packet.UnixEpoch).TotalSeconds);
			s.u((uint)(End - Packet.UnixEpoch).TotalSeconds);
		}
	}

	public class TachoReaderData
	{
		private byte type;
		public ushort PacketNumber { get; set; }
		/// <summary>
		/// The low five bits hold T and the setter keeps bits 5–7. For example, type = 0x61 gives
		/// Type Data, Repeat true and Last true.
		/// </summary>
		public T Type { get { return (T)(this.type & ~0xE0); } set { this.type = (byte)((this.type & 0xE0) | (byte)value); } }
		public bool Repeat { get { return (this.type & 0x20) != 0; } set { BitUtils.SetBit(ref this.type, 0x20, value); } }
		public bool Last { get { return (this.type & 0x40) != 0; } set { BitUtils.SetBit(ref this.type, 0x40, value); } }
		public byte[] Data { get; set; }

		public TachoReaderData() { this.PacketNumber = 0xFFFF; }
		public TachoReaderData(T type) { this.Type = type; this.PacketNumber = 0xFFFF; }
		public TachoReaderData(T type, ushort pn) { this.Type = type; this.PacketNumber = pn; }
		/// <summary>
		/// Data is filled only for Read replies, from a one-byte length at offset 4 followed by
		/// that many bytes. A length of 0 leaves Data null.
		/// </summary>
		public TachoReaderData(byte[] data)
		{
			this.type = data.getb(1);
			this.PacketNumber = data.getw(2);
			if (data.getb(0) != (int)TachoReader.CMD.Read)
				return;
			var len = data.getb(4);
			if (len > 0)
			{
				this.Data = new byte[len];
				Array.Copy(data, 5, this.Data, 0, len);
			}
		}

		public void BuildRead(Stream s)
		{
			s.b(this.type).w(this.PacketNumber);
		}

		/// <summary>
		/// Data must not be null here. Its length goes out as one byte ahead of the bytes
		/// themselves, while BuildRead sends only the type and packet number.
		/// </summary>
		public void BuildWrite(Stream s)
		{
			s.b(this.type).w(this.PacketNumber).b(this.Data.Length).Write(this.Data);
		}

		public enum T : byte
		{
			Status        = 0,
			Data          = 1,
			File          = 2,
			Card1         = 3,
			Card2         = 4,
			Authorisation = 0x10,
		}
	}
}
