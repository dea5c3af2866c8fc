using System;

namespace Lorvetro
{
    /// <summary>
    /// One keyframe of a sync track: the row it sits on, its value, and how to interpolate from it
    /// to the next key.
    /// </summary>
    public class Key
    {
        /// <summary>
        /// The numeric values match the type byte read from track files and from the editor, so
        /// they must not be renumbered.
        /// </summary>
        public enum KeyType {
            KEY_STEP    =0,     // stay constant
            KEY_LINEAR  =1,     // lerp to the next value
            KEY_SMOOTH  =2,     // smooth curve to the next value
            KEY_RAMP    =3,     // ease towards the next value, exponential
            KEY_TYPE_COUNT = 4, // not actually a key type
        };

        private int row;
        private float val;
        private KeyType type;

        public Key(int r, float v, KeyType t)
        {
            this.row = r;
            this.val = v;
            this.type = t;
        }

        public Key()
        {
            this.row = 0;
            this.val = 0.0f;
            this.type = KeyType.KEY_STEP;
        }

        public int Row { get { return row; } set { row = value; } }
        public float Value { get { return val; } set { val = value; } }
        public KeyType Type { get { return type; } set { type = value; } }
    }
}
