/*
 * Holds the IntegrationServerCollection that Ninject injects into the constructor. The constructor
 * writes the field directly, so no change notification is raised then. Later assignments through
 * the property go through SetProperty with a lambda naming IntegrationServerCollection.
 */
namespace Seagull.IntegrationUI.Management.Models
{
    using Ninject;
    using Seagull.Wpf.Mvvm;

    public class ModelRoot : PropertyNotifierBase
    {
        #region fields

        IntegrationServerCollection _integrationServerCollection;

        #endregion

        [Inject]
        public ModelRoot(IntegrationServerCollection integrationServerCollection)
        {
            _integrationServerCollection = integrationServerCollection;

        }

        #region properties

        public IntegrationServerCollection IntegrationServerCollection
        {
            get
            {
                return _integrationServerCollection;
            }
            set
            {
                SetProperty(ref _integrationServerCollection, value, () => IntegrationServerCollection);
            }
        }


        #endregion

    }
}
