/*
 * Pairs a text with an id and a key from SHA1Key.GenerateKey, so two entries can be compared by
 * key or by id. The key is computed only in the constructors; setting Text later does not
 * recompute Key.
 */
using System;
using Seagull.BtSystem.Support;

namespace Seagull.BtSystem.Server
{
	internal class StringKeyInfo
	{
		#region Private Fields

		/// <summary>
		/// Int32.MinValue marks an unassigned id; two unassigned entries still satisfy MatchId.
		/// </summary>
		int m_id = Int32.MinValue;
		string m_sText = string.Empty;
		byte[] m_key = null;

		#endregion

		#region Public Properties

		public int ID
		{
			set { m_id = value; }
			get { return m_id; }
		}

		public string Text
		{
			set { m_sText = value; }
			get { return m_sText; }
		}

		public byte[] Key
		{
			set { m_key = value; }
			get { return m_key; }
		}

		#endregion

		#region Public Methods

		public StringKeyInfo()
		{
		}

		public StringKeyInfo(string sText)
		{
			m_sText = sText;
			m_key = SHA1Key.GenerateKey(sText);
		}

		public StringKeyInfo(int id, string sText)
			: this(sText)
		{
			m_id = id;
		}
		
		public bool MatchKey(StringKeyInfo info) 
		{ 
			// Reads info.m_key directly, so both sides must have been built with text or given a
			// Key.
			return SHA1Key.KeysEqual(m_key, info.m_key);
		}

		public bool MatchId(StringKeyInfo info)
		{ 
			return m_id == info.m_id;
		}

		#endregion
	}
}
