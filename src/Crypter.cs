/*
 * Encrypts and decrypts byte arrays or streams with Rijndael in CBC mode, using a 256-bit key, a
 * 256-bit block and PKCS7 padding. The key and IV come from the password and salt through PBKDF2
 * with 1000 iterations. Derived instances go into a static dictionary keyed by salt and password,
 * so later Crypters with the same pair can skip the derivation. Each Crypter also keeps the
 * instance it got in a field.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Collections.Generic;

public class Crypter
{
	private string salt;
	private string passwd;

	public Crypter(string salt, string passwd)
	{
		this.salt = salt;
		this.passwd = passwd;
	}

	private static Dictionary<string, RijndaelManaged> cache_rijndaels = new Dictionary<string, RijndaelManaged>();
	private static RijndaelManaged GetCacheRijndael(string salt, string passwd)
	{
		// The salt and password are joined by a fixed separator to form one cache key.
		string key = salt + "_=_=_SALT_SEP_PASSWD_=_=_" + passwd;
		RijndaelManaged ret = null;
		// Saves run on worker threads at once, so the shared cache is locked.
		lock (cache_rijndaels) {
			cache_rijndaels.TryGetValue(key, out ret);
		}
		return ret;
	}
	private static void SetCacheRijndael(string salt, string passwd, RijndaelManaged rijndael)
	{
		string key = salt + "_=_=_SALT_SEP_PASSWD_=_=_" + passwd;
		lock (cache_rijndaels) {
			cache_rijndaels[key] = rijndael;
		}
	}

	private RijndaelManaged rijndael = null;

	private RijndaelManaged rijndael_managed {
		get {
			if (rijndael == null) {
				rijndael = GetCacheRijndael(salt, passwd);
				if (rijndael != null) {
					return rijndael;
				}
				rijndael = new RijndaelManaged();
				rijndael.Padding = PaddingMode.PKCS7;
				rijndael.Mode = CipherMode.CBC;
				rijndael.KeySize = 256;
				rijndael.BlockSize = 256;
				byte [] salt_bytes = Encoding.UTF8.GetBytes(salt);
				Rfc2898DeriveBytes derivador = new Rfc2898DeriveBytes(passwd, salt_bytes);
				derivador.IterationCount = 1000;
				// The key and IV are taken one after another from the same derivation stream, 256
				// / 8 = 32 bytes each, so the IV differs from the key.
				rijndael.Key = derivador.GetBytes(rijndael.KeySize / 8);
				rijndael.IV = derivador.GetBytes(rijndael.BlockSize / 8);
				SetCacheRijndael(salt, passwd, rijndael);
			}
			return rijndael;
		}
	}

	public CryptoStream WrapDecrypt(Stream stream)
	{
		// Each call builds a new decryptor from the shared instance, and the returned stream reads
		// plaintext from the wrapped one.
		ICryptoTransform dec = rijndael_managed.CreateDecryptor();
		CryptoStream cs = new CryptoStream(stream, dec, CryptoStreamMode.Read);
		return cs;
	}

	public CryptoStream WrapEncrypt(Stream stream)
	{
		ICryptoTransform enc = rijndael_managed.CreateEncryptor();
		CryptoStream cs = new CryptoStream(stream, enc, CryptoStreamMode.Write);
		return cs;
	}

	public byte[] Decrypt(byte[] bytes)
	{
		using (MemoryStream ms = new MemoryStream()) 
		{
			using (MemoryStream from = new MemoryStream(bytes)) 
			using (Stream to = WrapDecrypt(from)) 
			{
				byte[] buffer = new byte[4096];
				// The loop ends only when Read returns 0, at the end of the decrypted data.
				while (true) {
					int size = to.Read(buffer, 0, buffer.Length);
					if (size > 0) // Could come back less than a full buffer
						ms.Write (buffer, 0, size);
					else
						break;
				}
				return ms.ToArray();
			}
		}
	}

	public byte[] Encrypt(byte[] bytes)
	{
		using (MemoryStream ms = new MemoryStream()) 
		using (CryptoStream to = WrapEncrypt(ms))
		{
			to.Write(bytes, 0, bytes.Length);
			// FlushFinalBlock writes the padded last block, and without it the output would be cut
			// short.
			to.FlushFinalBlock();
			// The bytes are copied out before the using blocks dispose the streams.
			return ms.ToArray();
		}
	}
}
