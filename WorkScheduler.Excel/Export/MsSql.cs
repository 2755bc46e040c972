/*
 * Abstract export that only names its plugin MsSql and passes configuration to AExport.
 */
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Excel.Export
{
	internal abstract class MsSql : AExport
	{
		public MsSql(IApplicationConfiguration applicationConfiguration)
			: base(applicationConfiguration)
		{ }

		public override string PluginName => "MsSql";
	}
}
