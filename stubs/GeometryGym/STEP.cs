// Stand-in for GeometryGym's IFC reader (not served): a small reader of STEP (ISO 10303-21) exchange files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace GeometryGym.STEP
{
	/// <summary>A reference to another instance, written #n.</summary>
	public sealed class StepRef
	{
		public readonly int Id;
		public StepRef(int id) { Id = id; }
	}

	/// <summary>An enumeration value, written .X.</summary>
	public sealed class StepEnum
	{
		public readonly string Value;
		public StepEnum(string value) { Value = value; }
	}

	/// <summary>The derived-value marker, written *.</summary>
	public sealed class StepDerived
	{
		public static readonly StepDerived Value = new StepDerived();
	}

	/// <summary>A typed value NAME(args), also the body of an instance.</summary>
	public sealed class StepTyped
	{
		public readonly string Name;
		public readonly List<object> Args;
		public StepTyped(string name, List<object> args) { Name = name; Args = args; }
	}

	/// <summary>An entity instance of the DATA section.</summary>
	public class STEPEntity
	{
		public int StepId { get; internal set; }
		public string StepClassName { get; internal set; }
		internal List<object> Args = new List<object>();
	}

	/// <summary>
	/// Parses an exchange file: the HEADER entries and the DATA instances #n=NAME(...);. Values are
	/// null ($), StepDerived (*), StepRef, string, StepEnum, double, List&lt;object&gt; or StepTyped.
	/// </summary>
	public sealed class StepFile
	{
		public readonly List<StepTyped> Header = new List<StepTyped>();
		public readonly List<KeyValuePair<int, StepTyped>> Instances = new List<KeyValuePair<int, StepTyped>>();
		private readonly string _text;
		private int _pos;

		public StepFile(string text)
		{
			_text = text;
			if (Word() != "ISO-10303-21") throw Error("not an ISO-10303-21 file");
			Expect(';');
			string section = null;
			while (true)
			{
				Skip();
				if (_pos >= _text.Length) throw Error("unexpected end of file");
				if (_text[_pos] == '#')
				{
					if (section != "DATA") throw Error("instance outside DATA");
					_pos++;
					var id = int.Parse(Word(), CultureInfo.InvariantCulture);
					Expect('=');
					Skip();
					var body = _text[_pos] == '(' ? Complex() : Value() as StepTyped ?? throw Error("instance expected");
					Expect(';');
					Instances.Add(new KeyValuePair<int, StepTyped>(id, body));
					continue;
				}
				var start = _pos;
				var word = Word();
				if (word == "END-ISO-10303-21") break;
				if (word == "ENDSEC") section = null;
				else if (section == null && (word == "HEADER" || word == "DATA"))
				{
					section = word;
					Skip();
					if (_text[_pos] == '(') List(); // DATA may name its schema
				}
				else if (section == "HEADER")
				{
					_pos = start;
					Header.Add(Value() as StepTyped);
				}
				else throw Error("unexpected " + word);
				Expect(';');
			}
		}

		private FormatException Error(string msg)
		{
			var line = 1;
			for (var i = 0; i < _pos && i < _text.Length; i++) if (_text[i] == '\n') line++;
			return new FormatException($"STEP: {msg} at line {line}");
		}

		private void Skip()
		{
			while (_pos < _text.Length)
			{
				if (char.IsWhiteSpace(_text[_pos])) _pos++;
				else if (_text[_pos] == '/' && _pos + 1 < _text.Length && _text[_pos + 1] == '*')
				{
					var end = _text.IndexOf("*/", _pos + 2, StringComparison.Ordinal);
					if (end < 0) throw Error("open comment");
					_pos = end + 2;
				}
				else break;
			}
		}

		private void Expect(char c)
		{
			Skip();
			if (_pos >= _text.Length || _text[_pos] != c) throw Error("'" + c + "' expected");
			_pos++;
		}

		private string Word()
		{
			Skip();
			var start = _pos;
			while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '-')) _pos++;
			if (start == _pos) throw Error("name expected");
			return _text.Substring(start, _pos - start).ToUpperInvariant();
		}

		private List<object> List()
		{
			Expect('(');
			var items = new List<object>();
			Skip();
			if (_pos < _text.Length && _text[_pos] == ')') { _pos++; return items; }
			while (true)
			{
				items.Add(Value());
				Skip();
				if (_pos < _text.Length && _text[_pos] == ',') { _pos++; continue; }
				Expect(')');
				return items;
			}
		}

		// A complex instance (A(...)B(...)) keeps its part names and all attributes in order.
		private StepTyped Complex()
		{
			Expect('(');
			var names = new List<string>();
			var args = new List<object>();
			for (Skip(); _pos < _text.Length && _text[_pos] != ')'; Skip())
			{
				names.Add(Word());
				args.AddRange(List());
			}
			Expect(')');
			return new StepTyped(string.Join("+", names), args);
		}

		private object Value()
		{
			Skip();
			if (_pos >= _text.Length) throw Error("value expected");
			var c = _text[_pos];
			switch (c)
			{
				case '$': _pos++; return null;
				case '*': _pos++; return StepDerived.Value;
				case '#': _pos++; return new StepRef(int.Parse(Word(), CultureInfo.InvariantCulture));
				case '\'': return Text();
				case '(': return List();
				case '.':
				// A binary value is returned as the raw text between its quotes, including its
				// leading digit for unused bits. It is not decoded into bits, although ISO
				// 10303-21 defines it as a count of unused bits followed by hexadecimal digits.
				case '"':
					var end = _text.IndexOf(c, _pos + 1);
					if (end < 0) throw Error("open " + (c == '.' ? "enumeration" : "binary"));
					var v = _text.Substring(_pos + 1, end - _pos - 1);
					_pos = end + 1;
					return c == '.' ? new StepEnum(v) : (object)v;
			}
			if (char.IsLetter(c) || c == '_') return new StepTyped(Word(), List());
			var start = _pos;
			while (_pos < _text.Length && (char.IsDigit(_text[_pos]) || "+-.Ee".IndexOf(_text[_pos]) >= 0)) _pos++;
			if (!double.TryParse(_text.Substring(start, _pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
				throw Error("bad value");
			return d;
		}

		// A string: '' is a quote, \\ a backslash, \S\c, \X\hh, \X2\...\X0\ and \X4\...\X0\ encoded
		// characters; \P?\ (code page) is skipped, as are line breaks.
		private string Text()
		{
			var sb = new StringBuilder();
			for (_pos++; ; _pos++)
			{
				if (_pos >= _text.Length) throw Error("open string");
				var c = _text[_pos];
				if (c == '\'')
				{
					if (_pos + 1 < _text.Length && _text[_pos + 1] == '\'') { sb.Append('\''); _pos++; continue; }
					_pos++;
					return sb.ToString();
				}
				if (c == '\r' || c == '\n') continue;
				if (c != '\\') { sb.Append(c); continue; }
				// A \P?\ directive is passed over here, so \S\ always adds 128 to the next
				// character's code, which matches ISO 8859-1. In ISO 10303-21, that directive
				// chooses which ISO 8859 part the later \S\ characters come from.
				if (At("\\\\")) { sb.Append('\\'); _pos += 1; }
				else if (At("\\S\\")) { sb.Append((char)(_text[_pos + 3] + 128)); _pos += 3; }
				else if (At("\\P")) _pos += 3;
				else if (At("\\X\\")) { sb.Append((char)Hex(_pos + 3, 2)); _pos += 4; }
				else if (At("\\X2\\") || At("\\X4\\"))
				{
					var n = _text[_pos + 2] == '2' ? 4 : 8;
					for (_pos += 4; !At("\\X0\\"); _pos += n) sb.Append(n == 4 ? ((char)Hex(_pos, 4)).ToString() : char.ConvertFromUtf32(Hex(_pos, 8)));
					_pos += 3;
				}
				else sb.Append(c);
			}
		}

		private bool At(string s) => _pos + s.Length <= _text.Length && string.CompareOrdinal(_text, _pos, s, 0, s.Length) == 0;

		private int Hex(int at, int n)
		{
			if (at + n > _text.Length || !int.TryParse(_text.Substring(at, n), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				throw Error("bad encoded character");
			return v;
		}
	}
}
