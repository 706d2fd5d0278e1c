/*
 * Compares strings, treating null and empty as equal before falling back to String.Compare.
 */
using System;

namespace QuataVik
{
    public class StringUtil
    {
        public static int StringCompare(String left, String right)
        {
            if (String.IsNullOrEmpty(left) && String.IsNullOrEmpty(right))
                return 0;
            return String.Compare(left, right);
        }
    }
}
