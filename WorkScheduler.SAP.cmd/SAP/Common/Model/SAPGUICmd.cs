/*
 * Lower-case names for SAP GUI operations, including a separate testing variant of write.
 */
namespace WorkScheduler.SAP.Common.Model
{
    public enum SAPGUICmd
    {
        configure,
        connect,
        read,
        write,
        writetesting,
    }
}
