using System.Text.RegularExpressions;

namespace NorraRia.Datas.Common.Services.AI;

public partial class AIConfigurationEncryptionService
{
	/// <summary>
	/// Replaces the string value of "key" inside the object "section" of the JSON text, leaving
	/// the rest of the text (layout, comments) as it is.
	/// </summary>
	private string UpdateJsonKeyInSection(string content, string key, string value, string section)
	{
		Match start = Regex.Match(content, "\"" + Regex.Escape(section) + "\"\\s*:\\s*\\{");
		if (!start.Success) return content;
		int depth = 1;
		int end = start.Index + start.Length;
		while (end < content.Length && depth > 0)
		{
			if (content[end] == '{') depth++;
			else if (content[end] == '}') depth--;
			end++;
		}
		string body = content.Substring(start.Index, end - start.Index);
		string escaped = value.Replace("\\", "\\\\").Replace("\"", "\\\"");
		string updated = Regex.Replace(body, "(\"" + Regex.Escape(key) + "\"\\s*:\\s*)\"(?:[^\"\\\\]|\\\\.)*\"", m => m.Groups[1].Value + "\"" + escaped + "\"");
		return content.Substring(0, start.Index) + updated + content.Substring(end);
	}
}
