/*
 * Loads a fixed list of module assemblies by name and exposes the ones that loaded. Loading runs
 * in the constructor and again on each LoadPlugins call, which clears the list first. A failure is
 * logged as a warning and that assembly is skipped, so Plugins can be empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Caliburn.Micro;
using Ninject;
using Seagull.Framework.Logging;

namespace Seagull.Administration
{
    /// <summary>
    /// Gets the plugins to load.
    /// </summary>
    public class PluginLocator : PropertyChangedBase
    {
        [Localizable(false)]
        public readonly string[] PluginAssemblyNames =
        {
            "Seagull.Administration.Module.Security",
            "Seagull.Administration.Module.SystemDb",
            "Seagull.Administration.Module.IntegrationService",
            "Seagull.Administration.Module.WindowsServices",
            "Seagull.Administration.Module.CloudStorage"
        };

        private readonly List<Assembly> _plugins;
        /// <summary>
        /// Static, so every instance logs through the logger passed to the most recent constructor
        /// call.
        /// </summary>
        private static Log _log;

        [Inject]
        public PluginLocator(Log log)
        {
            _log = log;
            _plugins = new List<Assembly>();
            LoadPlugins();
        }

        public void LoadPlugins()
        {
            _plugins.Clear();

            foreach (var assemblyName in PluginAssemblyNames)
            {
                _log.Info("Loading module {0}", assemblyName);
                try
                {
                    // Loads by simple assembly name through the normal probing rules. Any
                    // exception, such as a missing file, goes to the catch below and only that
                    // name is skipped.
                    var assembly = Assembly.Load(assemblyName);
                    if (assembly != null)
                    {
                        _plugins.Add(assembly);                        
                    }
                }
                catch (Exception ex)
                {
                    _log.Warning("Module {0} could not be loaded: {1}", assemblyName, ex.Message);
                }
            }
            // Raised once after the whole pass, not once per assembly.
            NotifyOfPropertyChange(() => Plugins);
        }

        public IEnumerable<Assembly> Plugins
        {
            get { return _plugins; }
        }
    }
}
