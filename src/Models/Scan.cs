/*
 * Keeps the current scan's subscans in one shared static list.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TouchstonePro.Models
{
    public class Scan
    {
        public Scan() { }

        public static List<Subscan> Subscans = new List<Subscan>();
    }
}
