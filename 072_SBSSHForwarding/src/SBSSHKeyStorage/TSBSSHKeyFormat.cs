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
		kfX509 = 3
	}
}
