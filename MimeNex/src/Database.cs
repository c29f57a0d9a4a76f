/*
 * Opens a DbConnection from a connection string and builds commands on it. Create picks the
 * provider factory named by the string's Provider key when that is a registered invariant name,
 * and OLE DB otherwise. The parameter overload scans the SQL for @name placeholders and binds
 * values from a dictionary in order of first appearance. Dispose closes the connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace MimeNex
{
	/// <summary>
	/// データベース接続
	/// </summary>
	public sealed class Database : IDisposable
	{
		private static readonly Regex ParameterRegex = new Regex(@"@(\w+)");

		private DbConnection connection;

		private Database(DbConnection connection)
		{
			this.connection = connection;
		}

		/// <summary>
		/// データベースに接続する
		/// </summary>
		/// <param name="connectionString">接続文字列</param>
		/// <returns>データベース</returns>
		/// <remarks>
		/// 接続文字列のProvider名でファクトリが登録されていればそれを使い、なければOLE DBを使う。
		/// </remarks>
		public static Database Create(string connectionString)
		{
			var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
			object provider;
			// An OLE DB Provider value that isn't a registered invariant name falls through to
			// OleDbFactory as well.
			var factory = builder.TryGetValue("Provider", out provider) && IsRegistered((string)provider)
				? DbProviderFactories.GetFactory((string)provider)
				: OleDbFactory.Instance;
			var connection = factory.CreateConnection();
			try
			{
				connection.ConnectionString = connectionString;
				connection.Open();
			}
			catch
			{
				// Disposed before rethrowing so a failed Open doesn't leak the connection object.
				connection.Dispose();
				throw;
			}
			return new Database(connection);
		}

		/// <summary>
		/// 破棄する
		/// </summary>
		public void Dispose()
		{
			this.connection.Dispose();
		}

		/// <summary>
		/// コマンドを作成する
		/// </summary>
		/// <param name="sql">SQL</param>
		/// <returns>コマンド</returns>
		public DbCommand CreateCommand(string sql)
		{
			var command = this.connection.CreateCommand();
			command.CommandText = sql;
			return command;
		}

		/// <summary>
		/// パラメータ付きのコマンドを作成する
		/// </summary>
		/// <param name="sql">SQL</param>
		/// <param name="parameters">パラメータ（名前は@なし）</param>
		/// <returns>コマンド</returns>
		public DbCommand CreateCommand(string sql, Dictionary<string, object> parameters)
		{
			var command = CreateCommand(sql);
			// OLE DBは位置で結び付けるので、SQLに現れる順にパラメータを追加する
			var added = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (Match match in ParameterRegex.Matches(sql))
			{
				var name = match.Groups[1].Value;
				// Names repeat case-insensitively: for "a = @Id OR b = @id" only one parameter,
				// @Id, is added.
				if (added.Add(name) == false)
				{
					continue;
				}
				var parameter = command.CreateParameter();
				parameter.ParameterName = "@" + name;
				// Throws KeyNotFoundException if a placeholder has no entry; a null value is sent
				// as DBNull.
				parameter.Value = parameters[name] ?? DBNull.Value;
				command.Parameters.Add(parameter);
			}
			return command;
		}

		private static bool IsRegistered(string provider)
		{
			foreach (DataRow row in DbProviderFactories.GetFactoryClasses().Rows)
			{
				if (string.Equals((string)row["InvariantName"], provider, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}
	}
}
