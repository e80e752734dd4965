// Stand-in for the host program's plug-in types.
namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks the class the host creates for a part once every part's services are registered.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    public class PluginContext
    {
        /// <summary>The folder of the part's assembly.</summary>
        public string AssemblyDir { get; init; }

        /// <summary>The part's own data folder.</summary>
        public string ContentDir { get; init; }

        /// <summary>Names the part.</summary>
        public string Spec { get; init; }
    }
}
