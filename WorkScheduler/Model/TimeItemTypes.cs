namespace WorkScheduler.Model
{
  /// <summary>
  /// Art eines TimeItems.
  /// </summary>
  public enum TimeItemTypes { OfficialHoliday = -1, Break = 0, Work, Holiday, CompensatoryTimeOff, Ill, ChildSick }
}
