/*
 * Keeps an ordered list of named tracks and finds them by name, returning list indices.
 */
using System.Collections.Generic;

namespace Lorvetro
{
    class Sync
    {
        private List<Track> tracks;
        public Sync()
        {
            tracks = new List<Track>();
        }

        public List<Track> Tracks
        {
            get { return tracks; }
            set { tracks = value; }
        }

        public int TrackCount
        {
            get
            {
                return tracks.Count;
            }
        }

        public int CreateTrack(string name)
        {
            Track t = new Track(name);
            tracks.Add(t);

            // Returns the first index with that name, so a duplicate name yields the earlier
            // track's index.
            return FindTrack(name);
        }

        public int FindTrack(string n)
        {
            int found = -1;

            // Returns -1 when no track matches or when the list was set to null.
            if (tracks != null)
            {
                found = tracks.FindIndex(delegate(Track tk)
                {
                    return tk.name == n;
                });
            }

            return found;
        }
    }
}
