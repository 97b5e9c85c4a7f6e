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
		private readonly string _s;
		private int _p;

		public StepFile(string text)
		{
			_s = text;
			if (Word() != "ISO-10303-21") throw Error("not an ISO-10303-21 file");
			Expect(';');
			string section = null;
			while (true)
			{
				Skip();
				if (_p >= _s.Length) throw Error("unexpected end of file");
				if (_s[_p] == '#')
				{
					if (section != "DATA") throw Error("instance outside DATA");
					_p++;
					var id = int.Parse(Word(), CultureInfo.InvariantCulture);
					Expect('=');
					Skip();
					var body = _s[_p] == '(' ? Complex() : Value() as StepTyped ?? throw Error("instance expected");
					Expect(';');
					Instances.Add(new KeyValuePair<int, StepTyped>(id, body));
					continue;
				}
				var start = _p;
				var word = Word();
				if (word == "END-ISO-10303-21") break;
				if (word == "ENDSEC") section = null;
				else if (section == null && (word == "HEADER" || word == "DATA"))
				{
					section = word;
					Skip();
					if (_s[_p] == '(') List(); // DATA may name its schema
				}
				else if (section == "HEADER")
				{
					_p = start;
					Header.Add(Value() as StepTyped);
				}
				else throw Error("unexpected " + word);
				Expect(';');
			}
		}

		private FormatException Error(string msg)
		{
			var line = 1;
			for (var i = 0; i < _p && i < _s.Length; i++) if (_s[i] == '\n') line++;
			return new FormatException($"STEP: {msg} at line {line}");
		}

		private void Skip()
		{
			while (_p < _s.Length)
			{
				if (char.IsWhiteSpace(_s[_p])) _p++;
				else if (_s[_p] == '/' && _p + 1 < _s.Length && _s[_p + 1] == '*')
				{
					var end = _s.IndexOf("*/", _p + 2, StringComparison.Ordinal);
					if (end < 0) throw Error("open comment");
					_p = end + 2;
				}
				else break;
			}
		}

		private void Expect(char c)
		{
			Skip();
			if (_p >= _s.Length || _s[_p] != c) throw Error("'" + c + "' expected");
			_p++;
		}

		private string Word()
		{
			Skip();
			var start = _p;
			while (_p < _s.Length && (char.IsLetterOrDigit(_s[_p]) || _s[_p] == '_' || _s[_p] == '-')) _p++;
			if (start == _p) throw Error("name expected");
			return _s.Substring(start, _p - start).ToUpperInvariant();
		}

		private List<object> List()
		{
			Expect('(');
			var items = new List<object>();
			Skip();
			if (_p < _s.Length && _s[_p] == ')') { _p++; return items; }
			while (true)
			{
				items.Add(Value());
				Skip();
				if (_p < _s.Length && _s[_p] == ',') { _p++; continue; }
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
			for (Skip(); _p < _s.Length && _s[_p] != ')'; Skip())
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
			if (_p >= _s.Length) throw Error("value expected");
			var c = _s[_p];
			switch (c)
			{
				case '$': _p++; return null;
				case '*': _p++; return StepDerived.Value;
				case '#': _p++; return new StepRef(int.Parse(Word(), CultureInfo.InvariantCulture));
				case '\'': return Text();
				case '(': return List();
				case '.':
				case '"':
					var end = _s.IndexOf(c, _p + 1);
					if (end < 0) throw Error("open " + (c == '.' ? "enumeration" : "binary"));
					var v = _s.Substring(_p + 1, end - _p - 1);
					_p = end + 1;
					return c == '.' ? new StepEnum(v) : (object)v;
			}
			if (char.IsLetter(c) || c == '_') return new StepTyped(Word(), List());
			var start = _p;
			while (_p < _s.Length && (char.IsDigit(_s[_p]) || "+-.Ee".IndexOf(_s[_p]) >= 0)) _p++;
			if (!double.TryParse(_s.Substring(start, _p - start), NumberStyles.Float, CultureInfo.InvariantCulture, out var d))
				throw Error("bad value");
			return d;
		}

		// A string: '' is a quote, \\ a backslash, \S\c, \X\hh, \X2\...\X0\ and \X4\...\X0\ encoded
		// characters; \P?\ (code page) is skipped, as are line breaks.
		private string Text()
		{
			var sb = new StringBuilder();
			for (_p++; ; _p++)
			{
				if (_p >= _s.Length) throw Error("open string");
				var c = _s[_p];
				if (c == '\'')
				{
					if (_p + 1 < _s.Length && _s[_p + 1] == '\'') { sb.Append('\''); _p++; continue; }
					_p++;
					return sb.ToString();
				}
				if (c == '\r' || c == '\n') continue;
				if (c != '\\') { sb.Append(c); continue; }
				if (At("\\\\")) { sb.Append('\\'); _p += 1; }
				else if (At("\\S\\")) { sb.Append((char)(_s[_p + 3] + 128)); _p += 3; }
				else if (At("\\P")) _p += 3;
				else if (At("\\X\\")) { sb.Append((char)Hex(_p + 3, 2)); _p += 4; }
				else if (At("\\X2\\") || At("\\X4\\"))
				{
					var n = _s[_p + 2] == '2' ? 4 : 8;
					for (_p += 4; !At("\\X0\\"); _p += n) sb.Append(n == 4 ? ((char)Hex(_p, 4)).ToString() : char.ConvertFromUtf32(Hex(_p, 8)));
					_p += 3;
				}
				else sb.Append(c);
			}
		}

		private bool At(string s) => _p + s.Length <= _s.Length && string.CompareOrdinal(_s, _p, s, 0, s.Length) == 0;

		private int Hex(int at, int n)
		{
			if (at + n > _s.Length || !int.TryParse(_s.Substring(at, n), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
				throw Error("bad encoded character");
			return v;
		}
	}
}
