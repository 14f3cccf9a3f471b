using System;

namespace SollaLin.Scenery
{
    [Serializable]
    public class WorldTime
    {
        public WorldTime(int day, int month, int year)
        {
            // The calendar has 30-day months and 12-month years; one tick of Advance is 1/10000 s,
            // while this sum counts whole seconds.
            Ticks = 45001 + day * 24 * 60 * 60 + month * 30 * 24 * 60 * 60 + year * 12 * 30 * 24 * 60 * 60;
            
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
            int sec = (int)(time % 60);
            // Each unit returns early when unchanged, because a larger unit can only change when a
            // smaller one rolls over.
            if (sec == Second) return;
            Second = sec;

            time /= 60;
            int min = (int)(time % 60);
            if (min == Minute) return;
            Minute = min;

            time /= 60;
            int hour = (int)(time % 24);
            if (hour == Hour) return;
            Hour = hour;

            time /= 24;
            int day = (int)(time % 30) + 1;
            if (day == Day) return;
            Day = day;

            time /= 30;
            int mon = (int)(time % 12) + 1;
            if (mon == Month) return;
            Month = mon;
            // Months 1..3 give 0, 4..7 give 1, 8..11 give 2 and 12 gives 3.
            Season = (eSeason)(mon >> 2);

            time /= 12;
            int year = (int)time;
            if (year == Year) return;
            Year = year;
        }
    }
}
