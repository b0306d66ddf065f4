using Solvario;

namespace Level
{
/// <summary>
/// Negative values are failures, zero is a plain line, positive values are recognised modem
/// replies.
/// </summary>
public enum AtResult : sbyte
    {
    EndOfStream = -1,   //!<@ IO error has occured
    Timeout = -2,       //!<@ read timed out
    Error = -3,
    CmeError = -4,
    CmsError = -5,
    None= 0,
    /// <summary>
    /// Shares the value 0 with None, so both names compare equal.
    /// </summary>
    Line = 0,
    Ok = 1,
    Connect = 2,
    Prompt = 3,
    Busy = 4,
    NoDial = 5,
    NoAnswer = 6,
    NoCarrier = 7,
    };
}
