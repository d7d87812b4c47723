// Stand-in for the host platform's object factory: it finds plug-ins in the program's folder.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Framework.Common.Factory
{
    /// <summary>
    /// Marks the class that the factory creates when asked for the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FactoryProductionTargetAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryProductionTargetAttribute"/> class.
        /// </summary>
        /// <param name="targetType">The type that the marked class is produced for.</param>
        public FactoryProductionTargetAttribute(Type targetType)
        {
            TargetType = targetType;
        }

        /// <summary>
        /// Gets the type that the marked class is produced for.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the factory creates the class through its
        /// parameterless constructor.
        /// </summary>
        public bool UseDefaultConstructor { get; set; }
    }

    /// <summary>
    /// Marks a class as a named implementation of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class FactoryTargetAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryTargetAttribute"/> class.
        /// </summary>
        /// <param name="targetType">The type that the marked class implements.</param>
        /// <param name="name">The name of this implementation.</param>
        public FactoryTargetAttribute(Type targetType, string name)
        {
            TargetType = targetType;
            Name = name;
        }

        /// <summary>
        /// Gets the type that the marked class implements.
        /// </summary>
        public Type TargetType { get; private set; }

        /// <summary>
        /// Gets the name of this implementation.
        /// </summary>
        public string Name { get; private set; }
    }

    /// <summary>
    /// Creates the production class for a type from the assemblies in the program's folder.
    /// </summary>
    public static class ObjectFactory
    {
        private static readonly ConcurrentDictionary<Type, Type> ProductionTypes = new ConcurrentDictionary<Type, Type>();

        /// <summary>
        /// Returns a new instance of the class that is marked as the production target for <typeparamref name="T"/>.
        /// </summary>
        /// <typeparam name="T">The type asked for.</typeparam>
        /// <returns>A new instance of the production class.</returns>
        public static T Resolve<T>()
        {
            var productionType = ProductionTypes.GetOrAdd(typeof(T), FindProductionType);

            return (T)Activator.CreateInstance(productionType);
        }

        private static Type FindProductionType(Type targetType)
        {
            foreach (var path in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(path).GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                catch (BadImageFormatException)
                {
                    continue;
                }

                var productionType = types.FirstOrDefault(t => t.GetCustomAttributes<FactoryProductionTargetAttribute>(false).Any(a => a.TargetType == targetType));
                if (productionType != null)
                {
                    return productionType;
                }
            }

            throw new InvalidOperationException("No production target for " + targetType.FullName + " in " + AppContext.BaseDirectory);
        }
    }
}
