/*
 * Hooks two application-domain events as soon as the application object is built: unhandled
 * exceptions are written to the log, and assemblies the runtime cannot locate are loaded from byte
 * arrays stored in the project's resources.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows;

namespace HRR
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        }

        private void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Logger.Log(e.ExceptionObject.ToString());
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            // Cuts the request down to a simple name, e.g. "Foo.Bar, Culture=neutral" gives
            // "Foo.Bar", and "Foo.Bar.dll" also gives "Foo.Bar".
            var name = args.Name.Contains(",") ? args.Name.Substring(0, args.Name.IndexOf(',')) : args.Name.Replace(".dll", "");
            // Resource keys use underscores in place of dots, so "Foo.Bar" is looked up as
            // "Foo_Bar".
            name = name.Replace(".", "_");

            // Requests for satellite resource assemblies such as "HRR.resources" are left to
            // normal probing.
            if (name.EndsWith("_resources")) return null;
            var resourceManager = new ResourceManager(this.GetType().Namespace + ".Properties.Resources", Assembly.GetExecutingAssembly());
            // An assembly that is not embedded, or a build without the resources, also falls back
            // to normal probing.
            byte[] bytes;
            try
            {
                bytes = (byte[])resourceManager.GetObject(name);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
            return bytes == null ? null : Assembly.Load(bytes);
        }
    }
}
