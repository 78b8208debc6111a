/*
 * Abstract front for the Windsor-based component container, exposed as one process-wide instance.
 */
using System.Collections;

namespace Autodesk.Social.Core.InversionOfControl
{
    public abstract class CastleClassFactory
    {
        /// <summary>
        /// Created once when the type is initialized; every caller of Instance shares this object,
        /// its configuration file list and its container.
        /// </summary>
        private static readonly CastleClassFactory _instance = new CastleClassFactoryImpl();

        public static CastleClassFactory Instance
        {
            get
            {
                return _instance;
            }
        }

        public abstract void AddConfigFile(string configFile);

        public abstract T Resolve<T>();

        public abstract T Resolve<T>(IDictionary arguments);

        public abstract T Resolve<T>(string key) where T : class;

        public abstract T Resolve<T>(string key, IDictionary arguments);

        public abstract void Release(object instance);

        public abstract void Shutdown();
    }
}
