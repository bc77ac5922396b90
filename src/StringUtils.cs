using System;
using System.Text;

/// <summary>
/// Кодирование файлов вопросов: Base64 от текста в UTF-8, без ключа.
/// </summary>
public static class StringUtils
{
	public static string encrypt(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string decrypt(string text)
	{
		return Encoding.UTF8.GetString(Convert.FromBase64String(text));
	}
}
