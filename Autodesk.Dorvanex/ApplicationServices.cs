/*
 * Builds one process-wide Unity container on first use and exposes the execution context resolved
 * from it. Instance creates the object under a lock, loads any "unity" configuration section
 * through Settings, adds a default IExecutionContext registration when configuration supplied
 * none, then resolves the root context. Context and RegisterApplication both go through Instance,
 * so whichever is called first triggers that setup.
 */
using System;
using System.Collections.Generic;
using Autodesk.Dorvanex.Configuration;
using Unity;
using Unity.Lifetime;
using Microsoft.Practices.Unity.Configuration;

namespace Autodesk.Dorvanex
{
    public class ApplicationServices
    {
        /// <summary>
        /// Volatile so the unlocked null check below sees the reference only after it has been
        /// fully assigned.
        /// </summary>
        private static volatile ApplicationServices _instance;
        private static object _syncRoot = new object();

        private ApplicationServices()
        {
        }

        public static ApplicationServices Instance
        {
            get
            {
                // The first check skips the lock once setup is done; the second check stops two
                // threads that both saw null from each building a container.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            // Published only when fully set up, so other threads never see a half-built
                            // instance, and a failed setup is tried again on the next call.
                            var instance = new ApplicationServices();

                            // setup dependency injection
                            var container = new UnityContainer();
                            instance.ConfigureUnity(container);
                            // Registrations from configuration win; ExecutionContext is used only
                            // when none was configured.
                            if (!container.IsRegistered<IExecutionContext>())
                            {
                                container.RegisterType<IExecutionContext, ExecutionContext>(new HierarchicalLifetimeManager());
                            }

                            // get our root execution context
                            instance.RootContext = container.Resolve<IExecutionContext>();
                            _instance = instance;
                        }
                    }
                }
                return _instance;
            }
        }

        public static IExecutionContext Context { get { return Instance.RootContext; } }

        /// <summary>
        /// Creates T through its parameterless constructor and initializes it against the root
        /// context. It then registers T in the container as a singleton, named by its full type
        /// name. If Initialize throws, nothing is registered. Returns this so calls can be chained.
        /// </summary>
        public ApplicationServices RegisterApplication<T>(IDictionary<string, object> properties) where T : IApplication
        {
            T app = (T)Activator.CreateInstance(typeof(T));
            app.Initialize(Context, properties);
            Context.Container.RegisterInstance<IApplication>(app.GetType().FullName, app, new ContainerControlledLifetimeManager());
            return this;
        }

        private IExecutionContext RootContext { get; set; }

        private void ConfigureUnity(IUnityContainer container)
        {
            // Settings.Unity is null when the section is absent, and the container then starts
            // with no registrations.
            var config = Settings.Unity;
            if (config != null)
            {
                container.LoadConfiguration(config);
            }
        }
    }
}
