// Stand-in for System.Data.Common.DbProviderFactories (.NET Framework reads it from machine.config):
// a table of registered providers; an unknown invariant name throws ArgumentException as there.
using System.Collections.Generic;

namespace System.Data.Common
{
    public static class DbProviderFactories
    {
        private static readonly Dictionary<string, DbProviderFactory> factories = new Dictionary<string, DbProviderFactory>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterFactory(string providerInvariantName, DbProviderFactory factory)
        {
            lock (factories) factories[providerInvariantName] = factory;
        }

        public static DbProviderFactory GetFactory(string providerInvariantName)
        {
            lock (factories)
                if (factories.TryGetValue(providerInvariantName ?? "", out DbProviderFactory f)) return f;
            throw new ArgumentException("Unable to find the requested .Net Framework Data Provider.  It may not be installed.");
        }
    }
}
