// Stand-in for Microsoft.Practices.Unity.Configuration (the Unity configuration package, which is not
// served for Unity 5): a configuration section that keeps its XML, and LoadConfiguration, which applies
// the unnamed <container>'s <register type mapTo name> elements with their <lifetime> to a container.
// Type names are assembly-qualified or an <alias>'s name. A <constructor> with <param name value/> children picks the
// constructor with those parameter names and passes the values, converted to the parameter types.
using System;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Microsoft.Practices.Unity.Configuration
{
    public class UnityConfigurationSection : ConfigurationSection
    {
        public XElement Xml { get; private set; }

        protected override void DeserializeSection(XmlReader reader)
        {
            reader.MoveToContent();
            Xml = XElement.Parse(reader.ReadOuterXml());
        }

        internal void Configure(IUnityContainer container)
        {
            var aliases = Xml.Elements().Where(e => e.Name.LocalName == "alias")
                .ToDictionary(e => (string)e.Attribute("alias"), e => (string)e.Attribute("type"));
            // Names resolve only through an alias or as full type names; this stub ignores
            // namespace and assembly elements, which Unity's configuration package also searches,
            // so a short name it would find throws here.
            Func<string, Type> typeOf = name => Type.GetType(aliases.TryGetValue(name, out var full) ? full : name, true);

            var unnamed = Xml.Elements().FirstOrDefault(e => e.Name.LocalName == "container" && e.Attribute("name") == null);
            if (unnamed == null)
            {
                return;
            }
            foreach (var register in unnamed.Elements().Where(e => e.Name.LocalName == "register"))
            {
                var from = typeOf((string)register.Attribute("type"));
                var mapTo = (string)register.Attribute("mapTo");
                var lifetime = register.Elements().FirstOrDefault(e => e.Name.LocalName == "lifetime");
                var to = mapTo == null ? from : typeOf(mapTo);
                // Only lifetime and constructor children are read; property and method injection
                // elements, which Unity's configuration package applies, are ignored here.
                var constructor = register.Elements().FirstOrDefault(e => e.Name.LocalName == "constructor");
                container.RegisterType(from, to, (string)register.Attribute("name"),
                    lifetime == null ? null : CreateLifetime((string)lifetime.Attribute("type"), typeOf),
                    constructor == null ? new InjectionMember[0] : new InjectionMember[] { CreateConstructor(to, constructor) });
            }
        }

        private static InjectionConstructor CreateConstructor(Type type, XElement constructor)
        {
            var values = constructor.Elements().Where(e => e.Name.LocalName == "param").ToList();
            var ctor = type.GetConstructors().First(c => c.GetParameters().Select(p => p.Name)
                .SequenceEqual(values.Select(v => (string)v.Attribute("name"))));
            return new InjectionConstructor(ctor.GetParameters().Zip(values, (p, v) =>
                TypeDescriptor.GetConverter(p.ParameterType).ConvertFromInvariantString((string)v.Attribute("value"))).ToArray());
        }

        private static ITypeLifetimeManager CreateLifetime(string name, Func<string, Type> typeOf)
        {
            switch (name)
            {
                case "singleton": return new ContainerControlledLifetimeManager();
                case "hierarchical": return new HierarchicalLifetimeManager();
                case "transient": return new TransientLifetimeManager();
                case "external": return new ExternallyControlledLifetimeManager();
                default: return (ITypeLifetimeManager)Activator.CreateInstance(typeOf(name));
            }
        }
    }

    public static class UnityContainerExtensions
    {
        public static IUnityContainer LoadConfiguration(this IUnityContainer container, UnityConfigurationSection section)
        {
            section.Configure(container);
            return container;
        }
    }
}
