/*
 * Splits the administration modules into licensed and unlicensed sets and sums this up as None,
 * Some or All unlicensed. Load must be called first with the module list. It filters by each
 * module's IsLicensed, publishes LicensedModules, then works out UnlicensedFeaturesFound from both
 * counts. After that, any property change on the shared module context calls Refresh so bound
 * views update. Before Load, those context changes are ignored.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Caliburn.Micro;
using Ninject;
using Seagull.Administration.Interfaces;
using Seagull.Administration.Messages;

// ReSharper disable once CheckNamespace
namespace Seagull.Administration
{
    public class ModuleLicenseStatus : PropertyChangedBase
    {
        /// <summary>
        /// Shared context whose PropertyChanged event this instance subscribes to in its
        /// constructor.
        /// </summary>
        private readonly AdministrationModuleContext _context;
        /// <summary>
        /// Full module list from Load. It stays null until Load runs, so context changes before
        /// then trigger nothing.
        /// </summary>
        private IList<IAdministrationModule> _modules;
        private IList<IAdministrationModule> _unlicensedModules;
        private IList<IAdministrationModule> _licensedModules;
        private UnlicensedFeaturesFound _unlicensedFeaturesFound;

        [Inject]
        public ModuleLicenseStatus(AdministrationModuleContext context)
        {
            _context = context;
            _context.PropertyChanged += context_PropertyChanged;
        }

        ~ModuleLicenseStatus()
        {
            _context.PropertyChanged -= context_PropertyChanged;
        }

        /// <summary>
        /// Refresh only raises change notifications for all properties. It does not filter the
        /// modules again, so the licensed split stays as of the last Load.
        /// </summary>
        private void context_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_modules != null)
            {
                Refresh();
            }
        }

        public void Load(IList<IAdministrationModule> modules)
        {
            _modules = modules;
#pragma warning disable S3267 // Loops should be simplified with "LINQ" expressions
            // Keeps the modules' own order. For example, A (licensed), B (unlicensed), C
            // (licensed) give [A, C] here and [B] below.
            var licensedModules = _modules.Where(mod => mod.IsLicensed).ToList();
#pragma warning restore S3267 // Loops should be simplified with "LINQ" expressions
            // Except uses default equality and yields distinct items, so a module listed twice
            // appears only once in the unlicensed list.
            _unlicensedModules = _modules.Except(licensedModules).ToList();

            // Must be assigned before InitUnlicensedFeaturesFound, which reads
            // LicensedModules.Count.
            LicensedModules = licensedModules;

            InitUnlicensedFeaturesFound();
        }

        public IList<IAdministrationModule> LicensedModules
        {
            get { return _licensedModules; }
            private set
            {
                _licensedModules = value;
                NotifyOfPropertyChange(() => LicensedModules);
            }
        }

        public UnlicensedFeaturesFound UnlicensedFeaturesFound
        {
            get { return _unlicensedFeaturesFound; }
            private set
            {
                // Notifies only when the summary actually differs from the stored value.
                if (value != _unlicensedFeaturesFound)
                {
                    _unlicensedFeaturesFound = value;
                    NotifyOfPropertyChange(() => UnlicensedFeaturesFound);
                }
            }
        }

        private void InitUnlicensedFeaturesFound()
        {
            var unlicensedFeatureFound = UnlicensedFeaturesFound.None;

            // Examples: 2 licensed and 0 unlicensed give None; 2 and 1 give Some; 0 and 3 give
            // All. An empty module list also gives None.
            if (_unlicensedModules.Count == 0)
            {
                unlicensedFeatureFound = UnlicensedFeaturesFound.None;
            }
            else if ((LicensedModules.Count > 0) &&
                     (_unlicensedModules.Count > 0))
            {
                unlicensedFeatureFound = UnlicensedFeaturesFound.Some;
            }
            else if ((LicensedModules.Count == 0) &&
                     (_unlicensedModules.Count > 0))
            {
                unlicensedFeatureFound = UnlicensedFeaturesFound.All;
            }

            UnlicensedFeaturesFound = unlicensedFeatureFound;
        }
    }
}
