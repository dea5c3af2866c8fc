/*
 * Keeps one named sync track as a list of keys sorted by row and returns its value at any row,
 * including fractional ones. Lookup is a binary search. A row between two keys is blended by the
 * earlier key's type, and rows before the first key or after the last take that key's value. Keys
 * come one at a time through sync_set_key and sync_del_key, or all at once from a binary file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Lorvetro
{
    class Track
    {
        public String name;
        public List<Key> keys;
        
        public Track(String n)
        {
            name = n;
            keys = new List<Key>();
        }

        public int num_keys { get { return keys.Count(); } }

        static float key_linear(Key[] k, double row)
        {
            // inp is the fraction of the way from the first key to the second; with keys at rows
            // 10 and 20 and values 0 and 4, row 15 gives 0.5 and so the value 2.
            double inp = (row - k[0].Row) / (k[1].Row - k[0].Row);
            return (float)(k[0].Value + ((k[1].Value - k[0].Value) * inp));
        }

        static float key_smooth(Key[] k, double row)
        {
            double inp = (row - k[0].Row) / (k[1].Row - k[0].Row);
            // Smoothstep turns 0.25 into 0.15625 and leaves 0.5 at 0.5, so the curve starts and
            // ends flat.
            inp = inp * inp * (3.0 - 2.0 * inp);
            return (float)(k[0].Value + ((k[1].Value - k[0].Value) * inp));
        }

        static float key_ramp(Key[] k, double row)
        {
            double inp = (row - k[0].Row) / (k[1].Row - k[0].Row);
            // Squaring eases in, so halfway gives only a quarter of the change.
            inp = Math.Pow(inp, 2.0f);
            return (float)(k[0].Value + ((k[1].Value - k[0].Value) * inp));
        }

        private int key_idx_floor(int row)
        {
            int idx = sync_find_key(row);

            // A miss returns -(insertion point) - 1, so -idx - 2 is the key just before the row.
            // With keys at rows 0, 10 and 20 and row 15, -3 becomes 1, the key at row 10; a row
            // before every key gives -1.
            if (idx < 0)
                idx = -idx - 2;

            return idx;
        }

        private int sync_find_key(int row)
        {
            int lo = 0, hi = num_keys;

            while (lo < hi)
            {
                int mi = (lo + hi) / 2;
                if (keys[mi].Row < row)
                    lo = mi + 1;
                else if (keys[mi].Row > row)
                    hi = mi;
                else
                    return mi;
            }

            // The insertion point is stored as a negative number (0 becomes -1), so a miss can
            // never be confused with a hit at index 0.
            return -(lo) - 1;
        }

        /// <summary>
        /// Inserts in sorted position; an existing key on the same row is replaced.
        /// </summary>
        public void sync_set_key(Key k)
        {
            int idx = sync_find_key(k.Row);

            if (idx < 0)
                idx = -idx - 1;
            else
                keys.RemoveAt(idx);
            
            keys.Insert(idx, k);
        }

        public float sync_get_val(double row)
        {
            int idx;

            if (num_keys < 1)
                return 0.0f;

            int r = (int)Math.Floor(row);

            idx = key_idx_floor(r);

            if (idx < 0)
                return keys[0].Value;
            // From the last key on there is no next key to blend toward, so the last value holds.
            if (idx > num_keys - 2)
                return keys[num_keys-1].Value;

            switch (keys[idx].Type) {
            case Key.KeyType.KEY_STEP:
                return keys[idx].Value;
            case Key.KeyType.KEY_LINEAR:
                // The search uses the floored row but the blend uses the fractional one, so values
                // move smoothly within a row.
                return key_linear(keys.Skip(idx).Take(2).ToArray(), row);
            case Key.KeyType.KEY_SMOOTH:
                return key_smooth(keys.Skip(idx).Take(2).ToArray(), row);
            case Key.KeyType.KEY_RAMP:
                return key_ramp(keys.Skip(idx).Take(2).ToArray(), row);
            }

            // should not get here 
            return 0.0f;
        }

        public void sync_del_key(int pos)
        {
            int idx = sync_find_key(pos);

            if (idx >= 0)
                keys.RemoveAt(idx);                     // We can just supply this function with the key index,
        }                                               // but the server only gives rows

        // Read from a binary file
        public int load_data(string fileName)
        { 
            FileStream fs = File.OpenRead(fileName);
            if(!fs.CanRead)
            {
                return 1;
            }

            int flen  = (int)fs.Length;
            byte[] data = new byte[flen];
            fs.Read(data, 0, flen);
     
            keys = new List<Key>();             // Empty whatever keys we had previously
            int ptr = 0;

            // The file holds a 32-bit key count followed by 9-byte records of row, value and one
            // type byte, read in host byte order; keys are kept in file order.
            int numKeys = BitConverter.ToInt32(data, ptr);
            ptr += 4;
            for(int i = 0; i < numKeys; i++)    // Assuming a fixed format now. 
            {                                   // Don't INT.MAX inside files or else..
                int   r = BitConverter.ToInt32(data, ptr);
                ptr += 4;
                float v = BitConverter.ToSingle(data, ptr);
                ptr += 4;
                Key.KeyType t = (Key.KeyType)(data[ptr]);
                ptr++;

                keys.Add(new Key(r, v, t));
            } 
            
            fs.Close();
            return 0;
        }
    }
}
