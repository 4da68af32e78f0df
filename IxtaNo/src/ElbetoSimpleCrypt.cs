/*
 * Encrypts text to Base64 and back with TripleDES in ECB mode, using PKCS7 padding and a key taken
 * from a passphrase. Both methods derive the key the same way, so a string encrypted with a given
 * key decrypts only with that same key string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace IxtaNo
{
	public static class ElbetoSimpleCrypt
	{
		public static string Encrypt(string to_encrypt, string key) {
		  	byte[] to_enc = Encoding.UTF8.GetBytes(to_encrypt);
  			byte[] key_buff;
  			byte[] enc_buff;
  			// The MD5 digest of the UTF-8 key is 16 bytes, a valid two-key TripleDES key, so any
  			// passphrase length (including empty) yields a usable key.
  			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
  			key_buff = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
  			md5.Clear();
  			TripleDESCryptoServiceProvider enc = new TripleDESCryptoServiceProvider();
  			enc.Key = key_buff;
  			// ECB needs no IV, so the output holds only ciphertext and Decrypt can rebuild the
  			// transform from the key alone.
  			enc.Mode = CipherMode.ECB;
  			enc.Padding = PaddingMode.PKCS7;
 			ICryptoTransform ct = enc.CreateEncryptor();
  			enc_buff = ct.TransformFinalBlock(to_enc, 0, to_enc.Length);
  			enc.Clear();
  			return Convert.ToBase64String(enc_buff, 0,enc_buff.Length);
		}
		public static string Decrypt(string to_decrypt, string key) {
			// Input that is not valid Base64 throws here, before any decryption is attempted.
			byte[] to_dec = Convert.FromBase64String(to_decrypt);
  			byte[] key_buff;
  			byte[] dec_buff;
  			MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
  			key_buff = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
  			md5.Clear();
  			TripleDESCryptoServiceProvider dec = new TripleDESCryptoServiceProvider();
  			dec.Key = key_buff;
  			dec.Mode = CipherMode.ECB;
  			dec.Padding = PaddingMode.PKCS7;
 			ICryptoTransform ct = dec.CreateDecryptor();
  			dec_buff = ct.TransformFinalBlock(to_dec, 0, to_dec.Length);
  			dec.Clear();
  			return Encoding.UTF8.GetString(dec_buff);
		}
	}
}
