/*
 * A list of arrays, stamped with the time it was built, that can reorder itself by display name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NetAffxLibraryHandler
{
    public class NetAffxArrayCollection : List<NetAffxArray>
    {
        public NetAffxArrayCollection(DateTime now)
        {
            LastUpdated = now;
        }

        public DateTime LastUpdated { get; private set; }

        public void Sort()
        {
            // OrderBy is stable, so arrays with equal display names keep their relative order, and
            // a null name sorts first. The sorted copy is taken before Clear empties this list.
            List<NetAffxArray> sorted = this.OrderBy(o => o.DisplayName).ToList();
            this.Clear();
            this.AddRange(sorted);
        }
    }
}
