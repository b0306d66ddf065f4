/*
 * Internal contract exposing a C7 root plus two callbacks that take property names.
 */
using System.Windows.Forms;
using System. Xml;
using System.ComponentModel.Design;

namespace Level
{
    internal interface IC7
    {
        C7 Root { get; }
        void Notify(string prop);
        
        void Deleting(IC7 obj, string prop);
    }
}
