/*
 * Payload of the connect command; SAPGUI sends it with an empty ConnectionString.
 */
using System.Runtime.Versioning;
using System.Text.Json.Serialization;

namespace WorkScheduler.SAP.Common.Model;

public class SAPGUIConnect : SAPGUIData
{
    public string ConnectionString { get; set; } = "";
}
