/*
 * Joins the string forms of list items with a separator; [1, 2, 3] with ", " gives "1, 2, 3", and
 * an empty list gives "".
 */
using System.Collections.Generic;

namespace com.bravoza.pro.api.impl
{
    class ToStringHelper
    {
        public static string Join<T>(string separator, IList<T> list)
        {
            string str = "";
            if (list.Count > 0)
            {
                str += list[0];
            }
            for (int c = 1; c < list.Count; c++)
            {
                str += separator;
                str += list[c];
            }
            return str;
        }
    }
}
