/*
 * Gets and sets an unsigned version number stored per plugin name.
 */
namespace WorkScheduler.Base.Interface
{
    public interface IInterfaceVersionProvider
    {
        uint GetInterfaceVersion(string pluginName);
        void SetInterfaceVersion(string pluginName, uint newVersion);
    }
}
