/*
 * Base of every message payload. The attributes let System.Text.Json write and read a "$type"
 * discriminator, so a list of SAPGUIData keeps each concrete type through serialization.
 */
using System.Dynamic;
using System.Text.Json.Serialization;

namespace WorkScheduler.SAP.Common.Model
{

    [JsonDerivedType(typeof(SAPGUIConfigure), typeDiscriminator: "configure")]
    [JsonDerivedType(typeof(SAPGUIConnect), typeDiscriminator: "connect")]
    [JsonDerivedType(typeof(SAPGUIProjectLine), typeDiscriminator: "projectline")]
    [JsonDerivedType(typeof(SAPGUIError), typeDiscriminator: "error")]

    public class SAPGUIData
    {
    }
}
