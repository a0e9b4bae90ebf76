using System;
using System.IO;

namespace Obgen
{
	/// The code generator: the parsers hand it each piece of a module, and it writes IL
	/// assembler text.
	public class Obgen
	{
		// forms of types
		public const int Integer = 1, Real = 2, Char = 3, Bool = 4, String = 5, Nil = 6, Void = 7,
			Object = 8, Record = 9, Array = 10, Signature = 11, Enum = 12, Set = 13, Delegate = 14;
		// modes of objects and items
		public const int head = 0, mdl = 1, typ = 2, cjump = 3, Const = 4, con = 4, proc = 4, var = 5,
			varPar = 6, fld = 7, meth = 8, mthp = 9, pfield = 11, desig = 12;
		// kinds of types
		public const int reference = 1, record = 2;
		// standard procedures (x.val of sprocType)
		public const int NEW = 1, HALT = 2, read = 3, write = 4, writeL = 5, increment = 6, decrement = 7,
			LEN = 8, Ord = 9, Chr = 10, Abs = 11, odd = 12, halt = 13, setPriority = 14;
		// further operation codes of Put
		public const int GetCurrentThread = 100, SetThreadPriority = 101;

		public static int LogLevel, pc;
		public static bool needTmp;
		public static Type boolType, byteType, intType, realType, charType, objType, recType, nilType,
			strType, setType, sprocType, voidType, arrType;

		public static void g()
		{
		}

		public static void AllocArr(int len, Item x, Type t)
		{
			throw new NotImplementedException("AllocArr");
		}

		public static void AllocateVariables(Obj scope)
		{
			throw new NotImplementedException("AllocateVariables");
		}

		public static void BJump(int L)
		{
			throw new NotImplementedException("BJump");
		}

		public static void CALL(ref Item x)
		{
			throw new NotImplementedException("CALL");
		}

		public static void CJump(ref Item x)
		{
			throw new NotImplementedException("CJump");
		}

		public static void ClearPutBuffer()
		{
			throw new NotImplementedException("ClearPutBuffer");
		}

		public static Item CloneItem(Item x)
		{
			throw new NotImplementedException("CloneItem");
		}

		public static Obj CloneObj(Obj o)
		{
			throw new NotImplementedException("CloneObj");
		}

		public static Type CloneType(Type t)
		{
			throw new NotImplementedException("CloneType");
		}

		public static void ConcreteClassFromAbstract(Type source, string name, bool export, StreamWriter w)
		{
			throw new NotImplementedException("ConcreteClassFromAbstract");
		}

		public static void Cond2Bool(ref Item x)
		{
			throw new NotImplementedException("Cond2Bool");
		}

		public static void ConvertArrOfCharToSysStr(ref Item x)
		{
			throw new NotImplementedException("ConvertArrOfCharToSysStr");
		}

		public static void ConvertCharToInt(ref Item x)
		{
			throw new NotImplementedException("ConvertCharToInt");
		}

		public static void ConvertIntToChar(ref Item x)
		{
			throw new NotImplementedException("ConvertIntToChar");
		}

		public static void ConvertSysStrToArrOfChar(ref Item x)
		{
			throw new NotImplementedException("ConvertSysStrToArrOfChar");
		}

		public static void DisablePutBuffer()
		{
			throw new NotImplementedException("DisablePutBuffer");
		}

		public static void DuplicateElementsInPutBuffer()
		{
			throw new NotImplementedException("DuplicateElementsInPutBuffer");
		}

		public static void EnablePutBuffer()
		{
			throw new NotImplementedException("EnablePutBuffer");
		}

		public static void EnterString(ref int pos, string s)
		{
			throw new NotImplementedException("EnterString");
		}

		public static void Entier(ref Item x)
		{
			throw new NotImplementedException("Entier");
		}

		public static void FJump(ref int L)
		{
			throw new NotImplementedException("FJump");
		}

		public static void FixLink(int L)
		{
			throw new NotImplementedException("FixLink");
		}

		public static void FixLink2(int L, int target)
		{
			throw new NotImplementedException("FixLink2");
		}

		public static void FlushPutBuffer()
		{
			throw new NotImplementedException("FlushPutBuffer");
		}

		public static void GenErrorCode()
		{
			throw new NotImplementedException("GenErrorCode");
		}

		public static void GenThreadStartCode(char[] className)
		{
			throw new NotImplementedException("GenThreadStartCode");
		}

		public static bool GetForwardType(string name, string asmName, int kind, ref Type t)
		{
			throw new NotImplementedException("GetForwardType");
		}

		public static bool GetForwardType(string name, string asmName, int kind, bool isRecord, ref Type t)
		{
			throw new NotImplementedException("GetForwardType");
		}

		public static bool GetForwardTypeName(Type t, ref string name)
		{
			throw new NotImplementedException("GetForwardTypeName");
		}

		public static string GetModeName(int mode)
		{
			throw new NotImplementedException("GetModeName");
		}

		public static bool GetRegisteredType(string name, ref Type t)
		{
			throw new NotImplementedException("GetRegisteredType");
		}

		public static string GetString(int pos)
		{
			throw new NotImplementedException("GetString");
		}

		public static string GetTypeName(Type t)
		{
			throw new NotImplementedException("GetTypeName");
		}

		public static void Halt(ref Item x)
		{
			throw new NotImplementedException("Halt");
		}

		public static void ImplementForwardType(string name, ref Type t)
		{
			throw new NotImplementedException("ImplementForwardType");
		}

		public static void Index(ref Item x, ref Item y)
		{
			throw new NotImplementedException("Index");
		}

		public static void InitArrPtr(Obj scope)
		{
			throw new NotImplementedException("InitArrPtr");
		}

		public static void InitFieldsWithinConstructor(Obj scope, string nameSpace, string name)
		{
			throw new NotImplementedException("InitFieldsWithinConstructor");
		}

		public static void InitTypes(Obj guard)
		{
			throw new NotImplementedException("InitTypes");
		}

		public static void InterfaceFromClass(Type t, string name, string qualName, StreamWriter w)
		{
			throw new NotImplementedException("InterfaceFromClass");
		}

		public static void Label(int L)
		{
			throw new NotImplementedException("Label");
		}

		public static void Len(ref Item x, Item y)
		{
			throw new NotImplementedException("Len");
		}

		public static void Load(Item x)
		{
			throw new NotImplementedException("Load");
		}

		public static void LoadAndCast(ref Item x, Type t)
		{
			throw new NotImplementedException("LoadAndCast");
		}

		public static void LoadAndConv(ref Item x, Type t)
		{
			throw new NotImplementedException("LoadAndConv");
		}

		public static void LoadPar(Obj par, ref Item x)
		{
			throw new NotImplementedException("LoadPar");
		}

		public static void LoadSelf()
		{
			throw new NotImplementedException("LoadSelf");
		}

		public static void MakeConstItem(ref Item x, Type t, int val)
		{
			throw new NotImplementedException("MakeConstItem");
		}

		public static void MakeConstItem2(ref Item x, Type t, double val)
		{
			throw new NotImplementedException("MakeConstItem2");
		}

		public static void MakeEmptySet(ref Item x)
		{
			throw new NotImplementedException("MakeEmptySet");
		}

		public static void MakeItem(ref Item x, Obj o)
		{
			throw new NotImplementedException("MakeItem");
		}

		public static void MakeSetFromInteger(ref Item x)
		{
			throw new NotImplementedException("MakeSetFromInteger");
		}

		public static void MakeSetFromRange(ref Item x, ref Item y)
		{
			throw new NotImplementedException("MakeSetFromRange");
		}

		public static void Member(ref Item x, Obj o)
		{
			throw new NotImplementedException("Member");
		}

		public static void MetaAccessorsForDef(string name, Obj n, Obj o, StreamWriter w)
		{
			throw new NotImplementedException("MetaAccessorsForDef");
		}

		public static void MetaAccessorsForType(Obj list, StreamWriter w)
		{
			throw new NotImplementedException("MetaAccessorsForType");
		}

		public static void MetaFields(Obj scope, StreamWriter w)
		{
			throw new NotImplementedException("MetaFields");
		}

		public static void MetaLocals(Obj proc, Obj scope, StreamWriter w, int mode, bool export)
		{
			throw new NotImplementedException("MetaLocals");
		}

		public static void MetaSignature(ref int val, Obj scope, Type result, char[] className, char[] asmName, char[] name)
		{
			throw new NotImplementedException("MetaSignature");
		}

		public static void New(ref Item x)
		{
			throw new NotImplementedException("New");
		}

		public static void Op1(int op, ref Item x)
		{
			throw new NotImplementedException("Op1");
		}

		public static void Op2(int op, ref Item x, ref Item y)
		{
			throw new NotImplementedException("Op2");
		}

		public static void Open(Obscan.Scanner s)
		{
			throw new NotImplementedException("Open");
		}

		public static void OutCode(StreamWriter w)
		{
			throw new NotImplementedException("OutCode");
		}

		public static void OutComment(string s)
		{
			throw new NotImplementedException("OutComment");
		}

		public static void OutLn(StreamWriter w, char[] s)
		{
			throw new NotImplementedException("OutLn");
		}

		public static void OverrideMethod(string progName, string pName, string className, string oName, Type t)
		{
			throw new NotImplementedException("OverrideMethod");
		}

		public static void PassArgs(Obj proc, int first, bool b)
		{
			throw new NotImplementedException("PassArgs");
		}

		public static void PrepStore(ref Item x)
		{
			throw new NotImplementedException("PrepStore");
		}

		public static void PrintItem(Item x, int indent)
		{
			throw new NotImplementedException("PrintItem");
		}

		public static void PrintType(Type t, int indent)
		{
			throw new NotImplementedException("PrintType");
		}

		public static void Put(int op, int opd)
		{
			throw new NotImplementedException("Put");
		}

		public static void PutCall(int pos)
		{
			throw new NotImplementedException("PutCall");
		}

		public static void PutLine(int pos)
		{
			throw new NotImplementedException("PutLine");
		}

		public static void PutSwitch(Obj cases)
		{
			throw new NotImplementedException("PutSwitch");
		}

		public static void Read(ref Item x, ref Item y)
		{
			throw new NotImplementedException("Read");
		}

		public static void RegisterType(string name, Type t)
		{
			throw new NotImplementedException("RegisterType");
		}

		public static void Relation(int op, ref Item x, ref Item y)
		{
			throw new NotImplementedException("Relation");
		}

		public static void Relation(int op, ref Item x, ref Item y, bool flush)
		{
			throw new NotImplementedException("Relation");
		}

		public static void Return()
		{
			throw new NotImplementedException("Return");
		}

		public static void Return(ref Item x)
		{
			throw new NotImplementedException("Return");
		}

		public static void SetTypeName(Type t, string name, string asmName)
		{
			throw new NotImplementedException("SetTypeName");
		}

		public static void SetVal(Obj o, string className, string qualName, string asmName, int nr)
		{
			throw new NotImplementedException("SetVal");
		}

		public static void Store(ref Item x, ref Item y)
		{
			throw new NotImplementedException("Store");
		}

		public static void Write(ref Item x, bool ln)
		{
			throw new NotImplementedException("Write");
		}

		public static void WriteLn()
		{
			throw new NotImplementedException("WriteLn");
		}

		public static string paramStr(ref Obj self, Obj scope, bool b)
		{
			throw new NotImplementedException("paramStr");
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
