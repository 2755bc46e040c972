/*
 * Base of every payload type; the attributes let System.Text.Json write and read each subtype by
 * its discriminator name.
 */
using System.Text.Json.Serialization;

namespace WorkScheduler.SAP.Common.Model;

[JsonDerivedType(typeof(SAPGUIConfigure), "configure")]
[JsonDerivedType(typeof(SAPGUIConnect), "connect")]
[JsonDerivedType(typeof(SAPGUIProjectLine), "projectline")]
[JsonDerivedType(typeof(SAPGUIError), "error")]
public class SAPGUIData
{
}
