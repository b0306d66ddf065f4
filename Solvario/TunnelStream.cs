/*
 * Opens a TCP connection, runs a key-based handshake, and then acts as a buffered AesStream with
 * helpers that check expected reply bytes. setup sends the 16-byte id and answers the peer's
 * challenge, then takes a session key and both IV registers from the peer. It then requires the
 * peer to return the id under the new key, sends the id back, and waits for an accept byte. Each
 * Expect method flushes pending output, then reads and compares, throwing BadResponse on a
 * mismatch or end of stream.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Solvario
{
public partial class TunnelStream : AesStream
{
	public class ConnectError : IOException
	{
		public ConnectError()
			: base("Could not connect")
		{

		}
	}

	public class BadResponse : IOException
	{
		private object cmd;
		private object ans;
		private object more;

		public BadResponse(object cmd, object ans, string msg)
			: base(msg)
		{
			this.cmd = cmd;
			this.ans = ans;
		}

		public BadResponse(object cmd, object ans)
			: this(cmd, ans, STR.Invariant("Bad Response [cmd={0}; ans={1}]", cmd, ans))
		{

		}

		public BadResponse(object cmd)
			: this(cmd, null)
		{

		}

		public BadResponse()
			: this(null, null)
		{

		}

		public BadResponse(object cmd, object more, object ans, string msg)
			: this(cmd, ans, msg)
		{
			this.more = more;
		}

		public BadResponse(object cmd, object more, object ans)
			: this(cmd, ans, STR.Invariant("Bad Response [cmd={0}; ans={1}; more={2}]", cmd, ans, more))
		{
			this.more = more;
		}
	}

	protected Socket sock;
	protected NetworkStream ns;

	protected byte[] id;
	protected Key128 key;

	/// <summary>
	/// Creates an IPv4 TCP socket and resolves remote through IPEndPointConverter.Resolve.
	/// </summary>
	public TunnelStream(string remote, Key128 id, Key128 key)
		: this(new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), IPEndPointConverter.Resolve(remote),
			  id, key)
	{

	}

	public TunnelStream(EndPoint ep, Key128 id, Key128 key)
		: this(new Socket(System.Net.Sockets.AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp), ep, id, key)
	{

	}

	public TunnelStream(Socket sock, string remote, Key128 id, Key128 key)
		: this(sock, IPEndPointConverter.Resolve(remote), id, key)
	{

	}

	/// <summary>
	/// Takes a socket that must already be connected; no check is made here.
	/// </summary>
	public TunnelStream(Socket sock, Key128 id, Key128 key)
	{
		aes = new AES(this.key = key);
		this.id = id.ToByteArray();
		this.sock = sock;
		setup();
	}

	public TunnelStream(Socket sock, EndPoint ep, Key128 id, Key128 key)
	{
		aes = new AES(this.key = key);
		this.id = id.ToByteArray();
		(this.sock = sock).Connect(ep);

		if (!sock.Connected) {
			throw new ConnectError();
		}
		setup();
	}

	protected override void Dispose(bool disposing)
	{
		// Both fields are nulled after release, so a repeated Dispose skips them.
		if (ns != null) {
			ns.Dispose();
			ns = null;
		}

		if (sock != null) {
			sock.Close();
			sock = null;
		}

		base.Dispose(disposing);
	}

	private void setup()
	{
		byte[] tx = new byte[16];
		byte[] rx = new byte[16];

		inner = new NetworkStream(sock);

		// The id goes out in the clear, before any encryption is set up.
		inner.Write(id, 0, 16);

		ARR.ReadAll(inner, tx, 0, 16);
		// The challenge is passed through aes.eblk under the long-term key and returned, showing
		// the peer that this side holds that key.
		aes.eblk(tx);

		inner.Write(tx, 0, 16);

		ARR.ReadAll(inner, rx, 0, 16);
		// These 16 bytes become the session key below. The next two blocks are the receive
		// register first and the transmit register second, and this order must match the peer.
		aes.eblk(rx);
		ARR.ReadAll(inner, rxBuf, 0, 16);
		aes.eblk(rxBuf);
		ARR.ReadAll(inner, txBuf, 0, 16);
		aes.eblk(txBuf);

		// From here on the session key replaces the long-term one; key still holds the original.
		aes = new AES(rx);
		buffer = new MemoryStream();
		ahead = new byte[256];
		// Decrypts 16 bytes through the new registers, reusing rx as the destination.
		read(rx, 0, 16);

		bool eq = true;
		// All 16 bytes are compared; the loop does not stop at the first difference.
		for (int i = 0; i < 16; i++) {
			eq &= (id[i] == rx[i]);
		}

		if (!eq) {
			throw new BadResponse(null, null, "Server did not proove itself");
		}

		write(id, 0, 16);
		// write has just set writerID to this thread, so flush runs and FlushBuffer sends the id
		// encrypted.
		flush();

		int ans;
		// Only the byte 0x01 is accepted; end of stream yields -1 and also fails.
		if ((ans = read()) != 0x01) {
			throw new BadResponse(null, ans, "Authorisation failed");
		}

		sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
	}

	public EndPoint RemoteEndPoint => sock.RemoteEndPoint;

	public bool NoDelay
	{
		get => sock.NoDelay;
		set => sock.NoDelay = value;
	}

	// general protocol
	public void Expect(int cmd)
	{
		// Sends anything still buffered, so the peer has the request before this blocking read.
		flush();

		int v = read();
		if (v != cmd) {
			throw new BadResponse(cmd, v);
		}
	}

	public void Expect(IConvertible cmd)
	{
		flush();

		int v = read();
		// Lets enum members be passed and compared by their numeric value.
		if (v != cmd.ToInt32(null)) {
			throw new BadResponse(cmd, v);
		}
	}

	public void Expect(int cmd, int cmd2)
	{
		Expect(cmd);
		// Reads two bytes in order; the second flush finds nothing pending.
		Expect(cmd2);
	}

	public void Expect(IConvertible cmd, IConvertible cmd2)
	{
		Expect(cmd);
		Expect(cmd2);
	}

	// u4 helpers
	public void ExpectBig4(IConvertible cmd, uint next)
	{
		flush();

		uint v = ARR.U(this);
		if (v != next) {
			// Uses the (cmd, more, ans) overload, so the message shows the expected value as more
			// and the received one as ans.
			throw new BadResponse(cmd, next, v);
		}
	}

	public void ExpectBig4(IConvertible cmd, int next)
	{
		flush();

		int v = ARR.I(this);
		if (v != next) {
			throw new BadResponse(cmd, next, v);
		}
	}

	public void ExpectCmdAndBig4(IConvertible cmd, uint next)
	{
		Expect(cmd);
		ExpectBig4(cmd, next);
	}

	public void ExpectCmdAndBig4(IConvertible cmd, int next)
	{
		Expect(cmd);
		ExpectBig4(cmd, next);
	}

	public void ExpectCmdAndBig4(IConvertible cmd, IConvertible cmd2, uint next)
	{
		Expect(cmd, cmd2);
		ExpectBig4(cmd2, next);
	}

	public void ExpectCmdAndBig4(IConvertible cmd, IConvertible cmd2, int next)
	{
		Expect(cmd, cmd2);
		ExpectBig4(cmd2, next);
	}
}
}
