/*
 * Expected working time for one shift id, as one TimeSpan for each day from Monday to Sunday;
 * callers pick the property that matches the day of the week.
 */
using System;

namespace GEOS.Models.HRM.Attendances
{
    public class ExpectedTimesShift
    {
        public int Id { get; set; }
        public TimeSpan Monday { get; set; }
        public TimeSpan Tuesday { get; set; }
        public TimeSpan Wednesday { get; set; }
        public TimeSpan Thursday { get; set; }
        public TimeSpan Friday { get; set; }
        public TimeSpan Saturday { get; set; }
        public TimeSpan Sunday { get; set; }
    }
}
