using System;

namespace Level
{

/// <summary>
/// Supplies the security level to use for a given device id.
/// </summary>
public interface ILevelSecurityProvider
    {
    LevelSecurity GetLevelSecurity(uint devid);
    }

/// <summary> Interface to a Level Server.
/// </summary><remarks>
/// Used by Level.dll to move packets into the Level Server and
/// then take them back out when returned.
/// </remarks>
public interface ILink : IDisposable, ILevelSecurityProvider
    {
    /// <summary>Open the link</summary>
    void Open();
    /// <summary>Closes the link</summary>
    void Close();
    /// <summary>Send a packet</summary>
    void Send(Packet pkt);

    /// <summary>Is the link open?</summary>
    bool IsOpen {get;}
    /// <summary>Is the link local (no cellular)</summary>
    bool IsLocal {get;}
    /// <summary>Is the node really operating?</summary>
    bool IsOn {get;}

    /// <summary>Notify when the node has turned on</summary>
    event EventHandler On;
    /// <summary>Notify when the node has turned off</summary>
    event EventHandler Off;

    /// <summary>Register a handler for a device id</summary>
    void AddHandler(uint devid, Packet.Event e);
    /// <summary>Unregister a handler for a device id</summary>
    void RemoveHandler(uint devid, Packet.Event e);
    /// <summary>Update a handler</summary>
    void UpdateHandler(uint from, uint to, Packet.Event e);
    /// <summary>Register a handler for all incoming packets</summary>
    event Packet.Event Rx;
    /// <summary>Register a handler for all outgoing packets</summary>
    event Packet.Event Tx;
    }
}
