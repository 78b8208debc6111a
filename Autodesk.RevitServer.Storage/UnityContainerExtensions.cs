using Unity;
using Unity.Injection;

namespace Autodesk.RevitServer.Storage
{
    /// <summary>
    /// Unity registrations that keep what the container already holds.
    /// </summary>
    public static class UnityContainerExtensions
    {
        /// <summary>
        /// Registers TFrom to TTo only if TFrom is not registered yet (here or in a parent container).
        /// </summary>
        public static IUnityContainer TryRegisterType<TFrom, TTo>(this IUnityContainer container, params InjectionMember[] injectionMembers)
            where TTo : TFrom
        {
            if (!container.IsRegistered<TFrom>())
            {
                container.RegisterType<TFrom, TTo>(injectionMembers);
            }

            return container;
        }
    }
}
