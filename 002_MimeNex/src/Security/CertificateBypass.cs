using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace MimeNex.Security
{
	/// <summary>
	/// 証明書エラーを許可するホストの管理
	/// </summary>
	public static class CertificateBypass
	{
		private static readonly HashSet<string> hosts = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// 証明書エラーを許可するホストを追加する
		/// </summary>
		/// <param name="host">ホスト名</param>
		public static void AddHost(string host)
		{
			lock (hosts)
			{
				// 最初の追加でコールバックを登録する
				if (hosts.Count == 0)
				{
					ServicePointManager.ServerCertificateValidationCallback += Validate;
				}
				hosts.Add(host);
			}
		}

		private static bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
			{
				return true;
			}
			// 追加されたホストへのリクエストだけ証明書エラーを無視する
			var request = sender as HttpWebRequest;
			if (request == null)
			{
				return false;
			}
			lock (hosts)
			{
				return hosts.Contains(request.RequestUri.Host);
			}
		}
	}
}
