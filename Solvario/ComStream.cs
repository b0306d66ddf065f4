/*
 * Exposes a serial port as a Stream over one of three backends chosen by the static Implementation
 * field: raw Win32 calls on a device handle, a FileStream over that handle, or the .NET SerialPort
 * class, which is the default on Unix. The protected constructor opens the device and prepares dcb
 * and tmos. The public constructors then adjust rate and flow control, and Init pushes the
 * settings to the device and, for the FileStream backend, wraps the handle. Every I/O member
 * checks serport first, then fstream, then falls back to the raw handle.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;
using System.IO.Ports;
using System.Runtime.InteropServices;

using static Solvario.WinApi;

namespace Solvario
{
    /// <summary>
    /// Com/SerialPort Iostream
    ///  - wrapping up SerialPort around WinAPI (performance)
    ///  - supports all kinds of com ports (COM1-99) (-> win10 fix)
    /// </summary>
    public class ComStream : Stream
    {
        public enum IMPL
        {
            [Display("P/Invoke", XX = "native")]
            NATIVE = 0,
            [Display("FileStream", XX = "stream")]
            STREAM = 1,
            [Display("SerialPort", XX = "serial")]
            SERIAL = 2,
        };
        /// <summary>
        /// Read by the constructor and Init of each new instance; changing it does not affect
        /// streams already open.
        /// </summary>
        public static IMPL Implementation = WinApi.WinVer == WinVer.Unix ? IMPL.SERIAL : IMPL.NATIVE;
        public static bool UseFileStream
        {
            get { return Implementation == IMPL.STREAM; }
            set { Implementation = value ? IMPL.STREAM : IMPL.NATIVE; }
        }
        public static bool UseSerialPort
        {
            get { return Implementation == IMPL.SERIAL; }
            set { Implementation = value ? IMPL.SERIAL : IMPL.STREAM; }
        }

        /// <summary>
        /// When set, the handle is opened for overlapped I/O and the FileStream is created in async
        /// mode.
        /// </summary>
        public static bool UseAsync = false;

        protected byte port;
        protected SerialPort serport;
        protected FileStream fstream;
        protected SafeFileHandle handle;

        protected DCB dcb;
        protected COMMTIMEOUTS tmos;

        /// <summary>
        /// Closes whichever backend is open and swallows close errors. The handle field is cleared
        /// before closing, so a second call returns at once, and the FileStream is closed before
        /// the handle it wraps.
        /// </summary>
        protected void SafeClearHandle()
        {
            if (serport != null)
            {
                try { serport.Close(); }
                catch { }
                serport = null;
                return;
            }

            var h = handle;
            handle = null;
            if (h == null)
                return;

            if (fstream != null)
            {
                try { fstream.Close(); }
                catch { }
                fstream = null;
            }

            try { h.Close(); }
            catch { }
        }

        /// <summary>
        /// Flushes only on explicit disposal; the handles are closed on the finalizer path too.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                try { Flush(); }
                catch { }

            SafeClearHandle();

            base.Dispose(disposing);
        }

        /// <summary>
        /// Opens the device handle, or creates an unopened SerialPort, and fills dcb and tmos in
        /// memory only; the settings reach the port when Init runs.
        /// </summary>
        protected ComStream(byte port)
        {
            this.port = port;

            if (Implementation != IMPL.SERIAL)
            {
                // FILE_FLAG_OVERLAPPED : FILE_ATTRIBUTE_NORMAL
                handle = OpenFile(@"\\.\COM" + port, (uint)(FileAccess.ReadWrite | FileAccess.Write), UseAsync ? 0x40000000u : 0x80u);
                if (handle.IsInvalid)
                {
                    handle = null;
                    Throw.WinIO("COM{0} open", port);
                }
                try
                {
                    // Under the Win32 COMMTIMEOUTS rules these give reads a 333 ms total limit
                    // with 1 ms allowed between bytes, and writes 1000 ms plus 2 ms per byte, for
                    // example 2000 ms for 500 bytes.
                    tmos.ReadIntervalTimeout = 1;
                    tmos.ReadTotalTimeoutMultiplier = 0;
                    tmos.ReadTotalTimeoutConstant = 333;
                    tmos.WriteTotalTimeoutConstant = 1000;
                    tmos.WriteTotalTimeoutMultiplier = 2;

                    dcb.DCBlength = (uint)Marshal.SizeOf(dcb);
                    // Starts from the port's current settings, then overrides the flags and the
                    // framing below: 8 data bits, no parity, one stop bit.
                    if (!GetCommState(handle, ref dcb))
                        Throw.WinIO("COM{0} get settings", port);

                    dcb.DCBlength = (uint)Marshal.SizeOf(dcb);
                    dcb.Flags = 0x5015;
                    dcb.ByteSize = 8;
                    dcb.Parity = 0;
                    dcb.StopBits = 0; // OneStopBit
                }
                catch
                {
                    SafeClearHandle();
                    throw;
                }
                return;
            }

            // Example on Unix: port 3 maps to /dev/ttyS3, port 25 to /dev/ttyACM5 and port 60 to
            // /dev/ttyUSB10.
            var name =
                WinApi.WinVer != WinVer.Unix ? "COM" + port :
                port < 20 ? "/dev/ttyS" + port :
                port < 50 ? "/dev/ttyACM" + (port - 20) : "/dev/ttyUSB" + (port - 50);
            if (WinApi.WinVer == WinVer.Unix && !File.Exists(name))
                Throw.IO("{0} does not exist", name);

            serport = new SerialPort(name, 115200)
            {
                DtrEnable = true,
                RtsEnable = true,
            };
        }

        /// <summary>
        /// A zero rate becomes 115200. For SerialPort only the rate is applied; otherwise the whole
        /// dcb goes to the device.
        /// </summary>
        protected void SetCommState()
        {
            if (dcb.BaudRate == 0)
                dcb.BaudRate = 115200;

            if (serport != null)
            {
                serport.BaudRate = (int)dcb.BaudRate;
                return;
            }

            if (!WinApi.SetCommState(handle, ref dcb))
                Throw.WinIO("COM{0} set settings", port);
        }

        /// <summary>
        /// tmos is used only by the handle backends.
        /// </summary>
        protected void SetCommTimeouts()
        {
            if (serport != null)
                return;

            if (!WinApi.SetCommTimeouts(handle, ref tmos))
                Throw.WinIO("COM{0} set timeouts", port);
        }

        /// <summary>
        /// Must run after the constructors' edits to dcb. On failure it closes whatever was opened
        /// before rethrowing, so no handle is left open by a failed constructor.
        /// </summary>
        protected void Init()
        {
            try
            {
                if (UseSerialPort)
                {
                    SetCommState();
                    serport.Open();
                    return;
                }

                SetCommState();
                SetCommTimeouts();

                if (UseFileStream)
                    fstream = new FileStream(handle, FileAccess.ReadWrite, 4096, UseAsync);

            }
            catch
            {
                SafeClearHandle();
                throw;
            }
        }

        /// <summary>
        /// Runs as the argument of the chained constructor call, so an out-of-range number is
        /// reported before any device is opened.
        /// </summary>
        protected static byte CheckPortNumber(int port)
        {
            if (port < 0 || port > 99)
                Throw.Range(nameof(port));

            return (byte)port;
        }

        public ComStream(int port) : this(CheckPortNumber(port))
        {
            Init();
        }

        public ComStream(int port, uint rate) : this(CheckPortNumber(port))
        {
            dcb.BaudRate = rate > 0 ? rate : 115200;
            Init();
        }

        public ComStream(int port, uint rate, Handshake flow) : this(CheckPortNumber(port))
        {
            dcb.Flags &= ~0x3300u; // clear RtsControl and XOn/XOff bits
            // Example: RequestToSend with XOnXOff leaves 0x2000 and 0x300 set; None leaves only
            // 0x1000 among the cleared bits.
            dcb.Flags |= flow.HasFlag(Handshake.RequestToSend) ? 0x2000u : 0x1000u;
            if (flow.HasFlag(Handshake.XOnXOff))
                dcb.Flags |= 0x300u;
            // SerialPort takes the handshake directly; dcb then carries only the rate.
            if (serport != null)
                serport.Handshake = flow;

            dcb.BaudRate = rate > 0 ? rate : 115200;
            Init();
        }

        /// <summary>
        /// For the handle backends this is the input queue length reported by ClearCommError.
        /// </summary>
        public int BytesToRead
        {
            get
            {
                if (serport != null)
                    return serport.BytesToRead;

                COMSTAT comStat;
                ClearCommError(handle, IntPtr.Zero, out comStat);
                return (int)comStat.cbInQue;
            }
        }

        int read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;

            int r;
            if (serport != null)
                r = serport.Read(buffer, offset, count);
            else if (fstream != null)
                r = fstream.Read(buffer, offset, count);
            else
                r = WinApi.ReadFile(handle, buffer, offset, count);

            if (r < 0)
                Throw.WinIO("COM{0} read", port);

            return r;
        }

        /// <summary>
        /// Returns at least one byte when possible, without waiting for the full count: if nothing
        /// is queued it blocks on a single byte, then adds whatever has arrived. Example: count 10
        /// with an empty queue reads 1 byte, finds 3 more queued and returns 4; a timed-out first
        /// read returns 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
                return 0;

            int n = BytesToRead;
            if (n > 0)
            {
                if (count > n)
                    count = n;
                return read(buffer, offset, count);
            }

            int r = read(buffer, offset, 1);
            if (r <= 0)
                return r;

            offset += r;
            count -= r;

            n = BytesToRead;
            if (count > n)
                count = n;
            return r + read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (serport != null)
            {
                serport.Write(buffer, offset, count);
                return;
            }

            if (fstream != null)
            {
                // Flushes every write so the data reaches the port without waiting for the buffer
                // to fill.
                fstream.Write(buffer, offset, count);
                fstream.Flush();
                return;
            }

            WinApi.WriteFile(handle, buffer, offset, count);
        }

        public override void Flush()
        {
            if (fstream != null)
                fstream.Flush();
        }

        // props

        public byte Port => port;

        public Handshake Handshake
        {
            get
            {
                if (serport != null)
                    return serport.Handshake;

                var r = new Handshake();
                // Read back from the same dcb bits the setter writes: 0x2000 for RequestToSend and
                // 0x200 for XOnXOff.
                if ((dcb.Flags & 0x2000) != 0)
                    r |= Handshake.RequestToSend;
                if ((dcb.Flags & 0x200) != 0)
                    r |= Handshake.XOnXOff;
                return r;
            }
            set
            {
                if (serport != null)
                {
                    serport.Handshake = value;
                    return;
                }

                // Restores the previous flags if applying the new ones fails, so dcb keeps
                // matching the device.
                var f = dcb.Flags;
                try
                {
                    dcb.Flags &= ~0x3300u; // clear RtsControl and XOn/XOff bits
                    dcb.Flags |= value.HasFlag(Handshake.RequestToSend) ? 0x2000u : 0x1000u;
                    if (value.HasFlag(Handshake.XOnXOff))
                        dcb.Flags |= 0x300u;

                    if (!WinApi.SetCommState(handle, ref dcb))
                        Throw.WinIO("COM{0} set settings", port);
                }
                catch
                {
                    dcb.Flags = f;
                    throw;
                }
            }
        }

        public uint BaudRate
        {
            get { return dcb.BaudRate; }

            set
            {
                var f = dcb.BaudRate;
                try
                {
                    dcb.BaudRate = value;
                    SetCommState();
                }
                catch
                {
                    dcb.BaudRate = f;
                    throw;
                }
            }
        }

        /// <summary>
        /// True while a backend is open; both turn false once SafeClearHandle has cleared the
        /// fields.
        /// </summary>
        public override bool CanRead => handle != null || serport != null;
        public override bool CanWrite => handle != null || serport != null;
        public override bool CanTimeout => true;
        public override bool CanSeek => false;
        public override long Length => throw new NotImplementedException();
        public override void SetLength(long value) => throw new NotImplementedException();
        public override long Position { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotImplementedException();
    }
}
