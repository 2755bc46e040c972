/*
 * Lists the German public holidays of a year, each with the state codes it holds in, or null when
 * it holds nationwide. Get places the fixed-date days directly and derives the movable ones from
 * Easter Sunday and from the Wednesday before 23 November. It picks state lists that depend on the
 * year and returns the whole list sorted by date.
 */
namespace WorkScheduler.Base.Common.Holidays
{
    /// <summary>
    /// The public holidays in Germany: those of all states (Counties null) and those of some
    /// states (Counties holds their codes, e.g. "DE-BY").
    /// </summary>
    public class GermanLogic
    {
        public class Holiday
        {
            public Holiday(DateTime date, string localName, IReadOnlyList<string> counties = null)
            {
                Date = date;
                LocalName = localName;
                Counties = counties;
            }

            public DateTime Date { get; }

            public string LocalName { get; }

            /// <summary>
            /// The states the holiday holds in; null when it holds in all of them.
            /// </summary>
            public IReadOnlyList<string> Counties { get; }
        }

        /// <summary>
        /// The sixteen state codes and names that GetCounties hands out.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, string> counties_ = new Dictionary<string, string>
        {
            ["DE-BW"] = "Baden-Württemberg", ["DE-BY"] = "Bayern", ["DE-BE"] = "Berlin", ["DE-BB"] = "Brandenburg",
            ["DE-HB"] = "Bremen", ["DE-HH"] = "Hamburg", ["DE-HE"] = "Hessen", ["DE-MV"] = "Mecklenburg-Vorpommern",
            ["DE-NI"] = "Niedersachsen", ["DE-NW"] = "Nordrhein-Westfalen", ["DE-RP"] = "Rheinland-Pfalz", ["DE-SL"] = "Saarland",
            ["DE-SN"] = "Sachsen", ["DE-ST"] = "Sachsen-Anhalt", ["DE-SH"] = "Schleswig-Holstein", ["DE-TH"] = "Thüringen",
        };

        /// <summary>
        /// Shared instance; the class keeps no per-instance state.
        /// </summary>
        public static GermanLogic Instance { get; } = new GermanLogic();

        /// <summary>
        /// State code to state name.
        /// </summary>
        public IReadOnlyDictionary<string, string> GetCounties() => counties_;

        /// <summary>
        /// The holidays of the year in date order.
        /// </summary>
        public IEnumerable<Holiday> Get(int year)
        {
            var easter = EasterSunday(year);
            // Turns short codes into full ones, e.g. "BY" into "DE-BY".
            static string[] In(params string[] states) => states.Select(x => "DE-" + x).ToArray();
            // From 2018 Reformation Day holds in nine states, before that in five.
            var reformationStates = year >= 2018 ? In("BB", "HB", "HH", "MV", "NI", "SN", "ST", "SH", "TH") : In("BB", "MV", "SN", "ST", "TH");
            var womensDayStates = year >= 2023 ? In("BE", "MV") : In("BE");

            // Movable days count from Easter: Good Friday -2, Ascension +39, Whit Sunday +49, Whit
            // Monday +50, Corpus Christi +60. In 2017 Reformation Day gets no state list, so it
            // counts in every state.
            var holidays = new List<Holiday>
            {
                new(new DateTime(year, 1, 1), "Neujahr"),
                new(new DateTime(year, 1, 6), "Heilige Drei Könige", In("BW", "BY", "ST")),
                new(easter.AddDays(-2), "Karfreitag"),
                new(easter, "Ostersonntag", In("BB")),
                new(easter.AddDays(1), "Ostermontag"),
                new(new DateTime(year, 5, 1), "Tag der Arbeit"),
                new(easter.AddDays(39), "Christi Himmelfahrt"),
                new(easter.AddDays(49), "Pfingstsonntag", In("BB")),
                new(easter.AddDays(50), "Pfingstmontag"),
                new(easter.AddDays(60), "Fronleichnam", In("BW", "BY", "HE", "NW", "RP", "SL")),
                new(new DateTime(year, 8, 15), "Mariä Himmelfahrt", In("BY", "SL")),
                new(new DateTime(year, 10, 3), "Tag der Deutschen Einheit"),
                year == 2017 ? new(new DateTime(year, 10, 31), "Reformationstag") : new(new DateTime(year, 10, 31), "Reformationstag", reformationStates),
                new(new DateTime(year, 11, 1), "Allerheiligen", In("BW", "BY", "NW", "RP", "SL")),
                new(RepentanceDay(year), "Buß- und Bettag", In("SN")),
                new(new DateTime(year, 12, 25), "1. Weihnachtstag"),
                new(new DateTime(year, 12, 26), "2. Weihnachtstag"),
            };
            // Women's Day and Children's Day are added only from 2019; Women's Day holds in
            // Berlin, and from 2023 also in Mecklenburg-Vorpommern.
            if (year >= 2019)
            {
                holidays.Add(new(new DateTime(year, 3, 8), "Internationaler Frauentag", womensDayStates));
                holidays.Add(new(new DateTime(year, 9, 20), "Weltkindertag", In("TH")));
            }
            // The list is built by kind, not by date, so it is sorted here; e.g. 8 March lands
            // after Epiphany and before Good Friday.
            return holidays.OrderBy(x => x.Date).ToList();
        }

        /// <summary>
        /// Easter Sunday of the Gregorian calendar (anonymous Gregorian algorithm).
        /// </summary>
        private static DateTime EasterSunday(int year)
        {
            // For 2024: a=10, b=20, c=24, d=5, e=0, f=1, g=6, h=4, i=6, k=0, l=5, m=0, so 123/31
            // gives month 3 and 123%31+1 gives day 31, Easter Sunday on 31 March.
            int a = year % 19, b = year / 100, c = year % 100, d = b / 4, e = b % 4;
            int f = (b + 8) / 25, g = (b - f + 1) / 3, h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4, k = c % 4, l = (32 + 2 * e + 2 * i - h - k) % 7, m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31, day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// The Wednesday before 23 November.
        /// </summary>
        private static DateTime RepentanceDay(int year)
        {
            // Starting at 22 November and stepping back at most six days lands on 16 to 22
            // November; in 2024 the 22nd is a Friday, which gives Wednesday 20 November.
            var date = new DateTime(year, 11, 22);
            while (date.DayOfWeek != DayOfWeek.Wednesday)
                date = date.AddDays(-1);
            return date;
        }
    }
}
