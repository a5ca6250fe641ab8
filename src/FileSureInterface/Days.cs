using System;

namespace FileSureInterface
{
    /// <summary>
    /// The weekdays a report job runs on, one bit a day.
    /// </summary>
    [Flags]
    public enum Days
    {
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64
    }
}
