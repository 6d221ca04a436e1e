using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace JalvaNor.Platypus.Util
{
	/// <summary>
	/// A JSON value: null, string, number, bool, array or object. Arrays keep their values in list;
	/// objects keep their values in list and the matching names in keys, in insertion order.
	/// Parsing reads standard JSON; ToString prints compact JSON that parses back to the same value.
	/// </summary>
	public class JSONObject
	{
		public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL }

		public Type type = Type.NULL;

		public List<JSONObject> list;

		public List<string> keys;

		public string str;

		public double n;

		public bool b;

		public JSONObject()
		{
		}

		public JSONObject(Type t)
		{
			type = t;
			if (t == Type.ARRAY || t == Type.OBJECT)
			{
				list = new List<JSONObject>();
			}
			if (t == Type.OBJECT)
			{
				keys = new List<string>();
			}
		}

		/// <summary>
		/// Parses the text. maxDepth and storeExcessLevels are accepted for compatibility and not
		/// used: every level is parsed. Malformed text gives a NULL value and a warning, or throws
		/// a FormatException when strict.
		/// </summary>
		public JSONObject(string text, int maxDepth = -2, bool storeExcessLevels = false, bool strict = false)
		{
			try
			{
				var parser = new Parser(text ?? "");
				parser.ParseValue(this);
				parser.ExpectEnd();
			}
			catch (FormatException e)
			{
				if (strict)
				{
					throw;
				}
				Debug.LogWarning("JSONObject: could not parse JSON: " + e.Message);
				type = Type.NULL;
				list = null;
				keys = null;
				str = null;
			}
		}

		/// <summary>
		/// A new, empty array.
		/// </summary>
		public static JSONObject arr => new JSONObject(Type.ARRAY);

		public static JSONObject StringObject(string value)
		{
			return new JSONObject(Type.STRING) { str = value };
		}

		public bool IsArray => type == Type.ARRAY;

		public float f => (float)n;

		/// <summary>
		/// The number of values in an array or fields in an object; 0 for any other value.
		/// </summary>
		public int Count => list?.Count ?? 0;

		public JSONObject this[int index] => list != null && index >= 0 && index < list.Count ? list[index] : null;

		public JSONObject this[string name] => GetField(name);

		#region Arrays

		/// <summary>
		/// Appends to an array; a NULL value becomes an empty array first.
		/// </summary>
		public void Add(JSONObject value)
		{
			if (type == Type.NULL)
			{
				type = Type.ARRAY;
				list = new List<JSONObject>();
			}
			if (type != Type.ARRAY)
			{
				throw new InvalidOperationException("JSONObject: Add needs an array, this is " + type);
			}
			list.Add(value ?? new JSONObject());
		}

		public void Add(float value)
		{
			Add(new JSONObject(Type.NUMBER) { n = value });
		}

		public void Add(bool value)
		{
			Add(new JSONObject(Type.BOOL) { b = value });
		}

		public void Add(string value)
		{
			Add(value == null ? new JSONObject() : StringObject(value));
		}

		#endregion

		#region Objects

		/// <summary>
		/// Appends a field to an object; a NULL value becomes an empty object first.
		/// </summary>
		public void AddField(string name, JSONObject value)
		{
			if (type == Type.NULL)
			{
				type = Type.OBJECT;
				list = new List<JSONObject>();
				keys = new List<string>();
			}
			if (type != Type.OBJECT)
			{
				throw new InvalidOperationException("JSONObject: AddField needs an object, this is " + type);
			}
			keys.Add(name);
			list.Add(value ?? new JSONObject());
		}

		public void AddField(string name, string value)
		{
			AddField(name, value == null ? new JSONObject() : StringObject(value));
		}

		public void AddField(string name, bool value)
		{
			AddField(name, new JSONObject(Type.BOOL) { b = value });
		}

		public void AddField(string name, float value)
		{
			AddField(name, new JSONObject(Type.NUMBER) { n = value });
		}

		public void AddField(string name, int value)
		{
			AddField(name, new JSONObject(Type.NUMBER) { n = value });
		}

		/// <summary>
		/// The first field with that name, or null when there is none or this is not an object.
		/// </summary>
		public JSONObject GetField(string name)
		{
			if (type != Type.OBJECT)
			{
				return null;
			}
			var index = keys.IndexOf(name);
			return index >= 0 ? list[index] : null;
		}

		public bool HasField(string name)
		{
			return type == Type.OBJECT && keys.Contains(name);
		}

		#endregion

		#region Printing

		public override string ToString()
		{
			var builder = new StringBuilder();
			Print(builder);
			return builder.ToString();
		}

		private void Print(StringBuilder builder)
		{
			switch (type)
			{
				case Type.STRING:
					PrintString(builder, str);
					break;
				case Type.NUMBER:
					if (double.IsNaN(n) || double.IsInfinity(n))
					{
						// JSON has no NaN or infinity.
						builder.Append("null");
					}
					else if ((float)n == n)
					{
						// Values added as float print in float precision: 0.1f prints "0.1", not
						// "0.10000000149011612".
						builder.Append(((float)n).ToString("R", CultureInfo.InvariantCulture));
					}
					else
					{
						builder.Append(n.ToString("R", CultureInfo.InvariantCulture));
					}
					break;
				case Type.BOOL:
					builder.Append(b ? "true" : "false");
					break;
				case Type.ARRAY:
					builder.Append('[');
					for (var i = 0; i < list.Count; i++)
					{
						if (i > 0)
						{
							builder.Append(',');
						}
						list[i].Print(builder);
					}
					builder.Append(']');
					break;
				case Type.OBJECT:
					builder.Append('{');
					for (var i = 0; i < list.Count; i++)
					{
						if (i > 0)
						{
							builder.Append(',');
						}
						PrintString(builder, keys[i]);
						builder.Append(':');
						list[i].Print(builder);
					}
					builder.Append('}');
					break;
				default:
					builder.Append("null");
					break;
			}
		}

		private static void PrintString(StringBuilder builder, string value)
		{
			builder.Append('"');
			foreach (var c in value ?? "")
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}

		#endregion

		#region Parsing

		private sealed class Parser
		{
			private readonly string text;
			private int position;

			public Parser(string text)
			{
				this.text = text;
			}

			public void ExpectEnd()
			{
				SkipWhitespace();
				if (position < text.Length)
				{
					throw Error("unexpected text after the value");
				}
			}

			public void ParseValue(JSONObject target)
			{
				SkipWhitespace();
				if (position >= text.Length)
				{
					throw Error("unexpected end");
				}

				var c = text[position];
				switch (c)
				{
					case '{':
						ParseObject(target);
						break;
					case '[':
						ParseArray(target);
						break;
					case '"':
						target.type = Type.STRING;
						target.str = ParseString();
						break;
					case 't':
						ExpectWord("true");
						target.type = Type.BOOL;
						target.b = true;
						break;
					case 'f':
						ExpectWord("false");
						target.type = Type.BOOL;
						target.b = false;
						break;
					case 'n':
						ExpectWord("null");
						target.type = Type.NULL;
						break;
					default:
						if (c == '-' || (c >= '0' && c <= '9'))
						{
							target.type = Type.NUMBER;
							target.n = ParseNumber();
							break;
						}
						throw Error("unexpected character '" + c + "'");
				}
			}

			private void ParseObject(JSONObject target)
			{
				target.type = Type.OBJECT;
				target.list = new List<JSONObject>();
				target.keys = new List<string>();
				position++;
				SkipWhitespace();
				if (Peek() == '}')
				{
					position++;
					return;
				}
				while (true)
				{
					SkipWhitespace();
					if (Peek() != '"')
					{
						throw Error("expected a field name");
					}
					var name = ParseString();
					SkipWhitespace();
					Expect(':');
					var value = new JSONObject();
					ParseValue(value);
					target.keys.Add(name);
					target.list.Add(value);
					SkipWhitespace();
					if (Peek() == ',')
					{
						position++;
						continue;
					}
					Expect('}');
					return;
				}
			}

			private void ParseArray(JSONObject target)
			{
				target.type = Type.ARRAY;
				target.list = new List<JSONObject>();
				position++;
				SkipWhitespace();
				if (Peek() == ']')
				{
					position++;
					return;
				}
				while (true)
				{
					var value = new JSONObject();
					ParseValue(value);
					target.list.Add(value);
					SkipWhitespace();
					if (Peek() == ',')
					{
						position++;
						continue;
					}
					Expect(']');
					return;
				}
			}

			private string ParseString()
			{
				position++;
				var builder = new StringBuilder();
				while (true)
				{
					if (position >= text.Length)
					{
						throw Error("unterminated string");
					}
					var c = text[position++];
					if (c == '"')
					{
						return builder.ToString();
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					if (position >= text.Length)
					{
						throw Error("unterminated escape");
					}
					var escape = text[position++];
					switch (escape)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							int code;
							if (position + 4 > text.Length || !int.TryParse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
							{
								throw Error("bad \\u escape");
							}
							builder.Append((char)code);
							position += 4;
							break;
						default:
							throw Error("bad escape '\\" + escape + "'");
					}
				}
			}

			private double ParseNumber()
			{
				var start = position;
				while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0)
				{
					position++;
				}
				double value;
				if (!double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
				{
					throw Error("bad number");
				}
				return value;
			}

			private void ExpectWord(string word)
			{
				if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
				{
					throw Error("expected '" + word + "'");
				}
				position += word.Length;
			}

			private void Expect(char c)
			{
				if (Peek() != c)
				{
					throw Error("expected '" + c + "'");
				}
				position++;
			}

			private char Peek()
			{
				return position < text.Length ? text[position] : '\0';
			}

			private void SkipWhitespace()
			{
				while (position < text.Length && char.IsWhiteSpace(text[position]))
				{
					position++;
				}
			}

			private FormatException Error(string message)
			{
				return new FormatException(message + " at position " + position);
			}
		}

		#endregion
	}
}
