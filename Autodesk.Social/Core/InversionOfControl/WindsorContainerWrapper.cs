/*
 * WindsorContainer subclass that can read several XML configuration sources into one container
 * after construction.
 */
using System.Collections.Generic;
using Castle.Windsor;
using Castle.Windsor.Configuration;

namespace Autodesk.Social.Core.InversionOfControl
{
    internal class WindsorContainerWrapper : WindsorContainer
    {
        internal WindsorContainerWrapper(IConfigurationInterpreter interpreter)
            : base(interpreter)
        {
            
        }

        internal WindsorContainerWrapper()
            : base()
        {
            
        }

        internal void AddInterpreters(IEnumerable<IConfigurationInterpreter> interpreters)
        {
            if (interpreters == null)
            {
                throw new System.ArgumentNullException("interpreters");
            }

            foreach (IConfigurationInterpreter interpreter in interpreters)
            {
                // Each interpreter adds its file's settings to the kernel's configuration store in
                // list order; RunInstaller is called once afterwards, so it works on the combined
                // configuration.
                interpreter.ProcessResource(interpreter.Source, Kernel.ConfigurationStore, Kernel);
            }

            RunInstaller();
        }
    }
}
