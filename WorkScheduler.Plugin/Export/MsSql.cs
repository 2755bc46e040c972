/*
 * Export plugin named "MsSql" that takes all of its other behaviour from AExport.
 */
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Plugin.Export
{
    public class MsSql : AExport
    {
        public MsSql(IApplicationConfiguration applicationConfiguration)
                : base(applicationConfiguration)
        {
        }

        public override string PluginName
        {
            get { return "MsSql"; }
        }
    }
}
