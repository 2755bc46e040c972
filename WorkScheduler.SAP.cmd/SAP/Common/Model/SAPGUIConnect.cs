/*
 * Message payload carrying one connection string, tagged "connect" in JSON.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public class SAPGUIConnect: SAPGUIData
    {
        public string ConnectionString { get; set; } = "";
    }
}
