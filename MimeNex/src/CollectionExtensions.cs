/*
 * Extension helpers for dictionaries of lists used as multimaps. The add methods create a key's
 * list on first use via GetOrAddList, and removal drops a key once its list is empty. The lookup
 * helpers return a fallback instead of throwing for missing keys.
 */
using System;
using System.Collections.Generic;

namespace MimeNex
{
	/// <summary>
	/// コレクションの拡張メソッド
	/// </summary>
	public static class CollectionExtensions
	{
		/// <summary>
		/// キーのリストに値を追加する。リストがなければ作成する
		/// </summary>
		public static void AddToList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
		{
			GetOrAddList(dictionary, key).Add(value);
		}

		/// <summary>
		/// キーのリストに値をまとめて追加する。リストがなければ作成する
		/// </summary>
		public static void AddRangeToList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, IEnumerable<TValue> values)
		{
			GetOrAddList(dictionary, key).AddRange(values);
		}

		/// <summary>
		/// キーのリストに条件に合う値があるか調べる
		/// </summary>
		public static bool AnyInList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, Predicate<TValue> match)
		{
			List<TValue> list;
			// A missing key counts as no match; an existing empty list also gives false.
			return dictionary.TryGetValue(key, out list) && list.Exists(match);
		}

		/// <summary>
		/// キーのリストから条件に合う最初の値を削除する。リストが空になったらキーも削除する
		/// </summary>
		/// <returns>削除したらtrue</returns>
		public static bool RemoveFirstFromList<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, Predicate<TValue> match)
		{
			List<TValue> list;
			if (dictionary.TryGetValue(key, out list) == false)
			{
				return false;
			}
			var removed = list.RemoveFirst(match);
			// Checked even when nothing was removed, so a key left holding an empty list is
			// cleaned up here too.
			if (list.Count == 0)
			{
				dictionary.Remove(key);
			}
			return removed;
		}

		/// <summary>
		/// 値を取得する。なければ型の既定値を返す
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			// e.g. a missing key gives null for reference types and 0 for int.
			return dictionary.GetValueOrDefault(key, default(TValue));
		}

		/// <summary>
		/// 値を取得する。なければ既定値を返す
		/// </summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : defaultValue;
		}

		/// <summary>
		/// 値を取得する。なければ新しいインスタンスを返す（辞書には追加しない）
		/// </summary>
		public static TValue GetValueOrNew<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
		{
			TValue value;
			// The new instance is not stored, so changes to it are lost unless the caller adds it.
			return dictionary.TryGetValue(key, out value) ? value : new TValue();
		}

		private static List<TValue> GetOrAddList<TKey, TValue>(IDictionary<TKey, List<TValue>> dictionary, TKey key)
		{
			List<TValue> list;
			if (dictionary.TryGetValue(key, out list) == false)
			{
				list = new List<TValue>();
				// The dictionary holds this same list object, so callers fill it in place.
				dictionary.Add(key, list);
			}
			return list;
		}

		/// <summary>
		/// 条件に合う最初の要素を削除する
		/// </summary>
		/// <returns>削除したらtrue</returns>
		public static bool RemoveFirst<T>(this List<T> list, Predicate<T> match)
		{
			// FindIndex gives -1 when nothing matches; only the first match is removed even if
			// several qualify.
			var index = list.FindIndex(match);
			if (index == -1)
			{
				return false;
			}
			list.RemoveAt(index);
			return true;
		}
	}
}
