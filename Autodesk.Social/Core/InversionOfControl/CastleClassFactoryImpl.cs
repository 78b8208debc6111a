/*
 * Concrete container factory: configuration file names are collected in order, and each resolve or
 * release goes through _Container, which builds a Windsor container from those files when none
 * exists. The file list object doubles as the lock for both the list and building or resetting the
 * container, and the volatile field lets readers skip the lock once a container is published.
 */
using System.Collections.Generic;
using System;
using System.Collections;
using Castle.MicroKernel;
using Castle.Windsor;
using Castle.Windsor.Configuration;
using Castle.Windsor.Configuration.Interpreters;
using System.Linq;
using System.Globalization;

namespace Autodesk.Social.Core.InversionOfControl
{
    /// <summary>
    /// Builds the Windsor container lazily from the registered XML files. Adding a new file disposes
    /// the current container, so the next resolve rebuilds it from all files.
    /// </summary>
    internal class CastleClassFactoryImpl : CastleClassFactory, IDisposable
    {
        private volatile IWindsorContainer _container;

        private List<string> _configFiles = new List<string>();

        public override void AddConfigFile(string configFile)
        {
            string currentConfigFile;

            lock (_configFiles)
            {
                // Names are compared exactly, so a second call with the same name changes nothing;
                // null or empty names never count as present and are added again each time.
                currentConfigFile = _configFiles.Where(c => c == configFile).FirstOrDefault();
                if (string.IsNullOrEmpty(currentConfigFile))
                {
                    _configFiles.Add(configFile);
                    if (_container != null)
                    {
                        _container.Dispose();
                        _container = null;
                    }
                }
            }
        }

        public override T Resolve<T>()
        {
            return _Container.Resolve<T>();
        }


        public override T Resolve<T>(IDictionary arguments)
        {
            return _Container.Resolve<T>(_ToArguments(arguments));
        }


        public override T Resolve<T>(string key)
        {
            object instance = _Container.Resolve(key, typeof(T));
            var component = (instance as T);

            // A null result passes through as null; only a non-null component that is not a T
            // raises InversionOfControlException.
            if (instance != null && component == null)
            {
                string msg = string.Format(CultureInfo.InvariantCulture,
                    "Could not cast IoC component associated with key {0} to type {1}", key, typeof(T));
                throw new InversionOfControlException(msg);
            }

            return component;
        }

        public override T Resolve<T>(string key, IDictionary arguments)
        {
            return _Container.Resolve<T>(key, _ToArguments(arguments));
        }

        /// <summary>
        /// Windsor takes its resolve arguments as Arguments; the entries are copied over as they are.
        /// </summary>
        private static Arguments _ToArguments(IDictionary arguments)
        {
            var result = new Arguments();
            // A null dictionary throws NullReferenceException here.
            foreach (DictionaryEntry entry in arguments)
            {
                result.Add(entry.Key, entry.Value);
            }
            return result;
        }

        public override void Release(object instance)
        {
            // Like the resolve methods, this builds a container first when none exists, even right
            // after Shutdown.
            _Container.Release(instance);
        }

        public override void Shutdown()
        {
            // Does nothing when no container has been built, so in that case the registered file
            // names are kept.
            if (_container != null)
            {
                _container.Dispose();
                _container = null;
                lock (_configFiles)
                {
                    _configFiles.Clear();
                }
            }
        }

        public void Dispose()
        {
            Shutdown();
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// Built once under the config-file lock on first use after a reset, with the files processed
        /// in the order they were added, and published only when built. Failure is written to
        /// standard error and rethrown as InversionOfControlException.
        /// </summary>
        private IWindsorContainer _Container
        {
            get
            {
                // The field is read once into a local so the value checked is the value returned,
                // even if another thread resets the field meanwhile.
                var container = _container;
                if (container == null)
                {
                    lock (_configFiles)
                    {
                        // Read again under the lock, so when two threads arrive together only the
                        // first builds the container.
                        container = _container;
                        if (container == null)
                        {
                            try
                            {
                                List<IConfigurationInterpreter> interpreters = new List<IConfigurationInterpreter>();
                                foreach (string configFile in _configFiles)
                                {
                                    interpreters.Add(new XmlInterpreter(configFile));
                                }
                                var wrapper = new WindsorContainerWrapper();
                                wrapper.AddInterpreters(interpreters);
                                // The field is set only after every file was processed; if
                                // processing throws, it stays null and the next access tries again
                                // with the same files.
                                _container = container = wrapper;
                            }
                            catch (Exception exc)
                            {
                                Console.Error.WriteLine("Could not initialize WindsorContainer: " + exc);
                                throw new InversionOfControlException("Could not initialize WindsorContainer", exc);
                            }
                        }
                    }
                }
                return container;
            }
        }
    }
}
