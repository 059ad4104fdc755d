/*
 * A stand-in for the CMS (it can't be had here): start-up (initialization engine and services
 * container), its own core module, logging, plug-in attributes and edit-mode paths, with only the
 * members the plug-in and the host call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using EPiServer.Shell;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);

        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine
    {
        public ServiceContainer Container { get; } = new ServiceContainer();

        /// <summary>
        /// Finds the [InitializableModule] classes in the loaded assemblies that use the stand-in,
        /// puts each after the modules it depends on, lets all of them configure the container and
        /// then initializes them in that order.
        /// </summary>
        public void Initialize()
        {
            var own = typeof(InitializationEngine).Assembly;
            var ordered = new List<Type>();
            foreach (var type in AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == own || a.GetReferencedAssemblies().Any(r => r.Name == own.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.IsDefined(typeof(InitializableModuleAttribute), false)))
            {
                AddAfterDependencies(type, ordered);
            }

            var modules = ordered.Select(t => (IInitializableModule)Activator.CreateInstance(t)).ToList();
            var context = new ServiceConfigurationContext(Container);
            foreach (var module in modules.OfType<IConfigurableModule>())
                module.ConfigureContainer(context);
            foreach (var module in modules)
                module.Initialize(this);
        }

        private static void AddAfterDependencies(Type type, List<Type> ordered)
        {
            if (ordered.Contains(type))
                return;
            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(d => d.Dependencies))
                AddAfterDependencies(dependency, ordered);
            ordered.Add(type);
        }
    }
}

namespace EPiServer.ServiceLocation
{
    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(ServiceContainer services)
        {
            Services = services;
        }

        public ServiceContainer Services { get; }
    }

    /// <summary>
    /// Builds registered and concrete classes through their widest public constructor. Each
    /// GetInstance call is one scope: a scoped service is made once in it and shared by all it builds.
    /// An interface or abstract class that is not registered gives null.
    /// </summary>
    public class ServiceContainer
    {
        private readonly Dictionary<Type, Type> _scoped = new Dictionary<Type, Type>();
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        public void AddScoped<TService, TImplementation>() where TImplementation : TService =>
            _scoped[typeof(TService)] = typeof(TImplementation);

        public void AddSingleton<TService>(TService instance) => _singletons[typeof(TService)] = instance;

        public T GetInstance<T>() => (T)GetInstance(typeof(T));

        public object GetInstance(Type type) => Build(type, new Dictionary<Type, object>());

        private object Build(Type type, Dictionary<Type, object> scope)
        {
            if (_singletons.TryGetValue(type, out var instance) || scope.TryGetValue(type, out instance))
                return instance;
            var implementation = _scoped.TryGetValue(type, out var registered) ? registered : type;
            var constructor = implementation.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (implementation.IsAbstract || constructor == null)
                return null;
            instance = constructor.Invoke(constructor.GetParameters()
                .Select(p => Build(p.ParameterType, scope) ?? throw new InvalidOperationException($"{implementation} needs {p.ParameterType}, which is not registered."))
                .ToArray());
            if (registered != null)
                scope[type] = instance;
            return instance;
        }
    }
}

namespace EPiServer.Web
{
    /// <summary>The stand-in's core module: registers the content store under the interfaces it answers.</summary>
    [InitializableModule]
    public class InitializationModule : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var store = new ContentStore();
            context.Services.AddSingleton(store);
            context.Services.AddSingleton<IContentTypeRepository>(store);
            context.Services.AddSingleton<IContentLoader>(store);
            context.Services.AddSingleton<IContentRepository>(store);
            context.Services.AddSingleton<IContentModelUsage>(store);
            context.Services.AddSingleton<ILanguageBranchRepository>(store);
            context.Services.AddSingleton<IPublishedStateAssessor>(store);
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}

namespace EPiServer.Logging
{
    public interface ILogger
    {
        void Error(string message, Exception exception);
    }

    public static class LogManager
    {
        public static ILogger GetLogger(Type type) => new ErrorWriter(type);

        private class ErrorWriter : ILogger
        {
            private readonly Type _type;

            public ErrorWriter(Type type)
            {
                _type = type;
            }

            /// <summary>
            /// Writes every error straight to standard error, whereas the CMS hands log calls to
            /// its configured logging provider.
            /// </summary>
            public void Error(string message, Exception exception) =>
                Console.Error.WriteLine($"ERROR {_type.FullName}: {message} {exception}");
        }
    }
}

namespace EPiServer.PlugIn
{
    public enum PlugInArea
    {
        None,
        AdminMenu
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class GuiPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }

        public string UrlFromModuleFolder { get; set; }

        public PlugInArea Area { get; set; }
    }
}

namespace EPiServer.Shell
{
    public static class Paths
    {
        /// <summary>
        /// Always "~/EPiServer/" in this stub, whereas in the CMS the protected root path comes
        /// from the site's shell configuration.
        /// </summary>
        public static string ProtectedRootPath => "~/EPiServer/";
    }
}

namespace EPiServer.Editor
{
    public static class PageEditing
    {
        /// <summary>The edit-mode URL of one language of an item.</summary>
        public static string GetEditUrlForLanguage(ContentReference contentLink, string language) =>
            $"{Paths.ProtectedRootPath.TrimStart('~')}CMS/?language={language}&id={contentLink?.ID}";
    }
}
