using System.Collections.ObjectModel;
using WorkScheduler.Base.Interface;

namespace WorkScheduler.Base.Model
{
    public static class CostUnitExtensions
    {
        /// <summary>
        /// The cost unit with this project number, or null.
        /// </summary>
        public static CostUnit FindOverProjectnumber(this KeyedCollection<int, CostUnit> costUnits, string projectnumber)
            => costUnits.FirstOrDefault(x => x.Projectnumber == projectnumber);

        public static CostUnit FindOverProjectnumber(this ICostUnitProvider provider, string projectnumber)
            => provider.CostUnits.FindOverProjectnumber(projectnumber);

        /// <summary>
        /// Project number to description of the active cost units, as the choices of an option.
        /// </summary>
        public static IDictionary<string, string> ToCostUnitDictionary(this ICostUnitProvider provider)
            => provider.CostUnits.Where(x => !x.Inactive && x.Projectnumber != null)
                       .GroupBy(x => x.Projectnumber)
                       .ToDictionary(x => x.Key, x => x.First().Description);
    }
}
