/*
 * Sets up Prism's MEF bootstrapper: it builds the catalog from two assemblies, resolves the shell
 * from the container, supplies a trace logger, wires the UI persistence callbacks and shows the
 * shell as the main window.
 */
namespace CALRITRA.Compagnons.TAI
{
    using System.Windows;
    using Microsoft.Practices.Prism.MefExtensions;
    using Microsoft.Practices.Prism.Logging;
    using CALRITRA.Compagnons.TAI.Views;
    using System.ComponentModel.Composition.Hosting;

    /// <summary>
    /// Defines the application bootstrapper.
    /// </summary>
    public class Bootstrapper : MefBootstrapper
    {
        #region MefBootstrapper

        /// <inheritdoc/>
        protected override void ConfigureAggregateCatalog()
        {
            base.ConfigureAggregateCatalog();

            // Exports from this assembly, including Shell, become resolvable through the
            // container.
            base.AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Bootstrapper).Assembly));
            // Adds the assembly that defines IPrintProcessingService, so its exports are composed
            // too.
            base.AggregateCatalog.Catalogs.Add(new AssemblyCatalog(typeof(Interfaces.IPrintProcessingService).Assembly));
        }

        /// <inheritdoc/>
        protected override DependencyObject CreateShell()
        {
            // GetExportedValue throws unless exactly one Shell export exists.
            return this.Container.GetExportedValue<Shell>();
        }

        /// <inheritdoc/>
        protected override ILoggerFacade CreateLogger()
        {
            return new Compagnons.Framework.TraceLogger();
        }

        /// <inheritdoc/>
        protected override void InitializeShell()
        {
            base.InitializeShell();

            // The persistence delegates are set before the window is shown below.
            Compagnons.Framework.Behaviours.UIPersistenceBehavior.LoadPersistenceData = Models.UIPersistence.LoadUIPersistenceData;
            Compagnons.Framework.Behaviours.UIPersistenceBehavior.SavePersistenceData = Models.UIPersistence.SaveUIPersistenceData;

            // The cast assumes the created shell is a Shell.
            Application.Current.MainWindow = (Shell)this.Shell;
            Application.Current.MainWindow.Show();
        }

        #endregion
    }
}
