/*
 * Identifies a pair of cost unit and task numbers with a display caption, and holds a duration
 * with comments for such an entry. Ordering uses only CostUnit and Task, while equality and
 * hashing also include Caption.
 */
using System;

namespace WorkScheduler.Plugin.Model
{
  public class CostUnitTask : IComparable<CostUnitTask>
  {
    private string caption_ = string.Empty;

    public CostUnitTask (int costUnit, int task)
    {
      CostUnit = costUnit;
      Task = task;
    }

    public int CostUnit { get; set; }

    public int Task { get; set; }

    public string Caption
    {
      get { return caption_; }
      // Null becomes an empty string, so GetHashCode never calls a method on a null Caption.
      set { caption_ = value ?? string.Empty; }
    }

    public string CostUnitCaption { get; set; }

    public string TaskCaption { get; set; }

    /// <summary>
    /// Sorts by CostUnit, then by Task, and null sorts before every instance. Example: (2,9)
    /// against (3,1) gives -1, and (3,4) against (3,1) gives 1.
    /// </summary>
    public int CompareTo (CostUnitTask other)
    {
      if (other == null)
      {
        return 1;
      }

      if (this.CostUnit > other.CostUnit)
      {
        return 1;
      }

      if (this.CostUnit < other.CostUnit)
      {
        return -1;
      }

      if (this.Task > other.Task)
      {
        return 1;
      }

      if (this.Task < other.Task)
      {
        return -1;
      }

      return 0;
    }

    public override int GetHashCode ()
    {
      return CostUnit.GetHashCode() ^ Task.GetHashCode() ^ Caption.GetHashCode();
    }

    /// <summary>
    /// Two entries with equal numbers but different captions compare as 0, yet are not Equal.
    /// </summary>
    public override bool Equals (object obj)
    {
      var cut = obj as CostUnitTask;
      return (cut != null) && (CostUnit == cut.CostUnit) && (Task == cut.Task) && (Caption == cut.Caption);
    }

    public override string ToString ()
    {
      return $"{CostUnit}/{Task}/{Caption}";
    }
  }

  public class CostUnitTaskData
  {
    public CostUnitTaskData ()
    {
      Duration = BasePlugin.c_ZeroDouble;
      Comments = string.Empty;
    }

    public double Duration { get; set; }

    public string Comments { get; set; }
  }
}
