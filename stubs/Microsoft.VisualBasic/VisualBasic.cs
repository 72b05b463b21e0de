// Stand-in for the Microsoft.VisualBasic runtime, which Debian's Mono does not ship:
// only the members that H0711KC calls, with VB's meaning.
using System;

namespace Microsoft.VisualBasic.CompilerServices {
    public static class Conversions {
        public static int ToInteger(object Value) { return Convert.ToInt32(Value); }
        public static long ToLong(object Value) { return Convert.ToInt64(Value); }
        public static decimal ToDecimal(object Value) { return Convert.ToDecimal(Value); }
        public static string ToString(int Value) { return Value.ToString(); }
    }
}

namespace Microsoft.VisualBasic {
    public static class Strings {
        // Start is 1-based; as in VB, the result begins at Start.
        public static string Replace(string Expression, string Find, string Replacement, int Start) {
            return Expression.Substring(Start - 1).Replace(Find, Replacement);
        }
    }

    public static class DateAndTime {
        public static DateTime Today { get { return DateTime.Today; } }
        public static DateTime Now { get { return DateTime.Now; } }
    }
}
