/*
 * Base request and reply engine. Process filters incoming packets, stores the first one that fits
 * the armed request in _rx and signals sync. BeginReceive arms a request and EndReceive waits for
 * its reply. Send repeats a request with growing timeouts and extra tries for Denied or
 * BadDeviceId replies. _tx, _rx and sync are shared by all of these and guarded by locking sync;
 * the many Send and Receive overloads only build packets and supply DefaultTimeout and
 * DefaultTryCount.
 */
using System.Threading;
using Solvario;

namespace Level
{
    public partial class Transmitter : Receiver
    {
        protected readonly AutoResetEvent
            sync = new AutoResetEvent( false );

        protected volatile Packet
            _tx,
            _rx;

        /// <summary>
        /// Process sets bit 0 when any uncorrupted BadDeviceId packet arrives, before the device
        /// filter, and nothing here clears it. The value is passed to each Packet built by the
        /// SERVICE and Payload overloads.
        /// </summary>
        protected uint
            pktflg;

        public int
            DefaultTimeout = 2000,
            DefaultTryCount = 3;

        public Transmitter()
        :	base()
        {
        }
        protected override void Dispose( bool disposing )
        {
            base.Dispose( disposing );
            // Wakes any thread blocked in EndReceive or Send so it can return; the IsDisposed
            // checks after the wait then decide the result.
            sync.Set();
        }
        protected override void SetLink( ILink value )
        {
            base.SetLink( value );
            DefaultTimeout =    LinkIsFast ? 600 :
                                LinkIsSlow ? 3000 :
                                2000;
        }

        protected override void Process( object s, Packet pkt )
        {
            lock( sync )
            {
                if( pkt.Corrupted ) return;

                if( pkt.conf == PacketCode.BadDeviceId )
                    pktflg |= 1u;

                // Only the first fitting packet is kept until the request is rearmed; later ones
                // are dropped here, and Queuing queues them instead.
                if( _rx != null ) return;

                // A devid of 0 accepts packets from any device.
                if( devid != 0 && pkt.devid != devid ) return;

                Packet tx = _tx;
                if( tx != null && !tx.Accepts( pkt ) ) return;

                _rx = pkt;
                sync.Set();
            }
        }
        public Packet Receive()
        {
            return Receive( DefaultTimeout );
        }
        public Packet Receive( int tmo )
        {
            return Receive( tmo, null );
        }
        public Packet Receive( Packet pairWithTx, int tmo )
        {
            return Receive( tmo, pairWithTx );
        }
        public Packet Receive( int tmo, Packet pairWithTx )
        {
            BeginReceive( pairWithTx );
            return EndReceive( tmo );
        }
        public void BeginReceive()
        {
            BeginReceive( null );
        }
        public virtual void BeginReceive( Packet pairWithTx )
        {
            if( pairWithTx != null && pairWithTx.devid == 0 )
                pairWithTx.devid = devid;

            lock( sync )
            {
                // Rearming drops any earlier reply, so a reply stored for an older request cannot
                // be returned for this one.
                _tx = pairWithTx;
                _rx = null;
                sync.Reset();
            }
        }
        public Packet EndReceive()
        {
            return EndReceive( DefaultTimeout );
        }
        public virtual Packet EndReceive( int tmo )
        {
            if( link == null || IsDisposed ) return null;

            Packet pkt = ( sync.WaitOne( tmo, false )
                            && link != null && !IsDisposed ) ?
                                _rx : null;

            _rx = null;

            return pkt;
        }
        public virtual void SendNoWait( Packet pkt )
        {
            if( pkt.devid == 0 )
                pkt.devid = devid;

            if( link == null || IsDisposed ) Throw.Abort();

            link.Send( pkt );

        }
        public virtual Packet Send( Packet pkt, int tmo, int rep )
        {
            bool
                bd_flg = false,
                bd_idc = false;

            for( int i = 0; ; )
            {
                if( link == null || IsDisposed ) return null;

                // A link that is off ends the exchange at once and clears both slots.
                if( !link.IsOn ) { lock( sync ) { _rx = _tx = null; } return null; }

                lock( sync ) 
                {
                    _tx = pkt;
                    _rx = null;
                    sync.Reset();
                }

                SendNoWait( pkt );

                if( link == null || IsDisposed ) return null;

                if( sync.WaitOne( tmo, false ) )
                {
                    // Denied or BadDeviceId on the first two attempts is retried, and each kind
                    // adds one extra attempt the first time it occurs. E.g. rep 3 with BadDeviceId
                    // then Denied: rep becomes 4, then 5, and a reply at the third attempt ends
                    // the loop whatever it is.
                    if( i <= 1 && _rx != null &&
                        (   _rx.conf == PacketCode.Denied ||
                            _rx.conf == PacketCode.BadDeviceId
                        )
                    )
                    {
                        if( !bd_flg && _rx.conf == PacketCode.Denied )
                        {
                            rep++;
                            bd_flg = true;
                        }

                        if( !bd_idc && _rx.conf == PacketCode.BadDeviceId )
                        {
                            rep++;
                            bd_idc = true;
                        }
                    }
                    else
                        break;
                }

                // The first three retries each add a quarter to the timeout, e.g. 2000, 2500,
                // 3125, 3906 ms; after that it stays fixed.
                if( i < 3 ) tmo += tmo >> 2;

                if( ++i >= rep ) break;
            }

            // When the tries run out, whatever sits in _rx is returned: null after a timeout
            // unless a reply arrived meanwhile, or a final Denied or BadDeviceId reply as it is.
            _tx = null;

            return link != null && !IsDisposed ? _rx : null;
        }
        public Packet Send( Packet pkt )
        {
            return Send( pkt, DefaultTimeout, DefaultTryCount );
        }
        public Packet Send( Packet pkt, int tmo )
        {
            return Send( pkt, tmo, DefaultTryCount );
        }
        public Packet Send( SERVICE service )
        {
            // The cast needs link to implement ILevelSecurityProvider; a null link passes through
            // as null.
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service ) );
        }
        public Packet Send( SERVICE service, int tmo )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service ), tmo );
        }
        public Packet Send( SERVICE service, int tmo, int rep )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service ), tmo, rep );
        }
        public void BeginReceive( SERVICE service )
        {
            BeginReceive( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service ) );
        }
        public Packet Receive( SERVICE service )
        {
            return Receive( DefaultTimeout, new Packet( pktflg, (ILevelSecurityProvider)link, devid, service ) );
        }
        public Packet Send( SERVICE service, Payload payload )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service, payload ) );
        }
        public Packet Send( SERVICE service, int tmo, Payload payload )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service, payload ), tmo );
        }
        public Packet Send( SERVICE service, int tmo, int rep, Payload payload )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, service, payload ), tmo, rep );
        }
        public Packet Send( Payload payload )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, payload.SERVICE, payload ) );
        }
        public Packet Send( Payload payload, int tmo )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, payload.SERVICE, payload ), tmo );
        }
        public Packet Send( Payload payload, int tmo, int retry )
        {
            return Send( new Packet( pktflg, (ILevelSecurityProvider)link, devid, payload.SERVICE, payload ), tmo, retry );
        }
        public Packet Send( string text )
        {
            return Send( new TextLoad( text ) );
        }
        public Packet Send( string text, int tmo )
        {
            return Send( new TextLoad( text ), tmo );
        }
        public Packet Send( string text, int tmo, int retry )
        {
            return Send( new TextLoad( text ), tmo, retry );
        }
    }
}
