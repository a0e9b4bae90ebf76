/*
 * Turns a source file into a stream of tokens, one token per call to Next. GetCh keeps a single
 * lookahead character in ch and tracks Line, column and pos as it reads. Next skips blanks and
 * comments, then dispatches on ch to GetIdent, GetNumber or GetLiteral, or maps punctuation
 * directly. It leaves the token code in sym and any payload in val, realVal or str. GetNumber can
 * queue a second token in nextSym, which the following Next returns without reading input, while
 * Mark, MarkSym and MarkAlways report errors at the current position and set hasError.
 */
using System;
using System.IO;

namespace Obscan
{
	public class Scanner
	{
		// Token codes under the names that Oberon.cs uses (see Obscan's constants).
		public const int times = 1, and = 5, plus = 6, minus = 7, or = 8, eql = 9, neq = 10, geq = 12,
			leq = 14, @in = 15, period = 16, comma = 17, colon = 18, rparen = 19, rbrak = 20, rbrace = 21,
			of = 22, then = 23, @do = 24, to = 25, lparen = 26, lbrak = 27, lbrace = 28, not = 29,
			becomes = 30, num = 31, @char = 32, @string = 33, ident = 34, semicolon = 35, end = 36,
			until = 37, @else = 38, elsif = 39, @if = 40, @while = 41, repeat = 42, loop = 43, exit = 44,
			@return = 45, @for = 46, by = 47, array = 48, @const = 49, type = 50, var = 51, procedure = 52,
			begin = 53, import = 54, implements = 55, @is = 55, definition = 57, record = 57, module = 58,
			@interface = 59, @static = 60, @virtual = 61, @case = 62, bar = 63, upto = 64, arrow = 66,
			@this = 67, real = 69, mod = 4;
		/// <summary>
		/// Lookahead character; it starts as '\0', which Next treats as a blank, so the first Next
		/// call reads the first real character.
		/// </summary>
		internal char ch;
		/// <summary>
		/// Position of the last reported error; Mark and MarkSym print only after pos has moved
		/// past it, so repeated errors at one spot give one message.
		/// </summary>
		internal int errpos;
		internal StreamReader reader;
		internal int Line;
		internal int pos;
		internal int column;
		/// <summary>
		/// Token queued for the next call to Next; 0 means nothing is queued.
		/// </summary>
		internal int nextSym;
		public int val;
		public double realVal;
		public string str;
		public int sym;
		public bool hasError;
		public bool EOF;

		internal string Conc(string a, string b)

		{
			return a + b;
		}

		internal string Conc(string a, string b, string c)

		{
			return a + b + c;
		}

		internal string Conc(string a, string b, string c, string d)

		{
			return a + b + c + d;
		}

		internal string Conc(string a, string b, string c, string d, string e)

		{
			return a + b + c + d + e;
		}

		/// <summary>
		/// Opens the file at path S for reading; no character is read until the first Next.
		/// </summary>
		public Scanner(string S)
		{
			FileStream f = new FileStream(S, FileMode.Open, FileAccess.Read);
			reader = new StreamReader(f);
			Line = 1;
			pos = 0;
			column = 1;
			nextSym = 0;
		}

		internal void OutputMark(string reason)

		{
			Console.Write("Line:");
			Console.Write(Line);
			Console.Write(" Column:");
			Console.Write(column);
			Console.Write(" (Pos:");
			Console.Write(pos);
			Console.Write(") - ");
			Console.WriteLine(reason);
		}

		public void MarkSym(int sym)
		{
			if (pos > errpos)
			{
				// keyTab is indexed by token code, so this prints the spelling of the expected
				// token.
				OutputMark(Obscan.keyTab[sym] + " expected.");
			}
			errpos = pos;
			hasError = true;
		}

		public void Mark(string msg)
		{
			if (pos > errpos)
			{
				OutputMark(msg);
			}
			errpos = pos;
			hasError = true;
		}

		public void MarkAlways(string msg)
		{
			OutputMark(msg);
			errpos = pos;
			hasError = true;
		}

		public void Debug(string msg)

		{
			Console.Write(Line);
			Console.Write('(');
			Console.Write(pos);
			Console.Write("): ");
			Console.Write(msg);
		}

		internal void GetCh()

		{
			if (EOF == false)
			{
				int c = reader.Read();
				pos++;
				column++;
				if (c < 0)
				{
					EOF = true;
					ch = '\0'; // illegal character
					reader.Close();
				}
				else
				{
					// ch still holds the previous character here, so CR LF counts one line: the CR
					// bumps Line and the following LF is skipped because ch is '\r'.
					if (c == 13 || (c == 10 && ch != '\r')) // -> new Line (CR, LF or CR LF)
					{
						Line++;
						column = 1;
					}
					ch = (char)c;
				}
			}
			else
			{
				ch = '\0';
			}
		}

		/// <summary>
		/// Uppercases ASCII letters only; other characters are returned unchanged.
		/// </summary>
		internal char CAP(char c)

		{
			if ((c >= 'a') && (c <= 'z'))
			{
				return (char)(c - 32);
			}
			else
			{
				return c;
			}
		}

		internal void GetNumber()

		{
			char[] word;
			int n;
			int digit;
			int len;

			word = new char[Obscan.StrLen];
			val = 0;
			len = 0;
			do
			{
				// Digits beyond StrLen-1 are dropped but still consumed, which keeps a slot free
				// in word.
				if (len < (Obscan.StrLen - 1))
				{
					word[len] = ch;
					len++;
				}
				GetCh();
			} while (!((ch < '0') || (ch > '9')));
			n = 0;
			for (;;)
			{
				digit = word[n] - '0';
				// Overflow check before multiplying: for "2147483648", val reaches 214748364, the
				// digit is 8 and (2147483647-8)/10 = 214748363 is smaller, so the next branch sets
				// int.MinValue.
				if (val <= (int.MaxValue - digit) / 10)
				{
					val = 10 * val + digit;
				}
				else if (digit == 8)
				{
					val = int.MinValue;
				}
				else
				{
					Mark("number too large");
					val = 0;
				};
				if (n >= len - 1)
				{
					break;
				}
				n++;
			}
			if (ch == '.')
			{
				sym = real;
				do
				{
					if (len < (Obscan.StrLen - 1))
					{
						word[len] = ch;
						len++;
					}
					GetCh();
				} while (!((ch < '0') || (ch > '9')));
				// 'E' or 'D' is stored as 'e' so double.TryParse accepts the exponent; a '+' is
				// skipped, while a '-' is kept by the do loop because that loop stores its first
				// character unchecked.
				if ((ch == 'E') || (ch == 'D'))
				{
					ch = 'e';
					if (len < (Obscan.StrLen - 1))
					{
						word[len] = ch;
						len++;
					}
					GetCh();
					if (ch == '+')
					{
						GetCh();
					}
					do
					{
						if (len < (Obscan.StrLen - 1))
						{
							word[len] = ch;
							len++;
						}
						GetCh();
					} while (!((ch < '0') || (ch > '9')));
				}
				else if (ch == '.')
				{
					// For "1..5" the fraction loop stored "1." and stopped at the second '.', so
					// the token becomes the integer 1 with upto queued in nextSym, and the next
					// token is 5.
					GetCh();
					sym = num;
					nextSym = upto;
				}
				// Parsed with Obscan.realFormat, so the decimal separator does not depend on the
				// machine's culture.
				if (!double.TryParse(new String(word), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, Obscan.realFormat, out realVal))
				{
					Mark("illegal number");
				}
			}
			else if (ch == 'X')
			{
				sym = @char;
				GetCh();
				// For "65X", val is 65 and str becomes the one-character string with that code;
				// the range check follows the conversion.
				word[0] = (char)val;
				word[1] = '\0';
				str = new String(word);
				// Trims at the first '\0', so a val of 0 gives an empty str.
				str = str.Substring(0, str.IndexOf('\0'));
				if ((val < 0) || (val > 255))
				{
					Mark("illegal character");
				}
			}
			else
			{
				sym = num; /* Integer */
			}
		}

		internal void GetLiteral()

		{
			int literalLen;
			char[] word;
			word = new char[Obscan.StrLen];
			literalLen = 0;
			while ((ch != '"') && (EOF == false))
			{
				// A backslash is stored together with the character after it, so an escaped quote
				// does not end the literal.
				if (((literalLen < (Obscan.StrLen - 1))) && (ch == '\\')) /* -1 to always have some space for the \0 symbol */
				{
					word[literalLen] = ch;
					literalLen++;
					GetCh();
				}
				if (literalLen < (Obscan.StrLen - 1))
				{
					word[literalLen] = ch;
					literalLen++;
				}
				// Only CR is detected, so a literal ending at an LF-only line break is not
				// reported.
				if (ch == '\r') /* New Line */
				{
					Mark("String literal exceeds Line");
				}
				GetCh();
			}
			if (EOF)
			{
				Mark("string literal not terminated");
			}
			word[literalLen] = '\0';
			str = new String(word); /* patch out the \0 */
			str = str.Substring(0, literalLen);
			sym = @string; /* String */
			// Skips the closing quote; the opening one was consumed by Next before this call.
			GetCh();
			return;
		}

		internal bool IsILkeyword(string name)

		{
			return Obscan.ILkeywordsCollection.ContainsValue(name);
		}

		internal void GetIdent()

		{
			int i;
			int key;
			char[] word;
			word = new char[Obscan.StrLen];
			i = 0;
			do
			{
				if (i < (Obscan.StrLen - 1))
				{
					word[i] = ch;
					i++;
				};
				GetCh();
			} while ((('0' <= ch) && (ch <= '9')) || (('A' <= CAP(ch)) && (CAP(ch) <= 'Z')) || (ch == '_') || (ch == '$'));
			word[i] = '\0';
			key = 0;
			str = new String(word);
			str = str.Substring(0, i);
			// IL keywords are wrapped in single quotes before the keyword lookup, so the quoted
			// form is what gets compared and stored in str.
			if (IsILkeyword(str))
				str = Conc("'", str, "'"); // quote IL keyword
			// Linear search in which the matching index in keyTab becomes the token code, so
			// keyTab's order must follow the token numbering.
			while ((key < Obscan.KW) && (Obscan.keyTab[key].CompareTo(str) != 0))
			{
				key++;
			}
			if (key < Obscan.KW)
			{
				sym = key;
			}
			else
			{
				sym = ident; /* Ident */
			};
		}

		internal void Comment()

		{
			// Called with ch on the '*' of "(*"; this skips it so "(*)" is not taken as a closing
			// "*)".
			GetCh();
			for (;;)
			{
				if (ch == '(')
				{
					GetCh();
					if (ch == '*')
					{
						// Nested comments recurse, so every "(*" needs its own "*)".
						Comment();
					}
				}
				else if (ch == '*')
				{
					GetCh();
					if (ch == ')')
					{
						GetCh();
						break;
					}
					else if (EOF == true)
					{
						Mark("comment not terminated");
						break;
					}
				}
				else if (EOF == true)
				{
					Mark("comment not terminated");
					break;
				}
				else
				{
					GetCh();
				}
			}
		}

		public void Next()

		{
			char ch1;

			char[] chA;

			chA = new char[2] ;
			// A token queued by GetNumber is returned first and consumes no input.
			if (nextSym != 0)
			{
				sym = nextSym;
				nextSym = 0;
			}
			else
			{
				// Every control character and space counts as a blank.
				while ((EOF == false) && (ch <= ' '))
				{
					GetCh();
				}
				if (EOF)
				{
					sym = Obscan.Eof; /* eof */
				}
				else if ((('A' <= CAP(ch)) && (CAP(ch) <= 'Z')) || (ch == '_'))
				{
					GetIdent();
				}
				else if ((('0' <= ch) && (ch <= '9')))
				{
					GetNumber();
				}
				else
				{
					ch1 = ch;
					GetCh();
					switch (ch1)
					{ /* Keywords and special characters */
						case '"': GetLiteral(); break;
						case '\'':
							sym = @char; /* Char */
							chA[0] = ch;
							chA[1] = '\0';
							str = new String(chA);
							// Keeps one character, or none when the quoted character is '\0'; the
							// character after it must be a closing quote.
							str = str.Substring(0, str.IndexOf('\0'));
							GetCh();
							if (ch != '\'')
							{
								Mark("single quote expected");
							}
							GetCh(); break;
						case '*': sym = times; break;
						case '/': sym = Obscan.Slash; break;
						case '&': sym = and; break;
						case '+': sym = plus; break;
						case '-': sym = minus; break;
						case '=': sym = eql; break;
						case '#': sym = neq; break;
						case '<':
							if (ch == '=')
							{
								GetCh();
								sym = leq;
							}
							else
							{
								sym = Obscan.Lss;
							}
							break;
						case '>':
							if (ch == '=')
							{
								GetCh();
								sym = geq;
							}
							else
							{
								sym = Obscan.Gtr;
							}
							break;
						case ';': sym = semicolon; break;
						case ',': sym = comma; break;
						case ':':
							if (ch == '=')
							{
								GetCh();
								sym = becomes;
							}
							else
							{
								sym = colon;
							}
							break;
						case '.':
							if (ch == '.')
							{
								GetCh();
								sym = upto;
							}
							else if (ch == '(')
							{
								GetCh();
								// ".(" becomes its own token, separate from period followed by
								// lparen.
								sym = Obscan.SigStart;
							}
							else
							{
								sym = period;
							}
							break;
						case '^': sym = arrow; break;
						case '(':
							if (ch == '*')
							{
								Comment();
								// After a comment, scans again so the caller still receives a real
								// token in sym.
								Next();
							}
							else
							{
								sym = lparen;
							}
							break;
						case ')': sym = rparen; break;
						case '[': sym = lbrak; break;
						case ']': sym = rbrak; break;
						case '{': sym = lbrace; break;
						case '}': sym = rbrace; break;
						case '~': sym = not; break;
						case '|': sym = bar; break;
						case '@': goto default;
						default: sym = Obscan.Null; /* undefined */ break;
					}
				}
			}

		}
	}
}
