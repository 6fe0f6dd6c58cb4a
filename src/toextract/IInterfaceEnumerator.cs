/*
 * Contract for finding and instantiating interface implementations in a directory of dlls.
 */
using System.Collections.Generic;

namespace privilix.stg.api.foundation.toextract
{
    public interface IInterfaceEnumerator
    {
        IEnumerable<T> EnumerateInterfaceOccurrences<T>(string path);
    }
}
