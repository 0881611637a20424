using Grasshopper.Kernel;

namespace CORE.Grasshopper.ToolboxV2
{
    // The base of every CORE component; T is the component itself.
    public abstract class COREcomponent<T> : GH_Component where T : COREcomponent<T>
    {
        protected COREcomponent(string name, string nickname, string description, string category, string subCategory)
            : base(name, nickname, description, category, subCategory)
        { }
    }
}
