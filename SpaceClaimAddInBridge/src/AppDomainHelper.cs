/*
 * Creates an object of a given type inside a new AppDomain and returns it to the caller. The new
 * domain's base directory is this executing assembly's folder, and its configuration file is named
 * after the target assembly. An initializer that runs inside the new domain resolves missing
 * assemblies from the target assembly's folder. As a result, dependencies placed beside the target
 * assembly load even when they are not under the base directory.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;

namespace SpaceClaimAddInBridge
{
    public static class AppDomainHelper
    {
        public static T CreateTypeInNewDomain<T>(string domainName)
        {
            Type type = typeof(T);

            // Takes the assembly path and the full type name from T itself, then casts the
            // unwrapped object; that object is a proxy when T derives from MarshalByRefObject.
            return (T)CreateTypeInNewDomain(domainName, type.Assembly.Location, type.FullName);
        }

        public static object CreateTypeInNewDomain(string domainName, string assemblyPath, string typeName)
        {
            // The initializer arguments carry only the target assembly's folder as a string;
            // ConfigurationFile is a bare file name, looked up relative to ApplicationBase.
            var domainSetup = new AppDomainSetup
            {
                AppDomainInitializer = AssemblyResolveInitializer,
                AppDomainInitializerArguments = new string[] { Path.GetDirectoryName(assemblyPath) },
                ApplicationBase = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                ConfigurationFile = AssemblyName.GetAssemblyName(assemblyPath).Name + ".dll.config",
            };
            var appDomain = AppDomain.CreateDomain(domainName, AppDomain.CurrentDomain.Evidence, domainSetup);
            return appDomain.CreateInstanceAndUnwrap(AssemblyName.GetAssemblyName(assemblyPath).FullName, typeName);
        }

        private static void AssemblyResolveInitializer(string[] initArgs)
        {
            string assemblyFolder = initArgs[0];
            // The handler is attached inside the new domain and checks only one place; returning
            // null leaves the load failure to the runtime.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                var assemblyName = args.Name;
                var name = new AssemblyName(assemblyName);

                // A request for an assembly named Foo maps to Foo.dll in the captured folder; any
                // version or culture in the request is ignored.
                var resFilename = Path.Combine(assemblyFolder, name.Name + ".dll");

                if (!File.Exists(resFilename))
                    return null;
                return Assembly.LoadFrom(resFilename);
            };
        }
    }
}
