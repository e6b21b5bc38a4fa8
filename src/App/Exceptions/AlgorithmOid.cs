/*
 * Maps algorithm names to dotted object identifiers. The static table pairs each accepted spelling
 * with its OID, and ToOid scans the table for the first exact match, passing anything it does not
 * find through unchanged.
 */
using System;

namespace App.Exceptions
{
	internal sealed class AlgorithmOid
	{
		public System.String  Name = "";
		
		public System.String  Oid = "";
		
		public AlgorithmOid(System.String  name, System.String  oid)
		{
			Name = name;
			this.Oid = oid;
		}
		
		/// <summary>
		/// Matching is linear and case-sensitive, so callers upper-case names first. For example,
		/// "AESCBC192" returns "2.16.840.1.101.3.4.1.22", while "aes-192" or a dotted OID comes
		/// back unchanged. Null and empty input are returned as given.
		/// </summary>
		internal static System.String  ToOid(System.String  name)
		{
			if (name == null || name.Length <= 0)
				return name;
            int index = 0;
			while (index < Table.Length)
			{
				if (name.Equals(Table[index].Name))
				{
					return Table[index].Oid;
				}
				++index;
			}
			return name;
		}
		
		/// <summary>
		/// Several names share one OID (every RC2 variant, the DES and 3DES spellings, SHA names
		/// with and without hyphens), so the mapping cannot be reversed and the RC2 key length is
		/// not carried in the OID.
		/// </summary>
		private static AlgorithmOid[] Table = new AlgorithmOid[]{new AlgorithmOid("RC2", "1.2.840.113549.3.2"), new AlgorithmOid("RC2CBC40", "1.2.840.113549.3.2"), new AlgorithmOid("RC2CBC64", "1.2.840.113549.3.2"), new AlgorithmOid("RC2CBC128", "1.2.840.113549.3.2"), new AlgorithmOid("SHA1", "1.3.14.3.2.26"), new AlgorithmOid("MD2", "1.2.840.113549.2.2"), new AlgorithmOid("MD5", "1.2.840.113549.2.5"), new AlgorithmOid("MD2RSA", "1.2.840.113549.1.1.2"), new AlgorithmOid("MD4RSA", "1.2.840.113549.1.1.3"), new AlgorithmOid("MD5RSA", "1.2.840.113549.1.1.4"), new AlgorithmOid("SHA1RSA", "1.2.840.113549.1.1.5"), new AlgorithmOid("RC2CBC", "1.2.840.113549.3.2"), new AlgorithmOid("RC4", "1.2.840.113549.3.4"), new AlgorithmOid("DES", "1.3.14.3.2.7"), new AlgorithmOid("3DES", "1.2.840.113549.3.7"), new AlgorithmOid("DESCBC", "1.3.14.3.2.7"), new AlgorithmOid("3DESCBC", "1.2.840.113549.3.7"), new AlgorithmOid("DES_EDE3_CBC", "1.2.840.113549.3.7"), new AlgorithmOid("AES", "2.16.840.1.101.3.4.1.2"), new AlgorithmOid("AESCBC128", "2.16.840.1.101.3.4.1.2"), new AlgorithmOid("AESCBC192", "2.16.840.1.101.3.4.1.22"), new AlgorithmOid("AESCBC256", "2.16.840.1.101.3.4.1.42"), new AlgorithmOid("SHA256", "2.16.840.1.101.3.4.2.1"), new AlgorithmOid("SHA-256", "2.16.840.1.101.3.4.2.1"), new AlgorithmOid("SHA384", "2.16.840.1.101.3.4.2.2"), new AlgorithmOid("SHA-384", "2.16.840.1.101.3.4.2.2"), new AlgorithmOid("SHA512", "2.16.840.1.101.3.4.2.3"), new AlgorithmOid("SHA-512", "2.16.840.1.101.3.4.2.3"), new AlgorithmOid("SHA224", "2.16.840.1.101.3.4.2.4"), new AlgorithmOid("SHA-224", "2.16.840.1.101.3.4.2.4")};
	}
}
