/*
 * Lets a transmitter keep up to two requests outstanding without blocking. SendAhead records each
 * request in one of two reply slots and sends it at once. ProcessAhead offers every incoming
 * packet to the older slot and then the newer one. ReceiveAhead waits on the older slot and then
 * rotates the slots. The inherited sync object locks the slot pair and the count _ac, and every
 * packet still passes through the Closing and Transmitter processing first.
 */
using System;
using System.Threading;

namespace Level
{
    public partial class Transmitter
    {
        public abstract class Ahead : Transmitter.Closing
        {
            protected class AheadCtx
            {
                public readonly AutoResetEvent
                    sync = new AutoResetEvent( false );
                public volatile Packet tx;
                public volatile Packet rx;

                /// <summary>
                /// A packet is accepted only while a request is armed, no reply is held yet and the
                /// request accepts it; the first match wins, and later ones are refused until Fill
                /// rearms the slot.
                /// </summary>
                public bool Process( Packet pkt )
                {
                    Packet _tx = tx;
                    if( _tx == null || rx != null || !_tx.Accepts( pkt ) ) return false;

                    rx = pkt;

                    sync.Set();

                    return true;
                }

                public void Fill( Packet pkt )
                {
                    tx = pkt;
                    rx = null;
                    sync.Reset();
                }

                /// <summary>
                /// On timeout this returns null and leaves tx set; on success it clears tx, so
                /// FirstAhead and SecondAhead stop reporting that request.
                /// </summary>
                public Packet Receive( int tmo )
                {
                    if( !sync.WaitOne( tmo, false ) ) return null;

                    tx = null;

                    return rx;
                }
            }

            protected AheadCtx
                _a0,
                _a1;

            protected uint
                _ac;

            public uint CountAhead { get { return _ac; } }

            public Packet FirstAhead { get { AheadCtx x = _a0; return x == null ? null : x.tx; } }
            public Packet SecondAhead { get { AheadCtx x = _a1; return x == null ? null : x.tx; } }

            protected void ProcessAhead( object s, Packet pkt )
            {
                base.Process( s, pkt );

                lock( sync )
                {
                    // Here _ac != 1u means two requests are outstanding, so a packet that the
                    // older slot refuses is offered to the newer one.
                    if( _ac > 0 && !_a0.Process( pkt )
                        && _ac != 1u
                    )
                        _a1.Process( pkt );
                }
            }
            protected override void Process( object s, Packet pkt )
            {
                ProcessAhead( s, pkt );
            }

            //  Отмена всех пакетов-запросов находящихся
            // в ожидании ответа
            public void ResetAhead()
            {
                lock( sync )
                {
                    _ac = 0;
                    if( _a0 != null )
                    {
                        _a0.Fill( null );
                        if( _a1 != null )
                            _a1.Fill( null );
                    }
                }
            }

            //  Отправка пакета-запроса без последующего ожидания ответа
            //  Количество находящихся в ожидании не может превышать 2
            public void SendAhead( Packet pkt )
            {
                if( pkt.devid == 0 )
                    pkt.devid = devid;

                lock( sync )
                {
                    if( _a0 == null )
                        _a0 = new AheadCtx();

                    // The count picks the slot: with none outstanding the request goes to _a0,
                    // with one it goes to _a1, and a third before any ReceiveAhead throws.
                    if( _ac == 0 )
                        _a0.Fill( pkt );
                    else
                    {
                        if( _a1 == null )
                            _a1 = new AheadCtx();

                        if( _ac == 1u )
                            _a1.Fill( pkt );
                        else
                            throw new Exception( "Too many packets ahead" );
                    }

                    ++_ac;
                }

                SendNoWait( pkt );
            }

            //  Ожидание ответа на пакет, отправленный ранее SendAhead
            //  Если находятся в ожидании ответа два пакета, положение между
            // ними меняется местами
            public Packet ReceiveAhead( int tmo )
            {
                if( _ac == 0 ) return null;

                // The wait runs outside the lock so incoming packets can still reach the slots.
                // E.g. after sending A then B, this waits for A, and the swap then makes B's slot
                // first and leaves A's slot free for the next SendAhead.
                Packet rx = _a0.Receive( tmo );

                lock( sync )
                {
                    // A timeout also rotates the slots and decrements the count, so the oldest
                    // request is given up either way.
                    if( _ac > 0 )
                    {
                        AheadCtx a0 = _a0;
                        _a0 = _a1;
                        _a1 = a0;

                        --_ac;
                    }
                }

                return rx;
            }
        }
    }
}
