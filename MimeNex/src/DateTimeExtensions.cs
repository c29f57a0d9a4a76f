/*
 * Extension methods that round a DateTime down to the start of its second, minute, hour, week,
 * month or year, and every result keeps the input's Kind.
 */
using System;

namespace MimeNex
{
	/// <summary>
	/// <see cref="DateTime"/>の拡張メソッド
	/// </summary>
	public static class DateTimeExtensions
	{
		/// <summary>
		/// 秒未満を切り捨てる
		/// </summary>
		public static DateTime TruncateToSeconds(this DateTime dateTime)
		{
			// Subtracting the ticks below one whole second drops the fraction, so 10:15:42.7
			// becomes 10:15:42.0.
			return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerSecond, dateTime.Kind);
		}

		/// <summary>
		/// 分未満を切り捨てる
		/// </summary>
		public static DateTime TruncateToMinutes(this DateTime dateTime)
		{
			// The same truncation per minute turns 10:15:42 into 10:15:00.
			return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMinute, dateTime.Kind);
		}

		/// <summary>
		/// 時未満を切り捨てる
		/// </summary>
		public static DateTime TruncateToHours(this DateTime dateTime)
		{
			// The same truncation per hour turns 10:15:42 into 10:00:00.
			return new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerHour, dateTime.Kind);
		}

		/// <summary>
		/// 週の最初の日付を取得する
		/// </summary>
		/// <param name="dateTime">日時</param>
		/// <param name="firstDayOfWeek">週の最初の曜日</param>
		public static DateTime GetDateOfWeek(this DateTime dateTime, DayOfWeek firstDayOfWeek)
		{
			// 例: 水曜日で週の始まりが月曜日なら2日戻る
			return dateTime.Date.AddDays(-(((int)dateTime.DayOfWeek - (int)firstDayOfWeek + 7) % 7));
		}

		/// <summary>
		/// 月の最初の日付を取得する
		/// </summary>
		public static DateTime GetDateOfMonth(this DateTime dateTime)
		{
			// The day is set to 1 and the time to midnight, so the 17th at 14:30 gives the 1st at
			// 00:00.
			return new DateTime(dateTime.Year, dateTime.Month, 1, 0, 0, 0, dateTime.Kind);
		}

		/// <summary>
		/// 年の最初の日付を取得する
		/// </summary>
		public static DateTime GetDateOfYear(this DateTime dateTime)
		{
			// Midnight on 1 January of the same year.
			return new DateTime(dateTime.Year, 1, 1, 0, 0, 0, dateTime.Kind);
		}
	}
}
