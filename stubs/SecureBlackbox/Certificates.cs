// Stand-in for SecureBlackbox's certificate classes (SBX509, SBX509Ext, SBCertValidator, the CRL/OCSP retriever
// registrations): validation is done by the framework's X509Chain, with online CRL/OCSP revocation checks when asked.
using System;
using System.Security.Cryptography.X509Certificates;

namespace SBX509
{
	public class TElX509Certificate
	{
		public TElX509Certificate ( X509Certificate2 certificate, TElX509CertificateChain chain = null ) { Certificate = certificate; Chain = chain; }
		public X509Certificate2 Certificate { get; private set; }
		public TElX509CertificateChain Chain { get; private set; }
	}

	public class TElX509CertificateChain
	{
		private readonly TElX509Certificate [ ] _certificates;
		public TElX509CertificateChain ( X509Chain chain )
		{
			_certificates = new TElX509Certificate [ chain.ChainElements.Count ];
			for ( int i = 0; i < _certificates.Length; i++ )
				_certificates [ i ] = new TElX509Certificate ( chain.ChainElements [ i ].Certificate, this );
		}
		public TElX509Certificate get_Certificates ( int index ) { return _certificates [ index ]; }
	}
}

namespace SBX509Ext
{
	public enum TSBGeneralName { }
}

namespace SBCRLStorage
{
	public class TElCustomCRLRetriever { }
}

namespace SBHTTPCRL
{
	public class TElHTTPCRLRetriever : SBCRLStorage.TElCustomCRLRetriever
	{
		public SBHTTPSClient.TElHTTPSClient HTTPClient { get; } = new SBHTTPSClient.TElHTTPSClient ( );
	}

	public static class __Global
	{
		public static void RegisterHTTPCRLRetrieverFactory ( ) { }
	}
}

namespace SBLDAPCRL { public static class __Global { public static void RegisterLDAPCRLRetrieverFactory ( ) { } } }
namespace SBHTTPOCSPClient { public static class __Global { public static void RegisterHTTPOCSPClientFactory ( ) { } } }
namespace SBHTTPCertRetriever { public static class __Global { public static void RegisterHTTPCertificateRetrieverFactory ( ) { } } }
namespace SBLDAPCertRetriever { public static class __Global { public static void RegisterLDAPCertificateRetrieverFactory ( ) { } } }
// Namespaces the callers import; nothing of them is called.
namespace SBLDAP { internal static class NamespaceMarker { } }
namespace SBStrUtils { internal static class NamespaceMarker { } }
namespace SBUtils { internal static class NamespaceMarker { } }
namespace SBLDAPUtils { internal static class NamespaceMarker { } }
namespace SBTypes { internal static class NamespaceMarker { } }
namespace SBCustomCertStorage { internal static class NamespaceMarker { } }
namespace SBLDAPStorage { internal static class NamespaceMarker { } }

namespace SBCertValidator
{
	using SBX509;

	public enum TSBCertificateValidity { cvOk, cvInvalid }
	public enum TSBHostRole { chrServer }

	public delegate void TSBBeforeCRLRetrieverUseEvent ( object Sender, TElX509Certificate Certificate, TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, string Location, ref SBCRLStorage.TElCustomCRLRetriever Retriever );

	public class TElX509CertificateValidator
	{
		public event TSBBeforeCRLRetrieverUseEvent OnBeforeCRLRetrieverUse;
		public bool IgnoreCABasicConstraints { get; set; }
		public bool CheckOCSP { get; set; }
		public bool CheckCRL { get; set; }

		/// <summary>The machine's trusted roots are used by X509Chain itself.</summary>
		public void InitializeWinStorages ( ) { }

		public void ValidateForSSL ( TElX509Certificate certificate, string domainName, string ipAddress, TSBHostRole hostRole,
			object additionalCertificates, bool completeChainValidation, bool offlineMode, DateTime validityMoment,
			ref TSBCertificateValidity validity, ref int reason )
		{
			var chain = new X509Chain ( );
			chain.ChainPolicy.RevocationMode = offlineMode ? X509RevocationMode.Offline
				: ( CheckCRL || CheckOCSP ) ? X509RevocationMode.Online : X509RevocationMode.NoCheck;
			chain.ChainPolicy.VerificationTime = validityMoment;
			bool ok = chain.Build ( certificate.Certificate );
			if ( ok && !string.IsNullOrEmpty ( domainName ) && hostRole == TSBHostRole.chrServer )
			{
				string name = certificate.Certificate.GetNameInfo ( X509NameType.DnsName, false );
				ok = string.Equals ( name, domainName, StringComparison.OrdinalIgnoreCase )
					|| ( name != null && name.StartsWith ( "*." ) && domainName.EndsWith ( name.Substring ( 1 ), StringComparison.OrdinalIgnoreCase ) );
			}
			reason = ok ? 0 : 1;
			validity = ok ? TSBCertificateValidity.cvOk : TSBCertificateValidity.cvInvalid;
		}
	}
}
