/*
 * Declares the Morphed event contract and its handler delegate.
 */
using System.Xml.Serialization;

namespace Solvario
{
    public delegate void MorphEventHandler(object sender, MorphEventArgs e);

    public interface IMorphable
    {
        event MorphEventHandler Morphed;
    }
}
