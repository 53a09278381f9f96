using System;

namespace Evmeria.Framework
{
	public class EnumHelper
	{
		public static string ConvertToString<T>(T value) where T : struct
		{
			return value.ToString();
		}

		/// <summary>
		/// Gives defaultValue when text names no member of T.
		/// </summary>
		public static T ConvertToEnum<T>(T defaultValue, string text) where T : struct
		{
			if (text != null && Enum.IsDefined(typeof(T), text))
				return (T) Enum.Parse(typeof(T), text);
			return defaultValue;
		}
	}
}
