/*
 * Message payload carrying one error text, tagged "error" in JSON.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public class SAPGUIError : SAPGUIData
    {
        public string ErrorMessage { get; set; } = "";
    }
}
