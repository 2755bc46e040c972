/*
 * Applies statutory break rules to work time spans for the exports. The first overload caps one
 * span at six hours and returns the extra break still owed against running totals. It hands the
 * cut-off hours back through moveNextStartTime. The second overload places or stretches one break
 * to the 30 or 45 minute minimum, pushing endTime later, and shifts it toward six-hour work
 * blocks.
 */
using System;

namespace WorkScheduler.Plugin.Export
{
    /// <summary>
    /// Kleine Helferlein für die Exporte.
    /// </summary>
    public static class ExportHelper
    {
        /// <summary>
        /// Gesetzliche Bestimmungen bei der zeitberechnung berücksichtigen.
        /// </summary>
        public static TimeSpan CheckTimesForLaw(bool makeTimesForLaw, ref DateTime startTime, ref DateTime endTime, DateTime? breakTill, ref double workTime, ref double breakTime,
                                               out TimeSpan moveNextStartTime)
        {
            moveNextStartTime = TimeSpan.Zero;
            var additionalBreak = TimeSpan.Zero;

            if (makeTimesForLaw)
            {
                var workTimeNow = (endTime - startTime).TotalHours;
                // breakTill is read as the end of a break that starts at endTime; a null breakTill
                // gives a zero-length break.
                var breakTimeNow = (breakTill ?? endTime) - endTime;
                var additionalWorkTime = 0.0;
                // A span over six hours is cut to six and owes at least 15 minutes of break; e.g.
                // 8:00–15:00 gives endTime 14:00 and moveNextStartTime of 1 h.
                if (workTimeNow > 6)
                {
                    moveNextStartTime = TimeSpan.FromHours(workTimeNow - 6);
                    endTime = endTime - moveNextStartTime;
                    workTimeNow = 6.0;
                    additionalWorkTime = 15.0;
                }

                double wTime = workTimeNow + workTime;
                double minutes = 0.0;
                // The break required for the combined hours is 45 minutes over 9 h and 30 minutes
                // over 6 h; the break already taken, in hours, is deducted next.
                if (wTime > 9)
                {
                    minutes = 45;
                }
                else if (wTime > 6)
                {
                    minutes = 30.0;
                }

                minutes -= breakTime * 60;
                // In the example with zero totals, wTime 6 requires 0 minutes, so the 15-minute
                // floor wins.
                additionalBreak = TimeSpan.FromMinutes(Math.Max(additionalWorkTime, minutes - breakTimeNow.TotalMinutes));

                // The totals are in hours and carry over between calls, giving workTime 6 and
                // breakTime 0.25 in the example.
                workTime += workTimeNow;
                breakTime += breakTimeNow.TotalHours + additionalBreak.TotalHours;
            }
            return additionalBreak;
        }

        /// <summary>
        /// Gesetzliche Bestimmungen bei der Zeitenberechnung berücksichtigen.
        /// </summary>
        public static void CheckTimesForLaw(bool makeTimesForLaw, ref DateTime startTime, ref DateTime? breakFrom, ref DateTime? breakTill, ref DateTime endTime)
        {
            if (makeTimesForLaw)
            {
                TimeSpan workTime = endTime - startTime;
                var breakTime = 0.0;
                // The break required for this span is 45 minutes over 9 h and 30 minutes over 6 h;
                // otherwise nothing changes.
                if (workTime.TotalHours > 9)
                {
                    breakTime = 45;
                }
                else if (workTime.TotalHours > 6)
                {
                    breakTime = 30.0;
                }

                if (breakTime <= 0)
                {
                    return;
                }

                if (breakTill == null || breakFrom == null)
                {
                    var plannedTime = endTime - startTime;
                    // If either break bound is missing, the break is placed near the middle; e.g.
                    // 8:00–15:00 gives a break of 11:00–11:30 and endTime 15:30.
                    int hours = (int)Math.Truncate(plannedTime.TotalHours / 2);
                    int minutes = plannedTime.Minutes / 15 / 2 * 15;
                    breakFrom = startTime.Add(new TimeSpan(hours, minutes, 0));
                    breakTill = breakFrom.Value.AddMinutes(breakTime);
                    endTime = endTime.AddMinutes(breakTime);
                }
                else
                {
                    var breakNow = breakTill.Value - breakFrom.Value;
                    // A break that is too short is lengthened at its end, and endTime moves with
                    // it so working time stays unchanged.
                    if (breakNow.TotalMinutes < breakTime)
                    {
                        var per = breakTime - breakNow.TotalMinutes;
                        breakTill = breakTill.Value.AddMinutes(per);
                        endTime = endTime.AddMinutes(per);
                    }
                }

                var workTime2 = breakFrom.Value - startTime;
                // A negative value means more than six hours of work come before the break.
                var partTime2 = 360 - workTime2.TotalMinutes;

                if (partTime2 < 0)
                {
                    // Moves the break earlier so that it starts six hours after startTime.
                    breakFrom = breakFrom.Value.AddMinutes(partTime2);
                    breakTill = breakTill.Value.AddMinutes(partTime2);
                }
                else
                {
                    var workTime1 = endTime - breakTill.Value;
                    // Moves the break later only if more than six hours follow it, without letting
                    // the first part grow past six hours; in the example only 240 minutes follow.
                    var maxPartTime = Math.Min(-360 + workTime1.TotalMinutes, partTime2);
                    if (maxPartTime > 0)
                    {
                        breakFrom = breakFrom.Value.AddMinutes(maxPartTime);
                        breakTill = breakTill.Value.AddMinutes(maxPartTime);
                    }
                }
            }
        }
    }
}
