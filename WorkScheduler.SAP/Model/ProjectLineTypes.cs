/*
 * Declares three project line kinds: Normal, Total and Overtime.
 */
using WorkScheduler.Base;

namespace WorkScheduler.SAP.Model
{
    public enum ProjectLineTypes { Normal, Total, Overtime }
    
}
