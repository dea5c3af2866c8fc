using System.IO;

namespace Lorvetro
{
    partial class Device
    {
        /// <summary>
        /// Writes every track to sync_track_path(sbase, name) in the layout Track.load_data reads:
        /// an int32 key count, then per key an int32 row, a float32 value and one type byte.
        /// </summary>
        private void save_tracks()
        {
            foreach (Track t in data.Tracks)
            {
                using (BinaryWriter bw = new BinaryWriter(File.Create(sync_track_path(sbase, t.name))))
                {
                    bw.Write(t.num_keys);
                    foreach (Key k in t.keys)
                    {
                        bw.Write(k.Row);
                        bw.Write(k.Value);
                        bw.Write((byte)k.Type);
                    }
                }
            }
        }
    }
}
