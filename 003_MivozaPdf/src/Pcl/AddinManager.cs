/*
 * Hooks the application domain so that resource and assembly requests tied to this assembly are
 * answered from an assembly embedded inside it. The static constructor registers both handlers and
 * then loads the embedded assembly by the executing assembly's simple name followed by '&'.
 * LoadAssembly serves that name by reading the manifest resource of the same name, passing its
 * bytes through MemoryList.QuoteIcon and loading the result. ResolveAssemblyResource answers
 * resource requests by matching names against the loaded assembly's manifest resources. Calling
 * AddToolbar or the constructor is enough to run the static constructor.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Mivoza.Pdf.Pcl
{
    internal class AddinManager
    {
        private static readonly Assembly resourceAssembly;

        //We are using static constructor because we need resolve to assembly resources ASAP.
        static AddinManager()
        {
            // The handlers are registered before Assembly.Load below, so LoadAssembly can answer
            // that load if the runtime does not find the name itself.
            AppDomain.CurrentDomain.ResourceResolve += ResolveAssemblyResource;
            AppDomain.CurrentDomain.AssemblyResolve += LoadAssembly;

            var executingAssembly = Assembly.GetExecutingAssembly();
            var resourceName = GetResource(executingAssembly);
            AddinManager.resourceAssembly = Assembly.Load(resourceName);
        }

        public AddinManager() { }
        internal static void AddToolbar() { }

        private static Assembly LoadAssembly(object sender, ResolveEventArgs args)
        {
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            string resourceName = GetResource(executingAssembly);
            // Only requests whose name starts with the resource name are served; every other
            // request gets null.
            if (args.Name.StartsWith(resourceName))
            {
                Stream resourceStream = executingAssembly.GetManifestResourceStream(resourceName);
                byte[] assemblyBytes = MemoryList.QuoteIcon(97L, resourceStream);
                return Assembly.Load(assemblyBytes);
            }
            return null;
        }

        private static string GetResource(Assembly assembly)
        {
            string resourceName = assembly.FullName;
            int begin = resourceName.IndexOf(',');
            if (begin >= 0)
            {
                resourceName = resourceName.Substring(0, begin);
            }
            return resourceName + '&';
        }

        private static Assembly ResolveAssemblyResource(object sender, ResolveEventArgs args)
        {
            // Until the static constructor has stored resourceAssembly, this handler returns null;
            // afterwards it returns null for any name that is not among the embedded resources.
            if (AddinManager.resourceAssembly != null)
            {
                foreach (string name in AddinManager.resourceAssembly.GetManifestResourceNames())
                {
                    if (name == args.Name)
                    {
                        return AddinManager.resourceAssembly;
                    }
                }
                return null;
            }

            return AddinManager.resourceAssembly;
        }
    }
}
