/*
 * Tallies genre names: each entry pairs a name with a count starting at 1, and static helpers test
 * for a name and increment matching counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RemoteServer.Remotes.XBMC
{
    class Genres
    {
        public string Name;
        public int Count = 1;

        public Genres(string Name)
        {
            this.Name = Name;
        }

        public override string ToString()
        {
            return Name + "\t\t" + Count;
        }

        public static bool Contains(List<Genres> g, string s)
        {
            foreach (var genre in g)
            {
                if (genre.Name == s)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Unlike the list overload's exact match, this is a case-sensitive substring test, so
        /// "Science Fiction" matches "Fiction".
        /// </summary>
        public static bool Contains(Genres g, string s)
        {
            if (g.Name.Contains(s))
                return true;
            return false;
        }

        /// <summary>
        /// Increments every entry whose name equals s exactly; with no match the list is unchanged.
        /// </summary>
        public static void Update(ref List<Genres> g, string s)
        {
            foreach (var genre in g)
            {
                if (genre.Name == s)
                    genre.Count += 1;
            }
        }
    }
}
