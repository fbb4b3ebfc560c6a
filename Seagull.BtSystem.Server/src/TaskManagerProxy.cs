using Seagull.BarTender.PrintServer;

namespace Seagull.BtSystem.Server
{
	/// <summary>
	/// Task manager wrapper whose Start supplies the license key and access credentials itself, so
	/// callers pass only the engine count.
	/// </summary>
	public class TaskManagerProxy : SeagullProxy
	{
		public TaskManagerProxy()
		{
		}

		new public TaskManager TaskManager
		{
			get { return base.TaskManager; }
		}

		public void Start(int numberOfTaskEngines)
		{
			// decrypt the license key string and re-encrypt it with the task engine key
			string cipherText = Internal;
			Seagull.Interop.LicenseKeyManaged key = new Seagull.Interop.LicenseKeyManaged();
			string sKey1 = "<LICENSE_ENCRYPT_KEY>";
			string sKey2 = "<LICENSE_DECRYPT_KEY>";
			// The key must be decrypted with the second key before it can be re-encrypted; the
			// engines receive only the re-encrypted string.
			key.DecryptFromString(cipherText, sKey2); 
			key.EncryptToString(sKey1);

			string strAccessCode = "<MAESTRO_ACCESS_CODE>";    // Maestro AccessCode
			string strAuthorization = "<MAESTRO_AUTHORIZATION>"; // Maestro Authorization

			// Forwards to the base Start overload with the re-keyed license string.
			Start(numberOfTaskEngines, strAccessCode, strAuthorization, key.GetKeyString());
		}
	}
}
