/*
 * Holds a plain pairing of an integer ID with a text string, with no behaviour of its own.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace DALRIREN.Core
{
    public class CEntry
    {
        public int ID;
        public string Text;

        public CEntry()
        {
        }
    }
}
