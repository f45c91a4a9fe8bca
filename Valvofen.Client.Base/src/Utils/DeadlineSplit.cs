/*
 * Holds a time of day and a time-zone offset parsed from text of the form "split*offset", and
 * derives a deadline from a UTC moment. ToString writes the same form back, and equality and
 * hashing use both spans.
 */
using System;

namespace Valvofen.Client.Base.Utils
{
	public class DeadlineSplit : IEquatable<DeadlineSplit>
	{
		public TimeSpan Split { get; }

		public TimeSpan TimeZoneSplit { get; }

		private DeadlineSplit(TimeSpan split, TimeSpan timeZoneSplit)
		{
			Split = split;
			TimeZoneSplit = timeZoneSplit;
		}

		public static DeadlineSplit Parse(string splitStr)
		{
			if (string.IsNullOrEmpty(splitStr))
			{
				return null;
			}

			// Exactly one '*' is required; any missing or unparsable part yields null rather than
			// an exception.
			var split = splitStr.Split('*');
			if (split.Length != 2)
			{
				return null;
			}

			if (!TimeSpan.TryParse(split[0], out var deadlineSplit))
			{
				return null;
			}

			return TimeSpan.TryParse(split[1], out var timeZoneSplit) ? new DeadlineSplit(deadlineSplit, timeZoneSplit) : null;
		}

		/// <summary>
		/// Возвращает новый дедлайн по текущей утренней и текущей UTC дате
		/// </summary>
		/// <param name="utcNow">Текущая UTC дата</param>
		/// <returns>Новый дедлайн</returns>
		public DateTime GetNewDeadlineFrom(DateTime utcNow)
		{
			utcNow = utcNow.ToUniversalTime();
			var utcDate = utcNow.Date;
			var localNow = utcNow.Add(TimeZoneSplit);
			// The offset can move the local date one day either way: at 22:30 UTC with offset
			// 03:00, local time is 01:30 the next day and daysBetween is 1, so with Split 09:00
			// the result is 09:00 UTC on that next day.
			var daysBetween = localNow.Date - utcNow.Date;
			return utcDate.Add(Split).AddDays(daysBetween.Days);
		}

		public override string ToString()
		{
			return $"{Split}*{TimeZoneSplit}";
		}

		public override int GetHashCode()
		{
			return ToString().GetHashCode();
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as DeadlineSplit);
		}

		public bool Equals(DeadlineSplit other)
		{
			return other != null && Split.Equals(other.Split) && TimeZoneSplit.Equals(other.TimeZoneSplit);
		}
	}
}
