/*
 * Validates server certificates for a TElHTTPSClient connection. The constructor registers the
 * HTTP and LDAP retriever factories, then builds an X.509 validator with OCSP off; callers turn
 * CRL and OCSP checking on or off through the two properties. ValidateCertificate checks a
 * certificate against the client's remote host and IP. The CRL hook copies the client's proxy
 * settings into each HTTP CRL download, so revocation lookups take the same route as the main
 * connection.
 */
using SBHTTPCRL;
using SBLDAPCRL;
using SBHTTPOCSPClient;
using SBHTTPCertRetriever;
using SBLDAPCertRetriever;
using System;
using SBX509Ext;
using SBX509;
using SBCertValidator;
using SBCustomCertStorage;
using SBLDAP;
using SBCRLStorage;
using System.Net.NetworkInformation;
using SBLDAPStorage;
using SBStrUtils;
using SBUtils;
using SBLDAPUtils;
using SBHTTPSClient;
using SBTypes;

namespace Seagull.CloudStorage
{
	public class BlackboxCertificateValidator
	{
		SBCertValidator.TElX509CertificateValidator _certificateValidator = null;
		SBHTTPSClient.TElHTTPSClient _httpsClient = null;

		public BlackboxCertificateValidator ( SBHTTPSClient.TElHTTPSClient httpsClient )
		{
			_httpsClient = httpsClient;

			// The factories are registered before the validator is created so that it can fetch
			// CRLs, OCSP answers and issuer certificates over HTTP or LDAP once those checks are
			// enabled.
			SBHTTPCRL.__Global.RegisterHTTPCRLRetrieverFactory ( );
			SBLDAPCRL.__Global.RegisterLDAPCRLRetrieverFactory ( );
			SBHTTPOCSPClient.__Global.RegisterHTTPOCSPClientFactory ( );
			SBHTTPCertRetriever.__Global.RegisterHTTPCertificateRetrieverFactory ( );
			SBLDAPCertRetriever.__Global.RegisterLDAPCertificateRetrieverFactory ( );
			_certificateValidator = new SBCertValidator.TElX509CertificateValidator ( );
			_certificateValidator.OnBeforeCRLRetrieverUse += new TSBBeforeCRLRetrieverUseEvent ( CertificateValidator_OnBeforeCRLRetrieverUse );
			_certificateValidator.IgnoreCABasicConstraints = false;
			_certificateValidator.CheckOCSP = false;
			// Lets the validator build chains from the Windows certificate stores.
			_certificateValidator.InitializeWinStorages ( );
		}

		public bool CheckOCSP
		{
			get
			{
				return _certificateValidator.CheckOCSP;
			}
			set
			{
				_certificateValidator.CheckOCSP = value;
			}
		}

		public bool CheckCLR
		{
			get
			{
				return _certificateValidator.CheckCRL;
			}
			set
			{
				_certificateValidator.CheckCRL = value;
			}
		}

		public bool ValidateCertificate ( SBX509.TElX509Certificate X509Certificate )
		{
			bool result = false;
			try
			{
				TSBCertificateValidity validity = TSBCertificateValidity.cvInvalid;
				int validationResult = 0;
				// Only a certificate with no chain, or the first certificate of its chain, is
				// validated here; any other certificate returns true. An exception anywhere leaves
				// result false.
				if ( X509Certificate.Chain == null || X509Certificate.Chain.get_Certificates(0) == X509Certificate )
				{
					_certificateValidator.ValidateForSSL ( X509Certificate,
						_httpsClient.RemoteHost,
						_httpsClient.RemoteIP,
						TSBHostRole.chrServer,
						null, true, false, DateTime.Now, ref validity, ref validationResult );

					// Only cvOk counts as valid; every other validity gives false.
					result = validity == TSBCertificateValidity.cvOk;
				}
				else
				{
					result = true;
				}
			}
			catch { }

			return result;
		}

		private void CertificateValidator_OnBeforeCRLRetrieverUse ( object Sender, SBX509.TElX509Certificate Certificate, SBX509.TElX509Certificate CACertificate, SBX509Ext.TSBGeneralName NameType, string Location, ref TElCustomCRLRetriever Retriever )
		{
			// Only HTTP CRL retrievers get the proxy host, port and credentials; LDAP retrievers
			// are left unchanged.
			if ( Retriever is SBHTTPCRL.TElHTTPCRLRetriever )
			{
				(Retriever as SBHTTPCRL.TElHTTPCRLRetriever).HTTPClient.UseHTTPProxy = _httpsClient.UseHTTPProxy;
				(Retriever as SBHTTPCRL.TElHTTPCRLRetriever).HTTPClient.HTTPProxyHost = _httpsClient.HTTPProxyHost;
				(Retriever as SBHTTPCRL.TElHTTPCRLRetriever).HTTPClient.HTTPProxyPort = _httpsClient.HTTPProxyPort;
				(Retriever as SBHTTPCRL.TElHTTPCRLRetriever).HTTPClient.HTTPProxyUsername = _httpsClient.HTTPProxyUsername;
				(Retriever as SBHTTPCRL.TElHTTPCRLRetriever).HTTPClient.HTTPProxyPassword = _httpsClient.HTTPProxyPassword;
			}
		}
	}
}
