/*
 * Holds one task hour booking of a day comparison: the cost unit, task and cost type identity, the
 * hours being exported and those already exported, and their difference.
 */
using System;
using WorkScheduler.Base.Model;

namespace WorkScheduler.Plugin.Model
{
  public class DayCompareTaskHour : NotifyableObject
  {
    #region CostUnitNo

    public int CostUnitNo { get; set; }

    #endregion CostUnitNo

    #region CostUnitNumber

    public string CostUnitNumber { get; set; }

    #endregion CostUnitNumber

    #region CostUnitCaption

    public string CostUnitCaption { get; set; }

    #endregion CostUnitCaption

    #region TaskCaption

    public string TaskCaption { get; set; }

    #endregion TaskCaption

    #region CostUnitId

    public Guid CostUnitId { get; set; }

    #endregion CostUnitId

    #region TaskId

    public Guid TaskId { get; set; }

    #endregion TaskId

    #region CostTypeId

    public Guid CostTypeId { get; set; }

    #endregion CostTypeId

    #region Exporting

    private double exporting_ = BasePlugin.c_ZeroDouble;

    public double Exporting
    {
      get { return exporting_; }
      set
      {
        // Difference is recomputed only when SetField reports a change, which keeps it equal to
        // Exporting minus Exported.
        if (SetField (ref exporting_, value))
        {
          SetDifference();
        }
      }
    }

    #endregion Exporting

    #region ExportingComment

    /// <summary>
    /// Unlike ExportedComment, this is a plain auto-property and does not go through SetField.
    /// </summary>
    public string ExportingComment { get; set; }

    #endregion ExportingComment

    #region Exported

    private double exported_ = BasePlugin.c_ZeroDouble;

    public double Exported
    {
      get { return exported_; }
      set
      {
        if (SetField (ref exported_, value))
        {
          SetDifference();
        }
      }
    }

    #endregion Exported

    #region ExportedComment

    private string exportedComment_;

    public string ExportedComment
    {
      get { return exportedComment_; }
      set { SetField (ref exportedComment_, value); }
    }

    #endregion ExportedComment

    #region Difference

    private double difference_ = BasePlugin.c_ZeroDouble;

    private void SetDifference ()
    {
      // Example: Exporting 8.0 and Exported 6.5 give 1.5. DayCompare treats any non-zero value as
      // a mismatch.
      Difference = Exporting - Exported;
    }

    /// <summary>
    /// The setter is private, so only SetDifference changes it. It starts at zero, as do both
    /// inputs.
    /// </summary>
    public double Difference
    {
      get { return difference_; }
      private set { SetField (ref difference_, value); }
    }

    #endregion Difference
  }
}
