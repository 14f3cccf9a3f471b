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
            Second = (int)(seconds%60);
            seconds /= 60;
            Minute = (int)(seconds%60);
            seconds /= 60;
            Hour = (int)(seconds%24);
            seconds /= 24;
            // Day and month are 1-based, so the first day of the year is day 1 of month 1.
            Day = (int)(seconds%30 + 1);
            seconds /= 30;
            Month = (int)(seconds%12 + 1);
            // Three months a season: months 1 to 3 are season 0, 10 to 12 season 3.
            Season = (eSeason) ((Month - 1)/3);
            seconds /= 12;
            Year = (int)seconds;
        }
    }
}
