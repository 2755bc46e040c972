/*
 * Declares two enums: five answer values and two box kinds.
 */
namespace WorkScheduler.ViewModel
{
  /// <summary>
  /// None is zero, so a default value reads as None.
  /// </summary>
  public enum AskBoxAnswer { None, Break, BreakGoingOn, AddNewSession, AddElement }
  public enum AskBoxType { NextWorking, LastLock }
}
