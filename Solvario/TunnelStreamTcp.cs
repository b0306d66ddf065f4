/*
 * Carries one TCP connection on channel 0 inside the tunnel. The constructor sends an OPEN request
 * with the target address and waits for confirmation; after that, Stream reads and writes are
 * framed as DATA messages. Outgoing bytes gather in a 1024-byte array and leave as one frame when
 * it fills, on Flush, or when a read finds no received data left. Incoming frames are unpacked
 * into an 8192-byte array. The tx array also serves as the lock guarding the outgoing queue, which
 * both reader and writer may flush.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Solvario
{
partial class TunnelStream
{
	public class Tcp : TunnelStream
	{
		protected const byte OPEN = 0x03;
		protected const byte CLOSE = 0x04;
		protected const byte DATA = 0x05;

		protected IPEndPoint address;

		protected int rxi;
		protected int rxn;

		protected int txn;

		protected byte[] tx = new byte[1024];
		protected byte[] rx = new byte[8192];

		public Tcp(string remote, Key128 id, Key128 key, IPEndPoint address)
			: base(remote, id, key)
		{
			this.address = address;
			open();
		}

		public Tcp(EndPoint ep, Key128 id, Key128 key, IPEndPoint address)
			: base(ep, id, key)
		{
			this.address = address;
			open();
		}

		public Tcp(Socket sock, Key128 id, Key128 key, IPEndPoint address)
			: base(sock, id, key)
		{
			this.address = address;
			open();
		}

		public Tcp(Socket sock, EndPoint ep, Key128 id, Key128 key, IPEndPoint address)
			: base(sock, ep, id, key)
		{
			this.address = address;
			open();
		}

		// helpers
		private void open()
		{
			byte[] ip = address.Address.GetAddressBytes();
			ushort port = (ushort)address.Port;

			// The layout is OPEN, channel 0, length, address bytes, then port high and low. For
			// IPv4 and port 8080 that is 03 00 06, four address bytes, 1F 90. write(int) keeps
			// only each value's low byte.
			write(OPEN); write(0);
			write(ip.Length + 2);
			write(ip, 0, ip.Length);
			write(port >> 8); write(port);
			// base.Flush is AesStream's encrypting flush; this class's own Flush would only send a
			// DATA frame.
			base.Flush();

			int v = read();
			if (v != OPEN) {
				throw new BadResponse(OPEN, v, "TCP Open not confirmed");
			}

			v = read();
			if (v != 0) {
				throw new BadResponse(OPEN, -1, "TCP Open with bad channel");
			}
		}

		protected int tcpRead()
		{
			if (rxi < rxn) {
				return rx[rxi++];
			}
			else {
				lock (tx) {
					if (txn != 0) {
						// Pending outgoing data is sent before waiting for a frame, so the peer
						// has what it must answer.
						tcpFlush();
					}
				}
			}

			int n = read();
			if (n < 0) {
				return -1;
			}

			if (n != DATA) {
				throw new BadResponse(-1, n);
			}

			int channel = read();
			if (channel != 0) {
				throw new BadResponse(n, channel);
			}

			int len;
			if ((len = read()) < 0) {
				return -1;
			}
			int d;
			if ((d = read()) < 0) {
				return -1;
			}
			// The length is two bytes, high byte first: 0x01, 0x2C gives 300. Zero and anything
			// over 8192 are rejected before rx is filled.
			len = (len << 8) | d;
			if (len > rx.Length || len == 0) {
				throw new BadResponse(n, -2, len == 0 ? "RX data with zero length" : "RX data too big");
			}

			rxn = rxi = 0;
			do {
				// read may return fewer bytes than asked, so the loop repeats until the whole
				// frame is in rx.
				d = read(rx, rxn, len - rxn);
				if (d <= 0) {
					return -1;
				}
				rxn += d;
			}
			while (rxn < len);

			return rx[rxi++];
		}

		/// <summary>
		/// Callers must hold the lock on tx; WriteByte and Write take it.
		/// </summary>
		protected void tcpWrite(int value)
		{
			// Flushing before appending keeps every frame at 1024 bytes or fewer, so its length
			// fits the two-byte field.
			if (txn == tx.Length) {
				tcpFlush();
			}

			tx[txn++] = (byte)value;
		}

		protected void tcpFlush()
		{
			write(DATA);
			write(0);
			write(txn >> 8); write(txn);
			write(tx, 0, txn);

			txn = 0;
			base.Flush();
		}

		protected int tcpRead(byte[] buffer, int offset, int count)
		{
			int n;
			for (n = 0; n < count; n++) {
				// After the first byte, stops when the current frame is used up rather than
				// blocking for another. For example, asking for 100 bytes with 30 left returns 30.
				if (n > 0 && rxi >= rxn) {
					break;
				}
				int v = this.tcpRead();
				if (v < 0) {
					break;
				}
				buffer[offset++] = (byte)v;
			}

			return n;
		}

		protected void tcpWrite(byte[] buffer, int offset, int count)
		{
			while (count-- > 0) {
				tcpWrite(buffer[offset++]);
			}
		}

		// Stream members
		public override int ReadByte()
		{
			return this.tcpRead();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			return this.tcpRead(buffer, offset, count);
		}

		public override void WriteByte(byte value)
		{
			lock (tx) {
				this.tcpWrite(value);
			}
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			lock (tx) {
				this.tcpWrite(buffer, offset, count);
			}
		}

		public override void Flush()
		{
			lock (tx) {
				// Skips empty frames; tcpRead treats a zero-length DATA frame as an error.
				if (txn != 0) {
					tcpFlush();
				}
			}
		}
	}
}
}
