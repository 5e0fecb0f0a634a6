/*
 * Supplies assemblies from a migration package when the runtime cannot find them itself. While an
 * instance is alive, its handler on the current AppDomain's AssemblyResolve event maps the
 * requested name to a package resource and loads that resource's bytes. The instance must be
 * disposed to detach the handler.
 */
using System;
using System.Reflection;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Преобразует имя сборки в поток для чтения сборки и подгружает необходимую сборку.
    /// </summary>
    internal sealed class AssemblyResolver : IDisposable
    {
        private readonly MigrationPackage package;
        private bool disposed;

        public AssemblyResolver(MigrationPackage package)
        {
            this.package = package;
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainAssemblyResolve;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainAssemblyResolve;
                }
                disposed = true;
            }
        }

        private Assembly CurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
        {
            // The lookup uses the full requested name exactly as given in args.Name. A miss
            // returns null, so the runtime goes on to other handlers or to its usual load failure.
            if (!package.MapReference.TryGetValue(args.Name, out string resourceName))
            {
                return null;
            }

            using (var stream = package.GetResourceStream(resourceName))
            {
                var assemblyContent = new byte[stream.Length];
                stream.Read(assemblyContent, 0, assemblyContent.Length);
                return Assembly.Load(assemblyContent);
            }
        }
    }
}
