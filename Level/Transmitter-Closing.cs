/*
 * Adds a worker thread and an access-session flag to the transmitter. Start runs Core once on a
 * background thread through Run. When Core ends, normally or with an exception, Run tries to close
 * the access session, calls Finish with any exception and disposes the object. The fAccess bit in
 * syncFlags tracks whether the device has granted access. SetAccess and ClearAccess change that
 * bit and send the matching request, and Process updates it from packets carrying this devid.
 */
using System;
using System.Threading;
using Solvario;

namespace Level
{
    public partial class Transmitter
    {
        public abstract class Closing : Transmitter
        {
            protected Flags32 syncFlags;

            protected const uint
                fStarted = 1u << 0;
            protected const uint
                fAccess = 1u << 1;

            protected string name;

            protected Thread txT;
            protected abstract void Core();

            protected virtual void Finish( Exception x )
            {
            }

            public bool Started { get { return syncFlags[fStarted]; } }
            public Thread TxThread { get { return txT; } }

            public void Start( object s, object a )
            {
                Start();
            }

            public virtual void Start()
            {
                // The thread is created only when CondSet on fStarted returns true, so a later
                // call does not start a second one.
                if( syncFlags.CondSet( fStarted ) )
                {
                    txT = new Thread( Run );
                    txT.IsBackground = true;

                    if( name != null )
                        txT.Name = name;

                    txT.Start();
                }
            }
            public void Join()
            {
                if( txT != null ) txT.Join();
            }
            public bool? Join( int ms )
            {
                // A null result means Start never created a thread; otherwise this is the Join
                // result for the timeout.
                return txT == null ? null : (bool?)txT.Join( ms );
            }
            public bool? Join( TimeSpan tmo )
            {
                return txT == null ? null : (bool?)txT.Join( tmo );
            }

            protected void Run()
            {
                Exception x = null;
                try { Core(); }
                catch( Exception ex ) { x = ex; }

                // A failure while sending the close request is swallowed so that Finish and
                // Dispose still run.
                try { ClearAccess(); }
                catch { }

                Finish( x ); Dispose();
            }
            protected override void Process( object s, Packet pkt )
            {
                if( pkt.devid == devid )
                {
                    // Only packets carrying this devid change the flag: a successful access reply
                    // sets it, and a clrAccess packet or any Denied reply clears it. Every packet
                    // then continues to the base processing.
                    if( pkt.service == SERVICE.access && pkt.conf == 0 )
                    {
                        syncFlags.SyncSet( fAccess );
                    }
                    else if( pkt.service == SERVICE.clrAccess || pkt.conf == PacketCode.Denied )
                    {
                        syncFlags.SyncClr( fAccess );
                    }
                }
                base.Process( s, pkt );
            }

            public bool OwnAccess
            {
                get { return syncFlags[fAccess]; }
                set
                {
                    if( value )
                        SetAccess();
                    else
                        ClearAccess();
                }
            }
            protected virtual Packet SetAccess()
            {
                if( link == null ) return null;

                if( syncFlags.CondSet( fAccess ) )
                {
                    LevelSecurity security = link.GetLevelSecurity( devid );
                    if( security == null || STR.IsEmptyOrNull( security.Password ) )
                        return null;

                    Packet pkt = new Packet( security, devid, SERVICE.access, new Access( security.Password ) );
                    return Send( pkt );
                }
                return null;
            }
            protected virtual Packet ClearAccess()
            {
                if( syncFlags.CondClr( fAccess ) )
                    if( link != null )
                    {
                        Packet pkt = new Packet( (ILevelSecurityProvider)link, devid, SERVICE.clrAccess );
                        return Send( pkt );
                    }
                return null;
            }
            protected override void SetDeviceId( uint value )
            {
                // The access bit is dropped locally, without sending a clrAccess request, so a
                // session held under the old id is not reported for the new one.
                syncFlags.CondClr( fAccess );
                base.SetDeviceId( value );
            }
        }
    }
}
