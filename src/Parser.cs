using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Computes rules such as "time(2020,4,1) <= now && hour < 12 || !daily(3)". Parse turns a rule
/// into postfix order; Calc computes it without consuming the stack, so a parsed rule can be
/// computed again. Comparisons, &&, || and ! give 1 or 0, and any non-zero value is true.
/// </summary>
public class Parser
{
	public delegate float Func0();

	public delegate float FuncN(float[] args);

	public class StackVal
	{
		public float num;

		public Func0 prop;

		public FuncN func;

		/// <summary>
		/// Arguments a function takes from the values before it.
		/// </summary>
		public int argc;

		/// <summary>
		/// An operator; "neg" is unary minus. Null for numbers, props and functions.
		/// </summary>
		public string op;
	}

	private Dictionary<string, Func0> props = new Dictionary<string, Func0>();

	private Dictionary<string, FuncN> funcs = new Dictionary<string, FuncN>();

	/// <summary>
	/// Binary operators from the loosest binding to the tightest.
	/// </summary>
	private static readonly string[][] levels = new string[][]
	{
		new string[] { "||" },
		new string[] { "&&" },
		new string[] { "==", "!=" },
		new string[] { "<=", ">=", "<", ">" },
		new string[] { "+", "-" },
		new string[] { "*", "/", "%" }
	};

	private List<string> tokens;

	private int pos;

	private List<Parser.StackVal> outs;

	public void AddProp(string name, Parser.Func0 func)
	{
		this.props[name] = func;
	}

	public void AddFunc(string name, Parser.FuncN func)
	{
		this.funcs[name] = func;
	}

	/// <summary>
	/// The first value to compute lies at the bottom. A null or blank rule gives an empty stack.
	/// </summary>
	public Stack<Parser.StackVal> Parse(string rule)
	{
		this.tokens = Parser.Tokenize(rule ?? string.Empty);
		this.pos = 0;
		this.outs = new List<Parser.StackVal>();
		if (this.tokens.Count != 0)
		{
			this.ParseLevel(0);
			if (this.pos < this.tokens.Count)
			{
				throw new FormatException("Unexpected '" + this.tokens[this.pos] + "' in " + rule);
			}
		}
		return new Stack<Parser.StackVal>(this.outs);
	}

	/// <summary>
	/// An empty rule holds, like a row with no rule at all, and gives 1.
	/// </summary>
	public float Calc(Stack<Parser.StackVal> vals)
	{
		Parser.StackVal[] entries = vals.ToArray();
		if (entries.Length == 0)
		{
			return 1f;
		}
		Stack<float> stack = new Stack<float>();
		for (int i = entries.Length - 1; 0 <= i; i--)
		{
			Parser.StackVal val = entries[i];
			if (val.prop != null)
			{
				stack.Push(val.prop());
			}
			else if (val.func != null)
			{
				float[] args = new float[val.argc];
				for (int j = val.argc - 1; 0 <= j; j--)
				{
					args[j] = stack.Pop();
				}
				stack.Push(val.func(args));
			}
			else if (val.op == "!")
			{
				stack.Push((stack.Pop() == 0f) ? 1f : 0f);
			}
			else if (val.op == "neg")
			{
				stack.Push(-stack.Pop());
			}
			else if (val.op != null)
			{
				float b = stack.Pop();
				float a = stack.Pop();
				stack.Push(Parser.Binary(val.op, a, b));
			}
			else
			{
				stack.Push(val.num);
			}
		}
		return stack.Pop();
	}

	private static float Binary(string op, float a, float b)
	{
		switch (op)
		{
		case "||":
			return (a != 0f || b != 0f) ? 1f : 0f;
		case "&&":
			return (a != 0f && b != 0f) ? 1f : 0f;
		case "==":
			return (a == b) ? 1f : 0f;
		case "!=":
			return (a != b) ? 1f : 0f;
		case "<=":
			return (a <= b) ? 1f : 0f;
		case ">=":
			return (a >= b) ? 1f : 0f;
		case "<":
			return (a < b) ? 1f : 0f;
		case ">":
			return (a > b) ? 1f : 0f;
		case "+":
			return a + b;
		case "-":
			return a - b;
		case "*":
			return a * b;
		case "/":
			return a / b;
		default:
			return a % b;
		}
	}

	/// <summary>
	/// Numbers, names and operators; spaces only separate them.
	/// </summary>
	private static List<string> Tokenize(string rule)
	{
		List<string> list = new List<string>();
		int i = 0;
		while (i < rule.Length)
		{
			char c = rule[i];
			int start = i;
			if (char.IsWhiteSpace(c))
			{
				i++;
				continue;
			}
			if (char.IsDigit(c) || c == '.')
			{
				while (i < rule.Length && (char.IsDigit(rule[i]) || rule[i] == '.'))
				{
					i++;
				}
			}
			else if (char.IsLetter(c) || c == '_')
			{
				while (i < rule.Length && (char.IsLetterOrDigit(rule[i]) || rule[i] == '_'))
				{
					i++;
				}
			}
			else if (i + 1 < rule.Length && Array.IndexOf(new string[] { "&&", "||", "==", "!=", "<=", ">=" }, rule.Substring(i, 2)) != -1)
			{
				i += 2;
			}
			else if ("+-*/%<>!(),".IndexOf(c) != -1)
			{
				i++;
			}
			else
			{
				throw new FormatException("Unexpected '" + c + "' in " + rule);
			}
			list.Add(rule.Substring(start, i - start));
		}
		return list;
	}

	private string Peek()
	{
		if (this.pos < this.tokens.Count)
		{
			return this.tokens[this.pos];
		}
		return null;
	}

	private string Next()
	{
		string token = this.Peek();
		if (token == null)
		{
			throw new FormatException("Unexpected end of rule");
		}
		this.pos++;
		return token;
	}

	private void Expect(string token)
	{
		if (this.Next() != token)
		{
			throw new FormatException("'" + token + "' expected");
		}
	}

	/// <summary>
	/// Operators of one level group from the left: 8-2-1 is 5.
	/// </summary>
	private void ParseLevel(int level)
	{
		if (level == Parser.levels.Length)
		{
			this.ParseUnary();
			return;
		}
		this.ParseLevel(level + 1);
		while (Array.IndexOf(Parser.levels[level], this.Peek()) != -1)
		{
			string op = this.Next();
			this.ParseLevel(level + 1);
			this.outs.Add(new Parser.StackVal { op = op });
		}
	}

	private void ParseUnary()
	{
		string token = this.Peek();
		if (token == "!" || token == "-")
		{
			this.pos++;
			this.ParseUnary();
			this.outs.Add(new Parser.StackVal { op = (token == "-") ? "neg" : "!" });
			return;
		}
		this.ParsePrimary();
	}

	private void ParsePrimary()
	{
		string token = this.Next();
		if (token == "(")
		{
			this.ParseLevel(0);
			this.Expect(")");
		}
		else if (char.IsDigit(token[0]) || token[0] == '.')
		{
			this.outs.Add(new Parser.StackVal { num = float.Parse(token, CultureInfo.InvariantCulture) });
		}
		else if (this.Peek() == "(" && this.funcs.ContainsKey(token))
		{
			this.pos++;
			int argc = 0;
			if (this.Peek() != ")")
			{
				for (;;)
				{
					this.ParseLevel(0);
					argc++;
					if (this.Peek() != ",")
					{
						break;
					}
					this.pos++;
				}
			}
			this.Expect(")");
			this.outs.Add(new Parser.StackVal { func = this.funcs[token], argc = argc });
		}
		else if (this.props.ContainsKey(token))
		{
			this.outs.Add(new Parser.StackVal { prop = this.props[token] });
		}
		else
		{
			throw new FormatException("Unknown '" + token + "'");
		}
	}
}
