/*
 * Wraps a key and character in an Icon before adding it, so collection initializers can list bare
 * pairs.
 */
using System.Collections.Generic;

namespace bridavel
{
    public static class IconizeExtensions
    {
        public static void Add(this IList<IIcon> list, string key, char character) 
            => list.Add(new Icon(key, character));
    }
}
