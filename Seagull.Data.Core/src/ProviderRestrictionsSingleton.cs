/*
 * Creates a single instance on demand with double-checked locking. Its private constructor
 * allocates two static DataTable caches, one keyed by ConnectionType and one by string, so the
 * caches exist only after Instance has been read once.
 */
using System.Collections.Generic;
using System.Data;

namespace Seagull.Data.Core
{
	public sealed class ProviderRestrictionsSingleton
	{
		private static ProviderRestrictionsSingleton _instance = null;
		private static readonly object _lock = new object();

		private static Dictionary<ConnectionType, DataTable> _restrictionsDictionary = null;
		private static Dictionary<string, DataTable> _restrictionsDictionary2 = null;

		private ProviderRestrictionsSingleton()
		{
			_restrictionsDictionary = new Dictionary<ConnectionType, DataTable>();
			_restrictionsDictionary2 = new Dictionary<string, DataTable>();
		}

		public static ProviderRestrictionsSingleton Instance {
			get {
				if (_instance == null) {
					lock (_lock) {
						if (_instance == null)
							_instance = new ProviderRestrictionsSingleton();
					}
				}
				return _instance;
			}
		}
	}
}
