using System;

namespace SollaLin.Scenery
{
    [Serializable]
    public class WorldTime
    {
        public WorldTime(int day, int month, int year)
        {
            // The calendar has 30-day months and 12-month years; one tick of Advance is 1/10000 s,
            // so the seconds from 12:30:01 of the given 1-based day and month are scaled to ticks.
            Ticks = (45001 + (day - 1) * 24 * 60 * 60L + (month - 1) * 30 * 24 * 60 * 60L + year * 12 * 30 * 24 * 60 * 60L) * 10000;
            
            // cause advances all fields
            Advance(0);
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public eSeason Season { get; private set; }

        public int Day { get; private set; }

        public int Hour { get; private set; }

        public int Minute { get; private set; }

        public int Second { get; private set; }

        public long Ticks { get; private set; }

        public void Advance(long ticks)
        {
            Ticks += ticks;
            long time = Ticks / 10000;
            Second = (int)(time % 60);

            time /= 60;
            Minute = (int)(time % 60);

            time /= 60;
            Hour = (int)(time % 24);

            time /= 24;
            Day = (int)(time % 30) + 1;

            time /= 30;
            Month = (int)(time % 12) + 1;
            // Three months a season: months 1..3 give 0 and 10..12 give 3.
            Season = (eSeason)((Month - 1) / 3);

            time /= 12;
            Year = (int)time;
        }
    }
}
