/*
 * Encrypts strings with a password using Triple DES. Each call derives key and IV from the
 * password and a salt via Rfc2898DeriveBytes with 1000 iterations. The Base64 output carries the
 * 8-byte salt ahead of the ciphertext, so Decrypt can rebuild the same key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MimeNex.Security
{
	/// <summary>
	/// 文字列の暗号化
	/// </summary>
	public sealed class StringEncryption : IDisposable
	{
		private const int SaltSize = 8;
		private const int Iterations = 1000;

		private SymmetricAlgorithm algorithm;

		private StringEncryption(SymmetricAlgorithm algorithm)
		{
			this.algorithm = algorithm;
		}

		/// <summary>
		/// Triple DESの暗号化を作成する
		/// </summary>
		/// <returns>暗号化</returns>
		public static StringEncryption CreateTripleDes()
		{
			return new StringEncryption(TripleDES.Create());
		}

		/// <summary>
		/// 破棄する
		/// </summary>
		public void Dispose()
		{
			this.algorithm.Dispose();
		}

		/// <summary>
		/// 文字列を暗号化する
		/// </summary>
		/// <param name="text">平文</param>
		/// <param name="password">パスワード</param>
		/// <returns>Base64の暗号文（ソルト＋暗号データ）</returns>
		public string Encrypt(string text, string password)
		{
			// A fresh random salt per call means the same text and password encrypt differently
			// each time.
			var salt = new byte[SaltSize];
			using (var random = RandomNumberGenerator.Create())
			{
				random.GetBytes(salt);
			}
			using (var stream = new MemoryStream())
			{
				stream.Write(salt, 0, salt.Length);
				using (var transform = CreateTransform(password, salt, true))
				using (var cryptoStream = new CryptoStream(stream, transform, CryptoStreamMode.Write))
				{
					var bytes = Encoding.UTF8.GetBytes(text);
					cryptoStream.Write(bytes, 0, bytes.Length);
					// Writes the padded last block; ToArray is read before the streams are
					// disposed.
					cryptoStream.FlushFinalBlock();
					// e.g. 5 UTF-8 bytes pad to one 8-byte block, so 8 salt bytes plus 8 cipher
					// bytes become 24 Base64 characters.
					return Convert.ToBase64String(stream.ToArray());
				}
			}
		}

		/// <summary>
		/// 文字列を復号する
		/// </summary>
		/// <param name="text">Base64の暗号文</param>
		/// <param name="password">パスワード</param>
		/// <returns>平文</returns>
		/// <exception cref="CryptographicException">パスワードが違うかデータが壊れている</exception>
		public string Decrypt(string text, string password)
		{
			var data = Convert.FromBase64String(text);
			// At least one byte past the salt is required; empty ciphertext is rejected before
			// decryption.
			if (data.Length <= SaltSize)
			{
				throw new CryptographicException("The encrypted text is too short.");
			}
			var salt = new byte[SaltSize];
			Array.Copy(data, salt, SaltSize);
			using (var transform = CreateTransform(password, salt, false))
			{
				var bytes = transform.TransformFinalBlock(data, SaltSize, data.Length - SaltSize);
				return Encoding.UTF8.GetString(bytes);
			}
		}

		private ICryptoTransform CreateTransform(string password, byte[] salt, bool encrypt)
		{
			// パスワードとソルトから鍵と初期化ベクトルを導出する
			using (var deriveBytes = new Rfc2898DeriveBytes(password, salt, Iterations))
			{
				var key = deriveBytes.GetBytes(this.algorithm.KeySize / 8);
				// Successive GetBytes calls continue the same derived stream, so key and IV come
				// from distinct bytes; with the Triple DES defaults that is 24 key bytes, then 8
				// IV bytes.
				var iv = deriveBytes.GetBytes(this.algorithm.BlockSize / 8);
				return encrypt ? this.algorithm.CreateEncryptor(key, iv) : this.algorithm.CreateDecryptor(key, iv);
			}
		}
	}
}
