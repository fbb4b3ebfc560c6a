/*
 * Wraps one WebDAV storage object, passes its properties through and holds at most one lock on it.
 */
using System;
using SBWebDAVClient;
using SBWebDAVCommon;

namespace Seagull.CloudStorage
{
	public class WebDavObject
	{
		private TElWebDAVStorageObject _object = null;
		TElWebDAVLock _lock = null;

		public WebDavObject ( TElWebDAVStorageObject davObject )
		{
			_object = davObject;
		}

		public string FullUrl
		{
			get
			{
				return _object.FullURL;
			}
		}

		public string URL
		{
			get
			{
				return _object.URL;
			}
		}

		public long Length
		{
			get
			{
				return _object.ContentLength;
			}
		}

		public DateTime CreationDate
		{
			get
			{
				return _object.CreationDate; 
			}
		}

		public DateTime LastModified
		{
			get
			{
				return _object.LastModified; 
			}
		}

		public bool IsFolder
		{
			get
			{
				return _object.Collection; 
			}
		}

		public string DisplayName
		{
			get
			{
				return _object.DisplayName; 
			}
		}

		public bool Lock ( )
		{
			// A lock that is already held returns true at once. Otherwise an exclusive,
			// infinite-depth lock is requested, and any exception gives false.
			if ( _lock != null )
			{
				return true;
			}
			try
			{
				_lock = _object.Lock ( TSBWebDavLockScope.wldsExclusive, TSBWebDavDepth.wddDepthInfinity, 0 );
				return true;
			}
			catch
			{ }
			return false;
		}

		public void UnLock ( )
		{
			if ( _lock == null )
			{
				return;
			}

			// If Unlock throws, _lock stays set, so Lock keeps returning true until UnLock
			// succeeds.
			_lock.Unlock ( );
			_lock = null;
		}
	}
}
