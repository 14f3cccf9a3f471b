using System;

namespace SollaLin.Game.Scenery
{
    /// <summary>
    /// Calendar with 60 second minutes, 24 hour days, 30 day months and 12 month years.
    /// </summary>
    [Serializable]
    public class WorldTime
    {
        public int Year { get; private set; }

        public int Month { get; private set; }

        public eSeason Season { get; private set; }

        public int Day { get; private set; }

        public int Hour { get; private set; }

        public int Minute { get; private set; }

        public int Second { get; private set; }

        public long Ticks { get; private set; }

        public WorldTime(int day, int month, int year)
        {
            // This sum counts one unit per second, while Advance reads 10000 ticks per second.
            Ticks = 45001 + day*24*60*60 + month*30*24*60*60 + year*12*30*24*60*60;
            Advance(0);
        }

        public void Advance(long ticks)
        {
            Ticks += ticks;
            long seconds = Ticks/10000;
            int sec = (int)(seconds%60);
            // Stops at the first unit that stays the same, so the larger units are only worked out
            // again when a smaller one changes.
            if (sec == Second) return;
            Second = sec;
            seconds /= 60;
            int min = (int)(seconds%60);
            if (min == Minute) return;
            Minute = min;
            seconds /= 60;
            int hour = (int)(seconds%24);
            if (hour == Hour) return;
            Hour = hour;
            seconds /= 24;
            // Day and month are 1-based, so the first day of the year is day 1 of month 1.
            int day = (int)(seconds%30 + 1);
            if (day == Day) return;
            Day = day;
            seconds /= 30;
            int mon = (int)(seconds%12 + 1);
            if (mon == Month) return;
            Month = mon;
            // Month / 4 puts months 1 to 3 in season 0, 4 to 7 in 1, 8 to 11 in 2 and month 12 in
            // 3.
            Season = (eSeason) (mon/4);
            seconds /= 12;
            int ye = (int)seconds;
            if (ye == Year) return;
            Year = ye;
        }
    }
}
