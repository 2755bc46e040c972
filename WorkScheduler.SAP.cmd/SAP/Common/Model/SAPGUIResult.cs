/*
 * Two-value outcome of a SAP GUI operation: success or error.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public enum SAPGUIResult
    {
        success,
        error,
    }
}
