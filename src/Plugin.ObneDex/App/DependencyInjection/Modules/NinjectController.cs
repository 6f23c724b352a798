/*
 * Owns a Ninject kernel built from the module given to the constructor. ResetModule and SetModule
 * each replace the Kernel property with a new kernel, so callers should read Kernel again after
 * either call.
 */
using System;
using Ninject;
using Ninject.Infrastructure.Disposal;
using Ninject.Modules;

namespace Plugin.ObneDex.App.DependencyInjection.Modules
{
    public class NinjectController : IDisposable
    {
        private readonly NinjectModule Module;
        public IKernel Kernel { get; private set; }

        public NinjectController(NinjectModule modul)
        {
            Module = modul;
            ResetModule();
        }

        public void ResetModule()
        {
            Kernel = new StandardKernel(Module);
        }

        /// <summary>
        /// Builds a kernel from another module but does not store that module, so a later
        /// ResetModule goes back to the module passed to the constructor.
        /// </summary>
        public void SetModule(NinjectModule ninjectModule)
        {
            Kernel = new StandardKernel(ninjectModule);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Module?.Dispose();
            }
        }

        ~NinjectController()
        {
            Dispose(false);
        }
    }
}
