/*
 * Plain data holder with three settable auto-properties (recdate, paymode, total) and no
 * validation or behavior.
 */
using System;

namespace LABMAS
{
	class Collection
	{
        public DateTime recdate
        {
            get;
            set;
        }
        public string paymode
        {
            get;
            set;
        }
        public decimal total
        {
            get;
            set;
        }
    }
}
