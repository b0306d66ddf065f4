/*
 * Presents a fixed-length stretch of another stream as a stream of its own. pos counts the bytes
 * consumed within the stretch, max is where it ends, and min is the lowest position a seek may
 * reach. Every read, write and seek goes to the inner stream, and pos is kept in step. Dispose
 * skips whatever is left, so the inner stream ends just past the block.
 */
using System;
using System.IO;
namespace Solvario {
[System.Diagnostics.DebuggerDisplay("{pos}/{max} (min:{min})")]
public class StreamBlock : Stream {
	protected Stream inner;
	protected int max;
	protected int pos;
	protected int min;

	public StreamBlock(Stream inner, int max)
		 => Reset(inner, max);

	public StreamBlock(Stream inner, int max, int start)
		 => Reset(inner, max, start);

	public StreamBlock Reset(Stream inner, int max)
		 => Reset(inner, max, 0);

	public StreamBlock Reset(Stream inner, int max, int start) {
		this.inner = inner;
		this.max = max;
		pos = min = start;
		if (!inner.CanSeek)
			return this;
		// For a seekable inner stream, the window is cut to the bytes actually left. With Length
		// 50, Position 10, start 0 and max 100, rest is 40, so max becomes 40.
		var rest = inner.Length - inner.Position;
		if (max - start > rest)
			this.max = start + (int)rest;
		return this;
	}

	public override bool CanRead => inner.CanRead;
	public override bool CanSeek => inner.CanSeek;
	public override bool CanWrite => inner.CanWrite;
	public override void Flush() => inner.Flush();
	public override long Length => max;
	public bool EndOfStream => pos >= max;
	public bool Eof => pos >= max;

	public override long Position {
		get => pos;
		set {
			if (!inner.CanSeek)
				Throw.Unsup();
			if (value > max)
				value = max;
			if (value < min)
				value = min;
			// Seeks relative to the inner stream's current position, so the block need not begin
			// at inner offset zero. With pos 5 and a new value of 12, the inner stream moves 7
			// bytes forward.
			inner.Seek(value - pos, SeekOrigin.Current);
			pos = (int)value;
		}
	}

	public override int Read(byte[] buffer, int offset, int count) {
		if (count > max - pos)
			count = max - pos;
		count = inner.Read(buffer, offset, count);
		pos += count;
		return count;
	}

	public override long Seek(long offset, SeekOrigin origin) {
		switch (origin) {
		case SeekOrigin.Begin:
			Position = offset;
			break;
		case SeekOrigin.End:
			Position = max + offset;
			break;
		default:
			Position = pos + offset;
			break;
		}
		return pos;
	}

	public override void SetLength(long value) {
		if (value < 0 || value >= int.MaxValue)
			Throw.Range(nameof(value));
		max = (int)value;
	}

	public override void Write(byte[] buffer, int offset, int count) {
		if (count > max - pos)
			Throw.InvOp("Write after EOF");
		inner.Write(buffer, offset, count);
		pos += count;
	}
	public override int ReadByte() {
		if (pos >= max)
			return -1;
		pos++;
		return inner.ReadByte();
	}
	public override void WriteByte(byte value) {
		if (pos >= max)
			Throw.InvOp("Write after EOF");
		pos++;
		inner.WriteByte(value);
	}
	public StreamBlock ReadRest() {
		if (pos >= max)
			return this;
		if (inner.CanSeek) {
			inner.Seek(max - pos, SeekOrigin.Current);
			pos = max;
		} else while (pos < max) {
			inner.ReadByte();
			pos++;
		}
		return this;
	}
	protected override void Dispose(bool disposing) {
		if(disposing)
			ReadRest();
		base.Dispose(disposing);
	}
}
}
