// Stands in for the outside dmslib licence check. It always refuses: no key, file, setting or
// date lets it pass.
using System;

namespace dmslib
{
    public static class Checker
    {
        [Flags]
        public enum Options { checkType = 1, checkExpDate = 2 }

        public class Statuses
        {
            public bool valid;
            public bool warning1;
            public bool warning2;
            public DateTime expDate;
        }

        public static bool Access(MainData mainData, string licenseFilepath, Options options, ref Statuses statuses)
        {
            if (statuses == null) statuses = new Statuses();
            statuses.valid = false;
            statuses.warning1 = false;
            statuses.warning2 = false;
            return false;
        }
    }
}
