/*
 * Payload whose ErrorMessage SAPGUI throws when a reply is not a success.
 */
namespace WorkScheduler.SAP.Common.Model;

public class SAPGUIError : SAPGUIData
{
    public string ErrorMessage { get; set; } = "";
}
