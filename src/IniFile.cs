/*
 * Reads and writes ini files as a two-level case-insensitive dictionary, with sections mapping
 * keys to IniValue strings. Indexing a missing section creates and stores it. Indexing a missing
 * key returns an empty IniValue without storing it, so reads never throw. Load puts lines before
 * any header into the section named by the empty string, and Save writes that section with no
 * header and skips empty sections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DalriFen
{
	/// <summary>
	/// [section] 과 key=value 줄로 된 ini 파일. ini["section"]["key"] 로 읽고 씁니다.
	/// </summary>
	public class IniFile : Dictionary<string, IniSection>
	{
		public IniFile() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		public new IniSection this[string section]
		{
			get
			{
				IniSection s;
				if (!TryGetValue(section, out s))
				{
					s = new IniSection();
					// Even a plain read stores the new section; Save skips it while it stays
					// empty.
					base[section] = s;
				}
				return s;
			}
		}

		public void Load(string path, bool append)
		{
			if (!append)
			{
				Clear();
			}
			IniSection current = this[""];
			foreach (string raw in File.ReadAllLines(path))
			{
				string line = raw.Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					current = this[line.Substring(1, line.Length - 2).Trim()];
					continue;
				}
				int eq = line.IndexOf('=');
				// eq > 0 skips lines with no '=' or an empty key, and lines starting with ';' are
				// comments; a repeated key keeps the last value.
				if (eq > 0 && !line.StartsWith(";"))
				{
					current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
				}
			}
		}

		public void Save(string path, FileMode mode)
		{
			// UTF8Encoding(false) writes no byte-order mark.
			using (StreamWriter writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write), new UTF8Encoding(false)))
			{
				foreach (KeyValuePair<string, IniSection> section in this)
				{
					if (section.Value.Count == 0)
					{
						continue;
					}
					if (section.Key != "")
					{
						writer.WriteLine("[" + section.Key + "]");
					}
					foreach (KeyValuePair<string, IniValue> entry in section.Value)
					{
						writer.WriteLine(entry.Key + "=" + entry.Value);
					}
					writer.WriteLine();
				}
			}
		}
	}

	public class IniSection : Dictionary<string, IniValue>
	{
		public IniSection() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>없는 key 는 빈 값을 돌려 줍니다.</summary>
		public new IniValue this[string key]
		{
			get
			{
				IniValue value;
				TryGetValue(key, out value);
				return value;
			}
			set { base[key] = value; }
		}
	}

	public struct IniValue
	{
		private string value;

		public IniValue(string value)
		{
			this.value = value;
		}

		public static implicit operator IniValue(string value)
		{
			return new IniValue(value);
		}

		public static implicit operator IniValue(int value)
		{
			return new IniValue(value.ToString());
		}

		public int ToInt(int fallback)
		{
			int result;
			// " 42 " gives 42, while "4x" or empty text gives fallback.
			return int.TryParse(ToString().Trim(), out result) ? result : fallback;
		}

		public override string ToString()
		{
			return value ?? "";
		}
	}
}
