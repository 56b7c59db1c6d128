// Stand-in for Zenject (InjectAttribute, ITickable, IInitializable), written for this project;
// not the maker's code.
using System;

namespace Zenject
{
    /// <summary>Marks a field or property (private included) that the container fills.</summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectAttribute : Attribute
    {
    }

    /// <summary>Ticked once a frame by the scene's SceneContext.</summary>
    public interface ITickable
    {
        void Tick();
    }

    /// <summary>Initialized once by the scene's SceneContext, before the first Tick.</summary>
    public interface IInitializable
    {
        void Initialize();
    }
}
