/*
 * Wraps another stream so written bytes are XORed with a keystream and read bytes are XORed back.
 * Each direction keeps its own 16-byte feedback register, which is run through aes.eblk every 16
 * bytes and then overwritten byte by byte with the ciphertext. Unbuffered writes go straight to
 * inner. In buffered mode, plaintext collects in a MemoryStream until FlushBuffer encrypts and
 * sends it in one write, and reads draw from a 256-byte read-ahead array. Read and ReadByte flush
 * pending output first, so a request is sent before its reply is awaited.
 */
using System;
using System.Linq;
using System.IO;

namespace Solvario {
public class AesStream : Stream
{
	protected Stream inner;

	protected AES aes;
	protected MemoryStream buffer;
	protected byte[] ahead;
	protected int aheadPos;
	protected int aheadLen;

	protected int writerID;
	protected bool needFlush;

	/// <summary>
	/// Starting at 16 forces an eblk pass over the IV before the first byte is processed.
	/// </summary>
	protected int txIdx = 16;
	protected int rxIdx = 16;
	protected byte[] txBuf = new byte[16];
	protected byte[] rxBuf = new byte[16];

	/// <summary>
	/// Leaves inner, aes and both registers' keying unset; a subclass must assign them before any
	/// read or write.
	/// </summary>
	protected AesStream() {}
	public AesStream(Stream inner, byte[] key, byte[] txIV, byte[] rxIV = null, bool buffered = false)
		: this(inner, new AES(key), txIV, rxIV, buffered) {}

	public AesStream(Stream inner, AES aes, byte[] txIV, byte[] rxIV = null, bool buffered = false) {
		this.inner = inner;

		this.aes = aes;
		Array.Copy(txIV, txBuf, 16);
		// A null rxIV makes both directions start from the same IV.
		Array.Copy(rxIV ?? txIV, rxBuf, 16);

		if (buffered) {
			buffer = new MemoryStream();
			ahead = new byte[256];
		}
	}

	protected void write(int value) {
		// Records the last writing thread; flush() only acts when called from that thread.
		writerID = System.Threading.Thread.CurrentThread.ManagedThreadId;
		needFlush = true;

		if (buffer == null) {
			if (txIdx == 16) {
				aes.eblk(txBuf, txIdx = 0, txBuf, 0);
			}
			// The ciphertext is stored back into the register, so the next block derives from sent
			// bytes; read does the same with received bytes, keeping both ends in step.
			value = (txBuf[txIdx++] ^= (byte)value);

			inner.WriteByte((byte)value);
		}
		else {
			buffer.WriteByte((byte)value);
		}
	}

	protected int read() {
		int value;

		// ahead is only non-null in buffered mode; when it is drained, single bytes come from
		// inner.ReadByte.
		if (ahead == null || aheadPos >= aheadLen) {
			// At end of stream the negative value is returned without advancing rxIdx, so the
			// register is not disturbed.
			if ((value = inner.ReadByte()) < 0) {
				return value;
			}
		}
		else {
			value = ahead[aheadPos++];
		}

		if (rxIdx == 16) {
			aes.eblk(rxBuf, rxIdx = 0, rxBuf, 0);
		}
		byte rv = (byte)(rxBuf[rxIdx] ^ value);
		// The register keeps the received ciphertext, not the plaintext, mirroring write.
		rxBuf[rxIdx++] = (byte)value;

		return rv;
	}

	protected void write(byte[] buffer, int offset, int count) {
		while (count-- > 0) {
			write(buffer[offset++]);
		}
	}

	protected int read(byte[] buffer, int offset, int count) {
		int n;
		for (n = 0; n < count; n++) {
			if (ahead != null && aheadPos >= aheadLen) {
				// Refills with at most the bytes still wanted, capped at 256. A zero-byte refill
				// leaves aheadLen at 0, so read() falls back to inner.ReadByte, which returns -1
				// and ends the loop.
				aheadLen = inner.Read(ahead, aheadPos = 0, Math.Min(count - n, ahead.Length));
			}
			int v = this.read();
			if (v < 0) {
				break;
			}

			buffer[offset++] = (byte)v;
		}

		return n;
	}

	protected void flush() {
		// A read on another thread does not push out data that the writing thread has not flushed
		// yet.
		if (needFlush && writerID == System.Threading.Thread.CurrentThread.ManagedThreadId) {
			FlushBuffer();
			inner.Flush();
			needFlush = false;
		}
	}

	public override void WriteByte(byte value) {
		write(value);
	}

	public override void Write(byte[] buffer, int offset, int count) {
		write(buffer, offset, count);
	}

	public override int ReadByte() {
		flush();
		return read();
	}

	public override int Read(byte[] buffer, int offset, int count) {
		flush();
		return read(buffer, offset, count);
	}

	public override void Flush() {
		FlushBuffer();
		inner.Flush();
		needFlush = false;
	}

	protected override void Dispose(bool disposing)	{
		if (disposing) {
			// Only flushes; inner itself is not disposed here.
			Flush();
		}
	}

	public bool IsBuffered => buffer != null;
	public MemoryStream Buffer {
		get => buffer;
		set => buffer = value;
	}

	public MemoryStream TakeBuffer() {
		var tmp = buffer;
		// Afterwards writes are encrypted straight to inner; the returned stream holds plaintext
		// that was never encrypted or sent.
		buffer = null;
		return tmp;
	}

	public void FlushBuffer() {
		if (buffer != null && buffer.Position > 0) {
			byte[] array = buffer.GetBuffer();

			int len = (int)buffer.Length;
			// Encrypts in place in the MemoryStream's own array, then empties it. For example,
			// with 10 bytes of the current block used, 20 pending bytes take the last 6 register
			// bytes, and a new eblk pass supplies the other 14.
			for (int i = 0; i < len; i++) {
				if (txIdx == 16) {
					aes.eblk(txBuf, txIdx = 0, txBuf, 0);
				}
				array[i] = (txBuf[txIdx++] ^= array[i]);
			}

			inner.Write(array, 0, len);
			buffer.SetLength(0);
		}
	}

	public override bool CanRead => inner.CanRead;
	public override bool CanWrite => inner.CanWrite;
	public override bool CanSeek => false;
	public override long Length => throw new System.NotSupportedException();

	public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }

	public override long Seek(long offset, SeekOrigin origin) {
		throw new System.NotSupportedException();
	}

	public override void SetLength(long value) {
		throw new System.NotSupportedException();
	}
}

}
