/*
 * Plain data holder for one expense: entry date, head and decimal amount.
 */
using System;

namespace LABMAS
{
    internal class Expenses
    {
            public DateTime entrydate { get; set; }
            public string head { get; set; }
            public decimal amount { get; set; }

        /// <summary>
        /// Leaves the properties at their defaults: DateTime.MinValue, null head, zero amount.
        /// </summary>
        public Expenses()
        {
        }
    }
}
