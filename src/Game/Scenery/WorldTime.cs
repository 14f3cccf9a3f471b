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
            // The sum counts seconds from 12:30:01 of the given day; Advance reads 10000 ticks per
            // second. Day and month are 1-based, as Advance gives them back.
            Ticks = (45001 + (day - 1)*24*60*60L + (month - 1)*30*24*60*60L + year*12*30*24*60*60L)*10000;
            Advance(0);
        }

        public void Advance(long ticks)
        {
            Ticks += ticks;
            long seconds = Ticks/10000;
            int sec = (int)(seconds%60);
            Second = sec;
            seconds /= 60;
            int min = (int)(seconds%60);
            Minute = min;
            seconds /= 60;
            int hour = (int)(seconds%24);
            Hour = hour;
            seconds /= 24;
            // Day and month are 1-based, so the first day of the year is day 1 of month 1.
            int day = (int)(seconds%30 + 1);
            Day = day;
            seconds /= 30;
            int mon = (int)(seconds%12 + 1);
            Month = mon;
            // Three months a season: months 1 to 3 are season 0, 10 to 12 season 3.
            Season = (eSeason) ((mon - 1)/3);
            seconds /= 12;
            int ye = (int)seconds;
            Year = ye;
        }
    }
}
