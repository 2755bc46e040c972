// Stand-in for the Visual Studio designer assembly Microsoft.Windows.Design (not on NuGet): the
// attribute that hides a control from the designer's toolbox. It has no effect at run time.
namespace Microsoft.Windows.Design
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ToolboxBrowsableAttribute : Attribute
    {
        public ToolboxBrowsableAttribute(bool browsable)
        {
            Browsable = browsable;
        }

        public bool Browsable { get; }
    }
}
