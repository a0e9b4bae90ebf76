using System;
using System.IO;
using Obscan;

namespace Obgen
{
	/// The code generator: the parsers hand it each piece of a module, and it writes IL
	/// assembler text. Code is kept as numbered instructions (pc) until OutCode writes a method;
	/// a jump's operand is the pc of its target, or the next link of a chain of forward jumps.
	public class Obgen
	{
		// forms of types
		public const int Integer = 1, Real = 2, Char = 3, Bool = 4, String = 5, Void = 7,
			Object = 8, Record = 9, Array = 10, Signature = 11, Enum = 12, Set = 13, Delegate = 14;
		// modes of objects and items (self: SELF, elem: an array element, stk: a value on the stack)
		public const int head = 0, mdl = 1, typ = 2, cjump = 3, Const = 4, con = 4, proc = 4, var = 5,
			varPar = 6, fld = 7, meth = 8, mthp = 9, pfield = 11, desig = 12;
		public const int self = 10, elem = 15, stk = 16;
		// kinds of types
		public const int reference = 1, record = 2;
		// standard procedures (x.val of sprocType)
		public const int NEW = 1, HALT = 2, read = 3, write = 4, writeL = 5, increment = 6, decrement = 7,
			LEN = 8, Ord = 9, Chr = 10, Abs = 11, odd = 12, asm = 13, setPriority = 14;
		// operation codes of Put: a line of text, jumps (Jrel + relation), switch, and calls
		const int Line = 0, Jmp = 20, Jfalse = 21, Jtrue = 22, Jrel = 30, Switch = 50;
		public const int GetCurrentThread = 100, SetThreadPriority = 101;

		public static int LogLevel, pc;
		public static bool needTmp;
		static bool selfReady = true; // SELF may be used: not in a constructor before its base constructor
		public static Type boolType, byteType, intType, realType, charType, objType, recType, nilType,
			strType, setType, sprocType, voidType, arrType;

		static Obscan.Scanner S;
		static Obj Guard;
		static System.Collections.Generic.List<string> strings = new System.Collections.Generic.List<string>();
		static System.Collections.Generic.List<int> ops = new System.Collections.Generic.List<int>(), opds = new System.Collections.Generic.List<int>();
		static System.Collections.Generic.List<int> code = new System.Collections.Generic.List<int>();
		static System.Collections.Generic.List<System.Collections.Generic.List<int>> buffers = new System.Collections.Generic.List<System.Collections.Generic.List<int>>();
		static System.Collections.Generic.List<int> putBuffer = new System.Collections.Generic.List<int>();
		static System.Collections.Generic.HashSet<int> labels = new System.Collections.Generic.HashSet<int>();
		static System.Collections.Generic.List<Obj> switches = new System.Collections.Generic.List<Obj>();
		static System.Collections.Generic.Dictionary<string, Type> registry = new System.Collections.Generic.Dictionary<string, Type>();
		static System.Collections.Generic.Dictionary<string, Type> forwards = new System.Collections.Generic.Dictionary<string, Type>();

		public static void g()
		{
			strings.Add("");
		}

		public static void Open(Obscan.Scanner s)
		{
			S = s; needTmp = false;
			ops.Clear(); opds.Clear(); code.Clear(); labels.Clear(); switches.Clear(); buffers.Clear(); putBuffer.Clear();
			ops.Add(Line); opds.Add(0); pc = 1;
		}

		static Type NewType(int form, int val, string name)
		{
			Type t = new Type(); t.form = form; t.val = val; t.name = name; t.fullName = name;
			t.kind = reference; t.link = Guard; t.assemblyName = "";
			return t;
		}

		public static void InitTypes(Obj guard)
		{
			Guard = guard;
			boolType = NewType(Bool, 1, "bool"); byteType = NewType(Integer, 1, "unsigned int8");
			intType = NewType(Integer, 4, "int32"); realType = NewType(Real, 8, "float64");
			charType = NewType(Char, 2, "char"); objType = NewType(Object, 0, "object");
			recType = NewType(Record, 0, "[mscorlib]System.ValueType"); recType.kind = record;
			nilType = NewType(Object, 0, "object"); strType = NewType(String, 0, "string"); // NIL is an OBJECT for CheckAssign
			setType = NewType(Set, 0, "valuetype [OBERON]OBERON.SET"); setType.kind = record;
			voidType = NewType(Void, 0, "void"); sprocType = NewType(Signature, 0, "void"); sprocType.@base = voidType;
			arrType = NewType(Array, -1, "[mscorlib]System.Array"); arrType.next = objType;
			boolType.kind = charType.kind = intType.kind = byteType.kind = realType.kind = record;
			// the .NET types that reflection finds stand for the basic types
			RegisterType("System.Boolean", boolType); RegisterType("System.Byte", byteType);
			RegisterType("System.Int32", intType); RegisterType("System.Double", realType);
			RegisterType("System.Char", charType); RegisterType("System.Object", objType);
			RegisterType("System.String", strType); RegisterType("System.Void", voidType);
			RegisterType("OBERON.SET", setType); RegisterType("System.IntPtr", NewType(Integer, 8, "native int"));
		}

		// ---- the string table and references

		public static void EnterString(ref int pos, string s)
		{
			pos = strings.Count; strings.Add(s);
		}

		static int Str(string s)
		{
			int pos = 0; EnterString(ref pos, s); return pos;
		}

		public static string GetString(int pos)
		{
			return pos > 0 && pos < strings.Count ? strings[pos] : "";
		}

		static string Trim(char[] s)
		{
			return new System.String(s).TrimEnd('\0');
		}

		public static string Ref(string asmName, string className)
		{
			if (className.Contains("'")) className = Quote(className); // Mono's ilasm refuses Kw.'value'
			return asmName == "" ? className : "[" + asmName + "]" + className;
		}

		static string ClassName(Type t)
		{
			return Ref(t.assemblyName ?? "", t.name);
		}

		public static string GetTypeName(Type t)
		{
			switch (t.form)
			{
				case Array: // the dimensions of ARRAY OF ARRAY OF T and ARRAY m, n OF T make one array
					int n = 0;
					while (t.form == Array) { t = t.next; n++; }
					return ArrayName(t, n);
				case Object: case Delegate:
					if (t == objType || t == nilType) return "object";
					return "class " + ClassName(t);
				case Record: case Enum:
					return "valuetype " + ClassName(t);
				case Signature: return t == sprocType ? t.name : "native int"; // a procedure variable holds a function pointer
				default: return t.name;
			}
		}

		public static void SetTypeName(Type t, string name, string asmName)
		{
			t.name = name; t.fullName = Ref(asmName, name); t.assemblyName = asmName; // fullName as IL refers to it
		}

		static string ParamTypes(Obj scope, bool withNames)
		{
			string s = "("; bool first = true;
			for (Obj p = scope == null ? null : scope.next; p != null && p != Guard; p = p.next)
			{
				if (p.mode != var && p.mode != varPar) continue;
				if (!first) s += ", ";
				s += GetTypeName(p.type) + (p.mode == varPar ? "&" : "") + (withNames ? " " + Quote(p.name) : "");
				first = false;
			}
			return s + ")";
		}

		// a name as IL writes it: in quotes, once; the scanner has already quoted an IL keyword ('field'I is 'fieldI')
		static string Quote(string name)
		{
			return "'" + name.Replace("'", "") + "'";
		}

		// the result, name and parameters of a method, as its .method line has them
		static string Head(Type result, string name, Obj scope)
		{
			return GetTypeName(result) + " " + Quote(name) + ParamTypes(scope, true);
		}

		public static string paramStr(ref Obj self, Obj scope, bool b)
		{
			return ParamTypes(scope, true);
		}

		public static void MetaSignature(ref int val, Obj scope, Type result, char[] className, char[] asmName, char[] name)
		{
			val = Str(GetTypeName(result) + " " + Ref(Trim(asmName), Trim(className)) + "::" + Quote(Trim(name)) + ParamTypes(scope, false));
		}

		public static void SetVal(Obj o, string className, string qualName, string asmName, int nr)
		{
			if (System.Math.Abs(o.mode) == meth) o.val = nr;
			else if (o.mode != Const) o.val = Str(GetTypeName(o.type) + " " + Ref(asmName, className) + "::" + Quote(o.name));
		}

		// fields, and the constants that an importer reads back: INTEGER, BYTE, CHAR and REAL
		public static void MetaFields(Obj scope, StreamWriter w)
		{
			for (Obj o = scope.next; o != null && o != Guard; o = o.next)
				if (System.Math.Abs(o.mode) == fld)
					OutLn(w, (".field " + (o.Export ? "public " : "assembly ") + (o.mode < 0 ? "static " : "") + GetTypeName(o.type) + " " + Quote(o.name)).ToCharArray());
				else if (o.mode == Const && (o.type == intType || o.type == byteType || o.type == charType || o.type == realType))
					OutLn(w, (".field " + (o.Export ? "public " : "assembly ") + "static literal " + GetTypeName(o.type) + " " + Quote(o.name) + " = " +
						(o.type == byteType ? "uint8" : GetTypeName(o.type)) + "(" + (o.type == realType ? o.realVal.ToString("R", System.Globalization.CultureInfo.InvariantCulture) : o.val.ToString()) + ")").ToCharArray());
		}

		public static void MetaLocals(Obj proc, Obj scope, StreamWriter w, int mode, bool export)
		{
			string h = ".method " + (export ? "public " : "assembly ");
			selfReady = proc.name != ".ctor";
			if (proc.name == ".ctor") h += "specialname rtspecialname instance ";
			else if (mode < 0) h += "static ";
			else if (proc.type.isVirtual) h += "virtual " + (proc.type.isFinal ? "final " : "") + "instance ";
			else h += "instance ";
			OutLn(w, (h + Head(proc.type.@base, proc.name, scope) + " cil managed {").ToCharArray());
			OutLn(w, ".maxstack 32".ToCharArray());
			string l = "";
			for (Obj o = scope.next; o != null && o != Guard; o = o.next)
				if (System.Math.Abs(o.mode) == meth)
					l += (l == "" ? "" : ", ") + "[" + o.val + "] " + GetTypeName(o.type) + " " + Quote(o.name);
			if (l != "") OutLn(w, (".locals init (" + l + ")").ToCharArray());
		}

		// ---- the type registry: types by name, and the forward types that are used before they
		// are declared or imported

		// t stays as it is where name is not registered
		public static bool GetRegisteredType(string name, ref Type t)
		{
			Type f;
			if (!registry.TryGetValue(name, out f)) return false;
			t = f; return true;
		}

		public static void RegisterType(string name, Type t)
		{
			registry[name] = t;
		}

		public static bool GetForwardType(string name, string asmName, int kind, ref Type t)
		{
			return GetForwardType(name, asmName, kind, false, ref t);
		}

		public static bool GetForwardType(string name, string asmName, int kind, bool isRecord, ref Type t)
		{
			Type f;
			if (registry.TryGetValue(name, out f) || forwards.TryGetValue(name, out f)) { t = f; return true; }
			if (t == null || t.name != null) t = new Type();
			t.form = kind == record || isRecord ? Record : Object; t.kind = isRecord ? record : kind;
			t.link = NewScope(); t.@base = objType;
			SetTypeName(t, name, asmName ?? "");
			t.isFwdImport = t.assemblyName != "";
			forwards[name] = t;
			return false;
		}

		public static bool GetForwardTypeName(Type t, ref string name)
		{
			foreach (System.Collections.Generic.KeyValuePair<string, Type> e in forwards)
				if (e.Value == t) { name = e.Key; return true; }
			return false;
		}

		// an empty scope of its own for the members of an imported type
		static Obj NewScope()
		{
			Obj scope = new Obj(); scope.name = ""; scope.next = Guard;
			return scope;
		}

		public static void ImplementForwardType(string name, ref Type t)
		{
			Type f;
			if (forwards.TryGetValue(name, out f)) { t = f; forwards.Remove(name); }
			else if (t == null || t.name != null) { t = new Type(); t.link = NewScope(); SetTypeName(t, name, ""); } // not a basic type such as voidType
			t.isFwdImport = false;
		}

		// ---- code

		public static void Put(int op, int opd)
		{
			ops.Add(op); opds.Add(opd);
			Append(pc++);
		}

		// puts instruction i into the innermost open put buffer, or else into the code
		static void Append(int i)
		{
			if (buffers.Count > 0) buffers[buffers.Count - 1].Add(i); else code.Add(i);
		}

		static void Emit(string s)
		{
			Put(Line, Str(s));
		}

		public static void PutLine(int pos)
		{
			Put(Line, pos);
		}

		public static void PutCall(int pos)
		{
			Emit("call " + GetString(pos));
		}

		public static void OutComment(string s)
		{
			Emit("// " + s);
		}

		public static void OutLn(StreamWriter w, char[] s)
		{
			w.WriteLine(Trim(s));
		}

		public static void EnablePutBuffer()
		{
			buffers.Add(new System.Collections.Generic.List<int>());
		}

		public static void DisablePutBuffer()
		{
			putBuffer = buffers[buffers.Count - 1]; buffers.RemoveAt(buffers.Count - 1);
		}

		public static void ClearPutBuffer()
		{
			putBuffer = new System.Collections.Generic.List<int>();
		}

		public static void FlushPutBuffer()
		{
			System.Collections.Generic.List<int> b = putBuffer;
			putBuffer = new System.Collections.Generic.List<int>();
			foreach (int i in b) Append(i);
		}

		public static void DuplicateElementsInPutBuffer()
		{
			int n = putBuffer.Count;
			for (int i = 0; i < n; i++)
			{
				ops.Add(ops[putBuffer[i]]); opds.Add(opds[putBuffer[i]]); putBuffer.Add(pc++);
			}
		}

		public static void Label(int L)
		{
			labels.Add(L);
		}

		public static void FJump(ref int L)
		{
			Put(Jmp, L); L = pc - 1;
		}

		public static void BJump(int L)
		{
			Put(Jmp, L);
		}

		public static void FixLink2(int L, int target)
		{
			while (L != 0)
			{
				int next = opds[L]; opds[L] = target; L = next;
			}
		}

		public static void FixLink(int L)
		{
			FixLink2(L, pc);
		}

		static int Merge(int L0, int L1)
		{
			if (L0 == 0) return L1;
			int L = L0;
			while (opds[L] != 0) L = opds[L];
			opds[L] = L1;
			return L0;
		}

		public static void PutSwitch(Obj cases)
		{
			Put(Switch, switches.Count); switches.Add(cases);
		}

		static string Mnemonic(int op)
		{
			switch (op)
			{
				case Jmp: return "br";
				case Jfalse: return "brfalse";
				case Jtrue: return "brtrue";
				case Jrel + Scanner.eql: return "beq";
				case Jrel + Scanner.neq: return "bne.un";
				case Jrel + Obscan.Obscan.Lss: return "blt";
				case Jrel + Scanner.geq: return "bge";
				case Jrel + Obscan.Obscan.Gtr: return "bgt";
				default: return "ble";
			}
		}

		public static void OutCode(StreamWriter w)
		{
			System.Collections.Generic.HashSet<int> done = new System.Collections.Generic.HashSet<int>();
			if (needTmp) w.WriteLine(".locals init (int32 '$tmp', int32 '$tmp2', float64 '$tmpr', object '$tmpo')");
			foreach (int i in code)
				if (ops[i] >= Jmp && ops[i] < Switch) labels.Add(opds[i]);
			foreach (Obj cases in switches)
			{
				for (Obj p = cases.next; p != null; p = p.next) labels.Add(p.mode);
				labels.Add(cases.dsc.val);
			}
			foreach (int i in code)
			{
				if (labels.Contains(i) && done.Add(i)) w.WriteLine("L" + i + ":");
				int op = ops[i], opd = opds[i];
				if (op == Line) w.WriteLine("  " + GetString(opd));
				else if (op == Abs) w.WriteLine("  call int32 [mscorlib]System.Math::Abs(int32)");
				else if (op == GetCurrentThread) w.WriteLine("  call class [mscorlib]System.Threading.Thread [mscorlib]System.Threading.Thread::get_CurrentThread()");
				else if (op == SetThreadPriority) w.WriteLine("  callvirt instance void [mscorlib]System.Threading.Thread::set_Priority(valuetype [mscorlib]System.Threading.ThreadPriority)");
				else if (op == Switch)
				{
					Obj cases = switches[opd];
					string s = "";
					for (int k = cases.val; k <= cases.mode; k++)
					{
						int target = cases.dsc.val;
						for (Obj p = cases.next; p != null; p = p.next) if (p.val == k) target = p.mode;
						s += (k > cases.val ? ", " : "") + "L" + target;
					}
					w.WriteLine("  ldc.i4 " + cases.val); w.WriteLine("  sub");
					w.WriteLine("  switch (" + s + ")");
				}
				else w.WriteLine("  " + Mnemonic(op) + " L" + opd);
			}
			foreach (int L in labels)
				if (!done.Contains(L)) w.WriteLine("L" + L + ":");
			w.WriteLine("}");
			code.Clear(); labels.Clear(); switches.Clear(); needTmp = false;
		}

		public static void GenErrorCode()
		{
		}

		// ---- items

		public static Item CloneItem(Item x)
		{
			Item y = new Item();
			y.mode = x.mode; y.obj = x.obj; y.type = x.type; y.val = x.val; y.realVal = x.realVal;
			y.b = x.b; y.c = x.c; y.sigReq = x.sigReq; y.tpCast = x.tpCast; y.dimension = x.dimension;
			return y;
		}

		public static Obj CloneObj(Obj o)
		{
			Obj c = new Obj();
			c.mode = o.mode; c.next = o.next; c.dsc = o.dsc; c.type = o.type; c.name = o.name; c.val = o.val;
			c.realVal = o.realVal; c.sigReq = o.sigReq; c.Export = o.Export; c.forward = o.forward; c.alias = o.alias;
			c.Set = o.Set; c.Get = o.Get;
			return c;
		}

		public static Type CloneType(Type t)
		{
			Type c = new Type();
			c.form = t.form; c.next = t.next; c.@base = t.@base; c.link = t.link; c.val = t.val; c.kind = t.kind;
			c.name = t.name; c.assemblyName = t.assemblyName; c.fullName = t.fullName; c.isFwdImport = t.isFwdImport;
			c.isSealed = t.isSealed; c.isStatic = t.isStatic; c.isAbstract = t.isAbstract; c.isFinal = t.isFinal;
			c.isVirtual = t.isVirtual; c.isAccessor = t.isAccessor; c.isDef = t.isDef; c.isIntf = t.isIntf;
			c.forceNonVirt = t.forceNonVirt; c.del = t.del;
			return c;
		}

		public static void MakeItem(ref Item x, Obj o)
		{
			x = new Item();
			x.mode = o.mode; x.obj = o; x.type = o.type; x.val = o.val; x.realVal = o.realVal; x.sigReq = o.sigReq;
		}

		public static void MakeConstItem(ref Item x, Type t, int val)
		{
			x = new Item(); x.mode = Const; x.type = t; x.val = val; x.obj = Guard;
		}

		public static void MakeConstItem2(ref Item x, Type t, double val)
		{
			x = new Item(); x.mode = Const; x.type = t; x.realVal = val; x.obj = Guard;
		}

		// the suffix of ldind, stind, ldelem and stelem for a type
		static string Suffix(Type t)
		{
			switch (t.form)
			{
				case Integer: return t.val == 1 ? "u1" : "i4";
				case Bool: return "i1";
				case Char: return "u2";
				case Real: return "r8";
				case Enum: return "i4";
				default: return "ref";
			}
		}

		static string StoreSuffix(Type t)
		{
			return Suffix(t).Replace('u', 'i');
		}

		static bool IsValueClass(Type t)
		{
			return t.form == Record || t.form == Set;
		}

		public static void Load(Item x)
		{
			switch (System.Math.Abs(x.mode))
			{
				case Const:
					if (x.type.form == Real) Emit("ldc.r8 " + x.realVal.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
					else if (x.type.form == String) Emit("ldstr \"" + GetString(x.val) + "\""); // the scanner keeps escapes such as \n as ILasm reads them
					else if (x.type == nilType) Emit("ldnull");
					else if (x.type.form == Signature) // a procedure for a delegate: its object, if static none, is loaded before
					{
						if (x.type.isStatic) Emit("ldnull");
						Emit(Ftn(x.type));
					}
					else if (x.type.form == Set) { Emit("ldc.i4 " + x.val); Emit("newobj instance " + SetMember("void", ".ctor(int32)")); }
					else Emit("ldc.i4 " + x.val);
					break;
				case cjump: Cond2Bool(ref x); break;
				case var: Emit("ldarg " + x.val); break;
				case varPar:
					Emit("ldarg " + x.val);
					if (IsValueClass(x.type)) Emit("ldobj " + GetTypeName(x.type)); else Emit("ldind." + Suffix(x.type));
					break;
				case fld:
					if (x.mode < 0) Emit("ldsfld " + GetString(x.val));
					else { if (x.b == 0) LoadSelf(); Emit("ldfld " + GetString(x.val)); }
					break;
				case meth: Emit("ldloc " + x.val); break;
				case self: Emit("ldarg.0"); break;
				case pfield: if (x.b == 0) LoadSelf(); Emit("call instance " + GetString(x.obj.Get)); break;
				case elem:
					if (x.dimension > 1) Emit("call instance " + GetTypeName(x.type) + " " + ArrayName(x.type, x.dimension) + "::Get" + Indexes(x.dimension, ")"));
					else if (IsValueClass(x.type)) Emit("ldelem " + GetTypeName(x.type)); else Emit("ldelem." + Suffix(x.type));
					break;
				default: return;
			}
			x.mode = stk;
		}

		// the pointer to the procedure of signature t
		static string Ftn(Type t)
		{
			return "ldftn " + (t.isStatic ? "" : "instance ") + GetString(t.val);
		}

		public static void LoadSelf()
		{
			Emit("ldarg.0");
		}

		public static void PrepStore(ref Item x)
		{
			if (x.mode == varPar) Emit("ldarg " + x.val);
			else if ((x.mode == fld || x.mode == pfield) && x.b == 0) LoadSelf();
		}

		public static void Store(ref Item x, ref Item y)
		{
			if (y.mode == cjump) Cond2Bool(ref y);
			Load(y);
			switch (System.Math.Abs(x.mode))
			{
				case var: Emit("starg " + x.val); break;
				case varPar:
					if (IsValueClass(x.type)) Emit("stobj " + GetTypeName(x.type)); else Emit("stind." + StoreSuffix(x.type));
					break;
				case fld: Emit((x.mode < 0 ? "stsfld " : "stfld ") + GetString(x.val)); break;
				case pfield: Emit("call instance " + GetString(x.obj.Set)); break;
				case meth: Emit("stloc " + x.val); break;
				case elem:
					if (x.dimension > 1) Emit("call instance void " + ArrayName(x.type, x.dimension) + "::Set" + Indexes(x.dimension, ", " + GetTypeName(x.type) + ")"));
					else if (IsValueClass(x.type)) Emit("stelem " + GetTypeName(x.type)); else Emit("stelem." + StoreSuffix(x.type));
					break;
				default: S.Mark("illegal assignment"); break;
			}
		}

		// converts the loaded value of x to type t
		static void Conv(ref Item x, Type t)
		{
			if (t.form == Real && x.type.form != Real && (x.type.form == Integer || x.type.form == Char)) Emit("conv.r8");
			else if (t == byteType && x.type.form == Integer && x.type != byteType) Emit("conv.u1");
			else return;
			x.type = t;
		}

		public static void LoadAndConv(ref Item x, Type t)
		{
			if (t.form == Signature && x.mode == Const && x.type.form == Signature) { Emit(Ftn(x.type)); x.mode = stk; return; }
			if (x.mode == Const && t.form == Real && x.type.form == Integer) { x.realVal = x.val; x.type = realType; }
			Load(x);
			Conv(ref x, t);
		}

		public static void LoadAndCast(ref Item x, Type t)
		{
			Load(x);
			if (t.form == Object || t.form == Array || t.form == Delegate) Emit("castclass " + (t.form == Array ? GetTypeName(t) : ClassName(t)));
			else if (IsValueClass(t) || t.form == Enum) Emit("unbox.any " + GetTypeName(t));
			x.type = t;
		}

		public static void Index(ref Item x, ref Item y)
		{
			Load(x); Load(y); x.mode = elem; x.type = x.type.next; x.dimension = 1;
		}

		// the array type with n dimensions of elements of type t
		static string ArrayName(Type t, int n)
		{
			return GetTypeName(t) + "[" + new System.String(',', n - 1) + "]";
		}

		// the length of a System.String, or of dimension y of an array
		public static void Len(ref Item x, Item y)
		{
			Load(x);
			if (x.type == strType) Emit("callvirt instance int32 [mscorlib]System.String::get_Length()");
			else if (x.type.next.form == Array) { Load(y); Emit("callvirt instance int32 [mscorlib]System.Array::GetLength(int32)"); }
			else { Emit("ldlen"); Emit("conv.i4"); }
			x.mode = stk; x.type = intType;
		}

		// ---- operators, relations and conditions

		static bool IsNumeric(Type t)
		{
			return t.form == Integer || t.form == Real;
		}

		// the result type of an arithmetic operation
		static Type Wider(Type a, Type b)
		{
			if (a.form == Real || b.form == Real) return realType;
			if (a.form == Integer && b.form == Integer) return a.val >= b.val ? a : b;
			return a;
		}

		// keeps x, converted to type t, ahead of y, whose value may already be on the stack: an unloaded
		// constant x, or a loaded x that becomes REAL, goes under it
		static void LoadFirst(ref Item x, ref Item y, Type t)
		{
			if (y.mode == stk && (x.mode == Const || t.form == Real && x.type.form != Real))
			{
				needTmp = true;
				string tmp = y.type.form == Real ? "'$tmpr'" : (y.type.form == Integer || y.type.form == Char || y.type.form == Bool) ? "'$tmp'" : "'$tmpo'";
				Emit("stloc " + tmp); Load(x); Conv(ref x, t); Emit("ldloc " + tmp);
			}
			else { Load(x); Conv(ref x, t); }
		}

		public static void Op1(int op, ref Item x)
		{
			if (op == Scanner.minus)
			{
				if (x.mode == Const) { x.val = -x.val; x.realVal = -x.realVal; if (x.type == byteType) x.type = intType; }
				else { Load(x); Emit("neg"); }
			}
			else if (op == Scanner.not)
			{
				if (x.mode == Const) x.val = 1 - x.val;
				else if (x.mode == cjump) { int t = x.val; x.val = x.b; x.b = t; x.c = x.c == 0 ? 1 : x.c == 1 ? 0 : -x.c; }
				else { Load(x); Emit("ldc.i4 0"); Emit("ceq"); }
			}
			else if (op == Scanner.and) // the false chain takes the jump
			{
				MakeCond(ref x);
				Put(JumpIf(x.c, false), x.val); x.val = pc - 1;
				FixLink(x.b); x.b = 0;
			}
			else if (op == Scanner.or) // the true chain takes the jump
			{
				MakeCond(ref x);
				Put(JumpIf(x.c, true), x.b); x.b = pc - 1;
				FixLink(x.val); x.val = 0;
			}
		}

		// makes a BOOLEAN value a condition on the stack
		static void MakeCond(ref Item x)
		{
			if (x.mode != cjump) { Load(x); x.mode = cjump; x.c = 0; x.val = 0; x.b = 0; }
		}

		// the jump taken when condition c (0: a BOOLEAN on the stack, 1: its negation, 9..14: a
		// relation, negated when below 0) is value
		static int JumpIf(int c, bool value)
		{
			if (c < 0 || c == 1) { c = c == 1 ? 0 : -c; value = !value; }
			if (c == 0) return value ? Jtrue : Jfalse;
			if (value) return Jrel + c;
			switch (c)
			{
				case Scanner.eql: return Jrel + Scanner.neq;
				case Scanner.neq: return Jrel + Scanner.eql;
				case Obscan.Obscan.Lss: return Jrel + Scanner.geq;
				case Scanner.geq: return Jrel + Obscan.Obscan.Lss;
				case Obscan.Obscan.Gtr: return Jrel + Scanner.leq;
				default: return Jrel + Obscan.Obscan.Gtr;
			}
		}

		public static void Op2(int op, ref Item x, ref Item y)
		{
			if (op == Scanner.and || op == Scanner.or)
			{
				MakeCond(ref y);
				if (op == Scanner.and) { x.val = Merge(y.val, x.val); x.b = y.b; }
				else { x.b = Merge(y.b, x.b); x.val = y.val; }
				x.c = y.c; x.mode = cjump; x.type = boolType;
				return;
			}
			if (x.type.form == Set || y.type.form == Set) { SetOp(op, ref x, ref y); return; }
			Type t = Wider(x.type, y.type);
			if (op == Obscan.Obscan.Slash) t = realType;
			if (x.mode == Const && y.mode == Const)
			{
				if (t.form == Real)
				{
					double a = x.type.form == Real ? x.realVal : x.val, b = y.type.form == Real ? y.realVal : y.val;
					x.realVal = op == Scanner.times ? a * b : op == Obscan.Obscan.Slash ? a / b : op == Scanner.plus ? a + b : a - b;
					x.type = realType; return;
				}
				if (op == Obscan.Obscan.Div || op == Scanner.mod)
				{
					if (y.val == 0) { S.Mark("division by zero"); return; }
					int q = x.val / y.val, r = x.val % y.val;
					if (r != 0 && ((r < 0) != (y.val < 0))) { q--; r += y.val; }
					x.val = op == Obscan.Obscan.Div ? q : r;
				}
				else x.val = op == Scanner.times ? x.val * y.val : op == Scanner.plus ? x.val + y.val : x.val - y.val;
				x.type = x.val >= 0 && x.val <= 255 && t == byteType ? byteType : (t == byteType ? intType : t);
				return;
			}
			if (!IsNumeric(x.type) || !IsNumeric(y.type)) S.Mark("type mismatch");
			LoadFirst(ref x, ref y, t);
			Load(y);
			Conv(ref y, t);
			switch (op)
			{
				case Scanner.times: Emit("mul"); break;
				case Obscan.Obscan.Slash: Emit("div"); break;
				case Scanner.plus: Emit("add"); break;
				case Scanner.minus: Emit("sub"); break;
				default: // DIV and MOD round toward minus infinity
					needTmp = true;
					Emit("stloc '$tmp2'"); Emit("stloc '$tmp'");
					Emit("ldloc '$tmp'"); Emit("ldloc '$tmp2'"); Emit(op == Obscan.Obscan.Div ? "div" : "rem");
					if (op == Scanner.mod) { Emit("stloc '$tmp'"); Emit("ldloc '$tmp'"); }
					Emit("ldloc '$tmp'"); Emit("ldloc '$tmp2'"); Emit("rem"); Emit("ldc.i4 0"); Emit("cgt.un");
					Emit("ldloc '$tmp'"); Emit("ldloc '$tmp2'"); Emit("xor"); Emit("ldc.i4 0"); Emit("clt"); Emit("and");
					if (op == Obscan.Obscan.Div) Emit("sub"); else { Emit("ldloc '$tmp2'"); Emit("mul"); Emit("add"); }
					break;
			}
			x.mode = stk; x.type = t;
		}

		public static void Relation(int op, ref Item x, ref Item y)
		{
			Relation(op, ref x, ref y, false);
		}

		public static void Relation(int op, ref Item x, ref Item y, bool flush)
		{
			if (x.mode == cjump) Cond2Bool(ref x);
			if (op == Scanner.@is)
			{
				Load(x);
				Emit("isinst " + ClassName(y.type));
				Emit("ldnull"); Emit("cgt.un");
				x.mode = stk; x.type = boolType;
				return;
			}
			if (op == Scanner.@in || x.type.form == Set || y.type.form == Set) { SetRelation(op, ref x, ref y, flush); return; }
			Type t = Wider(x.type, y.type);
			Load(x);
			if (IsNumeric(x.type) && IsNumeric(y.type)) Conv(ref x, t);
			if (IsCharArray(x.type)) ConvertArrOfCharToSysStr(ref x);
			if (flush) FlushPutBuffer();
			if (y.mode == cjump) Cond2Bool(ref y);
			Load(y);
			if (IsNumeric(x.type) && IsNumeric(y.type)) Conv(ref y, t);
			else if (x.type.form == String || IsCharArray(y.type))
			{
				if (IsCharArray(y.type)) ConvertArrOfCharToSysStr(ref y);
				Emit("call int32 [mscorlib]System.String::CompareOrdinal(string, string)");
				Emit("ldc.i4 0");
			}
			else if (x.type != y.type && !(x.type.form == y.type.form) && y.type != nilType && x.type != nilType)
				S.Mark("type mismatch");
			x.mode = cjump; x.c = op; x.val = 0; x.b = 0; x.type = boolType;
		}

		public static void Cond2Bool(ref Item x)
		{
			if (x.mode != cjump) { Load(x); return; }
			int L = 0;
			CJump(ref x);
			Emit("ldc.i4 1"); FJump(ref L);
			FixLink(x.val);
			Emit("ldc.i4 0");
			FixLink(L);
			x.mode = stk; x.type = boolType;
		}

		public static void CJump(ref Item x)
		{
			if (x.type != boolType && x.mode != cjump) S.Mark("Boolean?");
			MakeCond(ref x);
			Put(JumpIf(x.c, false), x.val); x.val = pc - 1;
			FixLink(x.b);
		}

		public static void Return()
		{
			Emit("ret");
		}

		public static void Return(ref Item x)
		{
			if (x.type != voidType)
			{
				if (x.mode == cjump) Cond2Bool(ref x);
				Load(x);
			}
			Emit("ret");
		}

		// ---- calls

		// the address of a variable, for a VAR parameter
		static void LoadAdr(ref Item x)
		{
			switch (System.Math.Abs(x.mode))
			{
				case var: Emit("ldarga " + x.val); break;
				case varPar: Emit("ldarg " + x.val); break;
				case fld:
					if (x.mode < 0) Emit("ldsflda " + GetString(x.val));
					else { if (x.b == 0) LoadSelf(); Emit("ldflda " + GetString(x.val)); }
					break;
				case meth: Emit("ldloca " + x.val); break;
				case elem:
					if (x.dimension > 1) Emit("call instance " + GetTypeName(x.type) + "& " + ArrayName(x.type, x.dimension) + "::Address" + Indexes(x.dimension, ")"));
					else Emit("ldelema " + GetTypeName(x.type));
					break;
				default: S.Mark("variable expected"); break;
			}
			x.mode = stk;
		}

		public static void LoadPar(Obj par, ref Item x)
		{
			if (par.mode == varPar) LoadAdr(ref x);
			else
			{
				if (x.mode == cjump) Cond2Bool(ref x);
				LoadAndConv(ref x, par.type);
			}
		}

		// loads the arguments of the method being written as those of proc; SELF, which a
		// definition's constructor gets as typeInst, is NIL until the base constructor has run
		public static void PassArgs(Obj proc, int first, bool b)
		{
			for (Obj p = proc.type.link.next; p != null && p != Guard; p = p.next)
			{
				int i = p.val + first - (proc.type.isStatic ? 0 : 1);
				if (p.mode == var || p.mode == varPar) Emit(i == 0 && !selfReady ? "ldnull" : "ldarg " + i);
			}
		}

		public static void CALL(ref Item x)
		{
			if (x.obj != null && x.obj.name == ".ctor") selfReady = true;
			int m = System.Math.Abs(x.mode);
			if (m == var || m == varPar || m == fld || m == meth) // through a procedure variable
			{
				Load(x);
				Emit("calli " + GetTypeName(x.type.@base) + ParamTypes(x.type.link, false));
				x.mode = stk; x.type = x.type.@base; return;
			}
			string call = x.type.isStatic ? "call " : (x.type.isVirtual || x.type.isAbstract) && !x.type.forceNonVirt ? "callvirt instance " : "call instance ";
			Emit(call + GetString(x.type.val));
			x.mode = stk; x.type = x.type.@base;
		}

		// selects member o of the object or record x: the object (the address of a record
		// variable) is loaded for an instance field or method
		public static void Member(ref Item x, Obj o)
		{
			bool isStatic = o.mode < 0 || (o.type.form == Signature ? o.type.isStatic : System.Math.Abs(o.mode) != fld);
			if (!isStatic)
			{
				if (x.type.form == Record && System.Math.Abs(x.mode) >= var && System.Math.Abs(x.mode) != self) LoadAdr(ref x); else Load(x);
			}
			MakeItem(ref x, o);
			x.b = 1;
		}

		// creates an object through the constructor x (an Item of the constructor's signature) and
		// leaves it on the stack; without a constructor, a System.Object
		public static void New(ref Item x)
		{
			Type sig = x.obj != null && x.obj.type != null && x.obj.type.form == Signature ? x.obj.type : x.type; // the constructor found, else the one given
			if (sig == null || sig.form != Signature) { Emit("newobj instance void [mscorlib]System.Object::.ctor()"); x.type = objType; }
			else Emit("newobj instance " + GetString(sig.val));
			x.mode = stk;
		}

		// ---- built-in procedures

		public static void Write(ref Item x, bool ln)
		{
			if (IsCharArray(x.type)) ConvertArrOfCharToSysStr(ref x);
			Load(x);
			string t = x.type.form == Real ? "float64" : x.type.form == Char ? "char" : x.type.form == Bool ? "bool" : x.type.form == Integer || x.type.form == Enum ? "int32" : x.type.form == String ? "string" : "object";
			if (t == "object" && IsValueClass(x.type)) Emit("box " + GetTypeName(x.type));
			Emit("call void [mscorlib]System.Console::" + (ln ? "WriteLine(" : "Write(") + t + ")");
		}

		public static void WriteLn()
		{
			Emit("call void [mscorlib]System.Console::WriteLine()");
		}

		// ---- variables

		// creates the arrays whose lengths are all fixed among the variables or fields of scope,
		// and those in its records (through the record's constructor)
		public static void AllocateVariables(Obj scope)
		{
			Item x = null;
			for (Obj o = scope.next; o != null && o != Guard; o = o.next)
			{
				int m = System.Math.Abs(o.mode);
				if (m != fld && m != meth) continue;
				MakeItem(ref x, o);
				if (IsFixedArray(o.type)) { PrepStore(ref x); AllocArr(0, x, o.type); }
				else if (o.type.form == Record && HasFixedArrays(o.type))
				{
					LoadAdr(ref x); Emit("ldc.i4 0");
					Emit("call instance void " + ClassName(o.type) + "::.ctor(bool)");
				}
			}
		}

		static bool IsFixedArray(Type t)
		{
			if (t.form != Array) return false;
			while (t.form == Array && t.val >= 0) t = t.next;
			return t.form != Array;
		}

		static bool HasFixedArrays(Type t)
		{
			for (Obj f = t.link == null ? null : t.link.next; f != null && f != Guard; f = f.next)
				if (System.Math.Abs(f.mode) == fld && (IsFixedArray(f.type) || f.type.form == Record && f.type != t && HasFixedArrays(f.type))) return true;
			return false;
		}

		// the constructor of a record creates the arrays and records of its fields
		public static void InitFieldsWithinConstructor(Obj scope, string nameSpace, string name)
		{
			AllocateVariables(scope);
		}

		public static void InitArrPtr(Obj scope)
		{
			AllocateVariables(scope);
		}

		// creates the array for x, whose first len lengths are on the stack and whose further
		// lengths are fixed, and stores it in x
		public static void AllocArr(int len, Item x, Type t)
		{
			int n = 0;
			for (Type d = x.type; d.form == Array; d = d.next, n++)
				if (n >= len) Emit("ldc.i4 " + d.val);
			if (n == 1) Emit("newarr " + GetTypeName(x.type.next));
			else Emit("newobj instance void " + GetTypeName(x.type) + "::.ctor" + Indexes(n, ")"));
			Item y = CloneItem(x); y.mode = stk;
			Store(ref x, ref y);
		}

		// the parameter list of an array with n dimensions, and what follows the indexes
		static string Indexes(int n, string rest)
		{
			string s = "(int32";
			for (int i = 1; i < n; i++) s += ", int32";
			return s + rest;
		}

		// member m of OBERON.SET, with its result type
		static string SetMember(string result, string m)
		{
			return result + " " + GetTypeName(setType).Substring("valuetype ".Length) + "::" + m;
		}

		// + - * / of sets: union, difference, intersection, symmetric difference; constant sets
		// (x.val holds the bits) are folded
		static void SetOp(int op, ref Item x, ref Item y)
		{
			if (x.type.form != Set || y.type.form != Set) { S.Mark("type mismatch"); return; }
			if (x.mode == Const && y.mode == Const)
			{
				x.val = op == Scanner.plus ? x.val | y.val : op == Scanner.minus ? x.val & ~y.val : op == Scanner.times ? x.val & y.val : x.val ^ y.val;
				return;
			}
			string m = op == Scanner.plus ? "op_Addition" : op == Scanner.minus ? "op_Subtraction" : op == Scanner.times ? "op_Multiply" : op == Obscan.Obscan.Slash ? "op_Division" : null;
			if (m == null) { S.Mark("type mismatch"); return; }
			LoadFirst(ref x, ref y, x.type); Load(y);
			Emit("call " + SetMember(GetTypeName(setType), m + "(" + GetTypeName(setType) + ", " + GetTypeName(setType) + ")"));
			x.mode = stk;
		}

		// = and # of sets, and IN; the result is a BOOLEAN on the stack
		static void SetRelation(int op, ref Item x, ref Item y, bool flush)
		{
			string t = GetTypeName(setType);
			Load(x);
			if (flush) FlushPutBuffer();
			Load(y);
			if (op == Scanner.@in && x.type.form == Integer && y.type.form == Set) Emit("call " + SetMember("bool", "In(int32, " + t + ")"));
			else if ((op == Scanner.eql || op == Scanner.neq) && x.type.form == Set && y.type.form == Set)
				Emit("call " + SetMember("bool", (op == Scanner.eql ? "op_Equality(" : "op_Inequality(") + t + ", " + t + ")"));
			else S.Mark("type mismatch");
			x.mode = stk; x.type = boolType;
		}

		// the set {e} of the loaded or constant integer x
		public static void MakeSetFromInteger(ref Item x)
		{
			if (x.mode == Const) { x.val = 1 << x.val; x.type = setType; return; }
			Load(x);
			Emit("call " + SetMember(GetTypeName(setType), "Of(int32)"));
			x.mode = stk; x.type = setType;
		}

		// the set {x..y}
		public static void MakeSetFromRange(ref Item x, ref Item y)
		{
			if (x.mode == Const && y.mode == Const)
			{
				int s = 0;
				for (int e = x.val; e <= y.val; e++) s |= 1 << e;
				x.val = s; x.type = setType; return;
			}
			LoadFirst(ref x, ref y, x.type); Load(y);
			Emit("call " + SetMember(GetTypeName(setType), "Range(int32, int32)"));
			x.mode = stk; x.type = setType;
		}

		public static void MakeEmptySet(ref Item x)
		{
			MakeConstItem(ref x, setType, 0);
		}

		static bool IsCharArray(Type t)
		{
			return t.form == Array && t.next == charType;
		}

		public static void ConvertArrOfCharToSysStr(ref Item x)
		{
			Load(x);
			Emit("newobj instance void [mscorlib]System.String::.ctor(char[])");
			Emit("ldc.i4 1"); Emit("newarr [mscorlib]System.Char");
			Emit("callvirt instance string[] [mscorlib]System.String::Split(char[])");
			Emit("ldc.i4 0"); Emit("ldelem.ref");
			x.type = strType;
		}

		public static void ConvertSysStrToArrOfChar(ref Item x)
		{
			Load(x);
			Emit("callvirt instance char[] [mscorlib]System.String::ToCharArray()");
			x.type = NewType(Array, -1, "char[]"); x.type.next = charType;
		}

		public static void ConvertCharToInt(ref Item x)
		{
			Load(x); x.type = intType;
		}

		public static void ConvertIntToChar(ref Item x)
		{
			Load(x); Emit("conv.u2"); x.type = charType;
		}

		// writes the class name that can be created for the definition source: its constructors
		// call those of source, and its abstract methods throw NotImplementedException
		public static void ConcreteClassFromAbstract(Type source, string name, bool export, StreamWriter w)
		{
			w.WriteLine(".class " + (export ? "public " : "") + Quote(name) + " extends " + ClassName(source) + " {");
			for (Obj o = source.link.next; o != null && o != Guard; o = o.next)
			{
				if (o.mode != proc || o.type.form != Signature) continue;
				string sig = Head(o.type.@base, o.name, o.type.link) + " cil managed {";
				if (o.name == ".ctor")
				{
					w.WriteLine(".method public specialname rtspecialname instance " + sig);
					w.WriteLine("  ldarg.0");
					int n = 1;
					for (Obj p = o.type.link.next; p != null && p != Guard; p = p.next)
						if (p.mode == var || p.mode == varPar) w.WriteLine("  ldarg " + n++);
					w.WriteLine("  call instance " + GetString(o.type.val));
					w.WriteLine("  ret }");
				}
				else if (o.type.isAbstract)
				{
					w.WriteLine(".method public virtual instance " + sig);
					w.WriteLine("  newobj instance void [mscorlib]System.NotImplementedException::.ctor()");
					w.WriteLine("  throw }");
				}
			}
			w.WriteLine("}");
		}

		// the largest INTEGER not greater than the loaded REAL x
		public static void Entier(ref Item x)
		{
			Emit("call float64 [mscorlib]System.Math::Floor(float64)"); Emit("conv.i4");
			x.mode = stk; x.type = intType;
		}

		// starts a thread that runs the body (method run) of the active object being constructed
		public static void GenThreadStartCode(char[] className)
		{
			LoadSelf();
			Emit("ldftn instance void " + Trim(className) + "::run()");
			Emit("newobj instance void [mscorlib]System.Threading.ThreadStart::.ctor(object, native int)");
			Emit("newobj instance void [mscorlib]System.Threading.Thread::.ctor(class [mscorlib]System.Threading.ThreadStart)");
			Emit("callvirt instance void [mscorlib]System.Threading.Thread::Start()");
		}

		// the name of a mode; a negative mode (static field, local variable) is shown with "-"
		public static string GetModeName(int mode)
		{
			string[] names = { "head", "mdl", "typ", "cjump", "con", "var", "varPar", "fld", "meth", "mthp", "self", "pfield", "desig", "13", "14", "elem", "stk" };
			int m = System.Math.Abs(mode);
			return (mode < 0 ? "-" : "") + (m < names.Length ? names[m] : m.ToString());
		}

		// ends the program with exit code x
		public static void Halt(ref Item x)
		{
			Load(x);
			Emit("call void [mscorlib]System.Environment::Exit(int32)");
		}

		// writes the interface name of a definition: the methods of t.link, which are now
		// called through it
		public static void InterfaceFromClass(Type t, string name, string qualName, StreamWriter w)
		{
			t.isIntf = true; t.isAbstract = true;
			w.WriteLine(".class interface public abstract " + Quote(name) + " {");
			for (Obj o = t.link.next; o != null && o != Guard; o = o.next)
				if (o.mode == proc && o.type.form == Signature)
				{
					MetaSignature(ref o.type.val, o.type.link, o.type.@base, qualName.ToCharArray(), "".ToCharArray(), o.name.ToCharArray());
					o.type.isAbstract = true; o.type.isVirtual = true;
					w.WriteLine(".method public newslot abstract virtual instance " + Head(o.type.@base, o.name, o.type.link) + " cil managed { }");
				}
			w.WriteLine("}");
		}

		// writes the accessors of the definition variable n (name: definition_variable) in its
		// definition class: they call those of the variable's implementation, the object typeInst,
		// or SELF, which gets NIL as typeInst
		public static void MetaAccessorsForDef(string name, Obj n, Obj typeInst, StreamWriter w)
		{
			string vi = ClassName(typeInst.type), def = vi.Substring(0, vi.Length - 2), t = GetTypeName(n.type);
			n.Get = Str(t + " " + def + "::'_get_" + name + "'()");
			n.Set = Str("void " + def + "::'_set_" + name + "'(" + t + ")");
			for (Obj a = n.next; a != null && a != Guard; a = a.next)
				if (a.name == "_get_" + name || a.name == "_set_" + name)
					MetaSignature(ref a.type.val, a.type.link, a.type.@base, def.ToCharArray(), "".ToCharArray(), a.name.ToCharArray());
			string load = "  ldarg.0\n  ldfld " + GetString(typeInst.val) + "\n  dup\n  brtrue L\n  pop\n  ldarg.0\n  castclass " + vi + "\nL:";
			w.WriteLine(".method public instance " + t + " '_get_" + name + "'() cil managed {");
			w.WriteLine(load);
			w.WriteLine("  callvirt instance " + t + " " + vi + "::'_get_" + name + "'()"); w.WriteLine("  ret }");
			w.WriteLine(".method public instance void '_set_" + name + "'(" + t + " val) cil managed {");
			w.WriteLine(load); w.WriteLine("  ldarg.1");
			w.WriteLine("  callvirt instance void " + vi + "::'_set_" + name + "'(" + t + ")"); w.WriteLine("  ret }");
		}

		// writes the accessors through which the definitions reach the variables that implement
		// theirs (list: the entries of VAR ... IMPLEMENTS, dsc the variable)
		public static void MetaAccessorsForType(Obj list, StreamWriter w)
		{
			for (Obj o = list.next; o != null && o != Guard; o = o.next)
			{
				if (o.dsc == null) continue;
				string t = GetTypeName(o.type), f = GetString(o.dsc.val);
				w.WriteLine(".method public virtual final instance " + t + " '_get_" + o.name + "'() cil managed {");
				w.WriteLine("  ldarg.0"); w.WriteLine("  ldfld " + f); w.WriteLine("  ret }");
				w.WriteLine(".method public virtual final instance void '_set_" + o.name + "'(" + t + " val) cil managed {");
				w.WriteLine("  ldarg.0"); w.WriteLine("  ldarg.1"); w.WriteLine("  stfld " + f); w.WriteLine("  ret }");
			}
		}

		// the method oName of class className implements pName of the definition progName: that
		// of the definition's class that it extends, or else of the definition's interface
		public static void OverrideMethod(string progName, string pName, string className, string oName, Type t)
		{
			Type c = null;
			if (!GetRegisteredType(className, ref c)) return;
			for (Obj d = c.link.next; d != null && d != Guard; d = d.next)
				if (d.mode == mthp && d.name == progName)
					Emit(".override " + ClassName(d.type.del == Guard ? d.type : d.type.@base) + "::" + Quote(pName));
		}

		public static void PrintItem(Item x, int indent)
		{
			Console.Write(new System.String('\t', indent) + "item " + GetModeName(x.mode) + " val=" + x.val + " ");
			PrintType(x.type, 0);
			Console.WriteLine();
		}

		// writes the form and IL name of t on the current line
		public static void PrintType(Type t, int indent)
		{
			string[] forms = { "?", "Integer", "Real", "Char", "Bool", "String", "6", "Void", "Object", "Record", "Array", "Signature", "Enum", "Set", "Delegate" };
			Console.Write(new System.String('\t', indent));
			if (t == null) { Console.Write("<no type>"); return; }
			Console.Write((t.form >= 0 && t.form < forms.Length ? forms[t.form] : t.form.ToString()) + " " + GetTypeName(t));
		}

		// reads a value of x's type from the console into y: a CHAR is the next character,
		// other values stand on a line of their own
		public static void Read(ref Item x, ref Item y)
		{
			y = CloneItem(x); y.mode = stk;
			if (x.type.form == Char) { Emit("call int32 [mscorlib]System.Console::Read()"); Emit("conv.u2"); return; }
			Emit("call string [mscorlib]System.Console::ReadLine()");
			if (IsCharArray(x.type)) Emit("callvirt instance char[] [mscorlib]System.String::ToCharArray()");
			else if (x.type.form == Integer || x.type.form == Real || x.type.form == Bool)
			{
				string t = x.type.form == Real ? "Double" : x.type.form == Bool ? "Boolean" : x.type.val == 1 ? "Byte" : "Int32";
				Emit("call " + x.type.name + " [mscorlib]System." + t + "::Parse(string)");
			}
		}

	}

	public class Obj
	{
		public int mode;
		public Obj next;
		public Obj dsc;
		public Type type;
		public string name;
		public int val;
		public double realVal;
		public Boolean sigReq;
		public Boolean Export;
		public Boolean export { get { return Export; } set { Export = value; } } // the name Oberon.cs uses
		public Boolean forward;
		public Boolean alias;
		public int Set;
		public int Get;
	}

	public class Type
	{
		public int form; public Type next, @base; public Obj link;
		public int val, kind;
		public string name;
		public string assemblyName;
		public string fullName;
		public Boolean isFwdImport;
		public Boolean isSealed;
		public Boolean isStatic;
		public Boolean isAbstract;
		public Boolean isFinal;
		public Boolean isVirtual;
		public Boolean isAccessor;
		public Boolean isDef, isIntf; 
		public Boolean forceNonVirt;
		public Obj del;
	}

	public class Item
	{
		public int mode;
		public Obj obj;
		public Type type;
		public int val; public double realVal; public int b, c;
		public Boolean sigReq, tpCast; public int dimension;
	}

	class PutBufferElement {
		internal int op, opd; internal PutBufferElement next;
	}
}
