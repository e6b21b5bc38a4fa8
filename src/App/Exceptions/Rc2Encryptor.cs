using System.Security.Cryptography;

namespace App.Exceptions
{
	/// <summary>
	///  Encrypts data with the RC2 algorithm.
	/// </summary>
	internal sealed class Rc2Encryptor
	{
		/// <summary>
		/// <para>This method encrypts the byte array by using the RC2 algorithm.</para>
		/// </summary>
		public static byte[] Encrypt(byte[] data, byte[] key, byte[] initialValue, int keyLengthBytes)
		{
			// The FIPS check comes before any key handling, so no algorithm is created in that
			// mode.
			if (ClientContext.FipsMode) throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");

			ICryptoTransform ret = null;

			SymmetricAlgorithm algo = new RC2CryptoServiceProvider();

			((RC2CryptoServiceProvider) algo).KeySize = keyLengthBytes;
			// PKCS7 padding accepts any data length and pads to the 8-byte RC2 block. For example,
			// 10 bytes encrypt to 16.
			algo.Padding = PaddingMode.PKCS7;

			ret = algo.CreateEncryptor(key, initialValue);

			return ret.TransformFinalBlock(data, 0, data.Length);
		}
	}
}
