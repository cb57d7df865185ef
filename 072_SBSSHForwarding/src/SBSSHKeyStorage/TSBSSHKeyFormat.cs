namespace SBSSHKeyStorage
{
	/// <summary>
	/// This enumeration defines the SSH key file format.
	/// </summary>
	public enum TSBSSHKeyFormat : byte
	{
		/// <summary>
		/// The file contains the key in the OpenSSH format.
		/// </summary>
		kfOpenSSH = 0,
		/// <summary>
		/// The file contains the key in the IETF format.
		/// </summary>
		kfIETF = 1,
		/// <summary>
		/// The file contains the key in the PuTTY format.
		/// </summary>
		kfPuTTY = 2,
		/// <summary>
		/// The file contains the key in the X.509 format.
		/// </summary>
		kfX509 = 3,
		/// <summary>
		/// The key is an OpenPGP key.
		/// </summary>
		kfPGP = 4,
		/// <summary>
		/// The key as its bare key-material blob (PKCS #1 for RSA, the DSA or EC private-key structure).
		/// </summary>
		sshkfRaw = 5,
		/// <summary>
		/// The name the server code uses for kfX509.
		/// </summary>
		sshkfX509v3Certificate = kfX509
	}
}
