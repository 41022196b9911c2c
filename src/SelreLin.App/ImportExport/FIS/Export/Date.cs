/*
 * Splits a DateTime into separate day, month and year values for serialization, and the time of
 * day is dropped.
 */
using System;

namespace SelreLin.App.ImportExport.FIS.Export
{
    [Serializable]
    public class Date
    {
        public Date() { }

        public Date(DateTime date)
        {
            Day = date.Day;
            Month = date.Month;
            Year = date.Year;
        }

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }
    }
}
