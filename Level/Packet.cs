namespace Level
{
	using System;
	using System.IO;
    using System.Collections.Generic;
	using System.Security.Cryptography;
	using Solvario;
		/// <summary>
	/// Base class for exchange packets
	/// </summary>
	public class Packet : EventArgs, ILevelSecurityProvider
	{
		/// <summary>
		/// Raw packet data, head and terminator bytes should not be included
		/// </summary>
		protected internal byte[] raw;

		/// <summary>
		/// Level security provider for this packet
		/// </summary>
		protected internal ILink link;

		/// <summary>
		/// Create time
		/// </summary>
		protected internal DateTime time;

		/// <summary>
		/// Send time
		/// </summary>
		protected internal DateTime stime;

		/// <summary>
		/// Level security description
		/// </summary>
		protected internal LevelSecurity lsec;

		/// <summary>
		/// Device Id
		/// </summary>
		protected internal uint devid;

		/// <summary>
		/// Checksum
		/// </summary>
		protected internal uint checksum;

		/// <summary>
		/// Packet payload decode
		/// </summary>
		protected internal Payload payload;

		/// <summary>
		/// Service name
		/// </summary>
		protected internal string sname;

		/// <summary>
		/// Packet service code
		/// </summary>
		protected internal SERVICE service;

		/// <summary>
		/// Packet state
		/// </summary>
		protected internal PacketState state;

		/// <summary>
		/// Configuration code
		/// </summary>
		protected internal PacketCode conf;

		/// <summary>
		/// User byte (prefix USR)
		/// </summary>
		protected internal byte user;

		/// <summary>
		/// Accepting packet link
		/// </summary>
		protected internal Packet acc;

		/// <summary>
		/// Content flags
		/// </summary>
		protected internal Flags32 flg;

		/// <summary>
		/// Include mark in packet
		/// </summary>
		public const uint fMark   = 0x001;

		/// <summary>
		/// Include password in packet
		/// </summary>
		public const uint fPsw    = 0x002;

		/// <summary>
		/// Set group access group mask in packet
		/// </summary>
		public const uint fSetA   = 0x004;

		/// <summary>
		/// Clear group access in packet
		/// </summary>
		public const uint fClrA   = 0x008;

		/// <summary>
		/// Channel ID
		/// </summary>
		public const uint fChnl   = 0xFF000000;

		/// <summary>
		/// User tag
		/// </summary>
		public object tag;

		/// <summary>
		/// Data set array. Should be empty array instead of null if packet has no embedded data.
		/// </summary>
		protected internal byte[] data = ARR.EmptyByteArray;

		/// <summary>
		/// Create duplicate of Packet
		/// </summary>
		/// <param name="src"></param>
		public Packet(Packet src)
		{
			stime = time = DateTime.UtcNow;
			lsec = src.lsec;
			devid = src.devid;
			service = src.service;
			user = src.user;
			conf = src.conf;
			payload = src.payload;
			data = src.data;
			raw = src.raw;
		}

		/// <summary>
		/// Create exaclty the same packet instance
		/// </summary>
		/// <returns>Actual type of packet</returns>
		public virtual Packet Clone()
		{
			return new Packet(this);
		}

		/// <summary>
		/// Create received packet from raw byte array
		/// </summary>
		/// <param name="raw">Eiteher raw packet or payload; head and terminator bytes are not included in raw array</param>
		public Packet(ILink sp, byte[] raw) : this(sp, raw, 0, false) { }
		public Packet(ILink sp, byte[] raw, PROTOCOL hint) : this(sp, raw, hint, false) { }

		/// <summary>
		/// Parsing constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="raw">Packet raw bytes (not including head or terminator)</param>
		/// <param name="silent">It true don't throw exceptions and decode payload</param>
		protected Packet(ILink sp, byte[] raw, PROTOCOL hint, bool silent)
		{
			state = PacketState.Received;
			link = sp;
			stime = time = DateTime.UtcNow;

			// Check for empty incomming packet
			if (raw == null)
			{
				if (silent) return;
				throw new ArgumentNullException("raw");
			}
			this.raw = raw;

			// Too short packets?
			if (raw.Length < 2)
			{
				if (silent) return;
				TooShort();
				return;
			}

			// ASCII framing is chosen only when the first byte is the 0x05 head and the second is
			// one of the direction bytes 128, 160 or 192. Everything else, and every tunnel
			// packet, is parsed as binary or AES.
			if (hint == PROTOCOL.Tunnel || raw[0] != 0x05 || (raw[1] != 128 && raw[1] != 160 && raw[1] != 192))
			{
				// Binary or AES packet
				int i, j, k;

				// Level 2.0 tunneling
				if (hint == PROTOCOL.Tunnel)
				{
					// In tunnel mode the head is a full four-byte big-endian device id taken as
					// is, with no offset.
					i = 4;
					if (raw.Length < i)
					{
						if (silent) return;
						TooShort();
						return;
					}

					// Get device Id from head
					devid = ARR.bigu(raw, 0);
				}

				// Two byte device id
				else if ((raw[0] & 0x80) == 0)
				{
					i = 2;
					// Get device Id from head
					devid = (((uint)raw[0] << 8) | (uint)raw[1]) + 7560000;
				}

				// Three byte device id
				else if ((raw[0] & 0x40) == 0)
				{
					i = 3;
					if (raw.Length < i)
					{
						if (silent) return;
						TooShort();
						return;
					}
					devid = ((uint)raw[0] << 16) +
							((uint)raw[1] << 8) +
							((uint)raw[2]);
					// Three-byte ids start at 0x800000. Values below 0x900000 map onto base
					// 7590000, so 0x800005 gives 7590005. Values from 0x900000 map onto base
					// 70000000, so 0x900005 gives 70000005. The uint arithmetic wraps, but the
					// final result is the same.
					if (devid < 0x900000) devid -= 0x800000 - 7590000; else devid += 70000000 - 0x900000;
				}

				// Four byte device id
				else
				{
					i = 4;
					if (raw.Length < i)
					{
						if (silent) return;
						TooShort();
						return;
					}
					// Four-byte ids have both top bits set. 0xC0000000 maps to 73000000, so
					// 0xC0000010 gives 73000016.
					devid = (uint)(((raw[0]<<24)|(raw[1]<<16)|(raw[2]<<8)|(raw[3])) - 0xC0000000L + 73000000L);
				}

				// Find level security description
				lsec = sp.GetLevelSecurity(devid);

				// Checking device id
				if (lsec == null)
				{
					if (silent) return;
					Denied();
					return;
				}

				// Copy parsed data
				byte[] buf = raw;
		
				// AES packet
				if (lsec.Protocol == PROTOCOL.AES)
				{
					// Raw packet must hold at least the checksum
					if (raw.Length < i+2)
					{
						if (silent) return;
						TooShort();
						return;
					}
					// Only the bytes after the id head are encrypted. They are decrypted into a
					// new buffer so that raw keeps the received bytes.
					buf = new byte[raw.Length - i];

					// AES decription
					lsec.Cipher.dmsg(buf, 0, raw, i, raw.Length-i);

					// Check CRC
					ushort check = ARR.bigw(buf, 0);
					// After decryption, the first two bytes are a big-endian crc16 of the rest of
					// the buffer. The service follows at offset 2 of the decrypted buffer, not at
					// the head length.
					i = 2;
					checksum = check;
					if (check != CRC.crc16c(buf, 2, buf.Length - 2))
					{
						if (silent) return;
						BadCrc();
						return;
					}
				}

				// Normal header
				else if (lsec.Protocol != PROTOCOL.Packet && lsec.Protocol != PROTOCOL.Tunnel) lsec = LevelSecurity.Packet;

				// Get service header
				if (buf.Length > i)
				{
					// With no byte after the head, service stays at its default and data stays
					// empty.
					service = (SERVICE)buf[i++];
				}

				// Channel prefix
				if (service == SERVICE.chnl)
				{
					if (buf.Length <= i+1)
					{
						if (silent) return;
						TooShort();
						return;
					}
					// A channel prefix puts the channel number in the user byte and the real
					// service in the next byte. Two bytes must follow the prefix.
					user = buf[i++];
					service = (SERVICE)buf[i++];
				}

				// Negative answer
				if (service == SERVICE.negative)
				{
					if (buf.Length <= i+1)
					{
						if (silent) return;
						TooShort();
						return;
					}
					// A negative answer carries the original service followed by the response
					// code, which is stored in conf.
					service = (SERVICE)buf[i++];
					conf = (PacketCode)buf[i++];
				}

				// Simple specification
				if (service == SERVICE.specReq || service == SERVICE.specAns)
				{
					if (buf.Length <= i)
					{
						if (silent) return;
						TooShort();
						return;
					}
					// Spec services combine with the next byte into a two-byte service code. The
					// prefix becomes the high byte.
					service = (SERVICE)(((int)service<<8) | buf[i++]);
				}

				// Copy payload
				if (i < buf.Length)
				{
					// data is replaced only when payload bytes remain. Otherwise it keeps the
					// shared empty array, never null.
					data = new byte[buf.Length - i];
					ARR.CopyTo(buf, i, data, 0, data.Length);
				}
			}
			else
			{
				// ASCII packet
				if (raw.Length < 11)
				{
					if (silent) return;
					TooShort();
					return;
				}

				// Copy another array with quotation resolved
				byte[] buff = new byte[raw.Length];

				// CRC
				byte crc = 0;
				// m counts unquoted bytes in buff, and i starts at 1 to skip the 0x05 head. The
				// first byte stored is the direction byte.
				int m = 0;
				int i = 1;
				int stop = raw.Length;
				while (i < stop)
				{
					// End of packet
					byte c = raw[i++];
					// A 0x0A byte is the terminator. It is never part of the checksum or the
					// buffer.
					if (c == 10) break;

					// No stop yet
					if (i == stop)
					{
						if (silent) return;
						BadEnd();
						return;
					}

					// Unquotation
					if (c == 9)
					{
						// 0x09 escapes the next byte, which is sent XORed with 0x20. For example,
						// the pair 0x09 0x25 decodes to 0x05.
						if (i >= raw.Length)
						{
							if (silent) return;
							BadEnd();
							return;
						}
						c = (byte)(raw[i++] ^ 0x20);
					}

					// Append raw data to bufer
					crc = (byte)(crc + c);
					buff[m++] = c;
				}

				// Check minimal packet length
				if (m < 9)
				{
					if (silent) return;
					TooShort();
					return;
				}

				// Check CRC
				checksum = buff[m-1];
				if (crc != 0)
				{
					if (silent) return;
					BadCrc();
					return;
				}

				// It's GB0607 packet
				devid = ARR.bigu(buff, 4);
				if (sp!=null)
				{
					lsec = sp.GetLevelSecurity(devid);

					// Check device Id (and if server AES)
					if (lsec == null || lsec.Protocol == PROTOCOL.AES)
					{
						if (silent) return;
						Denied();
						return;
					}
					// A plain Packet descriptor is replaced by the shared Stream descriptor, so later
					// replies use ASCII framing.
					if (lsec.Protocol == PROTOCOL.Packet) lsec = LevelSecurity.Stream;
				}

				// Decode service header
				service = (SERVICE)buff[1];
				conf    = (PacketCode)buff[3];

				// Decrement packet length
				m -= 9;
				i = 8;
				if (service == SERVICE.specReq || service == SERVICE.specAns)
				{
					if (m > 0)
					{
						service = (SERVICE)(((int)service << 8) | buff[i++]);
						--m;
					}
					else if (conf == 0)
					{
						if (silent) return;
						TooShort();
						return;
					}
				}

				if (m > 0)
				{
					// Copy packet data payload
					data = new byte[m];
					ARR.CopyTo(buff, i, data, 0, m);
				}
			}

			// Payload parse
			if (!silent)
			{
				// Create payload structures
				CreatePayload();

				// Parse payload
				ParsePayload();
				return;
			}

			// Silent nested catch
			silentPayload();
		}

		/// <summary>
		/// Parse data silently
		/// </summary>
		private void silentPayload()
		{
			try
			{
				// Create payload
				CreatePayload();
				ParsePayload();
			}
			catch { }
		}

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="flg">Pakcet prefixes</param>
		/// <param name="lsec">Security parameters</param>
		/// <param name="devid">Destination device id</param>
		/// <param name="service">Service code</param>
		/// <param name="payload">Service payload content</param>
		public Packet(uint flg, LevelSecurity lsec, uint devid, SERVICE service, Payload payload)
		{
			stime = time = DateTime.UtcNow;
			this.lsec = lsec;
			this.devid = devid;
			this.service = service;
			// The top byte of the flags (fChnl) is the channel number and becomes the user byte.
			// Zero means no channel prefix.
			user = (byte)((uint)(this.flg = (Flags32)flg)>>24);

			// Mark setting
			if (lsec.UseMark) PfxMark = true;

			// Serialize data
			MemoryStream ms = new MemoryStream(256);
			if (payload != null)
			{
				this.payload = payload;
				// A payload that already holds serialized bytes is reused as is and not built
				// again.
				if (payload.pdata != null)
				{
					data = payload.pdata;
				}
				else
				{
					// Build payload
					payload.pkt = this;
					payload.Build(ms);
					if (ms.Length > 0)
					{
						data = ms.ToArray();
						// The same stream is reused afterwards for the frame, so it is emptied
						// first.
						ms.SetLength(0);
					}
					payload.pdata = data;
				}
			}

			// Binary full size
			if (lsec.Protocol == PROTOCOL.Packet || lsec.Protocol == PROTOCOL.Tunnel)
			{
				// Channel prefix
				if (user != 0)
				{
					ms.b((byte)SERVICE.chnl);
					ms.b(user);
				}

				// Device id mark
				if (PfxMark)
				{
					ms.b((byte)SERVICE.mark);
					// This is the inverse of the parsing constructor. For example, 7560258 is
					// written as 0x0102, and 7590005 as 0x800005. Ids at or above 70000000 are
					// written from 0x900000, so 70000005 is 0x900005.
					if (devid < 7590000) ms.bigw((ushort)(devid-7560000u)); else ms.big3(devid < 70000000 ? devid+0x800000-7590000u : devid-70000000u+0x900000);
				}

				// Security parameters - password / set access groups
				if (PfxSetAcc)
				{
					// Set-access and password prefixes both carry the password as a
					// zero-terminated string. Set-access takes precedence when both flags are set.
					ms.b(SERVICE.access).str(lsec.Password).b(0);
				}
				else if (PfxPsw)
				{
					ms.b(SERVICE.psw).str(lsec.Password).b(0);
				}
				if (PfxClrAcc) ms.b((byte)SERVICE.clrAccess);

				// Payload
				if ((ushort)service >= 0x100) ms.b(((ushort)service)>>8);
				ms.b((byte)service);
				ms.Write(data, 0, data.Length);
				raw = ms.ToArray();
			}

			// AES
			else if (lsec.Protocol == PROTOCOL.AES)
			{
				// Compute crc
				ushort crc = 0;

				// Free space for data input (to complete AES blocks)
				int freespace = 13;

				// Data to add before
				if (user!=0)
				{
					// The crc covers the prefixes in the order the decrypting side reads them, but
					// the crc itself is written first.
					crc = CRC.crc16c((byte)SERVICE.chnl, crc);
					crc = CRC.crc16c(user, crc);
					freespace -= 2;
				}

				// Data to add after
				if (PfxMark && devid >= 7560000)
				{
					// CRC for mark
					crc = CRC.crc16c((byte)SERVICE.mark, crc);

					// Device id offset from server base id
					uint i = devid;
					byte a, b, c;
					if (i < 7590000)
					{
						i -= 7560000;
						a = (byte)(i>>8);
						b = (byte)i;
						crc = CRC.crc16c(a, crc);
						crc = CRC.crc16c(b, crc);
						freespace -= 3;
						if ((ushort)service >= 0x100)
						{
							crc = CRC.crc16c((byte)((ushort)service>>8), crc);
							--freespace;
						}
						crc = CRC.crc16c((byte)service, crc);
						crc = CRC.crc16c(data, 0, data.Length, crc);
						// The crc also covers the zero padding that fills the first block, so
						// sender and receiver hash the same 16 bytes. Longer payloads are not
						// padded in the crc.
						for (int j=data.Length; j<freespace; j++) crc = CRC.crc16c(0, crc);
						ms.bigw(crc);
						if (user!=0)
						{
							ms.WriteByte((byte)SERVICE.chnl);
							ms.WriteByte(user);
						}
						ms.WriteByte((byte)SERVICE.mark);
						ms.WriteByte(a);
						ms.WriteByte(b);
					}
					else
					{
						i = i < 70000000 ? i+0x800000-7590000 : i-70000000+0x900000;
						a = (byte)(i>>16);
						b = (byte)(i>>8);
						c = (byte)(i);
						crc = CRC.crc16c(a, crc);
						crc = CRC.crc16c(b, crc);
						crc = CRC.crc16c(c, crc);
						freespace -= 4;
						if ((ushort)service >= 0x100)
						{
							crc = CRC.crc16c((byte)((ushort)service>>8), crc);
							--freespace;
						}
						crc = CRC.crc16c((byte)service, crc);
						crc = CRC.crc16c(data, 0, data.Length, crc);
						for (int j=data.Length; j<freespace; j++) crc = CRC.crc16c(0, crc);
						ms.bigw(crc);
						if (user!=0)
						{
							ms.WriteByte((byte)SERVICE.chnl);
							ms.WriteByte(user);
						}
						ms.WriteByte((byte)SERVICE.mark);
						ms.WriteByte(a);
						ms.WriteByte(b);
						ms.WriteByte(c);
					}
				}

				// No data after
				else
				{
					if ((ushort)service >= 0x100)
					{
						crc = CRC.crc16c((byte)((ushort)service>>8), crc);
						--freespace;
					}
					crc = CRC.crc16c((byte)service, crc);
					crc = CRC.crc16c(data, 0, data.Length, crc);
					for (int j=data.Length; j<freespace; j++) crc = CRC.crc16c(0, crc);
					ms.bigw(crc);
					if (user!=0)
					{
						ms.WriteByte((byte)SERVICE.chnl);
						ms.WriteByte(user);
					}
				}

				// Data
				checksum = crc;
				if ((ushort)service >= 0x100) ms.WriteByte((byte)((ushort)service>>8));
				ms.WriteByte((byte)service);
				ms.Write(data, 0, data.Length);

				// Fill with zeroes up to 16 bytes length
				while (ms.Position < 16)
				{
					ms.WriteByte(0);
				}

				// AES cipher
				raw = ms.ToArray();
				// Encryption is done in place over the whole buffer.
				lsec.Cipher.emsg(raw, 0, raw, 0, raw.Length);
			}

			// ASCII packet
			else
			{
				// Head
				ms.WriteByte(5);

				// Auto/manual
				ms.WriteByte(128);
				// clr starts at 128 to offset the 128 direction byte, which is written raw. Each
				// later byte is subtracted, so the sum of all bytes after the head, including clr,
				// is 0 mod 256. For example, bytes 0x80, 0x10 and 0x20 are followed by checksum
				// 0x50.
				byte clr = 128;

				// Complete header
				if (PfxMark)
				{
					// Direction
					ms.WriteByte((byte)SERVICE.mark);
					clr -= (byte)SERVICE.mark;

					// Service and codes
					WriteProtoByte(ms, lsec.Protocol, user); clr -= user;
					WriteProtoByte(ms, lsec.Protocol, (byte)conf); clr -= (byte)conf;

					// Id number
					uint i = devid;
					byte a, b, c;
					if (i < 7590000)
					{
						i -= 7560000;
						a = (byte)(i>>8);
						b = (byte)i;
						WriteProtoByte(ms, lsec.Protocol, a); clr -= a;
						WriteProtoByte(ms, lsec.Protocol, b); clr -= b;
					}
					else
					{
						i = i < 70000000 ? i+0x800000-7590000 : i-70000000+0x900000;
						a = (byte)(i>>16);
						b = (byte)(i>>8);
						c = (byte)i;
						WriteProtoByte(ms, lsec.Protocol, a); clr -= a;
						WriteProtoByte(ms, lsec.Protocol, b); clr -= b;
						WriteProtoByte(ms, lsec.Protocol, c); clr -= c;
					}

					// Service
					if ((ushort)service >= 0x100)
					{
						a = (byte)((ushort)service>>8);
						WriteProtoByte(ms, lsec.Protocol, a); clr -= a;
					}
					WriteProtoByte(ms, lsec.Protocol, (byte)service); clr -= (byte)service;
				}

				// Simple header
				else
				{
					// Service
					byte a = (byte)((ushort)service >= 0x100 ? (ushort)service>>8 : (ushort)service);
					WriteProtoByte(ms, lsec.Protocol, a); clr -= a;

					// Codes
					WriteProtoByte(ms, lsec.Protocol, user); clr -= user;
					WriteProtoByte(ms, lsec.Protocol, (byte)conf); clr -= (byte)conf;

					// Service second byte
					if ((ushort)service >= 0x100)
					{
						WriteProtoByte(ms, lsec.Protocol, (byte)service); clr -= (byte)service;
					}
				}

				// Payload
				for (int i=0; i<data.Length; i++)
				{
					byte b = data[i];
					WriteProtoByte(ms, lsec.Protocol, b);
					clr -= b;
				}
				checksum = clr;
				WriteProtoByte(ms, lsec.Protocol, clr);

				// Terminator
				ms.WriteByte(10);

				// Store packet
				raw = ms.ToArray();
			}
			ms.Dispose();
		}

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="lsec">Security parameters</param>
		/// <param name="devid">Destination device id</param>
		public Packet(LevelSecurity lsec, uint devid, SERVICE service, Payload payload) : this(0, lsec, devid, service, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(ILevelSecurityProvider sp, uint devid, SERVICE service, Payload payload) : this(sp.GetLevelSecurity(devid), devid, service, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(ILevelSecurityProvider sp, uint devid, SERVICE service) : this(sp.GetLevelSecurity(devid), devid, service, null) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="rx">Receiving packet</param>
		/// <param name="service">Service code</param>
		public Packet(Packet rx, SERVICE service, Payload payload) : this(rx.lsec, rx.devid, service, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="rx">Receiving packet</param>
		/// <param name="service">Service code</param>
		public Packet(Packet rx, SERVICE service) : this(rx.lsec, rx.devid, service, null) { }

		/// <summary>
		/// Packet to transmit constructor (with prefixes)
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(uint flg, ILevelSecurityProvider sp, uint devid, SERVICE service, Payload payload) : this(flg, sp.GetLevelSecurity(devid), devid, service, payload) { }

		/// <summary>
		/// Packet to transmit constructor (prefixes)
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(uint flg, ILevelSecurityProvider sp, uint devid, SERVICE service) : this(flg, sp.GetLevelSecurity(devid), devid, service, null) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="flg">Packet prefixes</param>
		/// <param name="rx">Receiving packet</param>
		public Packet(uint flg, Packet rx, SERVICE service, Payload payload) : this(flg, rx.lsec, rx.devid, service, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="flg">Packet prefixes</param>
		/// <param name="rx">Receiving packet</param>
		public Packet(uint flg, Packet rx, SERVICE service) : this(flg, rx.lsec, rx.devid, service, null) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="lsec">Security parameters</param>
		/// <param name="devid">Destination device id</param>
		public Packet(LevelSecurity lsec, uint devid, Payload payload) : this(0, lsec, devid, payload.SERVICE, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(ILevelSecurityProvider sp, uint devid, Payload payload) : this(sp.GetLevelSecurity(devid), devid, payload.SERVICE, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="rx">Receiving packet</param>
		/// <param name="payload">Service payload content</param>
		public Packet(Packet rx, Payload payload) : this(rx.lsec, rx.devid, payload.SERVICE, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="devid">Destination device id</param>
		public Packet(uint flg, ILevelSecurityProvider sp, uint devid, Payload payload) : this(flg, sp.GetLevelSecurity(devid), devid, payload.SERVICE, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="flg">Packet prefixes</param>
		/// <param name="rx">Receiving packet</param>
		public Packet(uint flg, Packet rx, Payload payload) : this(flg, rx.lsec, rx.devid, payload.SERVICE, payload) { }

		/// <summary>
		/// Packet to transmit constructor
		/// </summary>
		/// <param name="sp">Security provider</param>
		/// <param name="src">Source packet for prefixes</param>
		public Packet(ILevelSecurityProvider sp, uint devid, Packet src) : this((uint)src.flg, sp, devid, src.service, src.payload) { }

		/// <summary>
		/// Dummy parameterless constructor for third party inheritance purpose
		/// </summary>
		protected Packet() {}

		/// <summary>
		/// Return level security descriptor for specified device Id
		/// </summary>
		/// <param name="devid"></param>
		/// <returns></returns>
		public LevelSecurity GetLevelSecurity(uint devid)
		{
			return lsec;
		}

		/// <summary>
		/// Unix epoch 1970-01-01 UTC
		/// </summary>
		public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 2000-01-01 UTC
		/// </summary>
		public static readonly DateTime Year2000 = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 2001-01-01 UTC
		/// </summary>
		public static readonly DateTime Year2001 = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// 2099-01-01 UTC
		/// </summary>
		public static readonly DateTime Year2099 = new DateTime(2099, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Table that maps services into C# payload types
		/// </summary>
		public static Dictionary<SERVICE,Type> PayloadTable = new Dictionary<SERVICE,Type>(64)
		{
			// Device version
			{SERVICE.version,	typeof(Versions)},
			{SERVICE.getID,	typeof(Versions.ID)},

			// Send text message
			{SERVICE.txt,		typeof(TextLoad)},
			{SERVICE.terminal,	typeof(TextLoad)},

			// Request full disconnect
			{SERVICE.access,	typeof(Payload.X)},
			{SERVICE.clrAccess,		typeof(Payload.X)},
			{SERVICE.disconnect,		typeof(Payload.X)},
			{SERVICE.keep,		typeof(Payload.X)},

			// Ping load
			{SERVICE.ping,		typeof(PingLoad)},

			// Get oldest record
			{SERVICE.getLOG,	typeof(ReportState.Old)},
			{SERVICE.llInfo,	typeof(ReportState)},

			// External report read
			{SERVICE.llStart,	typeof(ReportBulk.Old)},
			{SERVICE.llDel,	typeof(Payload.X)},
			{SERVICE.orInner,	typeof(ReportBulk)},
			{SERVICE.orFirst,	typeof(ReportBulk)},
			{SERVICE.orLast,		typeof(ReportBulk)},
			{SERVICE.orOne,		typeof(ReportBulk)},
			{SERVICE.crInner,	typeof(ReportBulk)},
			{SERVICE.crBegin,	typeof(ReportBulk)},
			{SERVICE.crCurrent,	typeof(ReportBulk)},
			{SERVICE.crAlone,	typeof(ReportBulk)},
			{SERVICE.records,		typeof(ReportBulk)},

			// Firmware load
			{SERVICE.openFWS,		typeof(FirmState)},
			{SERVICE.writeFWS,		typeof(FirmReply)},
			{SERVICE.closeFWS,	typeof(Payload.X)},
			{SERVICE.xfRead,		typeof(XfRead)},
			{SERVICE.xfOpen,	typeof(XfState)},
			{SERVICE.xfWrite,	typeof(XfReply)},
			{SERVICE.xfClose,		typeof(XfState)},

			// Configuration
			{SERVICE.openCFG,	typeof(Payload.X)},
			{SERVICE.getCFG,	typeof(CfgRead)},
			{SERVICE.setCFG,	typeof(CfgRead)},
			{SERVICE.getExCFG,	typeof(CfgRead)},
			{SERVICE.setExCFG,	typeof(CfgRead)},
			{SERVICE.closeCFG,	typeof(Payload.X)},
			{SERVICE.getObj,	typeof(GetObject)},
			{SERVICE.setObj,	typeof(SetObject)},
			{SERVICE.smallGPS,	typeof(GpsSmall)},

			// System info
			{SERVICE.status,	typeof(Status)},
			{SERVICE.setIO,		typeof(Payload.X)},
			{SERVICE.getIO,	typeof(IoState)},
			{SERVICE.setCounter,	typeof(Payload.X)},

			// Group switch
			{SERVICE.setGroup,		typeof(SetGroup)},

			// Get memory buffer state
			{SERVICE.mem,	typeof(MemoryState)},

			// Full info
			{SERVICE.getGps,		typeof(GPS)},
			{SERVICE.getGsm,		typeof(GetGsm)},
			{SERVICE.getIGPS,	typeof(IGPS)},
			{SERVICE.runlog,		typeof(RunLog)},

			// Misc
			{SERVICE.getAIN,	typeof(AnalogValues)},
			{SERVICE.listAins,	typeof(AnalogValues2)},
			{SERVICE.owbSearch,	typeof(Payload.X)},
			{SERVICE.owbNew,	typeof(DallasFound)},
			{SERVICE.getKey,		typeof(DallasKeys)},
			{SERVICE.getRTC,		typeof(TimeState)},
			{SERVICE.setRTC,	typeof(TimeState)},

			// Get file
			{SERVICE.gfInner,		typeof(GetFile)},
			{SERVICE.gfFirst,		typeof(GetFile)},
			{SERVICE.gfLast,		typeof(GetFile)},
			{SERVICE.gfOne,		typeof(GetFile)},

			// Some extensions
			{SERVICE.txtMsg,	typeof(TxtMsg)},
			{SERVICE.sleep,		typeof(Payload.X)},
			{SERVICE.specCmd,		typeof(Payload.X)},

			// CAN
			{SERVICE.canConfig,	typeof(CanConfig)},
			{SERVICE.canState,	typeof(CanState)},
			{SERVICE.canBoxCfg,	typeof(CanMessage)},
			{SERVICE.canMessage,	typeof(CanMessage)},
			{SERVICE.canReceive,		typeof(CanReceive)},
			{SERVICE.canCapture,		typeof(CanCapture)},
			{SERVICE.canCaptured,		typeof(CanCapture)},

			// Motion state
			{SERVICE.motionState,	typeof(MotionState)},

			// Sensors
			{SERVICE.sensorData,	typeof(SensorData)},
			{SERVICE.tachoReader,	typeof(TachoReader)}
		};

		/// <summary>
		/// Table that maps services into string names
		/// </summary>
		public static Dictionary<SERVICE, string> ServiceNames = new Dictionary<SERVICE, string>(128)
		{
			// i layer
			{SERVICE.specCmd,		"Internal CMD"},
			{SERVICE.specReq,		"Internal REQ"},
			{SERVICE.specAns,		"Internal ANS"},

			// Device version
			{SERVICE.version,	"Version"},
			{SERVICE.access,	"Access"},
			{SERVICE.clrAccess,		"Disconnect"},
			{SERVICE.getID,	"ID"},

			// Information bit
			{SERVICE.status,	"Status"},
			{SERVICE.setIO,		"Set IO"},
			{SERVICE.getIO,	"IO"},
			{SERVICE.setCFG,	"Write Static CFG"},
			{SERVICE.getCFG,	"Read Static CFG"},
			{SERVICE.readSMS,		"Read SMS"},
			{SERVICE.delSMS,	"Delete SMS"},
			{SERVICE.sendSMS,	"Send SMS"},
			{SERVICE.sendSMSX,	"Send SMS Response"},
			{SERVICE.notify,	"Notify"},
			{SERVICE.ping,		"Ping"},
			{SERVICE.negative,	"Negative Response"},
			{SERVICE.getRTC,		"RTC"},
			{SERVICE.setRTC,	"Set RTC"},
			{SERVICE.getIGPS,	"GPS Internal Data"},
			{SERVICE.runlog,		"Run Log"},
			{SERVICE.getKey,		"DALLAS iButton"},
			{SERVICE.iniCFG,		"Initialize CFG"},

			// Binary data
			{SERVICE.getObj,	"Get Object Data"},
			{SERVICE.setObj,	"Set Object Data"},
			{SERVICE.getAIN,	"Analog Values"},
			{SERVICE.owbSearch,	"DALLAS Device Search"},
			{SERVICE.owbNew,	"DALLAS Device Address"},
			{SERVICE.getGps,		"GPS Data"},
			{SERVICE.getGsm,		"GSM State"},
			{SERVICE.getAdapterID,	"Adapter ID"},
			{SERVICE.setCounter,	"Set Counter"},
			{SERVICE.readExSMS,		"Read SMS v2"},
			{SERVICE.delExSMS,	"Delete SMS v2"},
			{SERVICE.delExSMSX,	"Delete SMS v2 Response"},
			{SERVICE.openCFG,	"Open Configuration"},
			{SERVICE.getExCFG,	"Read Dynamic CFG"},
			{SERVICE.setExCFG,	"Write Dynamic CFG"},
			{SERVICE.closeCFG,	"Close Configuration"},
			{SERVICE.setIniCFG,	"Write INIT CFG"},

			{SERVICE.openFWS,		"Open Firmware Store"},
			{SERVICE.writeFWS,		"Write Firmware"},
			{SERVICE.closeFWS,	"Close Firmware Store"},
			{SERVICE.xfRead,		"Read Extra File"},
			{SERVICE.xfOpen,	"Open Extra File"},
			{SERVICE.xfWrite,	"Write Extra File"},
			{SERVICE.xfClose,		"Close Extra File"},

			{SERVICE.mark,		"Device ID Prefix"},
			{SERVICE.psw,		"Password Prefix"},
			{SERVICE.gaps,		"Report Gaps"},
			{SERVICE.record,		"External Record"},
			{SERVICE.terminal,	"Text Terminal Packet"},
			{SERVICE.listAins,	"Analog Values (v2)"},
			{SERVICE.sensorData,	"Sensor Data"},
			{SERVICE.tachoReader,	"Tacho Reader"},

			// On-line records
			{SERVICE.getLOG,	"Get Oldest Record"},
			{SERVICE.delLOG,	"Delete Oldest Record"},
			{SERVICE.clrLOG,	"Clear LOG"},
			{SERVICE.putLOG,	"Write Record"},
			{SERVICE.closeLOG,	"Close LOG"},
			{SERVICE.sendLOG,	"Send LOG"},
			{SERVICE.openLOG,	"Open LOG"},
			{SERVICE.llMove,	"Move LOG"},
			{SERVICE.llInfo,	"LOG Info"},
			{SERVICE.llStart,	"LOG Data v3"},
			{SERVICE.llStop,	"Stop LOG Transmit"},
			{SERVICE.llDel,	"Delete LOG Portion"},

			{SERVICE.orInner,	"On-line Report Inner"},
			{SERVICE.orFirst,	"On-line Report First"},
			{SERVICE.orLast,		"On-line Report Last"},
			{SERVICE.orOne,		"On-line Report One"},

			{SERVICE.crInner,	"Confirmed Report Inner"},
			{SERVICE.crBegin,	"Confirmed Report Begin"},
			{SERVICE.crCurrent,	"Confirmed Report Current"},
			{SERVICE.crAlone,	"Confirmed Report Alone"},
	
			// Calls
			{SERVICE.makeCall,		"Make Call"},
			{SERVICE.answerCall,	"Answer Call"},
			{SERVICE.dropCall,	"Drop Call"},

			{SERVICE.sleep,		"Sleep"},
			{SERVICE.powerOff,		"Power Off"},
			{SERVICE.setCOM,	"Set COM Speed"},
			{SERVICE.setTacho,		"Set Tacho"},
			{SERVICE.setGroup,		"Set Group Switch"},
			{SERVICE.keep,		"Keep Alive / Connect / GPS Big Data"},
			{SERVICE.disconnect,		"Disconnect"},
			{SERVICE.reset,		"Reset"},
			{SERVICE.mem,	"Memory"},
			{SERVICE.txt,		"Text Packet"},
			{SERVICE.smallGPS,	"GPS Small Data"},
			{SERVICE.relGPS,	"GPS Data with Relative Time"},
			{SERVICE.latlon,"GPS Latitude and Longitude"},

			{SERVICE.gfInner,		"Get File Inner"},
			{SERVICE.gfFirst,		"Get File First"},
			{SERVICE.gfLast,		"Get File Last"},
			{SERVICE.gfOne,		"Get File One"},

			// Extensions
			{SERVICE.txtMsg,	"Text Message"},
			{SERVICE.order,"Fleet Order"},
			{SERVICE.orderSta,"Fleet Order Status"},

			{SERVICE.canConfig,	"CAN Config"},
			{SERVICE.canState,	"CAN State"},
			{SERVICE.canBoxCfg,	"CAN Box Config"},
			{SERVICE.canMessage,	"CAN Message"},

			{SERVICE.canReceive,		"CAN Receive"},
			{SERVICE.canCapture,		"CAN Capture"},
			{SERVICE.canCaptured,		"CAN Captured"},

			// Sensors
			{SERVICE.motionState,	"Motion State"}
		};

		/// <summary>
		/// Creation date
		/// </summary>
		public DateTime Created
		{
			get { return time; }
			set { time = value; }
		}

		/// <summary>
		/// Sent time
		/// </summary>
		public DateTime SentTime
		{
			get { return stime; }
			set { State = PacketState.Sent; stime = value; }
		}

		/// <summary>
		/// Accepted packet
		/// </summary>
		public Packet Accepted
		{
			get { return acc; }
			set { acc = value; }
		}

		/// <summary>
		/// Data source link
		/// </summary>
		public ILink Link
		{
			get { return link; }
			set { link = value; }
		}

		/// <summary>
		/// Transfer state of packet data connection
		/// </summary>
		public PacketState State
		{
			get { return state; }

			set
			{
				// The state sign is sticky. Positive values (received) and negative values (sent)
				// can only replace a state of the same sign or zero, so a received packet can
				// never be marked sent.
				if ((value > 0 && state >= 0) || (value < 0 && state <= 0)) state = value;
			}
		}

		/// <summary>
		/// Incomming packet (received from datalogger)
		/// </summary>
		public bool Incomming
		{
			get { return state > 0; }
			// Setting Incomming to false after receipt is ignored by the State guard.
			set { State = (value) ? PacketState.Received : PacketState.Sent; }
		}

		/// <summary>
		/// Throws if packet data can no longer be modified (packet was sent or received)
		/// </summary>
		protected void CheckWrite()
		{
			// Only packets that are neither sent nor received (state 0) may be changed.
			if (state != 0) throw new InvalidOperationException("Data can by modified between creation and sending only");
		}

		/// <summary>
		/// Security layer of packet
		/// </summary>
		public LevelSecurity Security
		{
			get { return lsec; }
			set { CheckWrite(); lsec = value; }
		}

		/// <summary>
		/// Packet payload data
		/// </summary>
		public byte[] Data
		{
			get { return data; }
			set { CheckWrite(); data = value; }
		}

		/// <summary>
		/// Raw packet data between head and terminator
		/// </summary>
		public byte[] Raw
		{
			get { return raw; }
			set { CheckWrite(); raw = value; }
		}

		/// <summary>
		/// Device id
		/// </summary>
		public uint DeviceId
		{
			get { return devid; }
			set
			{
				// Setting the id on a packet whose id is still 0 is always allowed. The parser
				// relies on this for text and UBX packets, which get the last seen id.
				if (devid != value) { if (devid != 0) CheckWrite(); devid = value; }
			}
		}

		/// <summary>
		/// Packet service
		/// </summary>
		public SERVICE Service
		{
			get { return service; }
			set { CheckWrite(); service = value; }
		}

		/// <summary>
		/// Packet single byte service
		/// </summary>
		public SERVICE ServiceSimple
		{
			get { return (SERVICE)ServiceByte; }
		}

		/// <summary>
		/// Packet service byte
		/// </summary>
		public byte ServiceByte
		{
			// A two-byte service reports its high byte here, and a one-byte service reports
			// itself.
			get { return (ushort)service < 0x100 ? (byte)service : (byte)((ushort)service>>8); }
		}

		/// <summary>
		/// Packet service byte number two
		/// </summary>
		public byte ServiceExByte
		{
			get { return (ushort)service < 0x100 ? (byte)0 : (byte)service; }
		}

		/// <summary>
		/// Response/ Configuration code
		/// </summary>
		public PacketCode ConfCode
		{
			get { return conf; }
			set { CheckWrite(); conf = value; }
		}

		/// <summary>
		/// Additional user data
		/// </summary>
		public byte UserByte
		{
			get { return user; }
			set { CheckWrite(); user = value; }
		}

		/// <summary>
		/// Packet payload decoding (at least packet parsing ASCII data)
		/// </summary>
		public Payload Payload
		{
			get { return payload; }
			set { CheckWrite(); payload = value; }
		}

		/// <summary>
		/// Packet serialization flags (MARK, PSW, SETA...)
		/// </summary>
		public Flags32 Flags
		{
			get { return flg; }
		}

		/// <summary>
		/// Send unique device id in packet
		/// </summary>
		public bool PfxMark
		{
			get { return flg[fMark]; }
			set
			{
				CheckWrite();
				flg[fMark] = value;
			}
		}

		/// <summary>
		/// Send password in packet
		/// </summary>
		public bool PfxPsw
		{
			get { return flg[fPsw]; }
			set { CheckWrite(); flg[fPsw] = value; }
		}

		/// <summary>
		/// Send in set access in packet
		/// </summary>
		public bool PfxSetAcc
		{
			get { return flg[fSetA]; }
			set { CheckWrite(); flg[fSetA] = value; }
		}

		/// <summary>
		/// Send clear access in packet
		/// </summary>
		public bool PfxClrAcc
		{
			get { return flg[fClrA]; }
			set { CheckWrite(); flg[fClrA] = value; }
		}

		/// <summary>
		/// Packet well formed and have no negative response
		/// </summary>
		/// <returns>true if packet have no errors, i.e. not corrupted and not negative</returns>
		public virtual bool Good
		{
			get
			{
				return conf == 0 && !Corrupted;
			}
		}

		/// <summary>
		/// Packet is correct in structure and does not have data mark bytes
		/// </summary>
		/// <returns>Packet is correct and not marked by zeroes</returns>
		public virtual bool Corrupted
		{
			get
			{
				// A decoded payload decides corruption. Without one, a negative answer is not
				// corrupted, and any nonzero data byte counts as corrupted. Empty data counts as
				// not corrupted.
				if (payload != null) return payload.Corrupted;
				if (conf != 0) return false;
				foreach (byte b in data) if (b != 0) return true;
				return false;
			}
		}

		/// <summary>
		/// Full service name
		/// </summary>
		public virtual string ServiceName
		{
			get
			{
				// The name is looked up once and cached. Unknown services get "Unknown", which is
				// also cached.
				if (sname == null) ServiceNames.TryGetValue(service, out sname);
				if (sname == null) sname = "Unknown";
				return sname;
			}
		}

		/// <summary>
		/// Argument is null exception
		/// </summary>
		/// <param name="param">Name of the parameter (variable name)</param>
		public static void Null(string param)
		{
			throw new ArgumentNullException(param);
		}

		/// <summary>
		/// Packet is too short
		/// </summary>
		public static void TooShort()
		{
			throw new Packet.ParseError("Too short");
		}

		/// <summary>
		/// Access denied
		/// </summary>
		public static void Denied()
		{
			throw new Packet.ParseError("Denied");
		}

		/// <summary>
		/// Packet checksum is invalid
		/// </summary>
		public static void BadCrc()
		{
			throw new Packet.ParseError("Bad crc");
		}

		/// <summary>
		/// Terminator expected
		/// </summary>
		public static void BadEnd()
		{
			throw new Packet.ParseError("Bad terminator");
		}

		/// <summary>
		/// Head expected
		/// </summary>
		public static void BadHead()
		{
			throw new Packet.ParseError("Bad head");
		}


		/// <summary>
		/// Byte value should be quoted for protocol
		/// </summary>
		/// <param name="proto">Security protocol type</param>
		/// <param name="b">Byte value to quote</param>
		/// <returns>True if value should be quoted</returns>
		public static bool IsPrefixed(PROTOCOL proto, byte b)
		{
			switch(proto)
			{
				// GB060 escapes every control byte below 0x20. Other protocols escape only the
				// head, escape and terminator bytes.
				case PROTOCOL.GB060: return b < 0x20;
				default: return b == 0x05 || b == 0x09 || b == 0x0A;
			}
		}

		/// <summary>
		/// Write byte quoting for protocol
		/// </summary>
		/// <param name="s">Target stream</param>
		/// <param name="proto">Security protocol type</param>
		/// <param name="b">Byte to write</param>
		public static void WriteProtoByte(Stream s, PROTOCOL proto, byte b)
		{
			if (IsPrefixed(proto, b))
			{
				// The XOR with 0x20 keeps the escaped byte out of the reserved set. For example,
				// 0x0A becomes 0x09 0x2A.
				s.WriteByte(0x09);
				s.WriteByte((byte)(b ^ 0x20));
			}
			else s.WriteByte(b);
		}

		/// <summary>
		/// Returns decoded time from Packet Payload Content
		/// </summary>
		/// <param name="p2time">Decoded Value</param>
		/// <returns>DateTime</returns>
		public static DateTime ConvertP2Time(uint p2time)
		{
			// This is a mixed-radix count of seconds, minutes, hours, day (base 32), month (base
			// 13) and years since 2000. For example, 38793600 decodes to 2001-01-01 00:00:00 UTC.
			int seconds = (int)(p2time % 60); p2time /= 60;
			int minutes = (int)(p2time % 60); p2time /= 60;
			int hours = (int)(p2time % 24); p2time /= 24;
			int day = (int)(p2time % 32); p2time /= 32;
			int month = (int)(p2time % 13); p2time /= 13;
			int year = (int)p2time + 2000;

			// Day and month value 0 cannot be built into a date, so they become 1. Any other
			// impossible date (such as day 31 in a 30-day month) falls back to Year2000.
			if (day == 0) day = 1;
			if (month == 0) month = 1;

			try {return new DateTime(year, month, day, hours, minutes, seconds, DateTimeKind.Utc);}
			catch {return Year2000;}
		}

		/// <summary>
		/// Returns decoded time from DateTime Content
		/// </summary>
		/// <param name="time">Decoded Value</param>
		/// <returns>uint</returns>
		public static uint ConvertP2Time(DateTime time)
		{
			// Inputs are clamped to 2000 to 2099 because only year % 100 is stored. For example,
			// 2001-01-01 00:00:00 encodes as ((1*13+1)*32+1)*24*3600 = 38793600.
			if (time.Kind == DateTimeKind.Local) time = time.ToUniversalTime();
			if (time < Year2000) time = Year2000; else if (time > Year2099) time = Year2099;
			return (uint)(((((time.Year % 100) * 13 + time.Month) * 32 + (uint)time.Day) * 24 + (uint)time.Hour) * 60 + (uint)time.Minute) * 60 + (uint)time.Second;
		}

		/// <summary>
		/// Process mutual accepts
		/// </summary>
		/// <param name="rx">Answer packet</param>
		/// <param name="result">Packet matches</param>
		/// <returns>True if packets matches</returns>
		protected bool ProcessAccepts(Packet rx, bool result)
		{
			if (!result) return false;
			// Links are only made between an outgoing request and an incoming answer, and an
			// existing link is never overwritten.
			if (rx.Incomming == Incomming || !rx.Incomming) return true;
			if (acc == null) acc = rx;
			if (rx.acc == null) rx.acc = this;
			return true;
		}

		/// <summary>
		/// Check accepting of this packet by rx packet
		/// </summary>
		/// <param name="rx">Received packet</param>
		/// <returns>True if packet accepts input</returns>
		public virtual bool Accepts(Packet rx)
		{
			// Without a payload, an answer matches on equal service. A negative answer also
			// matches when its cmd/req/ans service equals the high byte of this two-byte service.
			return ProcessAccepts(rx, payload != null ?
				payload.Accepts(rx) :
				rx.service == service || (rx.conf > 0 && (ushort)service >= 0x100 && rx.service >= SERVICE.specCmd && rx.service <= SERVICE.specAns &&	((ushort)service>>8) == (ushort)rx.service));
		}

		/// <summary>
		/// Payload creation functions
		/// </summary>
		/// <returns></returns>
		protected virtual void CreatePayload()
		{
			// Do not create payload for configuration error answers
			if (conf != 0) return;

			// Create payload if services uses full payload class
			Type t;
			if (PayloadTable.TryGetValue(service, out t))
			{
				// Not X packets and empty data packet
				if (data.Length==0 && typeof(Payload.X).IsAssignableFrom(t)) return;
				// Services missing from PayloadTable get no payload object.
				payload = (Payload)TYPE.New(t);
			}
		}

		/// <summary>
		/// Payload parser
		/// </summary>
		protected void ParsePayload()
		{
			if (payload != null)
			{
				// The payload is tied to this packet and to its data before parsing, so it can
				// read header fields.
				payload.pkt = this;
				payload.pdata = data;
				payload.Parse(data);			
			}
		}

		/// <summary>
		/// Payload builder
		/// </summary>
		/// <param name="s">Output stream</param>
		protected void BuildPayload(Stream s)
		{
			if (payload != null)
			{
				payload.pkt = this;
				payload.Build(s);
			}
		}

		/// <summary>
		/// Print times in local timezone
		/// </summary>
		public static bool PrintInLocalTime = true;

		/// <summary>
		/// Packet to string
		/// </summary>
		/// <returns>Detailed description</returns>
		public override string ToString()
		{
			return STR.Invariant("{0,-8} {1:HH:mm:ss.ff} {2:D8} {3}X{4}",
				link != null ? link.ToString() : "NEW",
				PrintInLocalTime ? stime.ToLocalTime() : stime,
				devid,
				state > 0 ? 'R' : 'T',
				HeaderString());
		}

		/// <summary>
		/// Response code string
		/// </summary>
		/// <param name="conf">Configuration code</param>
		/// <returns>String Value</returns>
		public static string ConfString(PacketCode conf)
		{
			return ConfString(conf, "OK");
		}

		/// <summary>
		/// Response code string
		/// </summary>
		/// <param name="conf">Configuration code</param>
		/// <returns>String Value</returns>
		public static string ConfStrCorr(PacketCode conf)
		{
			return ConfString(conf, "CORRUPTED");
		}

		/// <summary>
		/// Response code string
		/// </summary>
		/// <param name="conf">Configuration code</param>
		/// <returns>String Value</returns>
		public static string ConfStrErr(PacketCode conf)
		{
			return ConfString(conf, "ERROR");
		}

		/// <summary>
		/// Response code string
		/// </summary>
		/// <param name="conf">Configuration code</param>
		/// <param name="ok">string for OK</param>
		/// <returns>String Value</returns>
		public static string ConfString(PacketCode conf, string ok)
		{
			// Dropped and non-existent device
			switch (conf)
			{
				case PacketCode.Lost:			return "LOST";
				case PacketCode.OK:				return ok;
				case PacketCode.False:			return "FALSE";
				case PacketCode.Unsupported:	return "UNSUPPORTED";
				case PacketCode.Denied:			return "DENIED";
				case PacketCode.InvalidParam:	return "INVALID";
				case PacketCode.Overflow:		return "OVERFLOW";
				case PacketCode.NoDevice:		return "NODEVICE";
				case PacketCode.Unexpected:		return "UNEXPECTED";
				case PacketCode.Blocked:		return "BLOCKED";
				case PacketCode.Ahead:			return "AHEAD";
				case PacketCode.WriteDisabled:	return "WRITE-DISABLED";
				case PacketCode.OutOfOrder:		return "OUT-OF-ORDER";
				case PacketCode.CrcError:		return "BAD-CRC";
				case PacketCode.BadDeviceId:	return "BAD-ID";
				case PacketCode.UbxAck:			return "UBX-ACK";
				case PacketCode.UbxNak:			return "UBX-NAK";
			}
			// Codes without a name are shown as their invariant number.
			return conf.ToInvariantString();
		}

		/// <summary>
		/// One-line string
		/// </summary>
		/// <returns>Packet in short form</returns>
		public virtual string HeaderString()
		{
			return (conf != 0) ?
				STR.Invariant("{0:X2} {1:X2}P{2:D4} {3} ({4})",
					(ushort)service,
					(byte)conf,
					data.Length,
					ServiceName,
					ConfString(conf)) :
				STR.Invariant("{0:X2} {1:X2}P{2:D4} {3}",
					(ushort)service,
					(byte)conf,
					data.Length,
					ServiceName);
		}

		/// <summary>
		/// Eavesdropping emulator response parser
		/// </summary>
		public class EmulParser : Parser
		{
			/// <summary>
			/// Parse received packet from bytes
			/// </summary>
			/// <param name="raw">Packet raw input data</param>
			/// <returns>Emulated packet</returns>
			protected override Packet Parse(byte[] raw)
			{
				return new Emul(Link, LevelSecurity.Stream, raw);
			}
		}

		/// <summary>
		/// Bad or negative packet
		/// </summary>
		public class Bad : Packet
		{
			/// <summary>
			/// This packet always corrupted
			/// </summary>
			public override bool Corrupted
			{
				get
				{
					return true;
				}
			}

			/// <summary>
			/// Construct packet from raw data
			/// </summary>
			/// <param name="sp">Level security provider</param>
			/// <param name="raw">Packet raw bytes between head and terminator</param>
			public Bad(ILink sp, byte[] raw) : base(sp, raw, 0, true)
			{
				// The silent base parse never throws, so the state is set to Invalid after
				// whatever fields it managed to fill.
				state = PacketState.Invalid;
			}
		}

		/// <summary>
		/// Packet exception
		/// </summary>
		public class ParseError : Exception
		{
			public ParseError() : base() { }
			public ParseError(string msg) : base(msg) {	}
		}

		/// <summary>
		/// Eavesdropping emulator packet
		/// </summary>
		public class Emul : Packet
		{
			/// <summary>
			/// Make a copy of passed packet
			/// </summary>
			/// <param name="src">Source packet</param>
			public Emul(Packet src) : base(src) { }

			/// <summary>
			/// Create emulated complete packet
			/// </summary>
			/// <param name="lsec">Packet level security description</param>
			/// <param name="devid">Packet device id</param>
			/// <param name="service">Device service</param>
			/// <param name="user">Prefix method</param>
			/// <param name="conf">Configuration method</param>
			/// <param name="payload">Service payload</param>
			public Emul(LevelSecurity lsec, uint devid, SERVICE service, byte user, PacketCode conf, Payload payload)
			{
				stime = time = DateTime.UtcNow;
				this.lsec = lsec;
				this.devid = devid;
				this.service = service;
				this.user = user;
				this.conf = conf;

				// Data payload
				MemoryStream ms = new MemoryStream(256);
				if (payload != null)
				{
					this.payload = payload;

					// Use stored data
					if (payload.pdata != null)
					{
						data = payload.pdata;
					}
					else
					{
						// Build payload data
						BuildPayload(ms);

						// Store raw packet into payload
						if (ms.Length > 0) payload.pdata = data = ms.ToArray();
						ms.SetLength(0);
					}
				}

				// Binary packet
				if (lsec.Protocol == PROTOCOL.Packet || lsec.Protocol == PROTOCOL.AES)
				{
					int axe;
					if (devid < 7590000)
					{
						axe = 2;
						// Ids map back to the head forms read by the parser. For example, 7560258
						// becomes 2 bytes, 70000005 becomes 0x900005 and 73000016 becomes
						// 0xC0000010.
						ms.bigw((ushort)(devid-7560000u));
					}
					else if (devid < 70000000)
					{
						axe = 3;
						ms.big3(devid-7590000u+0x800000);
					}
					else if (devid < 73000000)
					{
						axe = 3;
						ms.big3(devid-70000000u+0x900000);
					}
					else
					{
						axe = 4;
						ms.bigu(devid-73000000u+0xC0000000u);
					}

					// Prefixes
					if (user != 0)
					{
						ms.WriteByte((byte)SERVICE.chnl);
						ms.WriteByte(user);
					}
					if (conf != 0)
					{
						ms.WriteByte((byte)SERVICE.negative);
						ms.WriteByte((ushort)service >= 0x100 ? (byte)((ushort)service>>8) : (byte)service);
						ms.WriteByte((byte)conf);
					}
					else if ((ushort)service >= 0x100)
					{
						ms.WriteByte((byte)((ushort)service>>8));
					}

					// Binary protocol?
					if (lsec.Protocol == PROTOCOL.Packet)
					{
						// Service suffix
						if (conf == 0 || (ushort)service>= 0x100) ms.WriteByte((byte)service);
						ms.Write(data, 0, data.Length);
						raw = ms.ToArray();
					}

					// AES
					else
					{
						int freespace = 13;
						ushort crc = 0;
						if (user != 0)
						{
							crc = CRC.crc16c(user, CRC.crc16c((byte)SERVICE.chnl, crc));
							freespace -= 2;
						}
						if (conf != 0)
						{
							crc = CRC.crc16c((byte)conf, CRC.crc16c((ushort)service >= 0x100 ? (byte)((ushort)service>>8) : (byte)service, CRC.crc16c((byte)SERVICE.negative, crc)));
							freespace -= (ushort)service>=0x100 ? 3 : 2;
						}
						else if ((ushort)service >= 0x100)
						{
							crc = CRC.crc16c((byte)((ushort)service>>8), crc);
							--freespace;
						}
						if (conf == 0 || (ushort)service>= 0x100) crc = CRC.crc16c((byte)service, crc);
						crc = CRC.crc16c(data, 0, data.Length, crc);
						for (int i=data.Length; i<freespace; i++) crc = CRC.crc16c(0, crc);
						checksum = crc;
						// The prefixes are written above; the service suffix follows as in the binary protocol.
						if (conf == 0 || (ushort)service>= 0x100) ms.WriteByte((byte)service);
						ms.Write(data, 0, data.Length);
						// Unlike the transmit constructor, padding here is written into the frame,
						// and encryption starts after the axe id bytes, which stay in clear.
						for (int i=data.Length; i<freespace; i++) ms.WriteByte(0);
						// The crc goes right after the id bytes, before the prefixes, where the parser reads it.
						var body = ms.ToArray();
						raw = new byte[body.Length + 2];
						Array.Copy(body, raw, axe); ARR.bigw(raw, axe, crc); Array.Copy(body, axe, raw, axe + 2, body.Length - axe);
						lsec.Cipher.emsg(raw, axe, raw, axe, raw.Length - axe);
					}
				}

				// ASCII protocol goes here
				else
				{
					// Packet head
					ms.WriteByte(0x05);

					// Direction and OOS
					byte clr = (service == SERVICE.keep || (service >= SERVICE.smallGPS && service <= SERVICE.latlon)) ? (byte)192 : (byte)160;
					byte step = (byte)(-clr);
					ms.WriteByte(clr);

					// Parse service (default prefix)
					clr = (byte)((ushort)service >= 0x100 ? (ushort)service>>8 : (byte)service);

					// Write prefix
					WriteProtoByte(ms, lsec.Protocol, clr);
					step -= clr;

					// Write user prefix
					WriteProtoByte(ms, lsec.Protocol, user);
					step -= user;

					// Write code prefix
					WriteProtoByte(ms, lsec.Protocol, (byte)conf);
					step -= (byte)conf;

					// Write Device Id
					clr = (byte)(devid>>24);
					WriteProtoByte(ms, lsec.Protocol, clr);					
					step -= clr;
					clr = (byte)(devid>>16);
					WriteProtoByte(ms, lsec.Protocol, clr);
					step -= clr;
					clr = (byte)(devid>>8);
					WriteProtoByte(ms, lsec.Protocol, clr);
					step -= clr;
					clr = (byte)devid;
					WriteProtoByte(ms, lsec.Protocol, clr);
					step -= clr;

					// Additional header
					if ((ushort)service >= 0x100)
					{
						clr = (byte)service;
						WriteProtoByte(ms, lsec.Protocol, clr);
						step -= clr;
					}

					// Data body
					for (int i=0; i<data.Length; ++i)
					{
						clr = data[i];
						WriteProtoByte(ms, lsec.Protocol, clr);
						step -= clr;
					}

					// Data checksum
					checksum = step;
					WriteProtoByte(ms, lsec.Protocol, step);

					// Terminator
					ms.WriteByte(0x0A);

					// Emulated packet
					raw = ms.ToArray();
				}			
				ms.Dispose();
			}

			/// <summary>
			/// Construct packet from raw data
			/// </summary>
			/// <param name="link">Source of packet</param>
			/// <param name="lsec">Level security provider</param>
			/// <param name="raw">Packet raw bytes between head and terminator</param>
			public Emul(ILink link, LevelSecurity lsec, byte[] raw)
			{
				state = PacketState.Received;
				stime = time = DateTime.UtcNow;
				this.link = link;
				this.lsec = lsec;

				// Store packet original copy
				if (raw == null) Packet.Null("raw");
				this.raw = raw;
				if (raw.Length < 1) Packet.TooShort();

				// Auto detection of packet kind
				int i = 0;
				// A null descriptor is treated as non-AES.
				bool aes = lsec != null && lsec.Protocol == PROTOCOL.AES;
				bool parseData = true;
				if (aes || raw[0] != 0x05 || (raw[1] != 0x80 && raw[1] != 0xA0 && raw[1] != 0xC0))
				{
					// Binary packet
					byte[] buf = raw;
		
					// AES packet
					if (aes)
					{
						// Copy and decrypt data
						buf = new byte[raw.Length];
						// The whole buffer is decrypted from offset 0, because the emulator input
						// carries no id head.
						lsec.Cipher.dmsg(buf, 0, raw, i, raw.Length);

						// Check CRC
						ushort check = ARR.bigw(buf, 0);
						i = 2;
						if (check != CRC.crc16c(buf, 2, buf.Length-2)) Packet.BadCrc();
					}

					// Other protocol
					else if (lsec.Protocol != PROTOCOL.Packet) lsec = LevelSecurity.Packet;

					// Service code
					if (buf.Length > i) service = (SERVICE)buf[i++];

					// Device id mark prefix
					if (service == SERVICE.mark)
					{
						i += (buf[i] & 0x80)!=0 ? 3 : 2;
						service = (SERVICE)buf[i++];
					}

					// Negative answer
					if (service == SERVICE.negative)
					{
						if (buf.Length <= i+1) Packet.TooShort();
						service = (SERVICE)buf[i++];
						conf    = (PacketCode)buf[i++];
					}
					else if (service == SERVICE.specReq || service == SERVICE.specAns)
					{
						// Simple specification
						if (buf.Length <= i) Packet.TooShort();
						service = (SERVICE)(((int)service << 8) | buf[i++]);
					}

					// Copy payload
					if (i < buf.Length)
					{
						data = new byte[buf.Length - i];
						ARR.CopyTo(buf, i, data, 0, data.Length);
					}
					else
					{
						data = TYPE<byte>.EmptyArray;
					}
				}
				else
				{
					// ASCII packet
					if (raw.Length < 7) Packet.TooShort();

					// Copy another array with quotation resolved
					byte[] buff = new byte[raw.Length];

					// CRC
					byte crc = 0;
					int m = 0;
					int stop = raw.Length;
					for (i = 1; i<stop; )
					{
						// End of packet
						byte c = raw[i++];
						if (c == 10) break;

						// No stop yet
						if (i == stop) Packet.BadEnd();

						// Unquotation
						if (c == 9)
						{
							if (i >= raw.Length) Packet.BadEnd();
							c = (byte)(raw[i++] ^ 0x20);
						}

						// Append raw data to bufer
						crc = (byte)(crc + c);
						buff[m++] = c;
					}

					// Check CRC
					if (crc != 0) Packet.BadCrc();

					// Check minimal packet length
					if (m < 5) Packet.TooShort();

					// It's GB0607 packet
					if (lsec.Protocol == PROTOCOL.Packet) lsec = LevelSecurity.Stream;

					// Decode service header
					service = (SERVICE)buff[1];
					conf    = (PacketCode)buff[3];
					if (service == SERVICE.specReq || service == SERVICE.specAns)
					{
						if (m<=5) TooShort();
						// The emulated ASCII layout has no id bytes. The header is direction,
						// service, user and code, then an optional second service byte, with
						// payload up to the checksum.
						service = (SERVICE)(((int)service << 8) | buff[4]);
						if (m>6)
						{
							// Copy packet data payload
							data = new byte[m-6];
							ARR.CopyTo(buff, 5, data, 0, m - 6);
						}
						else
						{
							data = TYPE<byte>.EmptyArray;
						}
					}
					else if (m>5)
					{
						// Copy packet data payload
						data = new byte[m-5];
						ARR.CopyTo(buff, 4, data, 0, m - 5);
					}
					else
					{
						data = TYPE<byte>.EmptyArray;
					}
				}

			    // Determine service
				switch (service)
				{
					case SERVICE.terminal:
					case SERVICE.orInner:
					case SERVICE.orFirst:
					case SERVICE.orLast:
					case SERVICE.orOne:
					case SERVICE.txt:
						// Only text and report-request services get a payload here. CreatePayload
						// is disabled for emulated packets.
						payload = (service == SERVICE.terminal || service == SERVICE.txt) ? (Payload)(new TextLoad()) : (Payload)(new ReportRequest());
						break;
				}

				// Parse data
				if (payload != null)
				{
					payload.pkt = this;
					if (parseData) payload.Parse(data);
				}
			}

			/// <summary>
			/// Create payload is not applicable for emulator
			/// </summary>
			protected override void CreatePayload()
			{
			}

			/// <summary>
			/// Packet has data in sections
			/// </summary>
			public override bool Corrupted
			{
				get
				{
					if (payload == null) return false;
					return payload.Corrupted;
				}
			}

			/// <summary>
			/// Check packet acceptance for emulation
			/// </summary>
			/// <param name="tx">Request packet</param>
			/// <returns>True iof request and response to emulator</returns>
			public override bool Accepts(Packet tx)
			{
				if (!(payload != null ?
					payload.Accepts(tx) :
					tx.service == service || (tx.conf > 0 && (ushort)service >= 0x100 && tx.service >= SERVICE.specCmd && tx.service <= SERVICE.specAns && ((ushort)service>>8) == (ushort)tx.service)))
					return false;
				if (tx.Incomming == Incomming || tx.Incomming) return true;
				if (acc == null) acc = tx;
				if (tx.acc == null) tx.acc = this;
				return true;
			}
		}

		/// <summary>
		/// Handler delegate for data stream
		/// </summary>
		/// <param name="s">Stream object</param>
		/// <param name="a">Current packet</param>
		public delegate void Event(object s, Packet a);

		/// <summary>
		/// Parser for Level 2 protocols (base class)
		/// </summary>
		public class Parser : Stream
		{
			/// <summary>
			/// Level 2.0 protocol recognizer and parser
			/// </summary>
			public Parser()
			{
				// The buffer limits one frame to 2048 bytes. When it is full, its contents are
				// flushed as text and dropped.
				buf = new byte[2048];
				Master = this;
			}

			/// <summary>
			/// Data link
			/// </summary>
			public ILink Link;

			/// <summary>
			/// Master object to be sent to data parser
			/// </summary>
			public object Master;

			/// <summary>
			/// Stream data receiver
			/// </summary>
			public event Event Rx;

			/// <summary>
			/// Reception stage
			/// </summary>
			protected const int EMPTY = 0;
			/// <summary>
			/// CHAR means text bytes are being collected, and TEXT means a text line just ended.
			/// LEVEL and UBX mean a binary frame head was seen.
			/// </summary>
			protected const int CHAR  = 1;
			protected const int TEXT  = 2;
			protected const int LEVEL = 3;
			protected const int UBX   = 4;

			/// <summary>
			/// Reception stage
			/// </summary>
			protected int stage;

			/// <summary>
			/// Buffer write index
			/// </summary>
			protected int wri;

			/// <summary>
			/// Reception buffer
			/// </summary>
			protected byte[] buf;

			/// <summary>
			/// Last device
			/// </summary>
			protected uint lastDevId;

			/// <summary>
			/// Last text packet
			/// </summary>
			protected bool wasnl;

			/// <summary>
			/// Receive packet from sender
			/// </summary>
			/// <param name="pkt">Packet object</param>
			protected virtual void OnPacket(Packet pkt)
			{
				InvokeUtils.SafeInvoke(Rx, Master, pkt);
			}

			/// <summary>
			/// Packet parsing error
			/// </summary>
			/// <param name="ex">Parsing exception</param>
			protected virtual void OnError(Exception ex)
			{
			}

			/// <summary>
			/// Parse received packet from bytes
			/// </summary>
			/// <param name="raw">Packet raw input data</param>
			/// <returns>Parsed packet</returns>
			protected virtual Packet Parse(byte[] raw)
			{
				return new Packet(Link, raw);
			}

			/// <summary>
			/// Receive data from stream
			/// </summary>
			/// <param name="buffer">Destination data area</param>
			/// <param name="offset">Offset in destination area</param>
			/// <param name="count">Max length of data</param>
			public override void Write(byte[] buffer, int offset, int count)
			{
				while (count > 0)
				{
					// Stop read on maximum packet packet size
					#region End on maximum size
					int j, k, m = wri;
					int maxbuf = buf.Length - wri;
					if (maxbuf > count) maxbuf = count;
					// No room is left and no frame has completed, so the pending text is flushed
					// and the buffer is reset before more bytes are taken.
					if (maxbuf == 0)
					{
						Flush();
						wri = 0;
						stage = EMPTY;
					}
					#endregion
					else
					{
						// Append received data into storage
						#region Append
						ARR.copy(buffer, offset, buf, wri, maxbuf);
						wri += maxbuf;
						offset += maxbuf;
						count -= maxbuf;
						byte[] packet;
						Packet pkt = null;
						#endregion

						// Process buffer contents
						while (m < wri) switch(stage)
						{
							// Checking first char of receive buffer
							#region Chars
							case TEXT:
							case EMPTY:
							case CHAR:
							// Text line completed: start new search
							if (stage == TEXT) stage = EMPTY;
							do
							{
								// A 0x05 or 0xB5 byte always starts a frame, even in the middle of
								// text. Text before it is emitted first.
								if (buf[m] == 0x05) { stage = LEVEL; break; }
								if (buf[m] == 0xB5) { stage = UBX; break; }
								// In EMPTY the scan skips CR, LF and NUL until text starts. In
								// CHAR it runs until a line break ends the text.
								if ((stage == EMPTY) != (buf[m] == 0x0D || buf[m] == 0x0A || buf[m] == 0))
								{
									if (stage == EMPTY) stage = CHAR;
									else { stage = TEXT; break; }
								}
							}
							while ((++m) < wri);
							// Nothing is emitted while text is still open, or when the frame head
							// is at position 0.
							if (stage <= CHAR || m <= 0) break;
							bool newl = false;
							// Trailing line breaks are trimmed, and newl records whether a real CR
							// or LF (not NUL) ended the text.
							for (k = stage > TEXT ? m-1 : m; k >= 0 && (buf[k] == 0x0D || buf[k] == 0x0A || buf[k] == 0); )
							{
								if (buf[k] != 0) newl = true;
								--k;
							}
							// Leading breaks are skipped too. wasnl carries a leading newline into
							// the next text packet, even if this segment turns out empty.
							for (j=0; j<=k && (buf[j] == 0x0D || buf[j] == 0x0A || buf[j] == 0); j++)
							{
								if (buf[j] != 0) wasnl = true;
							}
							if (j <= k)
							{
								packet = new byte[(k+=1)-j];
								Array.Copy(buf, j, packet, 0, k-j);
								try
								{
									// Text and UBX packets carry no device id, so they get the
									// last id seen in a Level frame.
									pkt = new TxtPacket(Link, packet){devid = lastDevId, nlAfter = newl, nlBefore = wasnl};
								}
								catch (Exception ex)
								{
									OnError(ex);
								}
								wasnl = false;
								if (pkt != null)
								{
									OnPacket(pkt);
									pkt = null;
								}
							}
							// Bytes before m are dropped. A frame head found at m moves to the
							// buffer start.
							wri -= m;
							Array.Copy(buf, m, buf, 0, wri);
							m = 0;
							break;
							#endregion

							// Own binary level 2.0 protocol processing
							#region Own level 2.0 protocol
							case LEVEL:

							// Search for packet terminator
							for (; m < wri; ++m)
							{
								// Incorrect header symbol is embedded
								if (m == 1 && buf[1] != 0x80 && buf[1] != 0xA0 && buf[1] != 0xC0)
								{
									stage = CHAR;
									break;
								}

								// Packet terminator
								if (buf[m] == 0x0A)
								{
									// The frame passed to Parse includes the head and terminator
									// bytes.
									packet = new byte[m+=1];
									Array.Copy(buf, packet, m);
									if (m < wri) Array.Copy(buf, m, buf, 0, wri-m);
									wri    -= m;
									m       = 0;
									try
									{
										pkt = Parse(packet);
									}
									catch (Exception ex)
									{
										OnError(ex);
									}
									if (pkt != null)
									{
										// Only successfully parsed Level frames update the device
										// id given to later text and UBX packets.
										lastDevId = pkt.devid;
										OnPacket(pkt);
										pkt = null;
									}
									stage = EMPTY;
									break;
								}
							}
							break;
							#endregion

							// Simple ublox UBX packet recognition
							#region Ublox
							case UBX:
							// m is set to wri so the loop ends and waits for more bytes when the
							// frame is incomplete.
							m = wri;
							if (wri > 1)
							{
								// A 0xB5 not followed by 0x62 is not UBX and is handled as text.
								if (buf[1] != 0x62) { stage = CHAR; break; }
								if (wri >= 8)
								{
									// UBX length is a little-endian payload length at bytes 4 and
									// 5, plus 6 header and 2 checksum bytes. For example, a
									// payload length of 0x0010 gives a 24-byte frame.
									k = 8+(buf[4] | (buf[5] << 8));
									if (wri >= k)
									{
										packet = new byte[m = k];
										Array.Copy(buf, packet, m);
										if (m < wri) Array.Copy(buf, m, buf, 0, wri-m);
										wri    -= m;
										m       = 0;
										try
										{
											pkt = new UbxPacket(Link, packet){devid = lastDevId};
										}
										catch (Exception ex)
										{
											OnError(ex);
										}
										if (pkt != null)
										{
											OnPacket(pkt);
											pkt = null;
										}
										stage = EMPTY;
									}
								}
							}
							break;
							#endregion
						}
					}
				}
			}

			/// <summary>
			/// Flush all packets
			/// </summary>
			public override void Flush()
			{
				// Only pending text in the CHAR stage is emitted. An unfinished binary frame is
				// kept for more input.
				if (stage != CHAR || wri == 0) return;
				int j;
				for (j=0; j<wri && (buf[j] == 0x0D || buf[j] == 0x0A || buf[j] == 0); j++)
				{
					if (buf[j] != 0) wasnl = true;
				}
				if (j < wri)
				{
					byte[] packet = new byte[wri-j];
					Array.Copy(buf, j, packet, 0, wri-j);
					Packet pkt = null;
					try
					{
						pkt = new TxtPacket(Link, packet){devid = lastDevId, nlBefore = wasnl};
					}
					catch (Exception ex)
					{
						OnError(ex);
					}
					wasnl = false;
					if (pkt != null) OnPacket(pkt);
				}
				wri = 0;
				stage = EMPTY;
			}

			/// <summary>
			/// Can we read data from stream?
			/// </summary>
			public override bool CanRead { get { return false; } }

			/// <summary>
			/// Can we seek in stream?
			/// </summary>
			public override bool CanSeek { get { return false; } }

			/// <summary>
			/// Can we write to stream?
			/// </summary>
			public override bool CanWrite { get { return true; } }

			/// <summary>
			/// Total length of stream
			/// </summary>
			public override long Length { get { throw new NotSupportedException(); } }

			/// <summary>
			/// Position in stream
			/// </summary>
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

			/// <summary>
			/// Read from stream
			/// </summary>
			/// <param name="buffer">Destination area</param>
			/// <param name="offset">Offset in destination area</param>
			/// <param name="count">Max length of data to read</param>
			/// <returns></returns>
			public override int Read(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Seek in stream
			/// </summary>
			/// <param name="offset">Relative position</param>
			/// <param name="origin">Origin of seek</param>
			/// <returns></returns>
			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Change stream length
			/// </summary>
			/// <param name="value">New length value</param>
			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}
		}
	}
}
