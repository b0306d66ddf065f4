/*
 * Extends the ahead-capable transmitter with a reply queue, and defines OnlineReceiver, which runs
 * subscribed handlers on a background loop. In Queuing, the first matching reply goes to _rx and
 * any further matching replies wait in _rxq. EndReceive and Send hand out _rx, promote the next
 * queued packet and set sync again, so the next read returns at once. OnlineReceiver keeps its
 * handlers in a Context whose own thread cycles through them, and the Context's exec event is both
 * its lock and its wake-up signal.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using Solvario;

namespace Level
{
    public partial class Transmitter
    {
        //  В текущем варианте отличия от Ahead в добавлении очереди на прием пакетов
        // и отмене переброса при обнаружении "Неверный DeviceId" (не должно
        // нанести вреда, только увеличит успешoсть диалога)
        public abstract class Queuing : Ahead
        {
            protected Queue<Packet>
                _rxq = new Queue<Packet>();

            protected const uint
                fDontQueue = 1u << 2;

            /// <summary>
            /// When set, each override below falls back to the Ahead and Transmitter behaviour, so
            /// only one reply per request is kept.
            /// </summary>
            public bool DontQueue
            {
                get { return syncFlags[fDontQueue]; }
                set { syncFlags.SyncSet( fDontQueue, value ); }
            }
            protected override void Process( object s, Packet pkt )
            {
                if( DontQueue )
                {
                    base.Process( s, pkt ); return;
                }

                lock( sync )
                {
                    // The snapshot is taken before base processing. If _rx was empty, base either
                    // stored this packet as the reply or filtered it out, so nothing more is
                    // needed. If _rx was already taken, base ignored the packet, and it is queued
                    // after the same devid and Accepts checks. The lock on sync is re-entrant, so
                    // base's own lock on it does not block.
                    Packet rx = _rx;

                    base.Process( s, pkt );

                    if( rx == null ) return;

                    if( devid != 0 && pkt.devid != devid ) return;

                    Packet tx = _tx;
                    if( tx != null && !tx.Accepts( pkt ) ) return;

                    _rxq.Enqueue( pkt ); sync.Set();
                }
            }
            /// <summary>
            /// This pairs with the current _tx, so BeginReceive sees the same request and keeps the
            /// queue, and EndReceive returns the next queued reply.
            /// </summary>
            public Packet ReceiveNext( int tmo )
            {
                return Receive( tmo, _tx );
            }
            public override void BeginReceive( Packet pairWithTx )
            {
                if( DontQueue )
                {
                    base.BeginReceive( pairWithTx ); return;
                }

                lock( sync )
                {
                    // Rearming with the same request keeps _rx and the queue; only a different
                    // request discards pending replies.
                    if( (object)_tx != (object)pairWithTx )
                    {
                        _tx = pairWithTx;
                        _rx = null;
                        _rxq.Clear();
                        sync.Reset();
                    }
                }
            }
            public override Packet EndReceive( int tmo )
            {
                if( link == null || IsDisposed ) return null;

                if( !sync.WaitOne( tmo, false ) ) return null;

                if( link == null || IsDisposed ) return null;

                lock( sync )
                {
                    // This hands out _rx. When more replies are queued, the next one becomes _rx
                    // and sync is set again, so a following EndReceive returns without waiting.
                    Packet rx = _rx;

                    if( rx != null )
                    {
                        if( _rxq.Count == 0 ) _rx = null;
                        else
                        {
                            _rx = _rxq.Dequeue();
                            sync.Set();
                        }
                    }

                    return rx;
                }
            }
            public override Packet Send( Packet pkt, int tmo, int rep )
            {
                Packet rx = null;

                bool bd = false;
                int tx_i = 0;

                for( ; ; )
                {
                    if( link == null ) break;

                    lock( sync )
                    {
                        _tx = pkt;
                        _rx = null;
                        _rxq.Clear();
                        sync.Reset();
                    }

                    SendNoWait( pkt );

                    if( sync.WaitOne( tmo, false ) )
                    {
                        rx = _rx;

                        // Only Denied replies are retried, and only on the first two attempts; the
                        // first Denied adds one attempt. E.g. rep 3 with Denied each time: attempt
                        // 0 retries and rep becomes 4, attempt 1 retries because 2 < 4, and
                        // attempt 2 returns the Denied reply. With rep 1, attempt 0 retries and
                        // rep becomes 2, and attempt 1 returns Denied.
                        if( tx_i <= 1 && ( tx_i + 1 < rep || !bd ) && rx != null &&
                            rx.conf == PacketCode.Denied
                        )
                        {
                            rx = null;
                            if( !bd ) { ++rep; bd = true; }
                        }
                        else break;
                    }

                    // The timeout grows by half on each retry, e.g. 2000, 3000, 4500 ms.
                    tmo += tmo >> 1;

                    if( ++tx_i >= rep ) break;
                }

                // In queuing mode _tx stays set, so ReceiveNext can collect further replies to
                // this request. The returned reply is consumed and the next queued one is
                // promoted, as in EndReceive.
                if( DontQueue ) _tx = null;
                else
                {
                    lock( sync )
                    {
                        if( rx != null )
                        {
                            if( _rxq.Count == 0 ) _rx = null;
                            else
                            {
                                _rx = _rxq.Dequeue();
                                sync.Set();
                            }
                        }
                    }
                }

                return link != null && !IsDisposed ? rx : null;
            }
        }
    }

    /// <summary>
    /// Core throws NotSupportedException, so if Start is called, Run catches the exception and
    /// passes it to Finish before disposing. The handler loop runs on the Context thread instead.
    /// </summary>
    public class OnlineReceiver : Transmitter.Ahead
    {
        protected OnlineReceiver.Context context;

        /// <summary>
        /// Restart makes Exec skip its handler and makes the loop begin a new round from a fresh
        /// snapshot. SkipFast skips the Fast handler before the next Online handler.
        /// </summary>
        protected bool Restart { set { context.restart = value; } }
        protected bool SkipFast { set { context.skipFast = value; } }

        public OnlineReceiver()
        :	base()
        {
            context     = new OnlineReceiver.Context();
            // The Context holds only a weak reference to this receiver; once the receiver is
            // collected, Exec invokes nothing.
            context.sender.Target = this;
        }
        protected OnlineReceiver( OnlineReceiver.Context context )
        :	base()
        {
            this.context = context;
            context.sender.Target = this;
        }
        protected override void Dispose( bool disposing )
        {
            if( context != null ) context.Dispose();
            context = null;

            base.Dispose( disposing );
        }
        protected override void Core()
        {
            throw new NotSupportedException();
        }
        protected override void SetLink( ILink value )
        {
            // The link is set under exec, so loop snapshots and handler changes see it together
            // with the thread change. Context.Start then starts the thread, or clears it when the
            // link is null, and wakes it.
            if( context != null )
                lock( context.exec )
                {
                    base.SetLink( value );
                    context.link = value;
                    context.Start();
                }
            else
                base.SetLink( value );
        }
        /// <summary>
        /// Holds the Monitor on exec for a using block. Until it is disposed, handler subscription,
        /// SetLink and the loop's snapshots are blocked; handler calls already running are not
        /// stopped.
        /// </summary>
        public struct ExecGuard : IDisposable
        {
            private object exec;

            internal ExecGuard( object exec )
            {
                Monitor.Enter( this.exec = exec );
            }

            public void Dispose()
            {
                Monitor.Exit( exec );
            }
        }
        public ExecGuard GetExecGuard()
        {
            return new ExecGuard( context.exec );
        }
        public event EventHandler Online { add { context.Online += value; } remove { context.Online -= value; } }
        public event EventHandler Fast { add { context.Fast += value; } remove { context.Fast -= value; } }
        public event EventHandler Once { add { context.Once += value; } remove { context.Once -= value; } }
        public void ClearOnline()
        {
            context.ClearOnline();
        }
        public void ClearFast()
        {
            context.ClearFast();
        }
        public void ClearOnce()
        {
            context.ClearOnce();
        }
        public void ClearAll()
        {
            context.ClearAll();
        }

        protected class Context : Disposable
        {
            protected internal readonly WeakReference
                sender = new WeakReference( null );
            protected internal readonly AutoResetEvent
                exec = new AutoResetEvent( false );

            protected internal volatile ILink
                link;
            protected volatile EventHandler
                online;
            protected volatile EventHandler
                fast;
            protected volatile EventHandler
                once;
            protected volatile Thread
                thread;

            protected internal volatile bool
                restart;
            protected internal volatile bool
                skipFast;

            /// <summary>
            /// Holds the Once handlers that Exec has taken out of once and is running now.
            /// </summary>
            internal EventHandler
                currOnce;

            protected override void Dispose( bool disposing )
            {
                // Clearing thread ends Run's loops at their next check, and the Set wakes a thread
                // idle in WaitOne so it can see this.
                if( thread != null )
                {
                    thread = null;
                    exec.Set();
                }
            }
            public event EventHandler Online
            {
                add
                {
                    if( value == null ) return;

                    lock( exec ) { online += value; Start(); }
                }
                remove
                {
                    lock( exec ) online -= value;
                }
            }
            public event EventHandler Fast
            {
                add
                {
                    if( value == null ) return;

                    lock( exec ) { fast += value; Start(); }
                }
                remove
                {
                    lock( exec ) fast -= value;
                }
            }
            public event EventHandler Once
            {
                add
                {
                    if( value == null ) return;

                    lock( exec )
                    {
                        // The handler is removed first so it is never listed twice. It is not
                        // added again while it is part of the batch being run, so a Once handler
                        // that subscribes itself from inside its own call is dropped.
                        once -= value;

                        if(     currOnce == null ||
                                !ARR.Contains( currOnce.GetInvocationList(), value )
                        )
                        {
                            once += value;
                            Start();
                        }
                    }
                }
                remove
                {
                    lock( exec ) once -= value;
                }
            }

            public void ClearOnline()
            {
                lock( exec ) online = null;
            }
            public void ClearFast()
            {
                lock( exec ) fast = null;
            }
            public void ClearOnce()
            {
                lock( exec ) once = null;
            }
            public void ClearAll()
            {
                lock( exec ) online = fast = once = null;
            }

            protected internal virtual void Start()
            {
                // A thread is started only when a link and at least one handler exist. If a thread
                // is running but there is no link, clearing thread makes that loop exit. The Set
                // wakes the loop so it rereads its snapshot.
                if( thread == null )
                {
                    if( link != null
                        && ( online != null || fast != null || once != null )
                    )
                    {
                        thread              = new Thread( Run );
                        thread.IsBackground = true;
                        thread.Start();
                    }
                }
                else if( link == null ) thread = null;

                exec.Set();
            }

            protected void Exec( Delegate d )
            {
                object sender = this.sender.Target;
                // Nothing runs once the receiver has been collected or while a restart is pending.
                if( sender == null || restart ) return;

                lock( exec )
                {
                    currOnce    = once;
                    once        = null;
                }

                // Without a link, the taken Once handlers are put back ahead of any added
                // meanwhile, to run later. A throwing Once handler stops the rest of its batch and
                // pauses 100 ms, and that batch is not run again.
                if( currOnce != null )
                {
                    if( link == null )
                    {
                        lock( exec ) { once = currOnce + once; currOnce = null; }
                        return;
                    }

                    //	Сначала выполним делегат и заодно проверим отсутствие
                    // генерации исключения
                    try { currOnce( sender, EventArgs.Empty ); } catch { Thread.Sleep( 100 ); }

                    lock( exec ) currOnce = null;
                }

                // The per-round handler d runs after the Once batch; when it throws, the loop
                // pauses 100 ms and continues.
                if( restart || link == null ) return;

                //	Затем выполним делегат, который, если не сгенерировал
                // исключения когда был назначен "разовым", выполняется
                // бесконечно
                try { d.DynamicInvoke( sender, EventArgs.Empty ); } catch { Thread.Sleep( 100 ); }
            }

            protected virtual void Run()
            {
                // The outer loop sleeps on exec until Start or Dispose signals it. The inner loop
                // then runs rounds until no link or no handler is left, and goes back to waiting.
                // Each round works on a locked snapshot, so handler changes take effect at the
                // next round. E.g. with Online handlers A and B and Fast handler F, the order is
                // F, A, F, B, then F, A again.
                while( thread == Thread.CurrentThread )
                    {
                        exec.WaitOne();
                        while( thread == Thread.CurrentThread )
                            {
                                EventHandler
                                    _fast;
                                Delegate[]
                                    invocations;
                                ILink
                                    _link;

                                lock( exec )
                                {
                                    _fast = fast;
                                    invocations = online == null ? null : online.GetInvocationList();
                                    _link = link;
                                }

                                if( _link == null || ( invocations == null && _fast == null && once == null ) ) break;

                                try {
                                        // Without Online handlers, each round runs Fast only, or
                                        // just consumes a pending restart.
                                        if( invocations == null ) { if( restart ) restart = false; else Exec( _fast ); }
                                        else
                                            foreach( Delegate invocation in invocations )
                                                {
                                                    if( restart ){ restart = false; break; }

                                                    if( !skipFast && _fast != null )
                                                        {
                                                            Exec( _fast );
                                                            _link = link;
                                                            if( _link == null ) break;
                                                        }
                                                    skipFast = false;

                                                    Exec( invocation );
                                                    _link = link;
                                                    if( _link == null ) break;
                                                }
                                } catch( Exception ){ Thread.Sleep( 1000 ); }
                            }
                    }
            }
        }
    }
}
