/*
 * Compiles one source module into CIL assembler text by recursive descent, then optionally
 * assembles and verifies it. g sets up the shared Guard sentinel and the built-in Universe scope,
 * CommandLine reads the options, and Compile drives ImportList, Definition and Object;
 * PrependManifest then adds the assembly header and LaunchProcess runs ILasm and PEVerify. Symbols
 * live in singly linked scopes that start with a head node, end at Guard and reach outward through
 * dsc; TopScope is the current scope and ObjScope the scope of the type being compiled. Imported
 * .NET types are read by reflection into the same Obj and Type structures. All state is static, so
 * scope and flag changes must be undone in reverse order.
 */
using System;
using System.IO;
using System.Reflection;
using Obgen;
using Obscan;
using System.Collections;
using System.Diagnostics;
using System.Text;
namespace Obparse

{
	public class Obparse
	{
	/// <summary>
	/// Size of Exits. LOOP only nests while LoopLevel stays below MaxLoopLevels - 1; since Record
	/// and Object reset LoopLevel to -1, that gives four levels, 0 to 3, each with its own EXIT
	/// chain.
	/// </summary>
	internal const int MaxLoopLevels = 4;
	/// <summary>
	/// Values given to TRUE and to FALSE and NIL when g fills the built-in scope.
	/// </summary>
	internal const int def = 1;
	internal const int undef = 0;
	/// <summary>
	/// Matching kinds for CheckTypes and FindProc. The Call kinds compare a call's actual
	/// parameters with declared ones, and the Decl kinds compare two declarations. E kinds need
	/// exact types and equal parameter modes, and P and C kinds need assignability. PCall also
	/// accepts a call that has fewer arguments than parameters, which Param needs while the
	/// argument list is still being read.
	/// </summary>
	internal const int PCall = 0;
	internal const int CCall = 1;
	internal const int ECall = 2;
	internal const int CDecl = 3;
	internal const int EDecl = 4;
	/// <summary>
	/// Which check CheckCompliance runs: the return types of overloads, the kind of a declared
	/// type, or a field or variable declaration.
	/// </summary>
	internal const int retChk = 1;
	internal const int tpChk = 2;
	internal const int fldChk = 3;
	/// <summary>
	/// Number of entries of AssemblySuffixes that LoadAssembly tries.
	/// </summary>
	internal const int NofAssemblySuffixes = 3;
	/// <summary>
	/// Scanner for the current source. ImportInterfaces swaps it for a scanner on an .itf file and
	/// restores it afterwards.
	/// </summary>
	internal static Obscan.Scanner S;
	internal static System.Boolean CLS;
	/// <summary>
	/// Set by /noasm; Compile then stops after writing Name.IL.
	/// </summary>
	internal static System.Boolean NoAsm;
	internal static System.Boolean Verify;
	/// <summary>
	/// Set by /dll, and also by Object for a module without a BEGIN body. It selects the .dll or
	/// .exe module name and whether the module body gets .entrypoint.
	/// </summary>
	internal static System.Boolean IsDLL;
	internal static System.Boolean VerboseMode;
	/// <summary>
	/// Scope of the OBJECT, RECORD or DEFINITION being compiled, or null outside one. QualIdent,
	/// ProcDecl and the constructor code look members up here.
	/// </summary>
	internal static Obgen.Obj ObjScope;
	internal static Obgen.Obj TopScope;
	/// <summary>
	/// The built-in scope, the outermost one (its dsc is null). The test TopScope.dsc.dsc ==
	/// Universe tells that the module object itself is being compiled.
	/// </summary>
	internal static Obgen.Obj Universe;
	/// <summary>
	/// Shared sentinel that ends every scope list. Lookups write the searched name into Guard.name
	/// first, so a scan stops at Guard when the name is absent. Its contents change with every
	/// search.
	/// </summary>
	internal static Obgen.Obj Guard;
	/// <summary>
	/// Writer on Temp.IL, which PrependManifest later copies behind the manifest.
	/// </summary>
	internal static System.IO.StreamWriter CW;
	/// <summary>
	/// For each LOOP level, the head of the forward-jump chain of its EXIT statements. The chain is
	/// fixed right after the loop's END.
	/// </summary>
	internal static System.Int32[] Exits;
	internal static System.Int32 LoopLevel;
	/// <summary>
	/// Stack of scopes linked through dsc. Record, Object, Definition, Interface and each procedure
	/// body push a level and pop it when done. VarDeclarations records in it which variable
	/// implements which definition variable.
	/// </summary>
	internal static Obgen.Obj varImplList;
	internal static System.String BodyName;
	/// <summary>
	/// Assembly name used in signatures that NamedSignature, GenDefaultConstructor and
	/// VarDeclarations produce. It is empty for the compiled module and holds the assembly name
	/// while an .itf interface is read.
	/// </summary>
	internal static System.String g_AssemblyName;
	/// <summary>
	/// The System.Object .ctor entry, used as base constructor when IMPLEMENTS gives no other.
	/// </summary>
	internal static Obgen.Obj SystemObjectCtor;
	/// <summary>
	/// Module names given with /i. ImportList reads Name.itf for each imported module listed here.
	/// </summary>
	internal static System.Collections.ArrayList UseITF;
	/// <summary>
	/// Sorted map from assembly short name to Assembly, or to null for interface-only assemblies.
	/// PrependManifest writes one .assembly extern block per entry.
	/// </summary>
	internal static System.Collections.SortedList UsedAssemblies;
	/// <summary>
	/// Assemblies that OldGetType searches after Type.GetType, ending at the first null entry. The
	/// /r assemblies and OBERON come first (NofGivenAssemblies of them), then those from IMPORT.
	/// Holds 20 entries.
	/// </summary>
	internal static System.Reflection.Assembly[] Assemblies;
	internal static System.Int32 NofGivenAssemblies;
	/// <summary>
	/// True while an .itf INTERFACE section or a header-only procedure section in Declarations is
	/// read. No code is emitted then, undefined names are not reported, and QualIdent only follows
	/// existing entries.
	/// </summary>
	internal static System.Boolean InInterface;
	/// <summary>
	/// CheckCompliance does nothing unless this is set; Compile copies CLS into it.
	/// </summary>
	internal static System.Boolean IsForward;
	/// <summary>
	/// True while the body of a procedure named NEW is parsed, so SETPRIORITY can be rejected
	/// there.
	/// </summary>
	internal static System.Boolean IsInConstructor;
	/// <summary>
	/// Reflected System types that reflection results are compared against when constants, enums
	/// and delegates are imported.
	/// </summary>
	internal static System.Type Void;
	internal static System.Type Int32;
	internal static System.Type Double;
	internal static System.Type Byte;
	internal static System.Type Char;
	internal static System.Type Array;
	internal static System.Type Delegate;
	internal static System.Type SystemEnum;
	internal static System.Type UIntPtr;
	/// <summary>
	/// Hex digit characters for HexStrFromBytes, filled by g.
	/// </summary>
	internal static System.Char[] HexChars;
	/// <summary>
	/// File suffixes that LoadAssembly tries in turn for assemblies outside the framework.
	/// </summary>
	internal static System.String[] AssemblySuffixes;
	/// <summary>
	/// Makes g run only once.
	/// </summary>
	private static System.Boolean initialized;
	/// <summary>
	/// String concatenation helpers for two to five parts.
	/// </summary>
	internal static System.String Conc(System.String a, System.String b)
	{
		return (a + b);
	}

	internal static System.String Conc(System.String a, System.String b, System.String c)
	{
		return ((a + b) + c);
	}

	internal static System.String Conc(System.String a, System.String b, System.String c, System.String d)
	{
		return (((a + b) + c) + d);
	}

	internal static System.String Conc(System.String a, System.String b, System.String c, System.String d, System.String e)
	{
		return ((((a + b) + c) + d) + e);
	}

	// converts a zero terminated character array into a string
	internal static System.String Str(System.Char[] s)
	{
		System.String str = new System.String(s);
		// Cuts at the first NUL, so for the arrays built as name + "\0" the result is the name
		// again.
		System.Int32 end = str.IndexOf((System.Char)0);
		if (end == - 1)
		{
			if (str.Length <= 0)
			{
				return str;
			}
			// Without any NUL the last character is taken as the terminator and dropped, so "abc"
			// gives "ab".
			end = str.Length - 1;
		}
		return str.Substring(0, end);
	}

	/// <summary>
	/// Writes the name of each entry of a list, starting at the given entry, to the console after
	/// prefix, one per line, until Guard is reached. Passing a scope head prints its empty name
	/// first.
	/// </summary>
	internal static void  TraceList(Obgen.Obj list, System.String prefix)
	{
		
		while (true)
		{
			if (list == Guard)
			{
				return ;
			}
			else
			{
				System.Console.Write(prefix);
				System.Console.WriteLine(list.name);
			}
			
			list = list.next;
		}
	}
	
	/// <summary>
	/// Debug dump of a scope list on the console, inside brackets and indented by tabs. Modules,
	/// and object or record types and definitions (mthp), are printed with their member scopes
	/// nested below them, down to maxDepth levels. Each entry shows its mode, its delegate marker
	/// and its type.
	/// </summary>
	internal static void  PrintScope(Obgen.Obj scope, System.Int32 indent, System.Int32 maxDepth)
	{
		if (maxDepth < 1)
		{
			return ;
		}
		System.Int32 tabNr;
		System.Int32 tabTo;
		tabNr = 1;
		tabTo = indent;
		while (tabNr <= tabTo)
		{
			System.Console.Write("\t");
			tabNr = tabNr + 1;
		}
		if (scope == null)
		{
			System.Console.WriteLine("[Scope NIL]");
			return ;
		}
		Obgen.Obj tmp;
		tmp = scope;
		System.Console.Write("[");
		while ((tmp != Guard) && (tmp != null) && (tmp is Obgen.Obj))
		{
			if (tmp.name == null)
			{
				System.Console.Write("<Name is NIL>");
			}
			else if (tmp.mode == Obgen.Obgen.head)
			{
				System.Console.Write("<Head>");
			}
			else
			{
				System.Console.Write(tmp.name);
				System.Console.Write("[");
				System.Console.Write(Obgen.Obgen.GetModeName(tmp.mode));
				// Members reached through a definition carry a delegate entry in type.del: "/d"
				// marks Guard (no delegate object), otherwise the delegate's name follows.
				if (tmp.type.del != null)
				{
					if (tmp.type.del == Guard)
					{
						System.Console.Write("/d");
					}
					else
					{
						System.Console.Write("/");
						System.Console.Write(tmp.type.del.name);
					}
				}
				System.Console.Write(" ");
				Obgen.Obgen.PrintType(tmp.type, 0);
				System.Console.Write("]");
			}
			if ((tmp.mode == Obgen.Obgen.mdl) || (((tmp.mode == Obgen.Obgen.typ) || (tmp.mode == Obgen.Obgen.mthp)) && ((tmp.type.form == Obgen.Obgen.Object) || (tmp.type.form == Obgen.Obgen.Record))))
			{
				System.Console.WriteLine(":");
				// A type whose member scope is the scope being printed would recurse without end,
				// so that case is reported instead.
				if (tmp.type.link == scope)
				{
					tabNr = 1;
					tabTo = indent + 1;
					while (tabNr <= tabTo)
					{
						System.Console.Write("\t");
						tabNr = tabNr + 1;
					}
					System.Console.WriteLine("--- is cyclic ---");
				}
				else
				{
					PrintScope(tmp.type.link, indent + 1, maxDepth - 1);
				}
				tabNr = 1;
				tabTo = indent;
				while (tabNr <= tabTo)
				{
					System.Console.Write("\t");
					tabNr = tabNr + 1;
				}
			}
			else
			{
				System.Console.Write(", ");
			}
			tmp = tmp.next;
		}
		
		if (tmp == Guard)
		{
			System.Console.Write("<Guard>");
		}
		else if (!(tmp is Obgen.Obj))
		{
			System.Console.Write("error: not an Obgen.Obj. exiting...");
		}
		System.Console.WriteLine("]");
	}
	
	/// <summary>
	/// Writes "// comment" as one IL line by storing the text with EnterString and emitting the
	/// returned string position through PutLine.
	/// </summary>
	internal static void  OutComment(System.String comment)
	{
		System.Int32 strpos = 0;
		Obgen.Obgen.EnterString(ref strpos, Conc("// ", comment));
		Obgen.Obgen.PutLine(strpos);
	}
	
	/// <summary>
	/// Reports compliance problems of a declaration, and only while IsForward is set. tpChk reports
	/// any declared type that isn't an OBJECT, even without /cls. Under /cls, retChk marks each
	/// overload named str whose return type is not the same Type object as type's, and fldChk marks
	/// every constant or variable declaration it is called for.
	/// </summary>
	internal static void  CheckCompliance(System.Int32 check, System.String str, Obgen.Type type)
	{
		if (!IsForward)
		{
			return ;
		}
		if ((check == tpChk) && (type.form != Obgen.Obgen.Object))
			S.MarkAlways("implementation restriction: export of types other than OBJECT");
		else if (CLS)
		{
			Obgen.Obj o;
			switch (check)
			{
				
				case retChk:  o = TopScope.next;
					while (true)
					{
						if (o.name.CompareTo(str) == 0)
						{
							if (o.type.@base != type.@base)
							S.MarkAlways("not CLS compliant: overloaded procedures with same return type");
							o = o.next;
							if (o == Guard)
								break;
						}
						else
						{
							o = o.next;
						}
					}
					break;
				
				case fldChk:
					S.MarkAlways("not CLS compliant: export of fields or variables");
					break;
				
				default: 
					break;
				
			}
		}
	}
	
	/// <summary>
	/// Creates an empty scope: a head node with an empty name, next = Guard and dsc = the given
	/// outer scope. Unlike OpenScope it leaves TopScope unchanged.
	/// </summary>
	internal static Obgen.Obj NewScope(Obgen.Obj dsc)
	{
		Obgen.Obj scope = new Obgen.Obj();
		scope.mode = Obgen.Obgen.head;
		scope.name = "";
		scope.dsc = dsc;
		scope.next = Guard;
		return scope;
	}

	/// <summary>
	/// Copies a scope list node by node, head included, returning Guard for an empty source.
	/// Procedure entries get their own copy of the signature type, so setting del, isAbstract or
	/// val on the copy leaves the source untouched. Every copied entry after the head has forward
	/// cleared.
	/// </summary>
	internal static Obgen.Obj CloneScope(Obgen.Obj src)
	{
		if (src == Guard)
		{
			return Guard;
		}
		else
		{
			Obgen.Obj start, dst;
			start = Obgen.Obgen.CloneObj(src);
			dst = start;
			src = src.next;
			while (true)
			{
				if (src == Guard)
					break;
				dst.next = Obgen.Obgen.CloneObj(src);
				dst = dst.next;
				src = src.next;
				// Only signature types are copied; all other types stay shared with the source.
				if ((dst.mode == Obgen.Obgen.proc) && (dst.type.form == Obgen.Obgen.Signature))
					dst.type = Obgen.Obgen.CloneType(dst.type);
				dst.forward = false;
			}
			return start;
		}
	}

	internal static Obgen.Obj CloneScopeFiltered(Obgen.Obj src, System.Boolean onlyAccessors)
	{
		if (src == Guard)
		{
			return Guard;
		}
		else
		{
			Obgen.Obj start, dst;
			start = Obgen.Obgen.CloneObj(src);
			dst = start;
			src = src.next;
			while (true)
			{
				if (src == Guard)
				{
					break;
				}
				else if ((src.mode == Obgen.Obgen.proc) && (src.type.form == Obgen.Obgen.Signature))
				{
					if ((src.type.isAccessor == onlyAccessors) && (src.name.CompareTo(".ctor") != 0))
					{
						dst.next = Obgen.Obgen.CloneObj(src);
						dst = dst.next;
						dst.type = Obgen.Obgen.CloneType(dst.type);
						dst.forward = false;
					}
				}
				else
				{
					dst.next = Obgen.Obgen.CloneObj(src);
					dst = dst.next;
					dst.forward = false;
				}
				src = src.next;
			}
			// The list is ended explicitly, because the last copied entry may still point at a
			// skipped procedure.
			dst.next = Guard;
			return start;
		}
	}

	/// <summary>
	/// Pushes a new empty scope whose dsc is the current TopScope; CloseScope pops it. Each
	/// OpenScope needs a matching CloseScope, or later declarations and lookups land in the wrong
	/// scope.
	/// </summary>
	internal static void  OpenScope()
	{
		Obgen.Obj scope;
		scope = new Obgen.Obj();
		scope.mode = Obgen.Obgen.head;
		scope.name = "";
		scope.dsc = TopScope;
		scope.next = Guard;
		TopScope = scope;
	}
	
	internal static void  CloseScope()
	{
		TopScope = TopScope.dsc;
	}
	
	/// <summary>
	/// Declares name in TopScope. The scan uses Guard as a sentinel. When the name is absent a new
	/// entry is appended at the tail with type voidType until the caller sets one. An entry marked
	/// forward is reused and the flag cleared, which completes a forward declaration. Any other
	/// existing entry is reported as a multiple definition but still returned in obj, so parsing
	/// can go on.
	/// </summary>
	internal static void  NewObj(ref Obgen.Obj obj, System.String name, System.Int32 mode)
	{
		Obgen.Obj scope, last;
		scope = TopScope;
		Guard.name = name;
		while (scope.next.name.CompareTo(name) != 0)
		{
			scope = scope.next;
		}
		obj = scope.next;
		if (obj == Guard)
		{
			last = new Obgen.Obj();
			last.name = name;
			last.mode = mode;
			last.type = Obgen.Obgen.voidType; // to avoid NIL pointers
			last.next = Guard;
			scope.next = last;
			obj = last;
		}
		else if (obj.forward)
		{
			obj.forward = false;
		}
		else
			S.Mark(Conc("multiple definition ", name));
	}
	
	/// <summary>
	/// Adds a new entry at the tail of scope, with no duplicate check and no type; the caller must
	/// set obj.type. The new entry takes over the tail's next, which is Guard.
	/// </summary>
	internal static void  AppendObj(ref Obgen.Obj obj, System.String name, System.Int32 mode, Obgen.Obj scope)
	{
		while (scope.next != Guard)
			scope = scope.next;
		obj = new Obgen.Obj();
		obj.name = name;
		obj.mode = mode;
		obj.next = scope.next;
		scope.next = obj;
	}
	
	/// <summary>
	/// Unlinks obj from the list that starts at scope by advancing to its predecessor.
	/// </summary>
	internal static void  RemoveObj(Obgen.Obj obj, Obgen.Obj scope)
	{
		Obgen.Obj ch;
		ch = scope;
		while ((ch.next != obj) && (ch != Guard))
		{
			ch = ch.next;
		}
		ch.next = obj.next;
	}

    /// <summary>
    /// Looks name up in this one scope only, skipping the head. It returns false with obj = Guard
    /// when scope is null or the name is absent. Among overloads only the first in list order is
    /// found.
    /// </summary>
    internal static bool Find(ref Obgen.Obj obj, System.String name, Obgen.Obj scope)
    {
        if (scope == null)
        {
            obj = Guard;
            return false;
        }

        obj = scope.next;
        Guard.name = name;
        while (obj.name.CompareTo(name) != 0)
            obj = obj.next;
        return obj != Guard;
    }

	/// <summary>
	/// Searches scope and then its outer scopes through dsc, innermost first. On success obj is the
	/// entry and scope is the scope that held it. Otherwise obj is Guard and scope ends as null.
	/// </summary>
	internal static void FindObj(ref Obgen.Obj obj, System.String name, ref Obgen.Obj scope)
	{
		Obgen.Obj guard;
		guard = Guard;
		while (true)
		{
			if (scope == null)
			{
				obj = guard;
				break;
			}
			if (Find(ref guard, name, scope))
			{
				obj = guard;
				break;
			}
			else
			{
				scope = scope.dsc;
			}
		}
	}
	
	// Returns true if the object already existed
	internal static System.Boolean GetOrCreateObj(System.String Name, Obgen.Obj scope, ref Obgen.Obj R)
	{
		// Unlike NewObj, this looks in the given scope, creates the entry with mode mdl, and
		// returns an existing entry without any error, so a namespace met again keeps its scope.
		Obgen.Obj next;
		
		// Find or append tail
		next = scope;
		Guard.name = Name;
		while (next.next.name.CompareTo(Name) != 0)
			next = next.next;
		
		// get or create object
		if (next.next == Guard)
		{
			Obgen.Obj Obj;
			Obj = new Obgen.Obj();
			Obj.name = Name;
			Obj.next = Guard;
			Obj.mode = Obgen.Obgen.mdl;
			Obj.type = Obgen.Obgen.voidType; // to avoid NIL pointers
			next.next = Obj;
			R = Obj;
			return false;
		}
		else
		{
			R = next.next;
			return true;
		}
	}
	
	/// <summary>
	/// Decides whether tp1, the declared side, and tp2 match under kind. Identical Type objects
	/// always match; apart from that only two signatures or two arrays are compared. Parameters of
	/// signatures are walked in step while tp2 still has var or varPar entries. Exact kinds need
	/// equal modes and exactly matching types, recursively. PCall and CCall need each actual
	/// assignable to its formal. CDecl returns false as soon as a pair is assignable in neither
	/// direction and true at the first pair that is assignable but not identical.
	/// </summary>
	internal static System.Boolean CheckTypes(Obgen.Type tp1, Obgen.Type tp2, System.Int32 kind)
	{
		if (tp1 == tp2)
		{
			return true;
		}
		else if (tp1.form == tp2.form)
		{
			Obgen.Obj o1, o2;
			System.Boolean combined;
			if (tp1.form == Obgen.Obgen.Signature)
			{
				if ((kind == ECall) || (kind == EDecl))
				{
					// For exact kinds the head modes must agree as well. Constructor parameter
					// scopes carry mode proc in their head (ReflectClass, GenDefaultConstructor,
					// Signature with isCtor), which keeps them apart from other signatures.
					if (tp1.link.mode != tp2.link.mode)
						return false;
				}
				o1 = tp1.link.next;
				o2 = tp2.link.next;
				switch (kind)
				{
					
					case ECall: 
					case EDecl:  
						while ((o2.mode == Obgen.Obgen.var) || (o2.mode == Obgen.Obgen.varPar))
						{
							if ((o1.mode != o2.mode) || (!CheckTypes(o1.type, o2.type, ECall)))
								return false;
							o1 = o1.next;
							o2 = o2.next;
						}
						break;
					
					case PCall: 
					case CCall:
						while ((o2.mode == Obgen.Obgen.var) || (o2.mode == Obgen.Obgen.varPar))
						{
							if (!CheckAssign(o1.type, o2.type))
								return false;
							o1 = o1.next;
							o2 = o2.next;
						}
						break;
					
					case CDecl: 
						while ((o2.mode == Obgen.Obgen.var) || (o2.mode == Obgen.Obgen.varPar))
						{
							if ((!CheckAssign(o1.type, o2.type)) && (!CheckAssign(o2.type, o1.type)))
								return false;
							if ((o1.mode != o2.mode) || (!CheckTypes(o1.type, o2.type, ECall)))
								return true;
							o1 = o1.next;
							o2 = o2.next;
						}
						break;
					
					default: 
						break;
					
				}
				// Every kind except PCall fails when tp1 still has parameters left, so a call with
				// too few arguments does not match. PCall lets a partly read argument list match a
				// longer declaration.
				if (kind >= CCall)
				{
					if ((o1.mode == Obgen.Obgen.var) || (o1.mode == Obgen.Obgen.varPar))
						return false;
				}
				// A signature built from a call has no result type (Param sets it to null). It
				// takes tp1's, so the result test below passes and the match rests on the
				// parameters. This writes into tp2.
				if (tp2.@base == null)
					tp2.@base = tp1.@base;
				// CDecl ignores result types, so overloads that differ only in their result count
				// as clashing.
				combined = (kind == CDecl) || (CheckTypes(tp1.@base, tp2.@base, ECall));
				return combined;
			}
			else if (tp1.form == Obgen.Obgen.Array)
			{
				// An open array (val -1) on the declared side accepts any length, while fixed
				// lengths must be equal. For example ARRAY 5 OF CHAR matches an open ARRAY OF CHAR
				// parameter but not ARRAY 6 OF CHAR.
				combined = (tp1.val == - 1) || (tp1.val == tp2.val);
				switch (kind)
				{
					
					case PCall: 
					case CCall: 
					case CDecl: 
						combined = combined && (CheckAssign(tp1.next, tp2.next));
						break;
					
					case ECall: 
					case EDecl:  
						combined = combined && (CheckTypes(tp1.next, tp2.next, ECall));
						break;
					
					default: 
						break;
					
				}
				return combined;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Tells whether a value of type tp2 may be stored into tp1. It holds when the types are the
	/// same object or match under CheckTypes with CCall. It also holds in these cases: integer into
	/// integer when tp1.val is larger than tp2.val, integer into realType, any object into objType,
	/// nilType into a reference object or into a procedure signature, enum into enum, set into set,
	/// and array of CHAR into array of CHAR. For example NIL may be stored into a procedure
	/// variable.
	/// </summary>
	internal static System.Boolean CheckAssign(Obgen.Type tp1, Obgen.Type tp2)
	{
		
		return !((tp1 != tp2) && (!CheckTypes(tp1, tp2, CCall)) && (!((tp1.form == Obgen.Obgen.Integer) && (tp2.form == Obgen.Obgen.Integer) && (tp1.val > tp2.val))) && (!((tp1 == Obgen.Obgen.realType) && (tp2.form == Obgen.Obgen.Integer))) && (!((tp1.form == Obgen.Obgen.Object) && (tp2.form == Obgen.Obgen.Object) && ((tp1 == Obgen.Obgen.objType) || ((tp1.kind == Obgen.Obgen.reference) && (tp2 == Obgen.Obgen.nilType))))) && ((tp1.form != Obgen.Obgen.Signature) || (tp2 != Obgen.Obgen.nilType)) && ((tp1.form != Obgen.Obgen.Enum) || (tp2.form != Obgen.Obgen.Enum)) && ((tp1.form != Obgen.Obgen.Set) || (tp2.form != Obgen.Obgen.Set)) && (!((tp1.form == Obgen.Obgen.Array) && (tp2.form == Obgen.Obgen.Array) && (tp1.next == Obgen.Obgen.charType) && (tp2.next == Obgen.Obgen.charType))));
	}

	/// <summary>
	/// Finds a procedure named name whose type matches under kind, and leaves proc on the entry
	/// before the match, so the caller takes proc.next. With a scope the search starts at its head.
	/// With scope null it resumes after the entry already in proc and continues in proc.dsc, or
	/// Universe when that is null. When a scope is exhausted, Decl kinds and .ctor stop with false,
	/// leaving proc on that scope's last entry. Other kinds go on to the outer scope, and they end
	/// with proc = Guard.
	/// </summary>
	internal static System.Boolean FindProc(ref Obgen.Obj proc, Obgen.Obj scope, System.Char[] name, Obgen.Type type, System.Int32 kind)
	{
		Obgen.Obj guard;
		guard = Guard;
		guard.name = Str(name);
		if (scope == null)
		{
			scope = proc.dsc;
			if (scope == null)
			{
				scope = Universe;
			}
		}
		else
			proc = scope;
		while (true)
		{
			if (proc.next.name.CompareTo(Str(name)) == 0)
			{
				Obgen.Obj next;
				next = proc.next;
				// A name match on Guard itself means this scope holds no matching overload.
				if (next == Guard)
				{ }
				else if (CheckTypes(next.type, type, kind))
				{
					return true;
				}
				else
				{
					// A same-named entry that fails the match is skipped, but it is reported when
					// it isn't a procedure.
					if (next.type.form != Obgen.Obgen.Signature)
						S.Mark("overloading with nonprocedure type");
					proc = next;
					continue ;
				}
				// Declarations only look at the one scope, and .ctor is only searched in the first
				// scope.
				if ((kind == CDecl) || (kind == EDecl))
				{
					return false;
				}
				else if (Str(name).CompareTo(".ctor") == 0)
				{
					return false;
				}
				else
				{
					scope = scope.dsc;
					proc = scope;
					if (scope == null)
					{
						break;
					}
				}
			}
			else
				proc = proc.next;
		}
		
		proc = Guard;
		return false;
	}
	
	/// <summary>
	/// Enters a procedure declaration into TopScope. An existing entry with an exactly equal
	/// signature is reused with the new type, which covers completing a forward declaration. An
	/// alias promoted from a definition by InsertAliases is taken over as the object's own
	/// procedure. Otherwise a new entry with dsc = oScope is appended. When other overloads could
	/// accept the same calls (CDecl), all of them and the new entry get sigReq, so calls must state
	/// an explicit signature. exp is cleared when an alias is taken over or an entry is created.
	/// </summary>
	internal static void  NewProc(ref Obgen.Obj obj, ref System.Boolean exp, System.String name, Obgen.Type type, Obgen.Obj oScope)
	{
		Obgen.Obj next, any = null;
		if (FindProc(ref obj, TopScope, (name + "\0").ToCharArray(), type, EDecl) && !obj.next.alias)
		{
			obj = obj.next;
			if (obj.type.isFinal)
			{
				S.Mark(Conc("cannot overload final procedure ", name));
				// The type is replaced even after the error, so parsing continues with the new
				// signature.
				obj.type = type;
			}
			else
				obj.type = type;
		}
		else if (obj.next.alias)
		{
			obj = obj.next;
			obj.alias = false;
			obj.type = type;
			exp = false;
		}
		else
		{
			// A failed EDecl search leaves obj on the last entry of TopScope, so setting obj.next
			// below appends at the tail.
			next = new Obgen.Obj();
			if (FindProc(ref any, TopScope, (name + "\0").ToCharArray(), type, CDecl))
			{
				CheckCompliance(retChk, name, type);
				// Walks every clashing overload by resuming FindProc after the previous hit.
				do 
				{
					any = any.next;
					any.sigReq = true;
				}
				while (FindProc(ref any, null, (name + "\0").ToCharArray(), type, CDecl));
				next.sigReq = true;
			}
			else
			{
				next.sigReq = false;
				any.next.sigReq = false;
			}
			next.name = name;
			next.mode = Obgen.Obgen.proc;
			next.type = type;
			next.dsc = oScope;
			exp = false;
			next.next = Guard;
			obj.next = next;
			obj = next;
		}
	}
	
	/// <summary>
	/// Consumes the expected symbol, or reports it as missing without advancing, so the parser goes
	/// on at the same symbol.
	/// </summary>
	internal static void  Eat(System.Int32 expected)
{
		if (S.sym == expected)
		{
			S.Next();
		}
		else
		{
			S.MarkSym(expected);
		}
	}
	
	/// <summary>
	/// Types compiled from a DEFINITION carry a static field named $OberonDefinition, which
	/// Definition writes; it marks them here.
	/// </summary>
	internal static System.Boolean IsOberonDef(System.Type sysType)
	{
		System.Boolean result;
		result = (sysType.GetField("$OberonDefinition") != null);
		return result;
	}

	/// <summary>
	/// Reflected enums derive from System.Enum.
	/// </summary>
	internal static System.Boolean IsEnumType(System.Type sysType)
	{
		return (sysType.IsSubclassOf(SystemEnum));
	}
	
	/// <summary>
	/// The SET type is recognised only by the full name OBERON.SET.
	/// </summary>
	internal static System.Boolean IsOberonSetType(System.Type sysType)
	{
		if (sysType.FullName.CompareTo("OBERON.SET") == 0)
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Resolves a type name that writes nested types with '/' by turning '/' into the reflection
	/// form '+'. It asks Type.GetType first and then each assembly in Assemblies up to the null
	/// entry. For example "A.B/C" is looked up as "A.B+C". Returns null when no assembly knows it.
	/// </summary>
	internal static System.Type OldGetType(System.String name)
	{
		System.Type sysType;
		System.String BackwardsReplacedName;
		BackwardsReplacedName = name.Replace('/', '+');
		sysType = System.Type.GetType(BackwardsReplacedName);
		System.Int32 i = 0;
		while ((sysType == null) && (Assemblies[i] != null))
		{
			sysType = Assemblies[i].GetType(BackwardsReplacedName);
			i++;
		}
		return sysType;
	}
	
	/// <summary>
	/// Reflection writes nested types as Outer+Inner; IL and the compiler's registry use
	/// Outer/Inner.
	/// </summary>
	internal static System.String FixedTypeName(System.Type type)
	{
		return (type.FullName.Replace('+', '/'));
	}
	
	/// <summary>
	/// True for a class type whose element type is itself an array.
	/// </summary>
	internal static System.Boolean IsReferencedArray(System.Type type)
	{
		if ((type.GetElementType() != null) && (type.IsClass) && (type.GetElementType().IsArray))
		{
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Maps a reflected System.Type to a compiler Type. Generic parameters become objType,
	/// System.Array becomes arrType, and an array becomes an open array (val -1) of its mapped
	/// element type. Any other type is looked up in the registry by its IL name. An unregistered
	/// one is obtained from GetForwardType by name and assembly, its assembly is recorded in
	/// UsedAssemblies, and it is flagged as definition, SET or enum from reflection.
	/// </summary>
	internal static Obgen.Type GetType(System.Type sysType)
	{
		Obgen.Type arrayType = null;
		System.Type otherType;
		if ((Obgen.Obgen.LogLevel > 2) && (sysType == null))
			System.Console.WriteLine("### GetType: Error: sysType is NIL");
		if (sysType.FullName == null) // a generic parameter stands for any object
			return Obgen.Obgen.objType;
		if (sysType == Array)
		{
			arrayType = Obgen.Obgen.arrType;
		}
		else if (sysType.IsArray == true)
		{
			arrayType = new Obgen.Type();
			arrayType.form = Obgen.Obgen.Array;
			arrayType.val = - 1;
			arrayType.next = GetType(sysType.GetElementType());
		}
		else if (IsReferencedArray(sysType))
		{
			arrayType = new Obgen.Type();
			arrayType.form = Obgen.Obgen.Array;
			arrayType.val = - 1;
			arrayType.kind = Obgen.Obgen.reference;
			arrayType = GetType(sysType.GetElementType());
		}
		else
		{
			System.String sysTypeName;
			sysTypeName = FixedTypeName(sysType);
			// By-reference parameters (T&) and pointers (T*) are mapped to the type they refer to.
			// Whether a parameter is VAR is decided separately in ImportParList from IsByRef.
			if ((sysTypeName.EndsWith("&")) || (sysTypeName.EndsWith("*")))
			{
				sysTypeName = sysTypeName.Substring(0, sysTypeName.Length - 1);
				otherType = OldGetType(sysTypeName);
				if (otherType != null)
					sysType = otherType;
			}
			if (!Obgen.Obgen.GetRegisteredType(sysTypeName, ref arrayType))
			{
				System.String assemblyName;
				System.Reflection.Assembly asm;
				System.Boolean found;
				System.Int32 kind;
				// Value types become records and all others reference types.
				if (sysType.IsValueType)
					kind = Obgen.Obgen.record;
				else
					kind = Obgen.Obgen.reference;
				asm = System.Reflection.Assembly.GetAssembly(sysType);
				assemblyName = asm.GetName().Name;
				if (Obgen.Obgen.LogLevel > 2)
				{
					System.Console.Write("GetType: not registered ");
					System.Console.WriteLine(sysTypeName);
				}
				if (!UsedAssemblies.Contains(assemblyName))
					UsedAssemblies.Add(assemblyName, asm);
				
				found = Obgen.Obgen.GetForwardType(sysTypeName, assemblyName, kind, ref arrayType);
				arrayType.isDef = IsOberonDef(sysType);
				if (IsOberonSetType(sysType))
				{
					arrayType.form = Obgen.Obgen.Set;
				}
				else if (IsEnumType(sysType))
				{
					arrayType.form = Obgen.Obgen.Enum;
				}
			}
			if (Obgen.Obgen.LogLevel > 2)
			{
				System.Console.WriteLine(" done");
			}
		}
		return arrayType;
	}
	
	/// <summary>
	/// Declares each reflected parameter in TopScope as arg0, arg1, and so on, with mode varPar
	/// when it is passed by reference and var otherwise. val is its argument slot, shifted by
	/// selfplus so instance members leave slot 0 for SELF. For example an instance method (int a,
	/// ref string b) gives arg0 in slot 1 and VAR arg1 in slot 2.
	/// </summary>
	internal static void  ImportParList(System.Reflection.ParameterInfo[] PA, System.Int32 selfplus)
	{
		System.Int32 parNr;
		System.Int32 converted;
		Obgen.Obj obj = null;
		parNr = 0;
		while (parNr <= PA.Length - 1)
		{
			if (PA[parNr].ParameterType.IsByRef)
				converted = Obgen.Obgen.varPar;
			else
				converted = Obgen.Obgen.var;
			NewObj(ref obj, Conc("arg", System.Convert.ToString(parNr)), converted);
			obj.val = parNr + selfplus;
			obj.type = GetType(PA[parNr].ParameterType);
			parNr = parNr + 1;
		}
	}
	
	/// <summary>
	/// Tells whether the type found by OldGetType has a public method of that name; an unknown type
	/// gives false.
	/// </summary>
	internal static System.Boolean MethodExists(System.String ClassName, System.String MethodName)
	{
		System.Type sysType;
		sysType = OldGetType(ClassName);
		if (sysType == null)
		{
			return false;
		}
		else if (sysType.GetMethod(MethodName) != null)
		{
			return true;
		}
		return false;
	}

	// a reflected name as the scanner reads it: an IL keyword in quotes
	static System.String ILName(System.String name)
	{
		return S.IsILkeyword(name) ? Conc("'", name, "'") : name;
	}

	/// <summary>
	/// Fills dest with the public members of the named .NET type. An enum with an Int32 base gives
	/// constants. Any other type gives its constructors, methods with accessor detection, literal
	/// constants and fields, together with kind, delegate, sealed, abstract and interface flags.
	/// TopScope is switched to dest.link, so NewObj and NewProc declare into it, and restored at
	/// the end. The result is false for an unknown type and, after an error, for a non-public one.
	/// For a type marked $OberonDefinition, the interface ClassName+"I" becomes dest.base and every
	/// _get_ accessor adds a pfield.
	/// </summary>
	internal static System.Boolean ReflectClass(System.String ClassName, Obgen.Type dest)
	{
		if (Obgen.Obgen.LogLevel > 0)
		{
			System.Console.Write("Reflect class: ");
			System.Console.Write(ClassName);
		}
		System.Type sysType;
		sysType = OldGetType(ClassName);
		if (sysType == null)
		{
			if (Obgen.Obgen.LogLevel > 0)
			{
				System.Console.WriteLine(" not found.");
			}
			return false;
		}
		if (Obgen.Obgen.LogLevel > 0)
		{
			System.Console.WriteLine(" found.");
		}
		if (!sysType.IsPublic)
		{
			S.Mark(Conc("cannot load '", ClassName, "', (not exported)"));
			return false;
		}
		System.Type varType;
		System.Reflection.MethodInfo[] methods;
		System.Reflection.MethodInfo method;
		System.Reflection.ConstructorInfo[] ctors;
		System.Reflection.FieldInfo field;
		System.Reflection.FieldInfo[] fields;
		System.Reflection.ConstructorInfo ctor;
		System.Int32 i;
		Obgen.Type methType;
		Obgen.Obj oldScope, o = null, constructor = null, tmpObj = null;
		Obgen.Obj procObj = null;
		System.Boolean eList = false;
		System.Text.StringBuilder sBuilder;
		System.String getPrefix = null, setPrefix, symbId;
		System.Reflection.Assembly asm = System.Reflection.Assembly.GetAssembly(sysType);
		System.String assemblyName = asm.GetName().Name;
		if (! UsedAssemblies.Contains(assemblyName))
			UsedAssemblies.Add(assemblyName, asm);
		
		// TopScope must be restored on every return after this point; all of them are at the end.
		oldScope = TopScope;
		TopScope = dest.link;
		dest.isDef = false;
		if (sysType.IsEnum)
		{
			varType = System.Enum.GetUnderlyingType(sysType);
			if (varType == Int32)
			{
                fields = sysType.GetFields();
                for (i = 0; i <= fields.Length - 1; i++)
                {
                    field = fields[i];
                    if ((field.IsPublic) && (field.IsLiteral))
                    {
                        NewObj(ref tmpObj, ILName(field.Name), Obgen.Obgen.con);
                        // Literal fields are static, so GetValue ignores the object it is given.
                        tmpObj.val = System.Convert.ToInt32(field.GetValue(field));
                        tmpObj.type = dest;
                    }
                }
			}
			else
			{
				S.Mark(Conc("underlying type ", varType.FullName, " of enum ", sysType.FullName, " not supported."));
			}
			dest.form = Obgen.Obgen.Enum;
		}
		else
		{
			if (sysType.IsValueType)
            {
				dest.kind = Obgen.Obgen.record;
            }
			else
            {
				dest.kind = Obgen.Obgen.reference;
            }
			if (sysType.IsSubclassOf(Delegate))
            {
				dest.form = Obgen.Obgen.Delegate;
            }
			dest.isSealed = sysType.IsSealed;
			dest.isAbstract = sysType.IsAbstract;
			dest.isIntf = sysType.IsInterface;
			ctors = sysType.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
			for (i = 0; i <= ctors.Length - 1; i++)
			{
				ctor = ctors[i];
				// Only public constructors named .ctor are imported; a static constructor is named
				// .cctor.
				if ((ctor.IsPublic) && (ctor.Name.CompareTo(".ctor") == 0))
				{
					methType = new Obgen.Type();
					methType.@base = Obgen.Obgen.voidType;
					methType.kind = dest.kind;
					methType.form = Obgen.Obgen.Signature;
					OpenScope();
					methType.link = TopScope;
					// Head mode proc marks a constructor's parameter scope, which CheckTypes
					// compares under exact matching.
					TopScope.mode = Obgen.Obgen.proc;
					ImportParList(ctor.GetParameters(), 1); // after SELF, as in the constructors declared here
					Obgen.Obgen.MetaSignature(ref methType.val, TopScope, methType.@base, (ClassName + "\0").ToCharArray(), (assemblyName + "\0").ToCharArray(), (ctor.Name + "\0").ToCharArray());
					CloseScope();
					NewProc(ref constructor, ref eList, ".ctor", methType, dest.link);
				}
			}

            // Accessor names follow _get_<class>_<field> and _set_<class>_<field>, with dots of
            // the class turned into underscores. For class A.B and field x that gives _get_A_B_x,
            // the same names GenDefVarAccessors generates.
            symbId = ClassName.Replace('.', '_');
            sBuilder = new System.Text.StringBuilder("_get_", 100);
            sBuilder.Append(symbId).Append('_');
            getPrefix = sBuilder.ToString();
            sBuilder = new System.Text.StringBuilder("_set_", 100);
            sBuilder.Append(symbId).Append('_');
            setPrefix = sBuilder.ToString();
			methods = sysType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
			for (i = 0; i <= methods.Length - 1; i++)
			{
				method = methods[i];
				if (method.IsPublic)
				{
					methType = new Obgen.Type();
					methType.@base = GetType(method.ReturnType);
					methType.kind = dest.kind;
					methType.form = Obgen.Obgen.Signature;
					OpenScope();
					methType.link = TopScope;
					methType.isStatic = method.IsStatic;
					methType.isAbstract = method.IsAbstract;
					methType.isFinal = method.IsFinal;
					methType.isVirtual = method.IsVirtual;
					symbId = ILName(method.Name);
					methType.isAccessor = (symbId.StartsWith(getPrefix) || symbId.StartsWith(setPrefix));
					if (method.IsStatic)
					{
						ImportParList(method.GetParameters(), 0);
					}
					else
					{
						ImportParList(method.GetParameters(), 1);
					}
					Obgen.Obgen.MetaSignature(ref methType.val, TopScope, methType.@base, (ClassName + "\0").ToCharArray(), (assemblyName + "\0").ToCharArray(), (symbId + "\0").ToCharArray());
					CloseScope();
					// A method whose exact signature is already in the scope is not entered twice.
					if (!FindProc(ref procObj, TopScope, (symbId + "\0").ToCharArray(), methType, EDecl))
					{
						NewProc(ref constructor, ref eList, symbId, methType, dest.link);
					}
				}
			}
			fields = sysType.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Static);
			for (i = 0; i <= fields.Length - 1; i++)
			{
				field = fields[i];
				if (field.IsPublic)
				{
					// The marker field only sets isDef and is not declared as a member.
					if (field.IsStatic && (field.Name.CompareTo("$OberonDefinition") == 0))
					{
						dest.isDef = true;
					}
					else
					{
						if (field.IsLiteral)
						{
							NewObj(ref o, ILName(field.Name), Obgen.Obgen.con);
							varType = field.FieldType;
							// Only Int32, Char and Byte literals become integer constants and
							// Double literals real constants; any other type is reported and
							// printed.
							if ((varType == Int32) || (varType == Char) || (varType == Byte))
							{
								o.val = System.Convert.ToInt32(field.GetValue(field));
							}
							else if (varType == Double)
							{
								o.realVal = System.Convert.ToDouble(field.GetValue(field));
							}
							else
							{
								S.Mark(Conc("assembly ", assemblyName, ": class ", ClassName, ": other fields than int32, byte or char not implemented"));
								System.Console.Write(varType.Name);
								System.Console.Write(" ");
								Obgen.Obgen.PrintType(GetType(varType), 0);
							}
						}
						else if (field.IsStatic)
						{
							// Static fields get the negated mode -fld. Code that doesn't care
							// about static versus instance takes Math.Abs of the mode.
							NewObj(ref o, ILName(field.Name), - Obgen.Obgen.fld);
						}
						else
						{
							NewObj(ref o, ILName(field.Name), Obgen.Obgen.fld);
						}
						o.type = GetType(field.FieldType);
                        // Integer constants within 0..255 are typed BYTE, as Factor does for
                        // number literals, so they may be assigned to BYTE variables.
                        if (o.mode == Obgen.Obgen.con && o.type == Obgen.Obgen.intType && o.val>=0 && o.val <= 255)
                        {
                            o.type = Obgen.Obgen.byteType;
                        }
						Obgen.Obgen.SetVal(o, ClassName, "", assemblyName, 0);
					}
				}
			}
		}
		if (dest.isDef == true) // take variable accessors from interface
		{
			if (!ImportClass(ClassName + "I", ref dest.@base))
			{
				S.Mark(Conc("interface for definition ", ClassName, " not found."));
			}
			tmpObj = TopScope.next;
			while (tmpObj != Guard)
			{
				// Each imported getter _get_<class>_x yields a pfield x typed by the getter's
				// result, so definition variables can be named directly.
				if ((tmpObj.mode == Obgen.Obgen.proc) && (tmpObj.type.form == Obgen.Obgen.Signature) && (tmpObj.name.StartsWith(getPrefix)))
				{
					symbId = tmpObj.name.Substring(getPrefix.Length);
					NewObj(ref o, symbId, Obgen.Obgen.pfield);
					o.type = tmpObj.type.@base;
				}
				tmpObj = tmpObj.next;
			}
		}
		
		TopScope = oldScope;
		return true;
	}

	/// <summary>
	/// Looks className up, and when it has no dot and isn't found, retries it as Name.Name, the
	/// class a compiled module puts its members in. For example "Out" is retried as "Out.Out".
	/// className is left as the last form tried.
	/// </summary>
	internal static System.Type SysTypeForName(ref System.String className)
	{
		System.Type sysType;
		sysType = OldGetType(className);
		if ((sysType == null) && (className.IndexOf('.') == - 1))
		{
			className = Conc(className, ".", className);
			sysType = OldGetType(className);
		}
		return sysType;
	}
	
	/// <summary>
	/// Returns the IL-form name, the short name of the defining assembly, record for value types
	/// and reference otherwise, and whether the type is sealed.
	/// </summary>
	internal static void GetSysTypeInfo(System.Type sysType, ref System.String className, ref System.String assemblyName, ref System.Int32 typeKind, ref System.Boolean isSealed)
	{
		className = FixedTypeName(sysType);
		assemblyName = System.Reflection.Assembly.GetAssembly(sysType).GetName().Name;
		if (sysType.IsValueType)
        {
			typeKind = Obgen.Obgen.record;
        }
		else
        {
			typeKind = Obgen.Obgen.reference;
        }
		isSealed = sysType.IsSealed;
	}

	/// <summary>
	/// Makes a .NET type available in dest. A type already registered is returned as it is.
	/// Otherwise dest is implemented, typed and named, registered under its IL name, and then
	/// filled by ReflectClass. Registering first lets member types that refer back to this class
	/// resolve through GetRegisteredType to the same entry. The result is false only when
	/// reflection can't find the type.
	/// </summary>
	internal static System.Boolean ImportClass(System.String className, ref Obgen.Type dest)
	{
		if (Obgen.Obgen.LogLevel > 1)
		{
			System.Console.Write("ImportClass ");
			System.Console.WriteLine(className);
		}
		System.Type sysType;
		sysType = SysTypeForName(ref className);
		if (sysType != null)
		{
			if (!Obgen.Obgen.GetRegisteredType(className, ref dest))
			{
				if (Obgen.Obgen.LogLevel > 1)
				{
					System.Console.WriteLine("  not registered");
				}
				System.String assemblyName = null;
				System.Int32 typeKind = 0;
				System.Boolean isSealed = false;
				GetSysTypeInfo(sysType, ref className, ref assemblyName, ref typeKind, ref isSealed);
				Obgen.Obgen.ImplementForwardType(className, ref dest);
				dest.kind = typeKind;
				dest.form = typeKind == Obgen.Obgen.record ? Obgen.Obgen.Record : Obgen.Obgen.Object;
				dest.isSealed = isSealed;
				if (dest.val == 0)
					Obgen.Obgen.SetTypeName(dest, className, assemblyName);
				Obgen.Obgen.RegisterType(className, dest);
				if (!ReflectClass(className, dest))
					System.Console.WriteLine("### Oberon.ImportClass: fatal error");
			}
			if (Obgen.Obgen.LogLevel > 1)
			{
				System.Console.WriteLine("  ImportClass done.");
			}
			return true;
		}
		if (Obgen.Obgen.LogLevel > 1)
		{
			System.Console.WriteLine("  ImportClass done. got sysType");
		}
		return false;
	}
	
	/// <summary>
	/// Completes a type entered as a forward import. When Obgen knows its name, it is implemented,
	/// registered and filled by ReflectClass, and isFwdImport is cleared so this happens once.
	/// Callers check isFwdImport before calling.
	/// </summary>
	internal static void  ImportForwardType(Obgen.Type t)
	{
		System.String typeName;
		typeName = null;
		if (Obgen.Obgen.GetForwardTypeName(t, ref typeName))
		{
			if (Obgen.Obgen.LogLevel > 1)
			{
				System.Console.Write("ImportForwardType ");
				System.Console.WriteLine(typeName);
			}
			Obgen.Obgen.ImplementForwardType(typeName, ref t);
			Obgen.Obgen.RegisterType(typeName, t);
			if (! ReflectClass(typeName, t))
				System.Console.WriteLine("### Oberon.ImportForwardType: fatal error");
			t.isFwdImport = false;
		}
	}
	
	// if an alias is declared, returns the alias obj
	// otherwise the object itself
	internal static void  QualIdent(ref Obgen.Obj obj, ref Obgen.Obj prevObj, ref System.String fullName)
	{
		// Reads a dotted name starting at the current identifier. It returns the object in obj,
		// the object one level above in prevObj (Guard for a one-part name) and the full name in
		// fullName. The first part is searched in every visible scope, and when it is unknown but
		// followed by '.' it is created as a namespace in TopScope. Later parts are found in the
		// previous part's member scope; outside interfaces missing ones are created by reflection
		// or as namespaces. Each step prefers an ObjScope entry named by the full name.
		prevObj = Guard;
		// resolve or create new outermost identifier
		System.String name;
		System.String n, ident, ffident;
		Obgen.Obj scope = TopScope;
		System.Reflection.Assembly asm;
		
		name = S.str;
		FindObj(ref obj, S.str, ref scope);
		
		S.Next();
		if (obj == Guard)
		{ // ident missing
			if (S.sym == Scanner.period)
			{ // add new namespace
				obj = new Obgen.Obj();
				obj.name = name;
				obj.mode = Obgen.Obgen.mdl;
				obj.type = Obgen.Obgen.voidType; // to avoid NIL pointers
				obj.type = new Obgen.Type();
				obj.type.link = NewScope(TopScope);
				obj.next = TopScope.next;
				TopScope.next = obj;
			}
			else if (!InInterface)
				S.Mark(Conc("undefined identifier '", name, "'"));
		}
		
		// resolve or create inner identifier(s)
		Obgen.Obj nmSp = null;
		Obgen.Type existingType = null;
		System.Type sysType;
		System.Int32 typeKind = 0;
		System.Boolean isSealed = false;
		System.String asmName = null;
		// Only namespaces, types and definitions have member scopes to walk into.
		if ((obj.mode == Obgen.Obgen.mdl) || (obj.mode == Obgen.Obgen.typ) || (obj.mode == Obgen.Obgen.mthp))
		{
			scope = obj.type.link;
			ident = ".";
			while ((S.sym == Scanner.period) && ((obj.mode == Obgen.Obgen.mdl) || (obj.mode == Obgen.Obgen.typ) || (obj.mode == Obgen.Obgen.mthp)))
			{
				S.Next();
				if (S.sym != Scanner.ident)
				{
					S.MarkAlways("ident. expected");
					n = "_noIdent_";
				}
				else
				{
					n = S.str;
				}
				// The separator turns from '.' to '/' once the name reaches a type, giving IL
				// nested-type form. For a.B.c with B a type the name grows from a to a.B to a.B/c.
				name = name + ident + n;
				prevObj = obj;
				S.Next();
				// In .itf files only existing entries are followed. A missing part sets obj to
				// Guard, whose mode ends the walk.
				if (InInterface)
				{
					if (Find(ref obj, n, scope))
					{
						// interface instanciates all objects as public
						scope = obj.type.link;
					}
				}
				else if (S.sym == Scanner.period)
				{ // ident. has following ident.
					// A part followed by another dot is reused when it exists, and its members are
					// reflected now if it was only a forward import. When new, it becomes an
					// imported class if reflection finds the dotted name so far, and a namespace
					// otherwise.
					if (GetOrCreateObj(n, scope, ref obj))
					{
						if (obj.type.isFwdImport)
						{
							ImportForwardType(obj.type);
						}
					}
					else if (ImportClass(name, ref obj.type))
					{ // belongs to assembly
						obj.mode = Obgen.Obgen.typ;
					}
					else
					{
						obj.mode = Obgen.Obgen.mdl;
						obj.type = new Obgen.Type();
						obj.type.link = NewScope(scope);
					}
					scope = obj.type.link;
				}
				else if (!Find(ref obj, n, scope))
				{
					// A final part that is missing is looked up by the full dotted name, first
					// among registered types and then by reflection. A public reflected type is
					// added as a forward type without reading its members yet. GetForwardType is
					// told whether the type has the IsOberonForDotNetRecordType field that Record
					// writes.
					ffident = name;
					if (Obgen.Obgen.GetRegisteredType(ffident, ref existingType))
					{
						AppendObj(ref obj, n, Obgen.Obgen.typ, scope);
						obj.type = existingType;
					}
					else
					{
						sysType = SysTypeForName(ref ffident);
						if (sysType != null && sysType.IsPublic)
						{
							GetSysTypeInfo(sysType, ref ffident, ref asmName, ref typeKind, ref isSealed);
							AppendObj(ref obj, n, Obgen.Obgen.typ, scope);
							System.Boolean ok = Obgen.Obgen.GetForwardType(ffident, asmName, typeKind, (sysType.GetField("IsOberonForDotNetRecordType") != null), ref obj.type);
							obj.type.isDef = IsOberonDef(sysType);
							if (IsEnumType(sysType))
							{
								obj.type.form = Obgen.Obgen.Enum;
							}
							obj.type.isSealed = isSealed;
							asm = System.Reflection.Assembly.GetAssembly(sysType);
							if (!UsedAssemblies.Contains(asmName))
								UsedAssemblies.Add(asmName, asm);
						}
						else
						{
							S.Mark(Conc("undefined identifier '", ffident, "'"));
						}
					}
				}
				
				// The lookup uses the whole dotted name, so it only matches an entry of ObjScope
				// named that way, such as the mthp entries ImplementsList declares for implemented
				// definitions.
				if (Find(ref nmSp, name, ObjScope))
				{
					// if ObjScope contains a type definition we do the same as Ident does
					obj = nmSp;
					scope = obj.type.link;
				}
				
				if (obj.mode == Obgen.Obgen.typ)
				{
					ident = "/";
				}
			}
		}
		fullName = name;
	}
	
	/// <summary>
	/// Applies the selectors after a designator to x in a loop. [i, j] indexes arrays one dimension
	/// per index. On a procedure signature the call goes to ProcedureCall. T(v) casts v when x
	/// names a type or a definition, and .f selects a member of an object or record. viaInstanceRef
	/// and viaTypeRef tell ProcedureCall how the callee was reached. A member access sets the
	/// instance flag, and a call clears both.
	/// </summary>
	internal static void  Selector(ref Obgen.Item x, System.Boolean viaInstanceRef, System.Boolean viaTypeRef)
	{
		Obgen.Obj obj = null;
		Obgen.Item y = null;
		while ((S.sym == Scanner.lbrak) || (S.sym == Scanner.period) || (S.sym == Scanner.lparen) || (S.sym == Scanner.lbrace))
		{
			if (S.sym == Scanner.lbrak)
			{
				// CIL element access takes the array beneath the index on the stack, so the array
				// is loaded before the index is parsed.
				Obgen.Obgen.Load(x);
				x.dimension = 0;
				System.Int32 sym;
				do 
				{
					S.Next();
					Expression(ref y);
					if (x.type.form == Obgen.Obgen.Array)
					{
						if (y.type.form != Obgen.Obgen.Integer)
						{
							S.Mark("not an integer");
						}
						else if (y.mode == Obgen.Obgen.Const)
						{
							// Constant indices are checked at compile time: negative ones always,
							// and for a fixed-length array those not below its length. For ARRAY
							// 10 OF INTEGER the index 10 is rejected.
							if ((y.val < 0) || ((x.type.val != - 1) && (y.val >= x.type.val)))
							{
								S.Mark("index out of range");
							}
						}
						Obgen.Obgen.Load(y);
						x.mode = Obgen.Obgen.elem;
						x.type = x.type.next;
						x.dimension = x.dimension + 1;
					}
					else
					{
						S.Mark("not an array");
					}
					// A comma goes on with the next dimension, as if "][" had been written.
					if (S.sym == Scanner.comma)
					{
						sym = Scanner.lbrak;
					}
					else
					{
						Eat(Scanner.rbrak);
						sym = S.sym;
					}
				}
				while (sym == Scanner.lbrak);
				// Fewer indices than dimensions leave an array type, which is reported.
				if (x.type.form == Obgen.Obgen.Array)
				{
					S.Mark("smaller than array rank");
				}
			}
			else if (x.type.form == Obgen.Obgen.Signature)
			{
				ProcedureCall(ref x, viaInstanceRef, viaTypeRef);
				viaInstanceRef = false;
				viaTypeRef = false;
			}
			else if ((x.obj.mode == Obgen.Obgen.typ) || (x.obj.type.isDef))
			{
				// in .NET you can cast to any known type
				Eat(Scanner.lparen);
				Factor(ref y);
				if (Obgen.Obgen.LogLevel > 1)
				{
					System.Console.Write("y.val -> ");
					System.Console.WriteLine(Obgen.Obgen.GetString(y.val));
				}
				if ((x.type.isDef) && (x.type.@base != null))
					Obgen.Obgen.LoadAndCast(ref y, x.type.@base);
				else
					Obgen.Obgen.LoadAndCast(ref y, x.type);
				x = Obgen.Obgen.CloneItem(y);
				if (Obgen.Obgen.LogLevel > 1)
				{
					System.Console.Write("x.val -> ");
					System.Console.WriteLine(Obgen.Obgen.GetString(x.val));
				}
				Eat(Scanner.rparen);
			}
			else if ((x.type.form == Obgen.Obgen.Object) || (x.type.form == Obgen.Obgen.Record))
			{
				if (S.sym != Scanner.period)
					S.MarkSym(Scanner.period);
				S.Next();
				if (S.sym == Scanner.ident)
				{
					// objType with an empty member list has no fields to select.
					if ((x.type == Obgen.Obgen.objType) && (x.type.link == Guard))
					{
						S.Mark("generic type object has no fields");
					}
					else
					{
						if (x.type.isFwdImport)
						{
							ImportForwardType(x.type);
						}
						if (!Find(ref obj, S.str, x.type.link))
						{
							S.Mark(Conc("undefined '", S.str, "'"));
						}
						if (Obgen.Obgen.LogLevel > 5)
						{
							System.Console.Write("x.type -> ");
							System.Console.WriteLine(x.type.fullName);
							System.Console.Write("obj: ");
							System.Console.Write(obj.name);
							System.Console.Write(" mode=");
							System.Console.WriteLine(obj.mode);
							PrintScope(x.type.link, 0, 1);
						}
						S.Next();
						Obgen.Obgen.Member(ref x, obj);
						viaInstanceRef = true;
						viaTypeRef = false;
					}
				}
				else
					S.Mark("ident? [Selector]");
			}
			else
			{
				S.Mark("invalid selector");
				S.Next();
			}
		}
	}
	
	/// <summary>
	/// Parses one set element, a single integer or a range a..b, and turns it into a set. Bounds
	/// that aren't constant are loaded, so the set is built at run time.
	/// </summary>
	internal static void  SetElement(ref Obgen.Item x)
	{
		Obgen.Item y = null;
		Expression(ref x);
		if (System.Math.Abs(x.mode) != Obgen.Obgen.Const)
			Obgen.Obgen.Load(x);
		if (S.sym == Scanner.upto)
		{
			Eat(Scanner.upto);
			Expression(ref y);
			if (System.Math.Abs(y.mode) != Obgen.Obgen.Const)
				Obgen.Obgen.Load(y);
			Obgen.Obgen.MakeSetFromRange(ref x, ref y);
		}
		else
		{
			Obgen.Obgen.MakeSetFromInteger(ref x);
		}
	}

	/// <summary>
	/// Parses the elements inside braces, which the caller consumes, and combines them with the
	/// plus operator, set union. {1, 3..5} is {1} + {3, 4, 5}, and {} gives the empty set.
	/// </summary>
	internal static void  Set(ref Obgen.Item x)
	{
		System.Int32 op;
		Obgen.Item y = null;
		if (S.sym != Scanner.rbrace)
		{
			SetElement(ref x);
			while (S.sym == Scanner.comma)
			{
				op = Scanner.plus; // is a set union
				S.Next();
				SetElement(ref y);
				Obgen.Obgen.Op2(op, ref x, ref y);
			}
		}
		else
		{
			Obgen.Obgen.MakeEmptySet(ref x);
		}
	}
	
	/// <summary>
	/// Parses one factor into x. It may be a designator with selectors and an optional IS test, a
	/// string, char or number literal, a parenthesised expression, NOT followed by a factor, or a
	/// set. Numbers within 0..255 become BYTE constants and all others INTEGER, so small literals
	/// stay assignable to BYTE.
	/// </summary>
	internal static void  Factor(ref Obgen.Item x)
	{
		// Symbols ordered below lparen cannot start a factor; they are skipped after one error.
		if (S.sym < Scanner.lparen)
		{
			S.Mark("ident? [Factor]");
			do 
			{
				S.Next();
			}
			while (S.sym < Scanner.lparen);
		}
		Obgen.Obj obj = null, prevObj = null;
		System.Int32 sgn, str = 0;
		Obgen.Item y = null;
		System.Char[] uch;
		System.String fullName = "";
		
		if (S.sym == Scanner.ident)
		{
			QualIdent(ref obj, ref prevObj, ref fullName);
			Obgen.Obgen.MakeItem(ref x, obj);
			System.Boolean viaObjInstanceRef, viaTypeRef;
			Obgen.Type t = x.type;
			x.dimension = 0;
			// dimension counts the array levels of the designator's type, e.g. 2 for ARRAY OF
			// ARRAY OF CHAR.
			while (t.form == Obgen.Obgen.Array)
			{
				x.dimension = x.dimension + 1;
				t = t.next;
			}
			if (prevObj == Guard)
			{
				// prevObj is one level above obj
				prevObj = obj;
			}
			// The part before the last one decides how a following call was reached. An instance
			// (a mode from var to meth that isn't itself a procedure) gives an instance call, and
			// a type name that isn't a definition gives a type call. The mode's sign only marks
			// static entries, hence Math.Abs.
			sgn = System.Math.Abs(prevObj.mode);
			viaObjInstanceRef = (sgn >= Obgen.Obgen.var) && (sgn <= Obgen.Obgen.meth) && (prevObj.type.form != Obgen.Obgen.Signature);
			viaTypeRef = (prevObj.mode == Obgen.Obgen.typ) && (!prevObj.type.isDef);
			Selector(ref x, viaObjInstanceRef, viaTypeRef);
			if (S.sym == Scanner.@is)
			{
				S.Next();
				QualIdent(ref obj, ref prevObj, ref fullName);
				if ((obj.type.isDef) && (obj.type.@base != null))
				{
					obj = Obgen.Obgen.CloneObj(obj);
					obj.type = obj.type.@base;
				}
				Obgen.Obgen.MakeItem(ref y, obj);
				if ((x.type.form != Obgen.Obgen.Object) || (!((y.obj.mode == Obgen.Obgen.typ) || (y.obj.mode == Obgen.Obgen.mthp))))
					S.Mark("type object required");
				Obgen.Obgen.Relation(Scanner.@is, ref x, ref y);
			}
		}
		else if (S.sym == Scanner.@string)
		{
			Obgen.Obgen.EnterString(ref str, S.str);
			Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.strType, str);
			S.Next();
		}
		else if (S.sym == Scanner.@char)
		{
			uch = (S.str + "\0").ToCharArray();
			Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.charType, System.Convert.ToInt32(uch[0]));
			S.Next();
		}
		else if (S.sym == Scanner.num)
		{
			if ((S.val >= 0) && (S.val <= 255))
				Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.byteType, S.val);
			else
				Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.intType, S.val);
			S.Next();
		}
		else if (S.sym == Scanner.real)
		{
			Obgen.Obgen.MakeConstItem2(ref x, Obgen.Obgen.realType, S.realVal);
			if (Obgen.Obgen.LogLevel > 0)
			{
				System.Console.Write("Factor: x.realVal=");
				System.Console.WriteLine(x.realVal);
			}
			S.Next();
		}
		else if (S.sym == Scanner.lparen)
		{
			S.Next();
			Expression(ref x);
			Eat(Scanner.rparen);
		}
		else if (S.sym == Scanner.not)
		{
			S.Next();
			Factor(ref x);
			Obgen.Obgen.Op1(Scanner.not, ref x);
		}
		else if (S.sym == Scanner.lbrace)
		{
			S.Next();
			Set(ref x);
			Eat(Scanner.rbrace);
		}
		else
		{
			S.Mark("factor?");
			Obgen.Obgen.MakeItem(ref x, Guard);
		}
	}
	
	/// <summary>
	/// Parses factors joined by the multiplicative operators, from times to and in symbol order.
	/// Left operands that aren't constant are loaded before the next factor is parsed. For AND the
	/// left operand also gets Op1 first, as OR does in SimpleExpression, so its test is emitted
	/// before the right operand.
	/// </summary>
	internal static void  Term(ref Obgen.Item x)
	{
		Factor(ref x);
		Obgen.Item y = null;
		while ((S.sym >= Scanner.times) && (S.sym <= Scanner.and))
		{
			System.Int32 op = S.sym;
			S.Next();
			if (System.Math.Abs(x.mode) > Obgen.Obgen.Const)
				Obgen.Obgen.Load(x);
			if (op == Scanner.and)
				Obgen.Obgen.Op1(op, ref x);
			Factor(ref y);
			Obgen.Obgen.Op2(op, ref x, ref y);
		}
	}
	
	/// <summary>
	/// Parses terms joined by the additive operators, from plus to or. A leading minus starts from
	/// the constant 0 and is not consumed, so it becomes the loop's first operator and -a is
	/// compiled as 0 - a.
	/// </summary>
	internal static void  SimpleExpression(ref Obgen.Item x)
	{
		if (S.sym == Scanner.minus)
		{
			Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.intType, 0);
		}
		else
		{
			if (S.sym == Scanner.plus)
				S.Next();
			Term(ref x);
		}
		Obgen.Item y = null;
		while ((S.sym >= Scanner.plus) && (S.sym <= Scanner.or))
		{
			System.Int32 op = S.sym;
			S.Next();
			if (System.Math.Abs(x.mode) > Obgen.Obgen.Const)
				Obgen.Obgen.Load(x);
			// When the number after a minus has scanner value Int32.MinValue, it is added instead,
			// so -2147483648 ends as 0 + Int32.MinValue. A multiplicative operator following it is
			// reported as overflow, since the literal has no positive form.
			if ((S.val == System.Int32.MinValue) && (S.sym == Scanner.num) && (op == Scanner.minus))
			{
				Factor(ref y);
				if ((S.sym >= Scanner.times) && (S.sym <= Scanner.and))
					S.Mark("overflow");
				op = Scanner.plus;
			}
			else if (op == Scanner.or)
			{
				Obgen.Obgen.Op1(op, ref x);
				Term(ref y);
			}
			else
			{
				Term(ref y);
			}
			Obgen.Obgen.Op2(op, ref x, ref y);
		}
	}
	
	/// <summary>
	/// Parses a simple expression and at most one relation from eql to in. The right operand's code
	/// goes through the put buffer, which is enabled only while that operand is parsed, and
	/// Relation then combines both sides.
	/// </summary>
	internal static void  Expression(ref Obgen.Item x)
	{
		SimpleExpression(ref x);
		Obgen.Item y = null;
		if ((S.sym >= Scanner.eql) && (S.sym <= Scanner.@in))
		{
			System.Int32 relation = S.sym;
			S.Next();
			Obgen.Obgen.Load(x);
			Obgen.Obgen.EnablePutBuffer();
			SimpleExpression(ref y);
			Obgen.Obgen.DisablePutBuffer();
			Obgen.Obgen.Relation(relation, ref x, ref y, true);
		}
	}
	
	/// <summary>
	/// Accepts only a constant result. Otherwise it reports the error and substitutes INTEGER 1, so
	/// array sizes, CASE labels and FOR steps can carry on.
	/// </summary>
	internal static void  ConstExpression(ref Obgen.Item x)
	{
		Expression(ref x);
		if (x.mode != Obgen.Obgen.Const)
		{
			Obgen.Obgen.PrintItem(x, 0);
			S.Mark("not constant");
			x.mode = Obgen.Obgen.Const;
			x.type = Obgen.Obgen.intType;
			x.val = 1;
		}
	}
	
	/// <summary>
	/// Parses one actual parameter and matches it with the next formal one. Each actual's type is
	/// appended to tp.link, so the call's signature so far can be matched again. NIL passed to a
	/// procedure parameter becomes integer 0. If the formal doesn't accept the value, a call with
	/// sigReq casts it to the formal type. Otherwise FindProc with PCall seeks another overload
	/// that accepts the arguments read so far, switches x to it, and moves fpar to the same
	/// position in the new list.
	/// </summary>
	internal static void  Param(ref Obgen.Type tp, ref Obgen.Item x, ref Obgen.Obj scope, ref Obgen.Obj obj, ref Obgen.Obj apar, ref Obgen.Obj fpar)
	{
		Obgen.Item y = null;
		Expression(ref y);
		apar.next = new Obgen.Obj();
		apar = apar.next;
		apar.type = y.type;
		apar.mode = Obgen.Obgen.var;
		apar.next = Guard;
		fpar = fpar.next;
		// A null base lets CheckTypes accept any result type while overloads are compared.
		tp.@base = null;
		if (CheckAssign(fpar.type, y.type))
		{
			if ((fpar.type.form == Obgen.Obgen.Signature) && (y.type == Obgen.Obgen.nilType))
			{
				Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
			}
			Obgen.Obgen.LoadPar(fpar, ref y);
		}
		else if (x.sigReq)
		{
			Obgen.Obgen.LoadAndCast(ref y, fpar.type);
			Obgen.Obgen.LoadPar(fpar, ref y);
		}
		else if (FindProc(ref obj, scope, (x.obj.name + "\0").ToCharArray(), tp, PCall))
		{
			obj = obj.next;
			Obgen.Obgen.MakeItem(ref x, obj);
			apar = tp.link;
			fpar = x.type.link;
			while (apar.next != Guard)
			{
				apar = apar.next;
				fpar = fpar.next;
			}
			Obgen.Obgen.LoadPar(fpar, ref y);
		}
		else
			S.Mark("overloading not found [param]");
	}
	
	/// <summary>
	/// Parses the arguments up to the closing parenthesis and consumes it. fpar starts on the entry
	/// before x's first parameter, skipping non-parameter entries, and Param advances it once per
	/// argument. Formal parameters left over mean too few arguments, unless another overload
	/// accepts the arguments under CCall. With exactly enough arguments, a second overload that
	/// also accepts them makes the call ambiguous unless a signature was given.
	/// </summary>
	internal static void  ParamList(ref Obgen.Item x, Obgen.Obj scope)
	{
		Obgen.Type tp = new Obgen.Type();
		tp.form = Obgen.Obgen.Signature;
		tp.@base = null;
		tp.link = new Obgen.Obj();
		tp.link.next = Guard;
		Obgen.Obj fpar;
		Obgen.Obj obj = x.obj;
		Obgen.Obj apar = tp.link;
		
		fpar = x.type.link;
		while ((fpar.next != Guard) && (fpar.next.mode != Obgen.Obgen.var) && (fpar.next.mode != Obgen.Obgen.varPar))
			fpar = fpar.next;
		
		if (S.sym != Scanner.rparen)
		{
			Param(ref tp, ref x, ref scope, ref obj, ref apar, ref fpar);
			while (S.sym == Scanner.comma)
			{
				S.Next();
				Param(ref tp, ref x, ref scope, ref obj, ref apar, ref fpar);
			}
		}
		
		fpar = fpar.next;
		if (S.sym != Scanner.rparen)
		{
			S.Mark(") or , ?");
		}
		else if ((fpar.mode != Obgen.Obgen.var) && (fpar.mode != Obgen.Obgen.varPar))
		{
			if (!x.sigReq)
			{
				// Resumes the search after the chosen overload; any further match means the call
				// is ambiguous.
				if (FindProc(ref obj, null, (x.obj.name + "\0").ToCharArray(), tp, CCall))
				{
					S.Mark("provide signature or cast generic type(s)");
				}
			}
		}
		else
		{
			if (x.sigReq || (!FindProc(ref obj, scope, (x.obj.name + "\0").ToCharArray(), tp, CCall)))
			{
				S.Mark("too few parameters");
			}
			else
				Obgen.Obgen.MakeItem(ref x, obj.next);
		}
		S.Next();
	}
	
	/// <summary>
	/// Parses an explicit signature {(T1, VAR T2): R} after a procedure name, the opening brace
	/// already consumed, then the closing brace. A missing result means void. For NEW's constructor
	/// the signature is only stored in x.type, for the caller to match against the object's
	/// constructors. Otherwise the overload with exactly these types is chosen with ECall. x is
	/// marked sigReq afterwards.
	/// </summary>
	internal static void  Signature(ref Obgen.Item x, Obgen.Obj scope, System.Boolean isCtor)
	{
		Obgen.Type tp = new Obgen.Type();
		System.String oName;
		tp.form = Obgen.Obgen.Signature;
		tp.next = null;
		Obgen.Obj obj = new Obgen.Obj();
		tp.link = obj;
		if (isCtor)
		{
			tp.isVirtual = true;
			obj.mode = Obgen.Obgen.proc; // as the scopes of the constructors (ReflectClass, GenDefaultConstructor)
			oName = ".ctor";
		}
		else
		{
			obj.mode = x.type.link.mode;
			oName = x.obj.name;
		}
		Eat(Scanner.lparen);
		while (S.sym != Scanner.rparen)
		{
			obj.next = new Obgen.Obj();
			obj = obj.next;
			if (S.sym == Scanner.var)
			{
				S.Next();
				obj.mode = Obgen.Obgen.varPar;
			}
			else
			{
				obj.mode = Obgen.Obgen.var;
			}
			Type(ref obj.type, "", "", "", - Obgen.Obgen.meth, false, false);
			if (S.sym == Scanner.comma)
			{
				S.Next();
			}
			else if (S.sym != Scanner.rparen)
			{
				S.Mark(", or ) expected");
			}
		}
		Eat(Scanner.rparen);
		obj.next = Guard;
		if (S.sym == Scanner.colon)
		{
			S.Next();
			Type(ref tp.@base, "", "", "", - Obgen.Obgen.meth, false, false);
		}
		else
			tp.@base = Obgen.Obgen.voidType;
		if (isCtor)
		{
			x.type = tp;
		}
		else if (FindProc(ref obj, scope, (oName + "\0").ToCharArray(), tp, ECall))
		{
			Obgen.Obgen.MakeItem(ref x, obj.next);
		}
		else
		{
			S.Mark("no procedure matches signature");
		}
		Eat(Scanner.rbrace);
		x.sigReq = true;
	}
	
	/// <summary>
	/// Compiles a call. Built-in procedures have type sprocType and are told apart by x.val, the
	/// code g entered for them, and each is parsed and generated inline. Other procedures may get a
	/// receiver loaded, an explicit signature, the argument list through ParamList, and static or
	/// instance checks before the call is emitted. Built-ins used as statements leave x.type as
	/// voidType, which StatSequence expects of a call statement.
	/// </summary>
	internal static void  ProcedureCall(ref Obgen.Item x, System.Boolean viaInstanceRef, System.Boolean viaTypeRef)
	{
		Obgen.Obj top, obj = null;
		Obgen.Item y = null, z = null;
		Obgen.Type rt;
		System.Int32 len, n;
		System.Boolean hasPar = false;
		System.Boolean pl;
		Obgen.Obj prevObj2 = null;
		System.String fn = "";
		
		if (x.type == Obgen.Obgen.sprocType)
		{
			// NEW may carry a {signature} choosing the constructor; it comes before the
			// parenthesis.
			if (x.val == Obgen.Obgen.NEW)
			{
				y = new Obgen.Item();
				if (S.sym == Scanner.lbrace)
				{
					S.Next();
					Signature(ref y, x.type.link, true);
					hasPar = true;
				}
				else
				{
					hasPar = false;
				}
			}
			
			Eat(Scanner.lparen);
			
			switch (x.val)
			{
				
				case Obgen.Obgen.NEW: // NEW
					Factor(ref x); 
					if (x.type.isFwdImport)
						ImportForwardType(x.type);
					// NEW(p, args) on an object type picks a constructor and parses its arguments.
					// The constructor comes from the explicit signature, or otherwise is the first
					// .ctor, which is rejected when it needs a signature. The new object is stored
					// into p.
					if (x.type.form == Obgen.Obgen.Object)
					{
						Obgen.Obgen.PrepStore(ref x);
						if (x.type != Obgen.Obgen.objType)
						{
							if (S.sym == Scanner.comma)
								S.Next();
							top = x.type.link;
							if (hasPar)
							{
								if (!FindProc(ref obj, top, (".ctor" + "\0").ToCharArray(), y.type, ECall))
									S.Mark("no constructor with this signature");
								y.obj = obj.next;
								y.val = obj.next.val;
							}
							else
							{
								if (!Find(ref obj, ".ctor", top))
									S.Mark("no constructor found at current protection level");
								Obgen.Obgen.MakeItem(ref y, obj);
								if (obj.sigReq && !hasPar)
									S.Mark("signature required");
							}
							ParamList(ref y, top);
						}
						else
						{
							// NEW on the plain OBJECT type uses the item's base type and takes no
							// constructor arguments.
							Eat(Scanner.rparen);
							y = Obgen.Obgen.CloneItem(x);
							y.type = y.type.@base;
						}
						Obgen.Obgen.New(ref y);
						Obgen.Obgen.Store(ref x, ref y);
						x.type = Obgen.Obgen.voidType;
					}
					else if (x.type.form == Obgen.Obgen.Array)
					{
						n = 0;
						rt = x.type;
						while (rt.form == Obgen.Obgen.Array)
						{
							n++;
							rt = rt.next;
						}
						Obgen.Obgen.PrepStore(ref x);
						len = 0;
						do 
						{
							Eat(Scanner.comma);
							Expression(ref y);
							Obgen.Obgen.Load(y);
							if (y.type.form != Obgen.Obgen.Integer)
							{
								S.Mark("must be of type integer");
							}
							len++;
						}
						while (! ((len == n) || (S.sym != Scanner.comma)));
						Eat(Scanner.rparen);
						Obgen.Obgen.AllocArr(len, x, rt);
						x.type = Obgen.Obgen.voidType;
					}
					else if (x.type.form == Obgen.Obgen.Delegate)
					{
						// NEW(d, proc) builds a delegate from a procedure. A procedure of the
						// module's object scope that isn't static gets SELF pushed as its target
						// first.
						Obgen.Obgen.PrepStore(ref x);
						if (Obgen.Obgen.LogLevel > 1)
						{
							System.Console.WriteLine("delegate");
						}
						pl = Find(ref obj, ".ctor", x.type.link);
						y.obj = obj.next;
						y.val = obj.next.val;
						Obgen.Obgen.MakeItem(ref y, obj);
						Eat(Scanner.comma);
						Expression(ref z);
						z.mode = Obgen.Obgen.Const;
						if ((z.obj.dsc == ObjScope) && !z.type.isStatic) // a static procedure has no object
						{
							Obgen.Obgen.LoadSelf();
						}
						Obgen.Obgen.Load(z);
						Obgen.Obgen.New(ref y);
						Obgen.Obgen.Store(ref x, ref y);
						x.type = Obgen.Obgen.voidType;
						Eat(Scanner.rparen);
					}
					else
						S.Mark("not an object or dynamic array");
					break;
				
				case Obgen.Obgen.HALT: // HALT
					Expression(ref x);
					Obgen.Obgen.Halt(ref x);
					Eat(Scanner.rparen);
					x.type = Obgen.Obgen.voidType;
					break;
				
				case Obgen.Obgen.read: // READ
					while (S.sym == Scanner.ident)
					{
						Factor(ref x);
						Obgen.Obgen.PrepStore(ref x);
						Obgen.Obgen.Read(ref x, ref y);
						Obgen.Obgen.Store(ref x, ref y);
						if (S.sym == Scanner.comma)
						{
							S.Next();
						}
					}
					Eat(Scanner.rparen);
					x.type = Obgen.Obgen.voidType;
					break;
				
				case Obgen.Obgen.write:  // WRITE
				case Obgen.Obgen.writeL: 
					 // WRITELN
					pl = false;
					// Argument lists start at any symbol that can start an expression.
					while ((S.sym == Scanner.plus) || (S.sym == Scanner.minus) || (S.sym == Scanner.lparen) || (S.sym == Scanner.lbrace) || (S.sym == Scanner.not) || (S.sym == Scanner.num) || (S.sym == Scanner.@char) || (S.sym == Scanner.@string) || (S.sym == Scanner.ident) || (S.sym == Scanner.real))
					{
						pl = true;
						Expression(ref y);
						if (y.mode == Obgen.Obgen.cjump)
						{
							Obgen.Obgen.Cond2Bool(ref y);
						}
						Obgen.Obgen.Load(y);
						// WRITELN adds the newline only after the last argument, the one not
						// followed by a comma.
						Obgen.Obgen.Write(ref y, (x.val == Obgen.Obgen.writeL) && (S.sym != Scanner.comma));
						if (S.sym == Scanner.comma)
						{
							S.Next();
						}
					}
					// With no arguments, WRITE and WRITELN both emit WriteLn.
					if (!pl)
						Obgen.Obgen.WriteLn();
					Eat(Scanner.rparen);
					x.type = x.type.@base;
					break;
				
				case Obgen.Obgen.increment: // INC
					// The designator's code is captured in the put buffer and duplicated before
					// being flushed, so it serves once as the store target and once to load the
					// old value. The step defaults to the constant 1 of x's type, so INC(i) is i
					// := i + 1.
					Obgen.Obgen.ClearPutBuffer();
					Obgen.Obgen.EnablePutBuffer();
					Factor(ref x);
					Obgen.Obgen.DisablePutBuffer();
					Obgen.Obgen.DuplicateElementsInPutBuffer();
					Obgen.Obgen.FlushPutBuffer();
					y = Obgen.Obgen.CloneItem(x);
					Obgen.Obgen.PrepStore(ref x);
					Obgen.Obgen.Load(y);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					if (S.sym == Scanner.comma)
					{
						S.Next();
						Expression(ref z);
					}
					else
					{
						z = new Obgen.Item();
						z.mode = Obgen.Obgen.Const;
						z.type = x.type;
						z.val = 1;
					}
					Obgen.Obgen.Op2(Scanner.plus, ref y, ref z);
					Eat(Scanner.rparen);
					Obgen.Obgen.Store(ref x, ref y);
					x.type = Obgen.Obgen.voidType;
					break;
				
				case Obgen.Obgen.decrement: // DEC
					// Same as INC, with subtraction.
					Obgen.Obgen.ClearPutBuffer();
					Obgen.Obgen.EnablePutBuffer();
					Factor(ref x);
					Obgen.Obgen.DisablePutBuffer();
					Obgen.Obgen.DuplicateElementsInPutBuffer();
					Obgen.Obgen.FlushPutBuffer();
					y = Obgen.Obgen.CloneItem(x);
					Obgen.Obgen.PrepStore(ref x);
					Obgen.Obgen.Load(y);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					if (S.sym == Scanner.comma)
					{
						S.Next();
						Expression(ref z);
					}
					else
					{
						z = new Obgen.Item();
						z.mode = Obgen.Obgen.Const;
						z.type = x.type;
						z.val = 1;
					}
					Obgen.Obgen.Op2(Scanner.minus, ref y, ref z);
					Eat(Scanner.rparen);
					Obgen.Obgen.Store(ref x, ref y);
					x.type = Obgen.Obgen.voidType;
					break;
				
				// LEN(a, d) gives the length of dimension d, 0 by default. A length known from the
				// type is folded into a constant, while open dimensions and System.String values
				// are measured at run time. For a of type ARRAY 5, 7 OF INTEGER, LEN(a, 1) is the
				// constant 7.
				case Obgen.Obgen.LEN: // LEN
					Factor(ref x);
					if (S.sym == Scanner.comma)
					{
						S.Next();
						ConstExpression(ref y);
						if (y.val < 0)
							S.Mark("must not be less than 0");
					}
					else
					{
						Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
					}
					Eat(Scanner.rparen);
					if (x.type.form == Obgen.Obgen.Array)
					{
						rt = x.type;
						len = 0;
						while ((rt.form == Obgen.Obgen.Array) && (len < y.val))
						{
							rt = rt.next;
							len++;
						}
						if (rt.form != Obgen.Obgen.Array)
						{
							S.Mark("greater than array rank");
						}
						else if (rt.val != - 1)
						{
							// we (the compiler) know the length of the array
							x.mode = Obgen.Obgen.Const;
							x.type = Obgen.Obgen.intType;
							x.val = rt.val;
						}
						else
						{
							Obgen.Obgen.Load(x);
							Obgen.Obgen.Len(ref x, y);
						}
					}
					else if (x.type == Obgen.Obgen.strType)
					{
						Obgen.Obgen.Load(x);
						Obgen.Obgen.Len(ref x, y);
					}
					else
					{
						S.Mark("function LEN can only be applied on types ARRAY and System.String");
					}
					break;
				
				case Obgen.Obgen.Ord: // ORD
					Expression(ref x);
					Obgen.Obgen.Load(x);
					Eat(Scanner.rparen);
					// ORD takes a CHAR, which is converted to an integer, or an enum, whose value
					// already is one; the result is typed INTEGER.
					if (x.type == Obgen.Obgen.charType)
					{
						Obgen.Obgen.ConvertCharToInt(ref x);
					}
					else if (x.type.form != Obgen.Obgen.Enum)
					{
						S.Mark("CHAR or enumeration type expected");
					}
					x.type = Obgen.Obgen.intType;
					break;
				
				case Obgen.Obgen.Chr: // CHR
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.ConvertIntToChar(ref x);
					break;
				
				case Obgen.Obgen.Abs: // ABS
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.Put(Obgen.Obgen.Abs, System.Int32.MinValue);
					break;
				
				case Obgen.Obgen.odd: // ODD
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					y = new Obgen.Item();
					y.mode = Obgen.Obgen.Const;
					y.type = x.type;
					y.val = 2;
					// ODD(n) is compiled as n MOD 2 # 0; for 7 that is 1 # 0, TRUE.
					Obgen.Obgen.Op2(Scanner.mod, ref x, ref y);
					y.mode = Obgen.Obgen.Const;
					y.val = 0;
					Obgen.Obgen.Relation(Scanner.neq, ref x, ref y);
					Eat(Scanner.rparen);
					break;
				
				case Obgen.Obgen.asm: // ASM
					// ASM("text") writes the string constant as one line of IL, unchanged.
					Expression(ref x);
					if ((x.mode != Obgen.Obgen.Const) || (x.type != Obgen.Obgen.strType))
					{
						S.Mark("string literal expected");
					}
					else
					{
						Obgen.Obgen.PutLine(x.val);
						Eat(Scanner.rparen);
					}
					x.type = Obgen.Obgen.voidType;
					break;
				
				case Obgen.Obgen.setPriority: // SETPRIORITY
					// The thread of an active object runs only after its constructor, so
					// SETPRIORITY is rejected inside NEW.
					if (IsInConstructor)
					{
						S.Mark("Thread only starts in the active object's body. Priority cannot be set in constructor!");
					}
					Obgen.Obgen.Put(Obgen.Obgen.GetCurrentThread, System.Int32.MinValue);
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.Put(Obgen.Obgen.SetThreadPriority, System.Int32.MinValue);
					x.type = Obgen.Obgen.voidType;
					break;
				
				// Codes 16 to 22 are the values g enters for SYSSTR, CHARR, ENTIER, INCL, EXCL,
				// MIN and MAX.
				case 16: // SYSSTR
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if ((x.type.form != Obgen.Obgen.Array) || (x.type.next != Obgen.Obgen.charType))
					{
						S.Mark("ARRAY OF CHAR expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.ConvertArrOfCharToSysStr(ref x);
					break;
				
				case 17: // CHARR
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type != Obgen.Obgen.strType)
					{
						S.Mark("System.String expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.ConvertSysStrToArrOfChar(ref x);
					break;
				
				case 18: // ENTIER
					Expression(ref x);
					Obgen.Obgen.Load(x);
					if (x.type != Obgen.Obgen.realType)
					{
						S.Mark("REAL expected");
					}
					Eat(Scanner.rparen);
					Obgen.Obgen.Entier(ref x);
					break;
				
				case 19: // INCL
					// INCL(s, i) is compiled as s := s + {i}, with the designator duplicated as
					// for INC; EXCL subtracts {i} instead.
					Obgen.Obgen.ClearPutBuffer();
					Obgen.Obgen.EnablePutBuffer();
					Factor(ref x);
					Obgen.Obgen.DisablePutBuffer();
					Obgen.Obgen.DuplicateElementsInPutBuffer();
					Obgen.Obgen.FlushPutBuffer();
					y = Obgen.Obgen.CloneItem(x);
					Obgen.Obgen.PrepStore(ref x);
					Obgen.Obgen.Load(y);
					if (x.type != Obgen.Obgen.setType)
					{
						S.Mark("SET expected");
					}
					Eat(Scanner.comma);
					Expression(ref z);
					Eat(Scanner.rparen);
					Obgen.Obgen.MakeSetFromInteger(ref z);
					Obgen.Obgen.Op2(Scanner.plus, ref y, ref z);
					Obgen.Obgen.Store(ref x, ref y);
					x.type = Obgen.Obgen.voidType;
					break;
				
				case 20: // EXCL
					Obgen.Obgen.ClearPutBuffer();
					Obgen.Obgen.EnablePutBuffer();
					Factor(ref x);
					Obgen.Obgen.DisablePutBuffer();
					Obgen.Obgen.DuplicateElementsInPutBuffer();
					Obgen.Obgen.FlushPutBuffer();
					y = Obgen.Obgen.CloneItem(x);
					Obgen.Obgen.PrepStore(ref x);
					Obgen.Obgen.Load(y);
					if (x.type != Obgen.Obgen.setType)
					{
						S.Mark("SET expected");
					}
					Eat(Scanner.comma);
					Expression(ref z);
					Eat(Scanner.rparen);
					Obgen.Obgen.MakeSetFromInteger(ref z);
					Obgen.Obgen.Op2(Scanner.minus, ref y, ref z);
					Obgen.Obgen.Store(ref x, ref y);
					x.type = Obgen.Obgen.voidType;
					break;
				
				case 21: // MIN
					// MIN and MAX take a type name and load its extreme value as a constant. For
					// SET they give the lowest and the highest element number, 0 and 31, typed
					// INTEGER.
					QualIdent(ref obj, ref prevObj2, ref fn);
					if (fn.CompareTo("INTEGER") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.intType;
						x.val = System.Int32.MinValue;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("BYTE") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.byteType;
						x.val = 0;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("REAL") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.realType;
						x.realVal = System.Double.MinValue;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("SET") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.intType;
						x.val = 0;
						Obgen.Obgen.Load(x);
					}
					else
					{
						S.Mark("MIN function can only be applied on INTEGER, BYTE, REAL or SET");
					}
					Eat(Scanner.rparen);
					break;
				
				case 22: // MAX
					QualIdent(ref obj, ref prevObj2, ref fn);
					if (fn.CompareTo("INTEGER") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.intType;
						x.val = System.Int32.MaxValue;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("BYTE") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.byteType;
						x.val = 255;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("REAL") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.realType;
						x.realVal = System.Double.MaxValue;
						Obgen.Obgen.Load(x);
					}
					else if (fn.CompareTo("SET") == 0)
					{
						x.mode = Obgen.Obgen.Const;
						x.type = Obgen.Obgen.intType;
						x.val = 31;
						Obgen.Obgen.Load(x);
					}
					else
					{
						S.Mark("MAX function can only be applied on INTEGER, BYTE, REAL or SET");
					}
					Eat(Scanner.rparen);
					break;
				
				default: 
					S.Mark("unknown special procedure");
					break;
				
			}
		}
		else
		{
			// Overloads are searched from the scope the procedure was declared in, or from
			// TopScope when it has none.
			if (x.obj.dsc != null)
				top = x.obj.dsc;
			else
				top = TopScope;
			if (S.sym == Scanner.lbrace)
			{
				S.Next();
				Signature(ref x, top, false);
				hasPar = true;
			}
			else
			{
				hasPar = false;
			}
			pl = false;
			// A call with no prefix to an instance procedure needs a receiver. A procedure reached
			// through a definition's delegate object is called on that object, and any other on
			// SELF. pl records that SELF was loaded, so a static overload chosen later is
			// reported.
			if ((!viaInstanceRef) && (!viaTypeRef) && (!x.type.isStatic))
			{
				if ((x.type.del != null) && (x.type.del != Guard))
				{
					Obgen.Obgen.MakeItem(ref z, x.type.del);
					Obgen.Obgen.Load(z);
				}
				else
				{
					Obgen.Obgen.LoadSelf();
					pl = true;
				}
			}
			Eat(Scanner.lparen);
			ParamList(ref x, top);

            // An instance prefix cannot reach a static procedure, nor a type prefix an instance
            // one.
            if (viaInstanceRef && x.type.isStatic)
            {
                S.Mark("cannot access a class method via an instance reference");
            }
            else if (viaTypeRef && ! x.type.isStatic)
            {
                S.Mark("cannot access an instance method via a type reference");
            }
			if (x.sigReq && !hasPar)
			{
				S.Mark("signature required");
			}
			else if (pl && x.type.isStatic)
			{
				S.Mark("signature required (2)");
			}
			// A negative signature val is reported as a forward call, and no call is emitted.
			if (x.type.val < 0)
			{
				S.Mark("forward call");
			}
			else
			{
				Obgen.Obgen.CALL(ref x);
			}
		}
	}
	
	/// <summary>
	/// Parses CASE e OF labels: statements | ... [ELSE statements] END after the CASE symbol. The
	/// selector is loaded and PutSwitch receives cases before the labels are known; its fields are
	/// filled at the end. Each label value becomes an entry of p with val = label and mode = code
	/// position, and duplicates are reported. cases.val and cases.mode track the lowest and highest
	/// label. At the end p hangs off cases.next and cases.dsc.val holds the ELSE position, or the
	/// end when there is no ELSE. Every arm ends with a jump to exitLink.
	/// </summary>
	internal static void  Case(Obgen.Type retType)
	{
		S.Next();
		System.Int32 CaseLow, CaseHigh, label, elseLink, exitLink;
		Obgen.Obj cases, p, q;
		Obgen.Item x = null;
		Expression(ref x);
		Obgen.Obgen.Load(x);
		Eat(Scanner.of);
		cases = new Obgen.Obj();
		Obgen.Obgen.PutSwitch(cases);
		elseLink = 0;
		Obgen.Obgen.FJump(ref elseLink);
		p = null;
		exitLink = 0;
		System.Boolean endsWithReturn = false;
		do 
		{
			// exitLink > 0 means an arm has been generated, so a bar separates the next one.
			if (exitLink > 0)
			{
				if (S.sym == Scanner.bar)
					Eat(Scanner.bar);
			}
			while (true)
			{
				ConstExpression(ref x);
				CaseLow = x.val;
				CaseHigh = CaseLow;
				if (S.sym == Scanner.upto)
				{
					S.Next();
					ConstExpression(ref x);
					CaseHigh = x.val;
				}
				if (CaseHigh < CaseLow)
				{
					S.Mark("impossible range");
				}
				label = CaseLow;
				while (label <= CaseHigh)
				{
					if (p == null)
					{
						// The first label sets both bounds; cases keeps the lowest label in val
						// and the highest in mode.
						cases.val = label;
						cases.mode = label;
					}
					else
					{
						if (label < cases.val)
						{
							cases.val = label;
						}
						if (label > cases.mode)
						{
							cases.mode = label;
						}
					}
					q = p;
					while (q != null)
					{
						if (q.val == label)
						{
							S.Mark("multiple definition of CASE label");
						}
						q = q.next;
					}
					// A range adds one entry per value at the head of p, so labels 3..5 end up
					// ordered 5, 4, 3.
					q = new Obgen.Obj();
					q.next = p;
					p = q;
					p.val = label;
					p.mode = Obgen.Obgen.pc;
					label = label + 1;
				}
				if (S.sym != Scanner.comma)
				{
					break;
				}
				S.Next();
			}
			Eat(Scanner.colon);
			// CREATE NEW LABEL
			Obgen.Obgen.Label(Obgen.Obgen.pc);
			StatSequence(retType, ref endsWithReturn);
			Obgen.Obgen.FJump(ref exitLink);
		}
		while (S.sym == Scanner.bar);
		cases.next = p;
		p = cases;
		p.dsc = new Obgen.Obj();
		Obgen.Obgen.FixLink(elseLink);
		if (S.sym == Scanner.@else)
		{
			Eat(Scanner.@else);
			p.dsc.val = Obgen.Obgen.pc;
			Obgen.Obgen.Label(Obgen.Obgen.pc);
			StatSequence(retType, ref endsWithReturn);
		}
		else
		{
			p.dsc.val = Obgen.Obgen.pc;
		}
		Obgen.Obgen.FixLink(exitLink);
		Eat(Scanner.end);
	}

	/// <summary>
	/// Parses statements separated by semicolons until a symbol that ends a sequence.
	/// endsWithReturn is passed in and out. Callers pass true when they need to know whether every
	/// path returns, and it stays true only if the last statement was a RETURN, or an IF whose
	/// branches, ELSE included, all end with one. Loops, CASE and other statements clear
	/// haveReturn.
	/// </summary>
	internal static void  StatSequence(Obgen.Type retType, ref System.Boolean endsWithReturn)
	{
		Obgen.Obj obj;
		Obgen.Item x = null, y = null, z, z2;
		System.Int32 L0, L1, L2;
		System.Boolean haveReturn = false, test = false;
		do  // statement
		{
			obj = Guard;
			if (S.sym < Scanner.ident)
			{
				S.Mark("statement?[1]");
				do 
				{
					S.Next();
				}
				while (S.sym < Scanner.ident);
			}
			switch (S.sym)
			{
				
				case Scanner.ident: // identifier
					haveReturn = false;
					Factor(ref x);
					// An = where := was meant is reported and then treated as :=, so parsing
					// continues.
					if (S.sym == Scanner.eql)
					{
						S.MarkSym(Scanner.becomes);
						S.sym = Scanner.becomes;
					}
					if (S.sym == Scanner.becomes)
					{
						// we must not store into a constant or callee
						Obgen.Obgen.PrepStore(ref x);
						S.Next();
						Expression(ref y);
						if (y.mode == Obgen.Obgen.cjump)
						{
							Obgen.Obgen.Cond2Bool(ref y);
						}
						// Assigning to a procedure variable: NIL becomes integer 0, and any other
						// right side must name a procedure whose overload matches the variable's
						// signature exactly.
						if ((System.Math.Abs(x.mode) > Obgen.Obgen.Const) && (x.type.form == Obgen.Obgen.Signature))
						{
							if (y.type == Obgen.Obgen.nilType)
							{
								Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
							}
							else
							{
								if (!FindProc(ref obj, TopScope, (y.obj.name + "\0").ToCharArray(), x.type, ECall))
								{
									S.Mark("procedure types must match exactly");
								}
								y.type = obj.next.type;
							}
						}
						else if (!CheckAssign(x.type, y.type))
						{
							S.Mark("incompatible assignment");
						}
						else if ((x.type == Obgen.Obgen.objType) && (y.type != Obgen.Obgen.objType))
						{
							Obgen.Obgen.LoadAndCast(ref y, x.type);
						}
						Obgen.Obgen.LoadAndConv(ref y, x.type);
						Obgen.Obgen.Store(ref x, ref y);
					}
					else if (x.type != Obgen.Obgen.voidType)
					{
						// A designator used as a statement must leave voidType, as a call of a
						// procedure without result does; a function call whose result is unused is
						// rejected.
						S.Mark("illegal statement or procedure call of a function");
					}
					break;
				
				case Scanner.@if: // IF
					haveReturn = false;
					S.Next();
					Expression(ref x);
					Obgen.Obgen.CJump(ref x);
					Eat(Scanner.then);
					// haveReturn starts true and each branch's StatSequence ANDs its own result
					// in, so it stays true only when every branch returns.
					haveReturn = true;
					StatSequence(retType, ref haveReturn);
					L0 = 0;
					while (S.sym == Scanner.elsif)
					{
						S.Next();
						if (! haveReturn)
						{ /* there are if-constructs with pathes that EXIT but don't return i.e. ends in an endless-loop; even if we detect this with if (x = 0) THEN .. - we cannot be absolutely sure that (x = 0) willl not be (x = 1) or more.. */
							// A branch that ends in RETURN needs no jump to the end of the IF.
							Obgen.Obgen.FJump(ref L0);
						}
						// x.val holds the false-jump chain of the previous condition; fixing it
						// here makes a false test land on the next condition.
						Obgen.Obgen.FixLink(x.val);
						Expression(ref x);
						Obgen.Obgen.CJump(ref x);
						Eat(Scanner.then);
						StatSequence(retType, ref haveReturn);
					}
					
					if (S.sym == Scanner.@else)
					{
						S.Next();
						if (! haveReturn)
						{
							Obgen.Obgen.FJump(ref L0);
						}
						Obgen.Obgen.FixLink(x.val);
						StatSequence(retType, ref haveReturn);
					}
					else
					{
						Obgen.Obgen.FixLink(x.val);
						haveReturn = false; // gotta have an else-statment with a ret
					}
					
					Obgen.Obgen.FixLink(L0);
					Eat(Scanner.end);
					break;
				
				case Scanner.@while: // WHILE
					haveReturn = false;
					S.Next();
					L1 = Obgen.Obgen.pc;
					Expression(ref x);
					Obgen.Obgen.CJump(ref x);
					Eat(Scanner.@do);
					StatSequence(retType, ref test);
					// Jumps back to the condition at L1; the condition's false exit is fixed after
					// the body.
					Obgen.Obgen.BJump(L1);
					Obgen.Obgen.FixLink(x.val);
					Eat(Scanner.end);
					break;
				
				case Scanner.repeat: // REPEAT
					haveReturn = false;
					S.Next();
					L1 = Obgen.Obgen.pc;
					StatSequence(retType, ref test);
					if (S.sym != Scanner.until)
					{
						S.Mark("UNTIL?");
					}
					S.Next();
					Expression(ref x);
					Obgen.Obgen.CJump(ref x);
					// The UNTIL condition's false jumps are linked back to L1, so the body repeats
					// while the condition is false.
					Obgen.Obgen.FixLink2(x.val, L1);
					break;
				
				// FOR v := a TO b [BY c] DO ... END stores a into v. At L1 it compares v with b,
				// using <= for a zero or positive step and >= for a negative one, then runs the
				// body, adds c to v and jumps back to L1. b's code sits after L1, so b is
				// evaluated at each test. FOR i := 1 TO 3 BY 2 runs with i = 1 and i = 3.
				case Scanner.@for: // FOR
					haveReturn = false;
					S.Next();
					Factor(ref x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("INTEGER type required");
					}
					if (S.sym == Scanner.eql)
					{
						S.MarkSym(Scanner.becomes);
						S.sym = Scanner.becomes;
					}
					if (S.sym == Scanner.becomes)
					{
						// z is an unstored copy of the control variable, loaded for the test, and
						// z2 another copy, used for the increment after the body.
						z = Obgen.Obgen.CloneItem(x);
						Obgen.Obgen.PrepStore(ref x);
						S.Next();
						Expression(ref y);
						if (! CheckAssign(x.type, y.type))
						{
							S.Mark("incompatible assignment");
						}
						Obgen.Obgen.Store(ref x, ref y);
						L1 = Obgen.Obgen.pc;
						Eat(Scanner.to);
						z2 = Obgen.Obgen.CloneItem(z);
						Obgen.Obgen.Load(z);
						Expression(ref y);
						if (S.sym == Scanner.by)
						{
							S.Next();
							ConstExpression(ref x);
							L0 = x.val;
						}
						else
						{
							L0 = 1;
						}
						if (L0 < 0)
						{
							Obgen.Obgen.Relation(Scanner.geq, ref z, ref y);
						}
						else
						{
							Obgen.Obgen.Relation(Scanner.leq, ref z, ref y);
						}
						Obgen.Obgen.CJump(ref z);
						L2 = z.val;
						Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, L0);
						Eat(Scanner.@do);
						StatSequence(retType, ref test);
						Eat(Scanner.end);
						z = Obgen.Obgen.CloneItem(z2);
						Obgen.Obgen.PrepStore(ref z2);
						Obgen.Obgen.Op2(Scanner.plus, ref z, ref y);
						Obgen.Obgen.Store(ref z2, ref z);
						Obgen.Obgen.BJump(L1);
						Obgen.Obgen.FixLink(L2);
					}
					
					break;
				
				case Scanner.loop: // LOOP
					haveReturn = false;
					S.Next();
					// Each LOOP gets a fresh EXIT chain in Exits; nesting beyond MaxLoopLevels is
					// an error.
					if (LoopLevel < MaxLoopLevels - 1)
					{
						LoopLevel++;
						Exits[LoopLevel] = 0;
					}
					else
					{
						S.Mark("too many loop levels");
					}
					L1 = Obgen.Obgen.pc;
					StatSequence(retType, ref test);
					Obgen.Obgen.BJump(L1);
					Obgen.Obgen.FixLink(Exits[LoopLevel]);
					LoopLevel--;
					Eat(Scanner.end);
					break;
				
				case Scanner.exit: // EXIT
					haveReturn = false;
					S.Next();
					if (LoopLevel >= 0)
					{
						// EXIT adds a forward jump to the chain of the innermost LOOP, which is
						// fixed after that LOOP's END.
						Obgen.Obgen.FJump(ref Exits[LoopLevel]);
					}
					else
					{
						S.Mark("exit without loop");
					}
					break;
				
				case Scanner.@return: // RETURN
					haveReturn = false;
					S.Next();
					// A RETURN in a procedure without result returns a void constant. The result
					// type is checked after the return is generated.
					if (retType != Obgen.Obgen.voidType)
					{
						Expression(ref x);
					}
					else
					{
						Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.voidType, 0);
					}
					Obgen.Obgen.Return(ref x);
					if (!CheckAssign(retType, x.type))
					{
						S.Mark("invalid result type");
					}
					haveReturn = true;
					break;
					
				case Scanner.@case: // CASE
					haveReturn = false;
					Case(retType);
					break;
			}
			// Symbols ordered after RETURN, and those from END to ELSIF, close the sequence; the
			// caller consumes them.
			if ((S.sym > Scanner.@return) || ((S.sym >= Scanner.end) && (S.sym <= Scanner.elsif)))
			{
				break;
			}
			if (S.sym == Scanner.semicolon)
			{
				S.Next();
			}
			else
			{
				// A missing semicolon is reported and one symbol is skipped.
				S.Mark("; ?");
				S.Next();
			}
		}
		while (true);
		endsWithReturn = (endsWithReturn && haveReturn);
	}
	
	/// <summary>
	/// Declares a comma-separated list of identifiers with the given mode in TopScope, each
	/// exported by a following *. first is the first declared entry. New entries are appended at
	/// the tail, so the others follow it through next up to Guard, which callers walk to set types.
	/// </summary>
	internal static void  IdentList(System.Int32 mode, ref Obgen.Obj first)
	{
		Obgen.Obj obj = null;
		if (S.sym == Scanner.ident)
		{
			NewObj(ref first, S.str, mode);
			S.Next();
			if (S.sym == Scanner.times)
			{
				first.Export = true;
				Eat(Scanner.times);
			}
			while (S.sym == Scanner.comma)
			{
				S.Next();
				if (S.sym == Scanner.ident)
				{
					NewObj(ref obj, S.str, mode);
					S.Next();
					if (S.sym == Scanner.times)
					{
						obj.Export = true;
						Eat(Scanner.times);
					}
				}
				else
				{
					S.Mark("identifier expected");
				}
			}
		}
		else
		{
			S.Mark("identifier expected");
		}
	}

	/// <summary>
	/// Parses one group of formal parameters, [VAR] a, b: T, and gives them consecutive argument
	/// slots from parnr. With parnr 1, after SELF, x, y: INTEGER get slots 1 and 2, and parnr ends
	/// at 3.
	/// </summary>
	internal static void  FPSection(ref System.Int32 parnr, ref System.Int32 mode, System.Char[] nameSpace, System.Char[] className)
	{
		Obgen.Obj first = null;
		Obgen.Type tp = null;
		if (S.sym == Scanner.var)
		{
			S.Next();
			IdentList(Obgen.Obgen.varPar, ref first);
		}
		else
		{
			IdentList(Obgen.Obgen.var, ref first);
		}
		Eat(Scanner.colon);
		Type(ref tp, Str(nameSpace), Str(className), "", mode, false, false);
		Obgen.Obj tmp = first;
		while ((tmp != null) && (tmp != Guard))
		{
			tmp.type = tp;
			tmp.val = parnr;
			parnr = parnr + 1;
			tmp = tmp.next;
		}
	}
	
	/// <summary>
	/// Builds the signature type of a declared procedure. A new scope holds its parameters and is
	/// kept as type.link. Slots start at 1 for instance procedures (mode &gt; 0), whose slot 0 is
	/// SELF, and at 0 for static ones. The type also gets the optional result type and the IL
	/// signature text from MetaSignature for g_AssemblyName.
	/// </summary>
	internal static void  NamedSignature(ref Obgen.Type type, System.Int32 mode, System.Char[] name, System.Char[] nameSpace, System.Char[] className)
	{
		type = new Obgen.Type();
		type.form = Obgen.Obgen.Signature;
		type.kind = Obgen.Obgen.reference;
		type.isStatic = mode < 0;
		OpenScope();
		System.Int32 parnr;
		if (mode > 0)
            parnr = 1; // Self
		else
			parnr = 0;
		if (S.sym == Scanner.lparen)
		{
			S.Next();
			if (S.sym == Scanner.rparen)
			{
				S.Next();
			}
			else
			{
				FPSection(ref parnr, ref mode, nameSpace, className);
				while (S.sym == Scanner.semicolon)
				{
					S.Next();
					FPSection(ref parnr, ref mode, nameSpace, className);
				}
				Eat(Scanner.rparen);
			}
		}
		if (S.sym == Scanner.colon)
		{
			S.Next();
			Type(ref type.@base, Str(nameSpace), Str(className), "", mode, false, false);
		}
		else
		{
			type.@base = Obgen.Obgen.voidType;
		}
		Obgen.Obgen.MetaSignature(ref type.val, TopScope, type.@base, className, (g_AssemblyName + "\0").ToCharArray(), name);
		type.link = TopScope;
		CloseScope();
	}
	
	/// <summary>
	/// Parses a type into type. A name of a type entry yields that type, except that OBJECT or
	/// RECORD in a named type declaration starts an object or record body through Object or Record.
	/// ARRAY, PROCEDURE and enumerations (a, b, c) are parsed here, and an enumeration is written
	/// to IL at once as a value class that extends System.Enum. A name that isn't a type is
	/// reported but its type is still used.
	/// </summary>
	internal static void  Type(ref Obgen.Type type, System.String nameSpace, System.String className, System.String name, System.Int32 mode, System.Boolean forward, System.Boolean Export)
	{
		// After an error, symbols are skipped until one that can start a type.
		if ((S.sym != Scanner.ident) && (S.sym != Scanner.array) && (S.sym != Scanner.procedure) && (S.sym != Scanner.definition) && (S.sym != Scanner.lparen))
		{
			S.Mark("type?");
			do 
			{
				S.Next();
			}
			while ((S.sym != Scanner.ident) && (S.sym < Scanner.array));
		}
		Obgen.Obj obj = null, prevObj = null, last = null;
		Obgen.Type t, dim;
		Obgen.Item x = null;
		System.Boolean pure;
		System.String fullName = "";
		
		if (S.sym == Scanner.ident)
		{
			QualIdent(ref obj, ref prevObj, ref fullName);
			if (obj.mode == Obgen.Obgen.typ)
			{
				System.Int32 OType;
				if ((obj.type == Obgen.Obgen.objType) && (name.CompareTo("") != 0))
				{
					pure = false;
					if (S.sym == Scanner.lbrace) // options in braces: ACTIVE makes the object a thread
					{
						while (S.sym != Scanner.rbrace)
						{
							S.Next();
							if (S.sym == Scanner.@this) pure = true; else S.Mark("unknown option");
							S.Next();
						}
						Eat(Scanner.rbrace);
					}
					OType = Obgen.Obgen.reference;
					// voidType means no forward declaration has given this name a type yet.
					// Otherwise the forward type's member scope is reused and hooked under the
					// current scope.
					if (type == Obgen.Obgen.voidType)
					{
						Object(ref type, nameSpace, name, Obgen.Obgen.fld, null, OType, pure, false, forward, Export, false);
					}
					else
					{
						type.link.dsc = TopScope;
						Object(ref type, nameSpace, name, Obgen.Obgen.fld, type.link, OType, pure, false, forward, Export, false);
					}
				}
				else if ((obj.type == Obgen.Obgen.recType) && (name.CompareTo("") != 0))
				{
					pure = false;
					OType = Obgen.Obgen.record;
					if (type == Obgen.Obgen.voidType)
					{
						Record(ref type, nameSpace, name, Obgen.Obgen.fld, null, OType, Export);
					}
					else
					{
						type.link.dsc = TopScope;
						Record(ref type, nameSpace, name, Obgen.Obgen.fld, type.link, OType, Export);
					}
				}
				else
				{
					type = obj.type;
					if (forward)
					{
						S.Mark("invalid forward declaration");
					}
				}
			}
			else
			{
				S.Mark("identifier is not a type");
				type = obj.type;
			}
		}
		else if (S.sym == Scanner.array)
		{
			// type starts as a dummy outer node, each dimension is chained behind it, and the
			// result is type.next. * or a missing size gives an open dimension (val -1). ARRAY 3,
			// * OF CHAR gives Array(3), then Array(-1), then CHAR.
			type = new Obgen.Type();
			type.form = Obgen.Obgen.Array;
			type.link = Guard;
			type.kind = Obgen.Obgen.reference;
			t = type;
			do 
			{
				S.Next();
				dim = new Obgen.Type();
				dim.form = Obgen.Obgen.Array;
				dim.link = Guard;
				dim.kind = Obgen.Obgen.reference;
				if (S.sym == Scanner.times)
				{
					S.Next();
					dim.val = - 1;
				}
				else if (S.sym == Scanner.of)
				{
					dim.val = - 1;
				}
				else
				{
					// dynamic array as VAR x: ARRAY OF INTEGER;
					// or intial allocated ARRAY n OF INTEGER;
					ConstExpression(ref x);
					if (x.type.form != Obgen.Obgen.Integer)
					{
						S.Mark("constant integer expected");
					}
					else if (x.val > 0)
					{
						dim.val = x.val;
					}
					else
					{
						S.Mark("size must be greater than zero");
					}
					// A fixed size after an open dimension is rejected, so ARRAY *, 3 OF CHAR is
					// an error.
					if (t.val == - 1)
						S.Mark("initial in not initial allocated array not allowed");
				}
				t.next = dim;
				t = dim;
			}
			while (S.sym == Scanner.comma);
			Eat(Scanner.of);
			Type(ref t.next, nameSpace, className, "", mode, false, false);
			type = type.next;
		}
		else if (S.sym == Scanner.procedure)
		{
			S.Next();
			NamedSignature(ref type, mode, (name + "\0").ToCharArray(), (nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray());
		}
		else if (S.sym == Scanner.lparen)
		{
			S.Next();
			type = new Obgen.Type();
			type.form = Obgen.Obgen.Enum;
			type.kind = Obgen.Obgen.record;
			Obgen.Obgen.SetTypeName(type, Conc(nameSpace, ".", name), "");
			OpenScope();
			type.link = TopScope;
			IdentList(Obgen.Obgen.con, ref last);
			CloseScope();
			Eat(Scanner.rparen);
			// The constants get values 0, 1, 2, ... in declaration order, so (red, green) makes
			// red 0 and green 1. They are typed INTEGER while MetaFields writes them and get the
			// enum type afterwards.
			obj = type.link.next;
			System.Int32 i = 0;
			while (obj != Guard)
			{
				obj.type = Obgen.Obgen.intType;
				obj.val = i;
				obj.Export = Export;
				i = i + 1;
				obj = obj.next;
			}
			System.String declTypeStr;
			if (Export)
			{
				declTypeStr = ".class value public ";
			}
			else
			{
				declTypeStr = ".class value ";
			}
			Obgen.Obgen.OutLn(CW, (Conc(declTypeStr, name, " extends [mscorlib]System.Enum {") + "\0").ToCharArray());
			Obgen.Obgen.OutLn(CW, (".field public specialname rtspecialname int32 value__" + "\0").ToCharArray());
			Obgen.Obgen.MetaFields(type.link, CW);
			obj = type.link.next;
			i = 0;
			while (obj != Guard)
			{
				obj.type = type;
				obj = obj.next;
			}
			Obgen.Obgen.OutLn(CW, ("}" + "\0").ToCharArray());
		}
		else
		{
			type = Obgen.Obgen.intType;
			S.Mark("ident? [Type]");
		}
	}
	
	/// <summary>
	/// Parses name[*] = constant; entries, copying the constant's value, real value and type into a
	/// con entry.
	/// </summary>
	internal static void  ConstDeclarations()
	{
		Obgen.Obj obj = null;
		Obgen.Item x = null;
		while (S.sym == Scanner.ident)
		{
			CheckCompliance(fldChk, "", null);
			NewObj(ref obj, S.str, Obgen.Obgen.con);
			S.Next();
			if (S.sym == Scanner.times)
			{
				obj.Export = true;
				Eat(Scanner.times);
			}
			Eat(Scanner.eql);
			ConstExpression(ref x);
			obj.val = x.val;
			obj.realVal = x.realVal;
			obj.type = x.type;
			Eat(Scanner.semicolon);
		}
	}
	
	/// <summary>
	/// Parses name [*] [^] = type; entries. ^ marks the entry forward, so a later declaration of
	/// the same name reuses the entry through NewObj. The forward flag is also passed to Type,
	/// where Object neither implements nor writes a forward object.
	/// </summary>
	internal static void  TypeDeclarations(System.Char[] nameSpace, System.Char[] className)
	{
		Obgen.Obj obj = null;
		while (S.sym == Scanner.ident)
		{
			NewObj(ref obj, S.str, Obgen.Obgen.typ);
			S.Next();
			while ((S.sym == Scanner.times) || (S.sym == Scanner.arrow))
			{
				if (S.sym == Scanner.times)
				{
					obj.Export = true;
					Eat(Scanner.times);
				}
				if (S.sym == Scanner.arrow)
				{
					obj.forward = true;
					Eat(Scanner.arrow);
				}
			}
			Eat(Scanner.eql);
			Type(ref obj.type, Str(nameSpace), Str(className), obj.name, - Obgen.Obgen.meth, obj.forward, obj.Export);
			CheckCompliance(tpChk, null, obj.type);
			Eat(Scanner.semicolon);
		}
	}
	
	/// <summary>
	/// Parses groups name[*], ...: [STATIC] type [IMPLEMENTS Def.v, ...]; and gives each variable
	/// the group's type and mode. STATIC replaces the mode by its absolute value. Each variable
	/// gets a slot from currentVarNr, which keeps counting across groups. IMPLEMENTS binds a single
	/// variable to definition variables. Each must be a pfield of an implemented definition with
	/// the identical type. It is recorded in varImplList under Def_v, with dots turned into
	/// underscores, and dsc names the variable, so a second implementation is reported.
	/// </summary>
	internal static void  VarDeclarations(System.Char[] nameSpace, System.Char[] className, System.Int32 mode, ref System.Int32 currentVarNr)
	{
		Obgen.Obj first = null, obj = null, defObj = null, newVar = null;
		Obgen.Type type = null;
		System.String name = null;
		while (S.sym == Scanner.ident)
		{
			CheckCompliance(fldChk, null, null);
			IdentList(mode, ref first);
			Eat(Scanner.colon);

			System.Int32 nMode;
			if (S.sym == Scanner.@static)
			{
                nMode = System.Math.Abs(mode);
                Eat(Scanner.@static);
			}
			else
			{
				nMode = mode;
			}

			Type(ref type, Str(nameSpace), Str(className), "", - Obgen.Obgen.meth, false, false);
			obj = first;
			while (obj != Guard)
			{
				obj.type = type;
				obj.mode = nMode;

				Obgen.Obgen.SetVal(obj, Str(className), Conc(Str(nameSpace), ".", Str(className)), g_AssemblyName, currentVarNr);
				if (Obgen.Obgen.LogLevel > 2)
				{
					System.Console.Write("Decl: ");
					System.Console.Write(obj.name);
					System.Console.Write(" (");
					System.Console.Write(currentVarNr);
					System.Console.Write(") mode = ");
					System.Console.WriteLine(obj.mode);
				}
				currentVarNr++;
				obj = obj.next;
			}
			
			// variable implementations of definition variables
			if (S.sym == Scanner.implements)
			{
				// IMPLEMENTS takes only one variable; the others of the group are cut off the
				// list.
				if (first.next != Guard)
				{
					S.Mark("only one variable allowed");
					first.next = Guard;
				}
				S.Next();
				while (S.sym == Scanner.ident)
				{
					QualIdent(ref obj, ref defObj, ref name);
					if ((obj == Guard) || (defObj.mode != Obgen.Obgen.mthp))
					{
						S.Mark("definition not implemented by this object type");
					}
					else if (obj.mode != Obgen.Obgen.pfield)
						S.Mark("not a definition variable");
					else
					{
						obj.forward = true; // requ. by CIL2AsmConverter
						name = Conc(defObj.type.name, "_", obj.name);
						// *ATTENTION* replaces '.'
						name = name.Replace('.', '_');
						if (obj.type != type)
						{
							S.Mark("type mismatch");
						}
						
						if (GetOrCreateObj(name, varImplList, ref newVar))
						{
                            if (newVar.mode != Obgen.Obgen.desig)
                                S.Mark("name clash");
							else if (newVar.dsc != null)
								S.Mark(Conc("already implemented by ", newVar.dsc.name));
						}
						newVar.mode = Obgen.Obgen.desig; // need to avoid duplicates
						newVar.type = type;
						newVar.dsc = first;
					}
					if (S.sym == Scanner.comma)
					{
						S.Next();
					}
				}
			}
			Eat(Scanner.semicolon);
		}
	}

    /// <summary>
    /// Parses CONST, TYPE and VAR sections in any order and any number of times. A section started
    /// by the symbol with code 10 reads procedure headers with InInterface set, so ProcDecl emits
    /// no code for them. Outside interfaces, forward declarations still open in TopScope afterwards
    /// produce a warning.
    /// </summary>
    internal static void Declarations(char[] nameSpace, char[] className, int mode)
    {
        // After an error, symbols are skipped up to a section keyword or END.
        if (S.sym < Scanner.@const && S.sym != Scanner.end)
        {
            S.Mark("declaration expected");
            do
            {
                S.Next();
            } while (S.sym < Scanner.@const && S.sym != Scanner.end);
        }
        int parNr = 0;
        bool cont;
        Obgen.Obj par;
        do
        {
            cont = false;
            if (S.sym == Scanner.@const)
            {
                S.Next();
                ConstDeclarations();
                cont = true;
            }
            if (S.sym == Scanner.type)
            {
                S.Next();
                TypeDeclarations(nameSpace, className);
                cont = true;
            }
            if (S.sym == Scanner.var)
            {
                S.Next();
                VarDeclarations(nameSpace, className, mode, ref parNr);
                cont = true;
            }
            if (S.sym == 10)
            {
                InInterface = true;
                S.Next();
                ProcDecl(nameSpace, className, - Obgen.Obgen.fld, false, false, false, SystemObjectCtor, null);
                InInterface = false;
                cont = true;
            }
        } while (cont);
        if (!InInterface)
        {
            par = TopScope.next;
            while (par != Guard)
            {
                if (par.forward)
                {
                    System.Console.WriteLine(Conc("WARNING: forward declaration ",par.name," not implemented"));
                }
                par = par.next;
            }
        }
    }
		
	/// <summary>
	/// Generates forwarding methods. For each implemented definition (mthp) with a delegate object,
	/// every procedure of its scope whose del is set gets a final virtual method. That method loads
	/// the delegate object, passes its own arguments on and calls the same procedure on the
	/// delegate. The IL goes to CW between marker comments.
	/// </summary>
	internal static void  FixDelegateProcs(Obgen.Obj scope, System.String inClass)
	{
		Obgen.Obj obj = scope.next;
		Obgen.Obgen.OutLn(CW, ("// Begin FixDelegateProcs" + "\0").ToCharArray());
		Obgen.Obj par;
		Obgen.Item item = null;
		while (obj != Guard)
		{
			if ((obj.mode == Obgen.Obgen.mthp) && (obj.type.del != Guard))
			{
				par = obj.type.link;
				par = par.next;
				while (par != Guard)
				{
					if ((par.mode == Obgen.Obgen.proc) && (par.type.form == Obgen.Obgen.Signature) && (par.type.del != null) && (par.type.del != Guard))
					{
						// it's really a delegate procedure (not constructor, abstract or proc without forwarding)
						par.type.isVirtual = true; // Obj.isVirtual is used for "virtual final" mode
						par.type.isFinal = true;
						Obgen.Obgen.MetaLocals(par, par.type.link, CW, 0, true);
						Obgen.Obgen.MakeItem(ref item, par.type.del);
						Obgen.Obgen.Load(item);
						Obgen.Obgen.PassArgs(par, 1, false);
						Obgen.Obgen.MakeItem(ref item, par);
						Obgen.Obgen.CALL(ref item);
						Obgen.Obgen.Return();
						Obgen.Obgen.OutCode(CW);
						// The signature is generated again, now for inClass.
						Obgen.Obgen.MetaSignature(ref par.type.val, par.type.link, par.type.@base, (inClass + "\0").ToCharArray(), ("" + "\0").ToCharArray(), (par.name + "\0").ToCharArray());
					}
					par = par.next;
				}
			}
			obj = obj.next;
		}
		Obgen.Obgen.OutLn(CW, ("// End FixDelegateProcs" + "\0").ToCharArray());
	}
	
	/// <summary>
	/// Reports procedures still abstract in implemented definitions, clearing the flag so each is
	/// reported once, and abstract procedures of the scope itself. It warns about forward
	/// declarations left open.
	/// </summary>
	internal static void  CheckIfProcsImplemented(Obgen.Obj scope)
	{
		Obgen.Obj obj = scope.next;
		Obgen.Obj par;
		while (obj != Guard)
		{
			if (obj.mode == Obgen.Obgen.mthp)
			{
				par = obj.type.link;
				par = par.next;
				while (par != Guard)
				{
					if ((par.mode == Obgen.Obgen.proc) && (par.type.form == Obgen.Obgen.Signature) && par.type.isAbstract)
					{
						S.MarkAlways(Conc("procedure ", obj.name, ".", par.name, " not implemented"));
						par.type.isAbstract = false;
					}
					par = par.next;
				}
			}
			else if (obj.forward)
			{
				System.Console.WriteLine(Conc("WARNING: forward declaration ",obj.name," not implemented"));
			}
			else if ((obj.mode == Obgen.Obgen.proc) && (obj.type.form == Obgen.Obgen.Signature) && (obj.type.isAbstract))
			{
				S.MarkAlways(Conc("abstract procedure ", obj.name, " not implemented"));
			}
			obj = obj.next;
		}
	}
	// check implementation of definition variables
	internal static void  CheckIfDefVarsImplemented(Obgen.Obj scope)
	{
		// A definition variable counts as implemented once VarDeclarations has set forward on it
		// through IMPLEMENTS.
		Obgen.Obj obj = scope.next;
		Obgen.Obj par;
		while (obj != Guard)
		{
			if (obj.mode == Obgen.Obgen.mthp)
			{
				par = obj.type.link;
				par = par.next;
				while (par != Guard)
				{
					if ((par.mode == Obgen.Obgen.pfield) && (!par.forward))
					{
						S.Mark(Conc("definition variable ", obj.name, ".", par.name, " not implemented"));
					}
					
					par = par.next;
				}
			}
			obj = obj.next;
		}
	}
	
	/// <summary>
	/// For each implemented definition with a delegate object, emits code that constructs the
	/// delegate class with the constructor in del.dsc and stores it into the del field. The walk
	/// stops at the first entry that isn't a definition, so it covers the mthp entries
	/// ImplementsList declared before the object's own members.
	/// </summary>
	internal static void  GenInitDelegatesCode(Obgen.Obj scope)
	{
		Obgen.Obj obj = scope.next;
		Obgen.Item target = null, ctorItem = null;
		while (obj.mode == Obgen.Obgen.mthp)
		{
			if (obj.type.del != Guard)
			{
				Obgen.Obgen.MakeItem(ref target, obj.type.del);
				Obgen.Obgen.PrepStore(ref target);
				Obgen.Obgen.PassArgs(obj.type.del.dsc, 0, false);
				Obgen.Obgen.MakeItem(ref ctorItem, obj.type.del.dsc);
				Obgen.Obgen.New(ref ctorItem);
				Obgen.Obgen.Store(ref target, ref ctorItem);
			}
			obj = obj.next;
		}
	}
		
	/// <summary>
	/// Declares a parameterless .ctor in TopScope whose owner is ObjScope. Outside interfaces it
	/// also emits the body: call the base constructor on SELF, create the delegate objects,
	/// generate the allocation code for the object's variables, start the thread when isThread, and
	/// return.
	/// </summary>
	internal static void  GenDefaultConstructor(System.String className, Obgen.Obj baseCtor, System.Boolean isThread, System.Boolean inDefinition)
	{
		Obgen.Obj constructor = null;
		Obgen.Type methType;
		Obgen.Item item = null;
		System.String oName = ".ctor";
		NewObj(ref constructor, oName, Obgen.Obgen.proc);
		OpenScope();
		TopScope.mode = Obgen.Obgen.proc;
		methType = new Obgen.Type();
		methType.form = Obgen.Obgen.Signature;
		methType.@base = Obgen.Obgen.voidType;
		methType.link = TopScope;
		Obgen.Obgen.MetaSignature(ref methType.val, TopScope, methType.@base, (className + "\0").ToCharArray(), (g_AssemblyName + "\0").ToCharArray(), (oName + "\0").ToCharArray());
		CloseScope();
		constructor.type = methType;
		constructor.dsc = ObjScope;
		if (!InInterface)
		{
			Obgen.Obgen.OutLn(CW, ("// default constructor" + "\0").ToCharArray());
			Obgen.Obgen.MetaLocals(constructor, constructor.type.link, CW, Obgen.Obgen.fld, true);
			Obgen.Obgen.LoadSelf();
			Obgen.Obgen.PassArgs(baseCtor, 0, !inDefinition);
			Obgen.Obgen.MakeItem(ref item, baseCtor);
			Obgen.Obgen.CALL(ref item);
			// constructor ends here
			GenInitDelegatesCode(TopScope);
			Obgen.Obgen.AllocateVariables(ObjScope);
			if (isThread == true)
            {
				Obgen.Obgen.GenThreadStartCode((className + "\0").ToCharArray());
            }
			Obgen.Obgen.Return();
			Obgen.Obgen.OutCode(CW);
		}
	}
	
	/// <summary>
	/// Parses procedure declarations, [STATIC | VIRTUAL] PROCEDURE [^] name[*] params [IMPLEMENTS
	/// Def.p]; [VAR ...] BEGIN statements END name;, and emits the IL of each. NEW is renamed
	/// .ctor. A procedure that implements a definition takes over the definition's signature and
	/// becomes virtual, and also final outside definitions. A body is compiled with TopScope set to
	/// its parameter scope and an own varImplList level. A procedure without a body in a definition
	/// gets an abstract method header. Afterwards a default constructor may be generated, and
	/// delegate forwarders are added.
	/// </summary>
	internal static void  ProcDecl(System.Char[] nameSpace, System.Char[] className, System.Int32 mode, System.Boolean genCtor, System.Boolean isThread, System.Boolean isDefinition, Obgen.Obj baseCtor, Obgen.Type selfType)
	{
		Obgen.Obj p = null, q = null, last = null, defObj = null, selfObj = null;
		Obgen.Type methType = null;
		Obgen.Item item = null;
		System.Boolean exp;
		System.Boolean forward = false;
		System.Boolean procExp = false;
		System.String oName, progName, pName, msg;

        System.Boolean hasCode = false;
		System.Int32 vn;
		System.Int32 pMode;
		System.Boolean hRet;
		Obgen.Type constructorSig = null;
		while ((S.sym == Scanner.@static) || (S.sym == Scanner.@virtual) || (S.sym == Scanner.procedure))
		{
			// PROCEDURE <ident>[*] FormalPars; DeclSeq [BEGIN StatSeq] END [<ident>]
			forward = false;
			exp = false;
			if (S.sym == Scanner.@static)
			{
				if (!InInterface)
				{
					S.Mark("STATIC only in interfaces to other languages");
				}
				// STATIC and VIRTUAL override the mode implied by the enclosing declaration:
				// positive modes mean instance procedures, negative ones static.
				pMode = - Obgen.Obgen.meth;
				S.Next();
			}
			else if (S.sym == Scanner.@virtual)
			{
				if (!InInterface)
				{
					S.Mark("VIRTUAL only in interfaces to other languages");
				}
				pMode = Obgen.Obgen.meth;
				S.Next();
			}
			else if (mode > 0)
			{
				pMode = Obgen.Obgen.meth;
			}
			else
			{
				pMode = - Obgen.Obgen.meth;
			}
			Eat(Scanner.procedure);
			if (S.sym == Scanner.arrow)
			{
				forward = true;
				Eat(Scanner.arrow);
			}
			if (S.sym == Scanner.ident)
			{
				oName = S.str;
				S.Next();
				if (oName.CompareTo("NEW") == 0)
				{
					oName = ".ctor";
					IsInConstructor = true;
				}
				else
				{
					IsInConstructor = false;
				}
				if (S.sym == Scanner.times)
				{
					exp = true;
					Eat(Scanner.times);
				}
				NamedSignature(ref methType, pMode, (oName + "\0").ToCharArray(), nameSpace, className);
				methType.isAbstract = isDefinition;
				methType.isVirtual = isDefinition;
				if (S.sym != Scanner.implements)
				{
					NewProc(ref p, ref procExp, oName, methType, ObjScope);
				}
				else if (isDefinition)
				{
					S.Mark("implements not allowed");
					do 
					{
						S.Next();
					}
					while (S.sym != Scanner.semicolon);
				}
				else
				{
					S.Next();
					progName = "";
					pName = S.str;
					S.Next();
					while (S.sym == Scanner.period)
					{
						S.Next();
						if (progName.CompareTo("") == 0)
						{
							progName = pName;
						}
						else
						{
							progName = Conc(progName, ".", pName);
						}
						pName = S.str;
						Eat(Scanner.ident);
					}
					// The implemented definition must be a mthp entry of ObjScope, declared by
					// ImplementsList under its full dotted name.
					if (Find(ref defObj, progName, ObjScope) && defObj.mode == Obgen.Obgen.mthp)
					{
						if (forward)
						{
							S.Mark("forward declaration not allowed");
							forward = false;
						}
						if (!FindProc(ref q, defObj.type.link, (pName + "\0").ToCharArray(), methType, ECall))
						{
							msg = Conc("procedure ", pName, " not in interface");
							if (Find(ref last, pName, defObj.type.link) && last.mode == Obgen.Obgen.proc && last.type.form == Obgen.Obgen.Signature)
							{
								msg = Conc(msg, " (signature mismatch)");
							}
							S.MarkAlways(msg);
							NewProc(ref p, ref procExp, oName, methType, ObjScope);
						}
						else
						{
							q = q.next;
							// The definition's signature object is reused, with the new parameter
							// scope, so the implementation shares its val and flags.
							q.type.link = methType.link;
							methType = q.type;
							methType.isAbstract = false;
							Obgen.Obgen.MetaSignature(ref methType.val, methType.link, methType.@base, className, ("" + "\0").ToCharArray(), (oName + "\0").ToCharArray());
							if (oName.CompareTo(pName) != 0)
							{
								// method became a non-virtual one due to mismatching name
								Obgen.Obgen.OverrideMethod(progName, pName, Str(className), oName, methType);
							}
							NewProc(ref p, ref procExp, oName, methType, ObjScope);
						}
						exp = true;
						p.type.isVirtual = true;
						p.type.isFinal = ! isDefinition;
						p.type.del = null;
					}
					else
					{
						if (progName.CompareTo("") != 0)
							S.Mark(Conc("object type does not implement definition ", progName));
						NewProc(ref p, ref procExp, oName, methType, ObjScope);
					}
				}
				Eat(Scanner.semicolon);
				
				// Only VAR, CONST or BEGIN after the header mean that a body follows.
				hasCode = (S.sym == Scanner.var || S.sym == Scanner.@const || S.sym == Scanner.begin);
				if (forward)
				{
					if (hasCode)
					{
						S.Mark("no declaration sequence or body allowed in forward declaration");
					}
				}
				else if (!InInterface && !isDefinition && !hasCode)
				{
					S.Mark("declaration sequence or procedure body expected");
					forward = true;
				}
				p.forward = forward;
				if (p.name.CompareTo(".ctor") == 0)
				{
					if (p.type.@base == Obgen.Obgen.voidType)
					{
						constructorSig = p.type;
					}
					else
						S.Mark("invalid constructor");
					if (!InInterface)
					{
						if (hasCode)
						{
							// For a constructor with a body, allocation code for the object's
							// variables is generated ahead of the body's own code.
							Obgen.Obgen.AllocateVariables(ObjScope);
						}
					}
				}
				if (!InInterface)
				{
					if (hasCode)
					{
						TopScope = p.type.link;
						// A new varImplList level for the procedure's locals, popped again after
						// them.
						varImplList = NewScope(varImplList);
						vn = 0;
						if (S.sym == Scanner.var)
						{
							S.Next();
							VarDeclarations(nameSpace, className, pMode, ref vn);
						}
						else
						{
							while (S.sym == Scanner.var)
							{
								S.Next();
								VarDeclarations(nameSpace, className, pMode, ref vn);
							}
						}
						varImplList = varImplList.dsc;
						p.type.isAbstract = false;
						p.type.forceNonVirt = isDefinition;
						Obgen.Obgen.MetaLocals(p, TopScope, CW, pMode, procExp || exp);
						// When this class chains constructors, an explicit NEW first calls the
						// base constructor on SELF and then creates the delegate objects of the
						// implemented definitions.
						if (genCtor && p.name.CompareTo(".ctor") == 0)
						{
							Obgen.Obgen.LoadSelf();
							Obgen.Obgen.PassArgs(baseCtor, 0, false);
                            Obgen.Obgen.MakeItem(ref item, baseCtor);
							Obgen.Obgen.CALL(ref item);
							GenInitDelegatesCode(ObjScope); // the definitions implemented are in the object's scope
						}
						// SELF is declared in the procedure's scope, typed as the enclosing type.
						NewObj(ref selfObj, "SELF", Obgen.Obgen.self);
						selfObj.type = selfType;
						Eat(Scanner.begin);
						// hRet starts true, so StatSequence reports whether the body ends with a
						// RETURN on every path.
						hRet = true;
						Obgen.Obgen.AllocateVariables(TopScope);
						StatSequence(p.type.@base, ref hRet);
						if (p.type.@base != Obgen.Obgen.voidType && !hRet)
						{
							S.Mark("missing return");
						}
						Eat(Scanner.end);
						if (S.sym == Scanner.ident)
						{
							oName = S.str;
							S.Next();
							while (S.sym == Scanner.period)
							{
								S.Next();
								oName = Conc(oName, ".", S.str);
								Eat(Scanner.ident);
							}
							if (oName.CompareTo("NEW") == 0)
							{
								oName = ".ctor";
							}
							if (oName.CompareTo(p.name) != 0)
							{
								S.Mark("procedure name doesn't match");
							}
						}
						else
							S.Mark("identifier expected");
						if (genCtor && isThread && p.name.CompareTo(".ctor") == 0)
						{
							// the thread starts once the constructor has set the fields
							Obgen.Obgen.GenThreadStartCode(className);
						}
						// Without a RETURN on every path a return is added.
						if (!hRet)
						{
							Obgen.Obgen.Return();
						}
						Obgen.Obgen.GenErrorCode();
						Obgen.Obgen.OutCode(CW);
						CloseScope();
						Eat(Scanner.semicolon);
					}
				}
				if (!hasCode)
				{
					if (isDefinition)
					{
						// Abstract methods that aren't exported get assembly visibility.
						if (isDefinition && !procExp && !exp)
						{
							pName = ".method assembly";
						}
						else
						{
							pName = ".method public";
						}
						Obgen.Obgen.OutLn(CW, (Conc(pName, " newslot virtual abstract instance ", Conc(Obgen.Obgen.GetTypeName(p.type.@base), " ", p.name, Obgen.Obgen.paramStr(ref selfObj, p.type.link, false)), " il managed { }") + "\0").ToCharArray());
					}
				}
			}
			else
				S.Mark("procedure name missing");
		}
		// When no NEW was declared, a default constructor is generated if genCtor asks for it.
		if (constructorSig == null)
		{
            if (genCtor)
              GenDefaultConstructor(Str(className), baseCtor, isThread, isDefinition);
		}
		// check implementation of procedure variables (delegates)
		if (!InInterface && !forward && !isDefinition)
		{
			CheckIfProcsImplemented(TopScope);
			FixDelegateProcs(TopScope, Str(className));
		}
	}
	
	/// <summary>
	/// Writes the start of the static module body method: .entrypoint unless a DLL is built, and a
	/// guard on the static $BodyInitialized flag so the body runs once. Then, for each namespace in
	/// the scope holding the imports, it adds a call to that module's body method when its scope or
	/// its reflected class Name.Name has one, so imported modules run first. These lines go
	/// straight to CW, ahead of the buffered body that the caller's OutCode writes.
	/// </summary>
	internal static void  InitModule(System.String className)
	{
		Obgen.Obgen.OutLn(CW, (Conc(".method static public void ", BodyName, " () {") + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, (Conc(".maxstack ", System.Convert.ToString(30)) + "\0").ToCharArray());
		if (!IsDLL)
		{
			Obgen.Obgen.OutLn(CW, (".entrypoint" + "\0").ToCharArray());
		}
		Obgen.Obgen.OutLn(CW, (Conc("  ldsfld bool ", className, "::$BodyInitialized") + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, ("  brfalse L$InitBody" + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, ("  ret" + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, ("  L$InitBody:" + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, ("  ldc.i4 1" + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, (Conc("  stsfld bool ", className, "::$BodyInitialized") + "\0").ToCharArray());
		Obgen.Obj obj = TopScope.dsc.next;
		Obgen.Obj tmp = null;
		while (obj != Guard)
		{
			if (obj.mode == Obgen.Obgen.mdl)
			{
				if (Find(ref tmp, BodyName, obj.type.link) || MethodExists(Conc(obj.name, ".", obj.name), BodyName))
				{
					// For an imported module X this writes call void [X]X.X::$OberonBody().
					Obgen.Obgen.OutLn(CW, (Conc("  call void ", Conc("[", obj.name, "]", Conc(obj.name, ".", obj.name)), "::", BodyName, "()") + "\0").ToCharArray());
				}
			}
			obj = obj.next;
		}
	}

    /// <summary>
    /// Creates and registers the interface type qualName of a definition, holding its procedures
    /// that aren't accessors or .ctor, and writes it through InterfaceFromClass.
    /// </summary>
    internal static void InterfaceForDef(Obgen.Type source, string name, string qualName, ref Obgen.Type itfClass)
	{
		//create interface class
		System.Boolean ok = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref itfClass);
		Obgen.Obgen.ImplementForwardType(qualName, ref itfClass);
		Obgen.Obgen.RegisterType(qualName, itfClass);
		itfClass.form = Obgen.Obgen.Object;
		itfClass.link = CloneScopeFiltered(source.link, false);
		Obgen.Obgen.InterfaceFromClass(itfClass, name, qualName, CW);
	}
	
	/// <summary>
	/// Same as InterfaceForDef, but the interface holds only the accessor procedures: the VI
	/// interface of a definition's variables.
	/// </summary>
	internal static void  VarInterfaceForDef(Obgen.Type source, System.String name, System.String qualName, ref Obgen.Type itfClass)
	{
		//create interface class
		System.Boolean ok = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref itfClass);
		Obgen.Obgen.ImplementForwardType(qualName, ref itfClass);
		Obgen.Obgen.RegisterType(qualName, itfClass);
		itfClass.form = Obgen.Obgen.Object;
		itfClass.link = CloneScopeFiltered(source.link, true);
		Obgen.Obgen.InterfaceFromClass(itfClass, name, qualName, CW);
	}
	
	/// <summary>
	/// Creates and registers the concrete class qualName of an abstract type. It copies the
	/// procedures and clears isAbstract on the copies so they count as implemented, and the class
	/// itself is written by Obgen.
	/// </summary>
	internal static void  ConcreteClassFromAbstract(Obgen.Type source, System.String name, System.String qualName, System.Boolean Export, ref Obgen.Type concClass)
	{
		System.Boolean ok = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref concClass);
		Obgen.Obgen.ImplementForwardType(qualName, ref concClass);
		Obgen.Obgen.RegisterType(qualName, concClass);
		concClass.form = Obgen.Obgen.Object;
		concClass.link = CloneScopeFiltered(source.link, false);
		Obgen.Obgen.ConcreteClassFromAbstract(source, name, Export, CW);
		Obgen.Obj obj = concClass.link.next;
		while (obj != Guard)
		{
			if ((obj.mode == Obgen.Obgen.proc) && ((obj.type.form == Obgen.Obgen.Signature)))
			{
				obj.type.isAbstract = false;
			}
			obj = obj.next;
		}
	}
	
	/// <summary>
	/// True when the named .NET type is an interface with no class Name+"C" that implements it.
	/// Types compiled in this module, with an empty assemblyName, are never treated as pure
	/// interfaces.
	/// </summary>
	internal static System.Boolean IsPureInterface(Obgen.Obj ident, System.String name)
	{
		if ((ident != Guard) && (ident.type.assemblyName.CompareTo("") == 0))
		{
			return false;
		}
		System.Type sysType = SysTypeForName(ref name);
		if (sysType.IsInterface)
		{
			System.Type concType = OldGetType(Conc(name, "C"));
			return !((concType != null && concType.GetInterface(name) == sysType));
		}
		return false;
	}
	
	internal static System.Boolean FindDefinitionClasses(Obgen.Obj ident, System.String name, System.String nameSpace, ref Obgen.Type itfClass, ref Obgen.Type varItfClass, ref Obgen.Type abstrClass, ref Obgen.Type concClass, ref Obgen.Obj delCtor)
	{
		if (Obgen.Obgen.LogLevel > 1)
		{
			System.Console.Write("FindDefinitionClasses '");
			System.Console.Write(name);
			System.Console.WriteLine("'");
		}
		itfClass = null;
		varItfClass = null;
		abstrClass = null;
		concClass = null;
		System.Type constsysType;
		System.Type abstrsysType;
		Obgen.Type importedType = null;
		Obgen.Type methType;
		System.Type[] interfaceList;
		System.String concSysClassName;
		// source declared in current file
		if ((ident != Guard) && (ident.type.assemblyName.CompareTo("") == 0))
		{
            if (Obgen.Obgen.LogLevel > 1)
            {
                System.Console.WriteLine("  declared in current module");
            }
			abstrClass = ident.type;
			name = abstrClass.name;
			if (!Obgen.Obgen.GetRegisteredType(Conc(name, "I"), ref itfClass))
			{
				return false;
			}
			if (!Obgen.Obgen.GetRegisteredType(Conc(name, "VI"), ref varItfClass))
			{
				return false;
			}
			if (!Obgen.Obgen.GetRegisteredType(Conc(name, "C"), ref concClass))
			{
				return false;
			}
		}
		else
		{
            if (Obgen.Obgen.LogLevel > 1)
            {
                System.Console.WriteLine("  external declaration");
            }
			constsysType = SysTypeForName(ref name);
			if ((constsysType == null) || (!ImportClass(name, ref importedType)))
			{
				return false;
			}
			if (constsysType.IsInterface)
			{
				concSysClassName = Conc(name, "C");
				abstrsysType = OldGetType(concSysClassName);
				if (abstrsysType != null && abstrsysType.GetInterface(name) == constsysType)
				{
					if (!ImportClass(concSysClassName, ref concClass))
					{
						return false;
					}
					itfClass = importedType;
					abstrClass = importedType;
				}
				else
				{
					itfClass = importedType;
					return true; // an interface - no abstract class available
				}
			}
			else
			{
				abstrsysType = constsysType.GetInterface(Conc(name, "I"));
				if (abstrsysType == null)
				{
					interfaceList = constsysType.GetInterfaces();
					if (interfaceList.Length == 1)
					{
						abstrsysType = interfaceList[0];
					}
				}
				if (abstrsysType != null)
				{
					if (!ImportClass(FixedTypeName(abstrsysType), ref itfClass))
					{
						return false;
					}
				}
				else
				{
					concSysClassName = Conc(name, "I");
					concSysClassName = concSysClassName.Replace('.', '_');
					InterfaceForDef(importedType, concSysClassName, Conc(nameSpace, ".", concSysClassName), ref itfClass);
				}
				if (!ImportClass(Conc(name, "VI"), ref varItfClass))
				{
					varItfClass = null;
				}
				if (importedType.isAbstract)
				{
					concSysClassName = Conc(name, "C");
					abstrsysType = OldGetType(concSysClassName);
					if (abstrsysType != null && abstrsysType.BaseType == constsysType)
					{
						if (!ImportClass(concSysClassName, ref concClass))
						{
							return false;
						}
					}
					else
					{
						concSysClassName = concSysClassName.Replace('.', '_');
						ConcreteClassFromAbstract(importedType, concSysClassName, Conc(nameSpace, ".", concSysClassName), false, ref concClass);
					}
				}
				else
				{
					concClass = importedType;
				}
				abstrClass = importedType;
			}
		}
		// Clone
		if (!Find(ref delCtor, ".ctor", abstrClass.link))
		{
            if (Obgen.Obgen.LogLevel > 1)
            {
                System.Console.WriteLine("FindDefinitionClasses: ctor in abstrClass not found");
            }
            return false;
		}
		delCtor = Obgen.Obgen.CloneObj(delCtor);
		methType = Obgen.Obgen.CloneType(delCtor.type);
		delCtor.type = methType;
		Obgen.Obgen.MetaSignature(ref methType.val, methType.link, methType.@base, (concClass.name + "\0").ToCharArray(), (concClass.assemblyName + "\0").ToCharArray(), (delCtor.name + "\0").ToCharArray());
		// the abstract class description uses the interface type as base type.
		abstrClass.@base = itfClass;
		// The abstract class is cloned with a copied scope, from which procedures the interface
		// lacks are removed.
		abstrClass = Obgen.Obgen.CloneType(abstrClass);
		abstrClass.link = CloneScope(abstrClass.link);
		Obgen.Obj abstrPrev;
		Obgen.Obj abstrMeth;
		Obgen.Obj itfMeth = null;
		abstrPrev = abstrClass.link;
		abstrMeth = abstrPrev.next;
		while (abstrMeth != Guard)
		{
			if ((abstrMeth.mode == Obgen.Obgen.proc) && ((abstrMeth.type.form == Obgen.Obgen.Signature)) && (! FindProc(ref itfMeth, itfClass.link, (abstrMeth.name + "\0").ToCharArray(), abstrMeth.type, ECall)))
			{
				// delete methods of the abstract class that are not in the interface
				abstrMeth = abstrMeth.next;
				abstrPrev.next = abstrMeth;
			}
			else
			{
				abstrPrev = abstrMeth;
				abstrMeth = abstrMeth.next;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Appends a copy of each procedure of each implemented definition (mthp), except .ctor, to the
	/// end of scope marked as alias, so it can be called unqualified. When scope already has a
	/// procedure with exactly that signature, that entry is unlinked and no alias is added. NewProc
	/// later takes an alias over when the object declares the procedure itself.
	/// </summary>
	internal static void  InsertAliases(Obgen.Obj scope)
	{
		Obgen.Obj dest = scope;
		while (dest.next != Guard)
			dest = dest.next;
		Obgen.Obj src, promoted, dup = null;
		src = scope.next;
		while (src != Guard)
		{
			if (src.mode == Obgen.Obgen.mthp)
			{ // Definition
				promoted = src.type.link.next;
				while (promoted != Guard)
				{
					if ((promoted.mode == Obgen.Obgen.proc) && (promoted.type.form == Obgen.Obgen.Signature) && (promoted.name.CompareTo(".ctor") != 0))
					{
						if (FindProc(ref dup, scope, (promoted.name + "\0").ToCharArray(), promoted.type, EDecl))
						{
							// promoted method is a duplicate => remove
							dup.next = dup.next.next;
						}
						else
						{
							// promoted method is unique
							Obgen.Obj alias = Obgen.Obgen.CloneObj(promoted);
							alias.alias = true;
							alias.next = Guard;
							dest.next = alias;
							dest = alias;
						}
					}
					promoted = promoted.next;
				}
			}
			src = src.next;
		}
	}
	
	// returns empty string or ' extends [name]'
	internal static void  ImplementsList(ref System.String signature, System.String inClass, System.String inNameSpace, System.Int32 mode, ref Obgen.Obj baseCtor)
	{
		// Parses IMPLEMENTS d1, d2, ...; for the object being declared. A first entry that isn't a
		// pure interface becomes the base class, and baseCtor gets its parameterless .ctor, else
		// any .ctor, else a made-up one. Each later definition is served by a delegate field $d<n>
		// of its concrete class. Each gets a mthp entry named by its full name whose procedures
		// forward through del. signature collects the extends and implements clauses, VI
		// interfaces included, and InsertAliases then promotes the procedures.
		signature = "";
		Obgen.Type itfClass;
		// source of interface declaration
		Obgen.Type varItfClass;
		// interface declared via FindDefinitionClasses
		Obgen.Type abstrClass;
		// source of object declaration
		Obgen.Type concClass;
		// solved object declaration
		Obgen.Type delegClss;
		
		Obgen.Obj ident = null, implIdent = null, delCtor = null, defCtor = null;
		System.String fullName = null;
		System.String conS = "";
		baseCtor = SystemObjectCtor;
		if (S.sym == Scanner.implements)
		{
			System.Int32 n = 0;
			itfClass = null;
			varItfClass = null;
			abstrClass = null;
			concClass = null;
			delegClss = null;
			do 
			{
				S.Next();
				QualIdent(ref ident, ref implIdent, ref fullName);
				if (ident.type.isFwdImport)
				{
					ImportForwardType(ident.type);
				}
				if (ident == Guard)
				{
					S.Mark("definition not found");
				}
				else if ((S.sym != Scanner.comma) && (S.sym != Scanner.semicolon))
				{
					// Anything but a comma or semicolon after the name is skipped to the next one.
					while ((S.sym != Scanner.comma) && (S.sym != Scanner.semicolon) && (S.sym < Scanner.@const))
					{
						S.Next();
					}
				}
				else
				{
					if (!ident.type.isDef)
					{
						// Accepted are definitions, reflected types and modules; types of this
						// module that aren't definitions are rejected.
						if (ident.mode != Obgen.Obgen.typ || ident.type.assemblyName.CompareTo("") == 0)
						{
							if (ident.mode != Obgen.Obgen.mdl)
							{
								S.Mark("not a definition");
								continue ;
							}
						}
					}
					if (ident.type.kind != Obgen.Obgen.reference)
					{
						S.Mark("cannot implement value classes");
					}
					else if (ident.type.isSealed)
					{
						S.Mark("cannot implement sealed classes");
					}
					else
					{
						System.Boolean illegal = false;
						// Only the first entry may become the base class, and only when it isn't a
						// pure interface.
						if (!IsPureInterface(ident, fullName) && n == 0)
						{
							abstrClass = Obgen.Obgen.CloneType(ident.type);
							abstrClass.link = CloneScope(abstrClass.link);
							defCtor = null;
							delegClss = new Obgen.Type();
							delegClss.form = Obgen.Obgen.Signature;
							delegClss.@base = Obgen.Obgen.voidType;
							delegClss.link = NewScope(abstrClass.link);
							delegClss.link.mode = Obgen.Obgen.proc;
							delegClss.kind = abstrClass.kind;
							if (FindProc(ref baseCtor, abstrClass.link, (".ctor" + "\0").ToCharArray(), delegClss, EDecl))
							{
								if (Obgen.Obgen.LogLevel > 0)
								{
									System.Console.WriteLine("ImplementsList: found .ctor with no params");
								}
								baseCtor = baseCtor.next;
							}
							else if (!Find(ref baseCtor, ".ctor", abstrClass.link))
							{
								// implement a default-ctor if none is found (=> used for set base ctor)
								delegClss = new Obgen.Type();
								delegClss.form = Obgen.Obgen.Signature;
								delegClss.@base = Obgen.Obgen.voidType;
								delegClss.link = NewScope(abstrClass.link);
								delegClss.kind = abstrClass.kind;
								Obgen.Obgen.MetaSignature(ref delegClss.val, abstrClass.link, delegClss.@base, (abstrClass.name + "\0").ToCharArray(), (abstrClass.assemblyName + "\0").ToCharArray(), (".ctor" + "\0").ToCharArray());
								baseCtor = new Obgen.Obj();
								baseCtor.mode = Obgen.Obgen.proc;
								baseCtor.name = ".ctor";
								baseCtor.type = delegClss;
							}
						}
						else
						{
							illegal = ! FindDefinitionClasses(ident, fullName, inNameSpace, ref itfClass, ref varItfClass, ref abstrClass, ref concClass, ref defCtor);
						}
						if (illegal)
						{
							S.Mark("cannot implement this definition");
						}
						else
						{
							// When the first entry yields no abstract class, as a bare interface
							// does, numbering starts at 1, so it goes into the implements list
							// instead of extends.
							if ((n == 0) && (abstrClass == null))
							{
								n = 1;
							}
							// only implements own interface or none defined
							if (n == 0)
							{
								signature = Conc(" extends ", ident.type.fullName);
								if (ident.type.isDef)
									conS = Obgen.Obgen.Ref("", Conc(ident.type.fullName, "VI")); // SELF is the definition's typeInst
							}
							else if (n == 1)
							{
								signature = Conc(signature, " implements ", itfClass.fullName);
							}
							else
							{
								signature = Conc(signature, ", ", itfClass.fullName);
							}
							if (varItfClass != null)
							{
								if (conS.CompareTo("") == 0)
								{
									conS = varItfClass.fullName;
								}
								else
								{
									conS = Conc(conS, ", ", varItfClass.fullName);
								}
							}
							NewObj(ref implIdent, fullName, Obgen.Obgen.mthp);
							if (abstrClass == null)
							{
								implIdent.type = Obgen.Obgen.CloneType(itfClass);
								implIdent.type.link = CloneScope(itfClass.link);
								delCtor = Guard;
							}
							else
							{
								implIdent.type = abstrClass;
								if (n > 0)
								{
									// Each later definition gets a field $d1, $d2, ... typed by
									// its concrete class, and dsc holds the constructor
									// GenInitDelegatesCode uses to create it.
									NewObj(ref delCtor, Conc("$d", System.Convert.ToString(n)), mode);
									delCtor.type = concClass;
									delCtor.dsc = defCtor;
									Obgen.Obgen.SetVal(delCtor, inClass, "", g_AssemblyName, 0);
								}
								else
								{
									delCtor = Guard;
								}
							}
							implIdent.type.del = delCtor;
							
							ident = implIdent.type.link.next;
							while (ident != Guard)
							{
								// Procedures that are neither abstract nor accessors forward
								// through the delegate; abstract ones must be implemented by the
								// object itself.
								if ((! ident.type.isAbstract) && (!ident.type.isAccessor))
								{
									ident.type.del = delCtor;
								}
								// Each member's dsc is set to ObjScope, the owner the object's own
								// procedures carry.
								ident.dsc = ObjScope;
								ident = ident.next;
							}
							n++;
						}
					}
				}
			}
			while (S.sym == Scanner.comma);
			Eat(Scanner.semicolon);
			
			// add or check list
			
			if (conS.CompareTo("") != 0)
			{
				// n > 1 means an implements clause already exists, so the VI interfaces are
				// appended with a comma.
				if (n > 1)
				{
					signature = Conc(signature, ", ", conS);
				}
				else
				{
					signature = Conc(signature, " implements ", conS);
				}
			}
			
			if (Obgen.Obgen.LogLevel > 3)
			{
				System.Console.WriteLine("Before InsertAliases:");
				PrintScope(TopScope, 0, 2);
			}
			InsertAliases(TopScope);
			if (Obgen.Obgen.LogLevel > 3)
			{
				System.Console.WriteLine("After InsertAliases:");
				PrintScope(TopScope, 0, 2);
			}
		}
	}

	/// <summary>
	/// Compiles a RECORD body into a sealed IL value class. Fields are declared as name: type;
	/// groups. The class gets a marker field IsOberonForDotNetRecordType, which QualIdent looks for
	/// on imported types, and a .ctor(bool) that initialises the fields. The member scope becomes
	/// TopScope and ObjScope and a varImplList level is pushed. All of these are restored after END
	/// [name].
	/// </summary>
	internal static void Record(ref Obgen.Type type, System.String nameSpace, System.String name, System.Int32 mode, Obgen.Obj natItfScope, System.Int32 typeKind, System.Boolean isExport)
	{
		System.String declTypeStr;
		Obgen.Obj oldScope;
		if (natItfScope != null)
		{
			TopScope = natItfScope;
		}
		else
		{
			OpenScope();
		}
		LoopLevel = - 1;
		oldScope = ObjScope;
		ObjScope = TopScope;
		varImplList = NewScope(varImplList);
		System.String className = Conc(nameSpace, ".", name);
		Obgen.Obgen.ImplementForwardType(className, ref type);
		Obgen.Obgen.RegisterType(className, type);
		type.form = Obgen.Obgen.Record;
		type.kind = typeKind;
		type.link = TopScope;
		Obgen.Obgen.SetTypeName(type, className, g_AssemblyName);
		System.Int32 tmp = 0;
		VarDeclarations((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode, ref tmp);
		declTypeStr = ".class ";
		if (isExport)
			declTypeStr = Conc(declTypeStr, "public ");
		declTypeStr = Conc(declTypeStr, "sealed ", name, " extends [mscorlib]System.ValueType {");
		Obgen.Obgen.OutLn(CW, (declTypeStr + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, (".field public bool IsOberonForDotNetRecordType" + "\0").ToCharArray());
		Obgen.Obgen.MetaFields(TopScope, CW);
        declTypeStr = ".method ";
        if (isExport)
            declTypeStr = Conc(declTypeStr, "public ");
        declTypeStr = Conc(declTypeStr, "specialname rtspecialname instance void .ctor(bool dummy) cil managed {");
		Obgen.Obgen.OutLn(CW, (declTypeStr + "\0").ToCharArray());
		Obgen.Obgen.OutLn(CW, (Conc(".maxstack ", System.Convert.ToString(30)) + "\0").ToCharArray());
		Obgen.Obgen.InitFieldsWithinConstructor(TopScope, nameSpace, name);
		Obgen.Obgen.Return();
		Obgen.Obgen.GenErrorCode();
		Obgen.Obgen.OutCode(CW);
		Obgen.Obgen.OutLn(CW, ("}" + "\0").ToCharArray());
		Eat(Scanner.end);
		if (S.sym != Scanner.semicolon)
		{
			if (S.str.CompareTo(name) != 0)
			{
				S.Mark("syntax: END [<record_name>];");
			}
			Eat(Scanner.ident);
		}
		CloseScope();
		ObjScope = oldScope;
		// Clearing dsc makes searches that start in the member scope end there.
		type.link.dsc = null;
		varImplList = varImplList.dsc;
	}
		
	/// <summary>
	/// Compiles an OBJECT body or, with moduleObject, the module itself as a class. It registers
	/// the type (unless interface or forward), copies the members of a type named in parentheses,
	/// reads IMPLEMENTS and the declarations, and writes the class header, fields and accessors.
	/// Procedures go through ProcDecl, followed by an optional BEGIN body. At module level the body
	/// becomes the static module body method. A module without BEGIN still gets one and is built as
	/// a DLL. In other objects BEGIN requires the active option and becomes run().
	/// </summary>
	internal static void  Object(ref Obgen.Type type, System.String nameSpace, System.String name, System.Int32 mode, Obgen.Obj natItfScope, System.Int32 typeKind, System.Boolean isThread, System.Boolean isDefinition, System.Boolean isForward, System.Boolean isExport, System.Boolean moduleObject)
	{
        System.String declTypeStr;
		Obgen.Obj oldScope;
		if (natItfScope != null)
		{
			TopScope = natItfScope;
		}
		else
		{
			OpenScope();
		}
		LoopLevel = - 1; // reinit because parser calls ProcDecl
		Obgen.Obj constructor = null;
		oldScope = ObjScope;
		ObjScope = TopScope;
		varImplList = NewScope(varImplList);
		Obgen.Obj par;
		System.Boolean tIsValType = (typeKind != Obgen.Obgen.reference);
		System.String className = Conc(nameSpace, ".", name);
		// GetForwardType's result or an export makes the class public.
		System.Boolean tFwd = Obgen.Obgen.GetForwardType(className, "", typeKind, ref type) || isExport;
		if (!InInterface && !isForward)
		{
			Obgen.Obgen.ImplementForwardType(className, ref type);
			Obgen.Obgen.RegisterType(className, type);
			type.form = Obgen.Obgen.Object;
		}
		type.link = TopScope;
		Obgen.Obgen.SetTypeName(type, className, g_AssemblyName);
		
		System.Boolean haveCode = false;
		System.Int32 vn;
		Obgen.Obj x = null, z = null, tmp;
		Obgen.Type definesOn = null;
		System.String fn = "";
		
		// (T) copies every member of the registered type nameSpace.T, except heads and .ctor, into
		// the new scope right after its head.
		if (S.sym == Scanner.lparen)
		{
			S.Next();
			if (S.sym == Scanner.ident)
			{
				QualIdent(ref x, ref z, ref fn);
				if (x == Guard)
				{
					S.Mark("type not declared");
				}
				if (Obgen.Obgen.GetRegisteredType(Conc(nameSpace, ".", fn), ref definesOn))
				{
					tmp = definesOn.link;
					par = type.link;
					// ProcDecl needs to access this scope
					while (tmp != Guard)
					{
						if (tmp.mode != Obgen.Obgen.head && tmp.name.CompareTo(".ctor") != 0)
						{
							x = Obgen.Obgen.CloneObj(tmp);
							x.type = tmp.type;
							x.type.link = Obgen.Obgen.CloneObj(tmp.type.link);
							x.next = par.next;
							par.next = x;
							par = par.next;
						}
						tmp = tmp.next;
					}
				}
				else
				{
					S.Mark("could not identify specified type");
				}
			}
			else
				S.Mark("identifier expected");
			Eat(Scanner.rparen);
		}
		
		ImplementsList(ref fn, className, nameSpace, mode, ref constructor);
		// The module object takes full declaration sections, while other objects take VAR groups
		// only.
		if (moduleObject)
		{
			Declarations((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode);
		}
		else
		{
			vn = 0;
			if (S.sym == Scanner.var)
			{
				S.Next();
			}
			VarDeclarations((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode, ref vn);
			while (S.sym == Scanner.var)
			{
				S.Next();
				VarDeclarations((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode, ref vn);
			}
		}
		CheckIfDefVarsImplemented(TopScope);
		if (!InInterface && !isForward)
		{
			declTypeStr = ".class ";
			// Value types become sealed value classes that extend System.ValueType, replacing the
			// clause from ImplementsList.
			if (tIsValType)
			{
				declTypeStr = Conc(declTypeStr, "sealed ");
				declTypeStr = Conc(declTypeStr, "value ");
				fn = " extends [mscorlib]System.ValueType";
			}
			if (isDefinition)
			{
				declTypeStr = Conc(declTypeStr, "public abstract ");
			}
			else if (tFwd || (TopScope.dsc.dsc == Universe))
			{
				declTypeStr = Conc(declTypeStr, "public ");
			}
			Obgen.Obgen.OutLn(CW, (Conc(declTypeStr, name, fn, " {") + "\0").ToCharArray());
			Obgen.Obgen.MetaFields(TopScope, CW);
			if (TopScope.dsc.dsc == Universe)
			{
				Obgen.Obgen.OutLn(CW, (".field static private bool $BodyInitialized" + "\0").ToCharArray());
			}
			Obgen.Obgen.MetaAccessorsForType(varImplList, CW);

            // Constructor chaining is generated only for reference objects that are neither the
            // module nor a definition.
            ProcDecl((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode, (TopScope.dsc.dsc != Universe) && (!isDefinition) && (typeKind == Obgen.Obgen.reference), isThread, isDefinition, constructor, type);
			Obgen.Obgen.needTmp = false;
			if (S.sym == Scanner.begin)
			{
				S.Next();
				IsInConstructor = false; // the body follows the procedures, the constructor among them
                // TopScope.dsc.dsc refers to the global scope. It allows testing if we are at module level.
                if (TopScope.dsc.dsc == Universe)
                {
                    Obgen.Obgen.OutComment("Begin of initialization of module-variables.");
                    Obgen.Obgen.AllocateVariables(TopScope);
                    Obgen.Obgen.OutComment("End of initialization of module-variables.");
                }
                else if (!(isThread))
                {
                    S.Mark("implementation restriction: must use OBJECT option {ACTIVE}");
                }
				StatSequence(Obgen.Obgen.voidType, ref haveCode);
				Obgen.Obgen.Return();
				Obgen.Obgen.GenErrorCode();
				if (TopScope.dsc.dsc == Universe)
				{
					InitModule(className);
				}
				else
				{
					// For an active object the body becomes the instance method run(); its .method
					// line is written before the buffered code that OutCode writes.
					Obgen.Obgen.OutLn(CW, (".method public void run () {" + "\0").ToCharArray());
				}
				Obgen.Obgen.OutCode(CW);
			}
			else if (isThread)
			{
				S.Mark("expected BEGIN for OBJECT option {ACTIVE}");
			}
			else if (TopScope.dsc.dsc == Universe)
			{ // generate the module body method
				// A module without a body has no entry point of its own, so it is built as a DLL;
				// InitModule then omits .entrypoint and the manifest names a .dll.
				IsDLL = true;
				Obgen.Obgen.AllocateVariables(TopScope);
				Obgen.Obgen.Return();
				Obgen.Obgen.GenErrorCode();
				InitModule(className);
				Obgen.Obgen.OutCode(CW);
			}
			Obgen.Obgen.OutLn(CW, ("}" + "\0").ToCharArray());
		}
		else
		{
			ProcDecl((nameSpace + "\0").ToCharArray(), (className + "\0").ToCharArray(), mode, false, false, false, constructor, type);
		}

		Eat(Scanner.end);
		if (S.sym != Scanner.semicolon)
		{
			if (S.str.CompareTo(name) != 0)
			{
				S.Mark("syntax: END [<record_name>];");
			}
			Eat(Scanner.ident);
		}
		CloseScope();
		ObjScope = oldScope;
		type.link.dsc = null;
		varImplList = varImplList.dsc;
	}

	/// <summary>
	/// Generates the variable access of a definition. It registers Def+VI, reporting an error when
	/// that name is taken, and declares a field $typeInst of that type. It writes a .ctor(typeInst)
	/// that calls System.Object's constructor and stores its argument in the field. For each
	/// definition variable (pfield) it declares _get_ and _set_ accessor procedures, which
	/// MetaAccessorsForDef writes. For Def M.D and variable x the accessors are _get_M_D_x and
	/// _set_M_D_x.
	/// </summary>
	internal static void  GenDefVarAccessors(System.String defName, int typeKind)
    {
        Obgen.Obj obj = null, n, method = null, ctor = null, par = null;
        System.String name, xObjSig;
        Obgen.Type type, instType = null;
        System.Boolean bl;
        name = defName + "VI";
        if (Obgen.Obgen.GetRegisteredType(name, ref instType) || Obgen.Obgen.GetForwardType(name, g_AssemblyName, Obgen.Obgen.reference, ref instType))
            S.Mark(name + " is reserved for internal type");
        Obgen.Obgen.RegisterType(name, instType);
        NewObj(ref obj, "$typeInst", Obgen.Obgen.fld);
        obj.type = instType;
        Obgen.Obgen.SetVal(obj, defName, "", g_AssemblyName, 0);
        name = ".ctor";
        NewObj(ref ctor, name, Obgen.Obgen.proc);
        ctor.dsc = ObjScope;
        ctor.Export = true;
        OpenScope();
        type = new Obgen.Type();
        ctor.type = type;
        type.form = Obgen.Obgen.Signature;
        type.@base = Obgen.Obgen.voidType;
        type.link = TopScope;
        type.kind = typeKind;
        NewObj(ref par, "typeInst", Obgen.Obgen.var);
        par.val = 1; // PassArgs(baseCtor, 0, ...) hands SELF on as typeInst
        par.type = instType;
        Obgen.Obgen.MetaSignature(ref type.val, TopScope, type.@base, (defName + "\0").ToCharArray(), (g_AssemblyName + "\0").ToCharArray(), (name + "\0").ToCharArray());
        CloseScope();
        Obgen.Obgen.OutLn(CW, ("" + "\0").ToCharArray());
        Obgen.Obgen.OutLn(CW, ("// GenDefVarAccessors" + "\0").ToCharArray());
        xObjSig = ".method public specialname rtspecialname instance void .ctor (";
        xObjSig = Conc(xObjSig, Obgen.Obgen.GetTypeName(obj.type), " typeInst) {");
        Obgen.Obgen.OutLn(CW, (xObjSig + "\0").ToCharArray());
        Obgen.Obgen.OutLn(CW, (".locals ()" + "\0").ToCharArray());
        
        Obgen.Obgen.OutLn(CW, ("  ldarg 0" + "\0").ToCharArray());
        Obgen.Obgen.OutLn(CW, ("  call instance void [mscorlib]System.Object::.ctor()" + "\0").ToCharArray());

        Obgen.Obgen.OutLn(CW, ("  ldarg 0" + "\0").ToCharArray());
        Obgen.Obgen.OutLn(CW, ("  ldarg 1" + "\0").ToCharArray());
        Obgen.Obgen.OutLn(CW, ("  stfld " + Obgen.Obgen.GetString(obj.val) + "\0").ToCharArray());
        
        Obgen.Obgen.Return();
        Obgen.Obgen.OutCode(CW);
        // n starts at the head, whose mode is head, so only the entries after it can match pfield.
        n = TopScope;
        while (n != Guard)
        {
            if (n.mode == Obgen.Obgen.pfield)
            {
                name = Conc(defName.Replace('.', '_'), "_", n.name);
                type = new Obgen.Type();
                type.form = Obgen.Obgen.Signature;
                type.@base = n.type;
                // The getter's parameter scope is empty, while the setter's holds one var
                // parameter, val, in slot 1.
                type.link = NewScope(TopScope);
                type.kind = typeKind;
                type.isAccessor = true;
                bl = false;
                NewProc(ref method, ref bl, "_get_" + name, type, TopScope);
                OpenScope();
                type = new Obgen.Type();
                type.form = Obgen.Obgen.Signature;
                type.@base = Obgen.Obgen.voidType;
                type.link = TopScope;
                type.kind = typeKind;
                type.isAccessor = true;
                NewObj(ref par, "val", Obgen.Obgen.var);
                par.type = n.type;
                par.val = 1;
                CloseScope();
                bl = false;
                NewProc(ref method, ref bl, "_set_" + name, type, TopScope);
                
                Obgen.Obgen.MetaAccessorsForDef(name, n, obj, CW);
                if (Obgen.Obgen.LogLevel > 1)
                {
                    System.Console.Write("GenDefVarAccessor: ");
                    System.Console.Write(n.name);
                    System.Console.Write(" mode=");
                    System.Console.WriteLine(n.mode);
                }
            }
            n = n.next;
        }
    }


    internal static void  Definition(System.String nameSpace)
	{
        Obgen.Obj ident, defObj = null;
        System.String defName, className, xObjSig;
        System.Boolean isExport;
		Obgen.Type type = null;
		
		Obgen.Obj oldObjScope = ObjScope;
		while (S.sym == Scanner.definition)
		{
			// get def name
			S.Next();
			if (S.sym != Scanner.ident)
			{
				S.MarkSym(Scanner.ident);
				return ;
			}
			defName = S.str;
			className = nameSpace + "." + defName;
			S.Next();
			if (S.sym == Scanner.times)
			{
				S.Next();
				isExport = true;
			}
			else
			{
				isExport = false;
			}
			Eat(Scanner.semicolon);
            Obgen.Obgen.OutLn(CW, ("" + "\0").ToCharArray());
			Obgen.Obgen.OutLn(CW, ("// Definition " + className + "\0").ToCharArray());
			xObjSig = ".class ";
			if (isExport)
				xObjSig = xObjSig + "public ";
			xObjSig = xObjSig + "abstract " + defName;
			xObjSig = xObjSig + " implements " + Obgen.Obgen.Ref("", className + "I");
			Obgen.Obgen.OutLn(CW, (xObjSig + " {" + "\0").ToCharArray());
			Obgen.Obgen.OutLn(CW, (".field static public bool $OberonDefinition" + "\0").ToCharArray());
			Obgen.Obgen.ImplementForwardType(className, ref type);
			Obgen.Obgen.RegisterType(className, type);
			type.form = Obgen.Obgen.Object;
			type.kind = Obgen.Obgen.reference;
			type.isAbstract = true;
			type.isDef = true;
			NewObj(ref defObj, defName, Obgen.Obgen.typ);
			OpenScope();
			ObjScope = TopScope;
			defObj.type = type;
			type.link = TopScope;
			Obgen.Obgen.SetTypeName(type, className, g_AssemblyName);
			varImplList = NewScope(varImplList);
			Declarations((nameSpace + "\0").ToCharArray(), (defName + "\0").ToCharArray(), Obgen.Obgen.pfield);
			varImplList = varImplList.dsc;
			GenDefVarAccessors(className, type.kind);
			Obgen.Obgen.MetaFields(TopScope, CW);
			if (S.sym == Scanner.procedure)
			{
                // Procedures are read with isDefinition, so they become abstract and virtual and
                // need no body.
                ProcDecl((defName + "\0").ToCharArray(), (className + "\0").ToCharArray(), Obgen.Obgen.fld, false, false, true, SystemObjectCtor, type);
			}
			ident = TopScope.next;
			while (ident != Guard)
			{
				// Forward declarations are errors in a definition; each flag is cleared after the
				// report.
				if (ident.forward)
				{
					S.Mark("forward declaration " + ident.name + " not implemented [1]");
					ident.forward = false;
				}
				if ((ident.mode == Obgen.Obgen.proc) && (ident.type.form == Obgen.Obgen.Signature))
				{
					ident.type.forceNonVirt = false;
				}
				
				ident = ident.next;
			}
			CloseScope();
			ObjScope = null;
			
			Obgen.Obgen.OutLn(CW, ("} // end of definition " + defName + "\0").ToCharArray());
            Eat(Scanner.end);
			if (S.str.CompareTo(defName) != 0)
			{
				S.Mark("no match");
			}
			Eat(Scanner.ident);
			Eat(Scanner.semicolon);
			
            InterfaceForDef(defObj.type, defName + "I", className + "I", ref defObj.type.@base);
			if (Obgen.Obgen.LogLevel > 5)
			{
				System.Console.WriteLine("Scope of I:");
				PrintScope(defObj.type.link, 0, 2);
			}
			
			VarInterfaceForDef(defObj.type, defName + "VI", className + "VI", ref type);
			if (Obgen.Obgen.LogLevel > 5)
			{
				System.Console.WriteLine("Scope of VI:");
				PrintScope(defObj.type.link, 0, 2);
			}
			ConcreteClassFromAbstract(defObj.type, defName + "C", className + "C", isExport, ref type);
			if (Obgen.Obgen.LogLevel > 5)
			{
				System.Console.WriteLine("Scope of C:");
				PrintScope(defObj.type.link, 0, 2);
			}
		}
		ObjScope = oldObjScope;
	}
	
	// add CIL dependency modules
	internal static void  ImportList()
	{
		// Parses IMPORT a, b.c, ...;. Each dotted name becomes a chain of namespace entries in
		// TopScope, reusing existing ones. The assembly of the whole name is loaded and stored in
		// Assemblies after the /r ones, and a null entry is placed after the last. For a one-part
		// name whose assembly has the class Name.Name, that class becomes the module's type and
		// gets an entry named after the module, so M.M names the class itself. A name given with
		// /i also reads Name.itf.
		System.Int32 i;
		Obgen.Obj ident = null, prevObj;
		Obgen.Obj scope;
		System.String wholeName;
		System.Reflection.Assembly asm;
		
		i = NofGivenAssemblies;
		do 
		{
			S.Next();
			if (S.sym != Scanner.ident)
			{
				S.Mark("module name expected");
			}
			wholeName = S.str;
			scope = TopScope;
			if (GetOrCreateObj(wholeName, scope, ref ident))
			{
				scope = ident.type.link;
			}
			else
			{
				ident.type = new Obgen.Type();
				scope = NewScope(scope);
				ident.type.link = scope;
			}
			prevObj = ident;
			S.Next();
			while (S.sym == Scanner.period)
			{
				S.Next();
				if (S.sym != Scanner.ident)
				{
					S.Mark("identifier expected");
				}
				if (GetOrCreateObj(S.str, scope, ref prevObj))
				{
					scope = prevObj.type.link;
				}
				else
				{
					prevObj.type = new Obgen.Type();
					scope = NewScope(scope);
					prevObj.type.link = scope;
				}
				wholeName = Conc(wholeName, ".", S.str);
				S.Next();
			}
			asm = LoadAssembly(wholeName);
			if (asm != null)
			{
				Assemblies[i] = asm;
				i += 1;
				System.String objTableName = Conc(wholeName, ".", wholeName);
				if (prevObj == ident && OldGetType(objTableName) != null)
				{
					if (!ImportClass(objTableName, ref ident.type))
					{
						System.Console.WriteLine("### Oberon.ImportList: fatal error");
					}
					Obgen.Obgen.RegisterType(wholeName, ident.type);
					AppendObj(ref prevObj, wholeName, Obgen.Obgen.typ, ident.type.link);
					prevObj.type = ident.type;
				}
			}
			else
			{
				S.Mark(Conc("loading assembly '", wholeName, "' failed"));
			}
			
			// use declaration file
			if (UseITF.Contains(wholeName))
			{
				ImportInterfaces(wholeName, wholeName);
			}
		}
		while (S.sym == Scanner.comma);
		Assemblies[i] = null;
		
		Eat(Scanner.semicolon);
	}
		
	/// <summary>
	/// Reads one INTERFACE Name.Sub...; declarations and procedure headers END Name...; from an
	/// .itf file. Everything is declared into the scope of the named module, which is created when
	/// missing, with InInterface set, so no code is generated. The name must match the module name.
	/// g_AssemblyName holds AssemblyName while reading and is cleared afterwards, as are
	/// InInterface and TopScope.
	/// </summary>
	internal static void  Interface(System.String Name, System.String AssemblyName)
	{
		InInterface = true;
		g_AssemblyName = AssemblyName;
		System.String nameIdentifier;
		System.String moduleName;
		System.String className;
		System.String clName;
		Obgen.Obj prevScope = TopScope;
		S.Next();
		if (S.sym != Scanner.ident)
		{
			S.Mark("Namespace ident expected");
		}
		if (S.str.CompareTo(Name) != 0)
		{
			S.Mark("Namespace does not match filename");
		}
		clName = S.str;
		nameIdentifier = S.str;
		Obgen.Obj ident = null;
		if (GetOrCreateObj(S.str, TopScope, ref ident))
		{
			TopScope = ident.type.link;
			if (TopScope.dsc == null)
				TopScope.dsc = prevScope; // the scope of a reflected module must reach INTEGER and the others
		}
		else
		{
			OpenScope();
			ident.type = new Obgen.Type();
			ident.type.link = TopScope;
		}
		// The module type's val records the assembly name as a stored string.
		Obgen.Obgen.EnterString(ref ident.type.val, AssemblyName);
		if (!(UsedAssemblies.Contains(AssemblyName)))
		{
			// Listed with a null Assembly, for which PrependManifest writes the version 0:0:0:0.
			UsedAssemblies.Add(AssemblyName, null);
		}
		S.Next();
		while (S.sym == Scanner.period)
		{
			S.Next();
			clName = Conc(clName, ".", S.str);
			nameIdentifier = S.str;
			if (GetOrCreateObj(S.str, TopScope, ref ident))
			{
				TopScope = ident.type.link;
			}
			else
			{
				OpenScope();
				ident.type = new Obgen.Type();
				ident.type.link = TopScope;
			}
			Eat(Scanner.ident);
		}
		Eat(Scanner.semicolon);
		moduleName = clName;
		className = Conc(clName, ".", nameIdentifier);
		varImplList = NewScope(varImplList);
		Declarations((moduleName + "\0").ToCharArray(), (className + "\0").ToCharArray(), - Obgen.Obgen.fld);
		varImplList = varImplList.dsc;
		ObjScope = TopScope;
		ProcDecl((moduleName + "\0").ToCharArray(), (className + "\0").ToCharArray(), - Obgen.Obgen.fld, false, false, false, SystemObjectCtor, null);
		ObjScope = null;
		Eat(Scanner.end);
		clName = S.str;

        S.Next();
        while (S.sym == Scanner.period)
        {
			S.Next();
			clName = Conc(clName, ".", S.str);
			S.Next();
		}
		TopScope = prevScope;
		if (moduleName.CompareTo(clName) != 0)
		{
			S.Mark(Conc("END does not match [1]", moduleName, clName));
		}
		Eat(Scanner.semicolon);
		InInterface = false;
		g_AssemblyName = "";
	}
	
	// optionally load interface descriptions
	// interface == subset of definition file functionality
	internal static void  ImportInterfaces(System.String Name, System.String AssemblyName)
	{
		// Reads Name.itf with a fresh scanner, handling INTERFACE sections until end of file or
		// MODULE, and then puts the main scanner back.
		System.String FileName;
		Obscan.Scanner s;
		s = S; // push scanner state
		FileName = Conc(Name, ".itf");
		S = new Obscan.Scanner(FileName);
		if (S != null)
		{
			S.Next();
			while (!(S.EOF || (S.sym == Scanner.module)))
			{
				if (S.sym == Scanner.@interface)
				{
					Interface(Name, AssemblyName);
				}
				else
				{
					S.Mark("INTERFACE expected.");
					do 
					{
						S.Next();
					}
					while (!(S.EOF));
				}
			}
			// pop scanner state
			S = s;
		}
		else
		{
			// pop scanner state
			S = s;
			S.Mark(Conc("INTERFACE definition file not found (", FileName, ")."));
		}
	}
	
	// generates a zero terminated string of chars containing all bytes in hex
	// (compatible to ilformat of structs)
	internal static System.Char[] HexStrFromBytes(System.Byte[] Data)
	{
		System.Char[] str;
		System.Int32 i, j;
		// Three characters per byte, two digits and a space, plus one left as '\0' for Str. Bytes
		// 10 and 255 give "0A FF " followed by the terminator.
		str = new System.Char[Data.Length * 3 + 1];
		
		for (i = 0, j = 0; i < Data.Length; i++)
		{
			System.Int32 act = Data[i];
			// get larger digit
			str[j] = HexChars[act / 16];
			j += 1;
			// get smaller digit
			str[j] = HexChars[act % 16];
			j += 1;
			// finally add a single space
			str[j] = ' ';
			j += 1;
		}
		return str;
	}
	
	/// <summary>
	/// Writes dst as the final IL file. It starts with .module and .assembly for the module, .dll
	/// or .exe by IsDLL. Then comes one .assembly extern block per UsedAssemblies entry, with its
	/// public key token when there is one and its version, or 0:0:0:0 for a null Assembly. Finally
	/// src is copied line by line and deleted. The manifest has to precede the code, which is why
	/// the code was first written to Temp.IL.
	/// </summary>
	internal static void  PrependManifest(System.String src, System.String dst, System.String Namespace)
	{
		System.String tmpStr, dllStr;
		System.Version aVer;
		
		if (System.IO.File.Exists(dst))
		{
			System.IO.File.Delete(dst);
		}
		
		System.IO.FileStream fs = new System.IO.FileStream(dst, System.IO.FileMode.Create, System.IO.FileAccess.Write);
		System.IO.StreamWriter sw = new System.IO.StreamWriter(fs);
		if (IsDLL)
		{
			dllStr = ".module " + Namespace + ".dll";
			Obgen.Obgen.OutLn(sw, (dllStr + "\0").ToCharArray());
		}
		else
		{
			dllStr = ".module " + Namespace + ".exe";
			Obgen.Obgen.OutLn(sw, (dllStr + "\0").ToCharArray());
		}
		dllStr = ".assembly " + Namespace;
		Obgen.Obgen.OutLn(sw, (dllStr + "\0").ToCharArray());
		
		Obgen.Obgen.OutLn(sw, ("{ .hash algorithm 0x00008004 .ver 0:0:0:0 }" + "\0").ToCharArray());
		System.Int32 i = 0;
		System.Boolean eof;
        System.IO.StreamReader sr;
		System.String str;
		System.Reflection.Assembly asm;
		System.Reflection.AssemblyName an;
		while (i <= UsedAssemblies.Count - 1)
		{
			Obgen.Obgen.OutLn(sw, (Conc(".assembly extern ", (System.String) UsedAssemblies.GetKey(i)) + "\0").ToCharArray());
			Obgen.Obgen.OutLn(sw, ("{" + "\0").ToCharArray());
			asm = (System.Reflection.Assembly) UsedAssemblies.GetByIndex(i);
			if ((asm != null))
			{
				an = asm.GetName();
			}
			else
			{
				an = null;
			}
			
			if (an == null)
			{
				Obgen.Obgen.OutLn(sw, ("  .ver 0:0:0:0" + "\0").ToCharArray());
			}
			else
			{
				System.Byte[] PK = an.GetPublicKeyToken();
				if ((PK != null) && (PK.Length > 0))
				{
					Obgen.Obgen.OutLn(sw, (Conc(".publickeytoken = (", Str(HexStrFromBytes(PK)), ")") + "\0").ToCharArray());
				}
				aVer = an.Version;
				tmpStr = Conc(".ver ", System.Convert.ToString(aVer.Major), ":", System.Convert.ToString(aVer.Minor));
				tmpStr = Conc(tmpStr, ":", System.Convert.ToString(aVer.Build), ":", System.Convert.ToString(aVer.Revision));
				Obgen.Obgen.OutLn(sw, (tmpStr + "\0").ToCharArray());
			}
			Obgen.Obgen.OutLn(sw, ("}" + "\0").ToCharArray());
			i += 1;
		}
		fs = new System.IO.FileStream(src, System.IO.FileMode.Open, System.IO.FileAccess.Read);
		sr = new System.IO.StreamReader(fs);
		eof = false;
		while (! eof)
		{
			str = sr.ReadLine();
			if (str != null)
			{
				sw.WriteLine(str);
			}
			else
			{
				eof = true;
			}
		}
		// fs now refers to the input file; sw.Close closes the output stream.
		sw.Close();
		fs.Close();
		sr.Close();
		System.IO.File.Delete(src);
	}

	/// <summary>
	/// Runs an external tool and, when blocking, waits for it and returns its exit code, or 0 when
	/// not blocking. In verbose mode the arguments are echoed and the tool's standard output is
	/// read and shown; otherwise the process is started with Process.Start and polled until it
	/// exits.
	/// </summary>
	internal static System.Int32 LaunchProcess(System.String name, System.String args, System.Boolean blocking)
	{
		System.Int32 result;
		System.Diagnostics.Process proc;
		System.String od;
		if (VerboseMode)
		{
			proc = new System.Diagnostics.Process();
			System.Diagnostics.ProcessStartInfo procs = proc.StartInfo;
			procs.UseShellExecute = false;
			procs.RedirectStandardOutput = true;
			System.Console.WriteLine(args);
			if (args.Length == 0)
			{
				procs.FileName = name;
			}
			else
			{
				procs.FileName = name;
				procs.Arguments = args;
			}
			proc.Start();
			if (proc == null)
				System.Console.WriteLine("Process is NIL");
			if (proc != null && blocking != false)
			{
				while (true)
				{
					if (proc.HasExited)
					{
						break;
					}
					od = proc.StandardOutput.ReadToEnd();
					if (od.Length != 0)
						System.Console.WriteLine(od);
				}
				result = proc.ExitCode;
			}
			else
			{
				result = 0;
			}
		}
		else
		{
			if (args.Length == 0)
			{
				proc = System.Diagnostics.Process.Start(name);
			}
			else
			{
				proc = System.Diagnostics.Process.Start(name, args);
			}
			if ((proc != null) && (blocking != false))
			{
				while (!proc.HasExited)
				{ }
				result = proc.ExitCode;
			}
			else
			{
				result = 0;
			}
		}
		return result;
	}

	/// <summary>
	/// Loads mscorlib, System and System.* by partial name from the framework. Any other name is
	/// tried as a file with the suffixes "", ".dll" and ".exe" in order, and the first one that
	/// loads is returned; a failure gives null. "Foo" tries Foo, then Foo.dll, then Foo.exe.
	/// </summary>
	internal static System.Reflection.Assembly LoadAssembly(System.String assemblyName)
	{
		System.Reflection.Assembly asm;
		if ((assemblyName.CompareTo("mscorlib") == 0) || (assemblyName.CompareTo("System") == 0) || (assemblyName.StartsWith("System.")))
		{
			try
			{ //<= Fails if path is not set
				asm = System.Reflection.Assembly.LoadWithPartialName(assemblyName);
			}
			catch (System.Exception)
			{
				asm = null;
			}
		}
		else
		{
			System.Int32 i = 0;
			do 
			{
				try
				{
					System.String fn = Conc(assemblyName, AssemblySuffixes[i]);
					asm = System.Reflection.Assembly.LoadFrom(fn);
				}
				catch (System.Exception)
				{
					asm = null;
				}
				i++;
			}
			while (! ((asm != null) || (i == NofAssemblySuffixes)));
		}
		return asm;
	}
	
	// |-------------------------------|
	// | compiler frontend (main proc) |
	// |-------------------------------|
	internal static void  Compile(System.String FileName)
	{
		// Compiles one file. It expects MODULE name;, opens Temp.IL and the .namespace block,
		// declares the module as a type and opens the scope for imports, then compiles definitions
		// and the module object up to the final period. Only when no error was marked is Name.IL
		// produced with its manifest, and ILasm run, with /DLL for libraries. PEVerify follows
		// when /verify was given.
		InInterface = false;
		IsForward = CLS; // nothing else sets it: CheckCompliance checks under /cls
		g_AssemblyName = "";
		S = new Obscan.Scanner(FileName);
		Obgen.Obgen.Open(S);
		S.Next();
		if (S.sym != Scanner.module)
		{
			S.Mark("module?");
			return ;
		}
		S.Next();
		if (S.sym != Scanner.ident)
		{
			S.MarkSym(Scanner.ident);
			return ;
		}
		Obgen.Obj varObj = null;
		System.IO.FileStream file;
		System.String nameSpace = S.str;
		S.Next();
		Eat(Scanner.semicolon);
		file = new System.IO.FileStream("Temp.IL", System.IO.FileMode.Create, System.IO.FileAccess.Write);
		CW = new System.IO.StreamWriter(file);
		// TopScope is still Universe here, so the module type is declared there. The scope opened
		// next holds the imports, and Object opens the module's member scope inside it, which is
		// why TopScope.dsc.dsc == Universe marks module level.
		NewObj(ref varObj, nameSpace, Obgen.Obgen.typ);
		varObj.type = new Obgen.Type();
		Obgen.Obgen.OutLn(CW, (Conc(".namespace ", nameSpace, " {") + "\0").ToCharArray());
		OpenScope();
		if (S.sym == Scanner.import)
		{
			ImportList();
		}
		if (! S.hasError)
		{
			Definition(nameSpace);
			Object(ref varObj.type, nameSpace, nameSpace, - Obgen.Obgen.fld, null, Obgen.Obgen.reference, false, false, false, true, true);
			Eat(Scanner.period);
		}
		Obgen.Obgen.OutLn(CW, ("}" + "\0").ToCharArray());
		CloseScope();
		CW.Close();
		if (! S.hasError)
		{
			PrependManifest("Temp.IL", Conc(nameSpace, ".IL"), nameSpace);
			if (NoAsm)
			{
				System.Console.Write("  ");
				System.Console.Write(nameSpace);
				System.Console.WriteLine(".IL generated.");
			}
			else
			{
				string asmArgs = "\"" + nameSpace + ".IL\"";
				if (IsDLL)
				{
					asmArgs += " /DLL";
				}
				System.Console.Write("Invoking ILasm with (args=" + asmArgs +")... ");
				if (LaunchProcess("ILasm", asmArgs, true) == 0)
				{
					System.Console.WriteLine("DONE.");
					System.String fn;
					if (IsDLL)
						fn = nameSpace + ".dll";
					else
						fn = nameSpace + ".exe";
					System.Console.WriteLine(Conc("-> ", fn, " generated."));
					if (Verify)
					{
						System.Console.Write("Verifying... ");
						if (LaunchProcess("PEVerify", "\"" + fn + "\"", true) == 0)
						{
							System.Console.WriteLine("successful.");
						}
						else
						{
							System.Console.WriteLine("PEVerify FAILED.");
						}
					}
				}
				else
				{
					System.Console.WriteLine("ILasm FAILED.");
				}
			}
		}
	}

	/// <summary>
	/// Prepends a predeclared entry to TopScope; g uses it to fill Universe, so the last name
	/// entered comes first in the list.
	/// </summary>
	internal static void  enter(System.Int32 cl, System.Int32 n, System.String name, Obgen.Type type)
	{
		Obgen.Obj obj = new Obgen.Obj();
		obj.mode = cl;
		obj.val = n;
		obj.name = name;
		obj.type = type;
		obj.dsc = null;
		obj.next = TopScope.next;
		TopScope.next = obj;
	}
	
	/// <summary>
	/// Builds the System.Object .ctor entry used as the default base constructor. It is declared in
	/// TopScope, which is Universe when g calls this, and gets an empty parameter scope and the IL
	/// signature of System.Object::.ctor in mscorlib.
	/// </summary>
	internal static Obgen.Obj GetSysObjCtor()
	{
		Obgen.Type tp = new Obgen.Type();
		Obgen.Obj ctor = null;
		NewObj(ref ctor, ".ctor", Obgen.Obgen.proc);
		tp.form = Obgen.Obgen.Signature;
		tp.@base = Obgen.Obgen.voidType;
		tp.link = NewScope(TopScope);
		Obgen.Obgen.MetaSignature(ref tp.val, TopScope, tp.@base, ("System.Object" + "\0").ToCharArray(), ("mscorlib" + "\0").ToCharArray(), (".ctor" + "\0").ToCharArray());
		ctor.type = tp;
		ctor.dsc = ObjScope;
		return ctor;
	}
	
	/// <summary>
	/// Prints the usage text; CommandLine also accepts /i and /l, which are not listed.
	/// </summary>
	internal static void  PrintCompilerHelp(System.String compilerName)
	{
		System.Console.Write("Usage: ");
		System.Console.Write(compilerName);
		System.Console.WriteLine(" <sourcefile> [options]");
		System.Console.WriteLine("Options:");
		System.Console.WriteLine("/cls             Generate CLS compliant code only.");
		System.Console.WriteLine("/dll             Build a DLL file.");
		System.Console.WriteLine("/help            Print this message.");
		System.Console.WriteLine("/noasm           Do not run the assembler after compilation.");
		System.Console.WriteLine("                 (No executable will be built.)");
		System.Console.WriteLine("/r:<assembly>    Load the specified assembly.");
		System.Console.WriteLine("/verbose         Verbose mode.");
		System.Console.WriteLine("/verify          Run the verifier after assembling the compiled file.");
	}
	
	/// <summary>
	/// Supplies an option's argument: the part after ':' when present, otherwise the next
	/// command-line word, which advances i. Returns false when no word is left. "/r:Foo" and "/r
	/// Foo" both give Foo.
	/// </summary>
	internal static System.Boolean Optarg(ref System.String arg, System.String[] Params, ref System.Int32 i)
	{
		if (arg == null)
		{
			if (i < Params.Length)
			{
				arg = Params[i];
				i += 1;
			}
			else
			{
				return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Reads the options and the single source file name from the process arguments, index 0 being
	/// the program. It sets the flags and loads /r assemblies into Assemblies. Then it registers
	/// mscorlib, and OBERON when it loads, as used assemblies and compiles the file, trying
	/// Name.Mod when the name as given doesn't exist. Help, a second file name, an unknown option
	/// or a missing option argument end it without compiling.
	/// </summary>
	internal static void  CommandLine()
	{
		System.String[] Params;
		System.Int32 i, j;
		System.String tok, arg;
		System.String filename = null;
		Obgen.Obgen.LogLevel = 0;
		CLS = false;
		NoAsm = false;
		Verify = false;
		IsDLL = false;
		VerboseMode = false;
		NofGivenAssemblies = 0;
		UseITF = new System.Collections.ArrayList();
		i = 1;
		Params = System.Environment.GetCommandLineArgs();
		System.Reflection.Assembly a;
		while (i < Params.Length)
		{
			tok = Params[i];
			i += 1;
			// checking option keys
			if ((tok[0] == '/') || (tok[0] == '-'))
			{
				tok = tok.Substring(1);
				j = tok.IndexOf(':');
				if (j > 0)
				{
					arg = tok.Substring(j + 1);
					tok = tok.Substring(0, j);
				}
				else
				{
					arg = null;
				}
				tok = tok.ToUpper();
				if (tok.Equals("I"))
				{
					if (!Optarg(ref arg, Params, ref i))
					{
						PrintCompilerHelp(Params[0]);
						return ;
					}
					if (arg.ToUpper().EndsWith(".ITF"))
					{
						// remove obsolete literal ".itf"
						arg = arg.Substring(0, arg.LastIndexOf('.'));
					}
					if (!(UseITF.Contains(arg)))
					{
						j = UseITF.Add(arg);
					}

				}
				else if (tok.Equals("R"))
				{
					// long list of referenced modules
					if (!Optarg(ref arg, Params, ref i))
					{
						PrintCompilerHelp(Params[0]);
						return ;
					}
					a = LoadAssembly(arg);
					if (a != null)
					{
						Assemblies[NofGivenAssemblies] = a;
						NofGivenAssemblies += 1;
					}
					else
					{
						System.Console.Write("Assembly '");
						System.Console.Write(arg);
						System.Console.WriteLine("' not found");
					}
				}
				else if (tok.Equals("L"))
				{
					// set log level
					if (!Optarg(ref arg, Params, ref i))
					{
						PrintCompilerHelp(Params[0]);
						return ;
					}
					Obgen.Obgen.LogLevel = System.Convert.ToInt32(arg);
				}
				else if (tok.Equals("CLS"))
				{
					CLS = true;
				}
				else if (tok.Equals("NOASM"))
				{
					NoAsm = true;
				}
				else if (tok.Equals("VERIFY"))
				{
					Verify = true;
				}
				else if (tok.Equals("DLL"))
				{
					IsDLL = true;
				}
				else if (tok.Equals("HELP"))
				{
					PrintCompilerHelp(Params[0]);
					return ;
				}
				else if (tok.Equals("VERBOSE"))
				{
					VerboseMode = true;
				}
				else
				{
					System.Console.WriteLine("Unknown option. (\"Oberon /help\" for help.)");
					return ;
				}
			}
			// get filename of Mod
			else if (filename == null)
				filename = tok;
			else
			{
				PrintCompilerHelp(Params[0]);
				return ;
			}
		}
		if (Obgen.Obgen.LogLevel > 0)
		{
			System.Console.Write("  log level is ");
			System.Console.WriteLine(Obgen.Obgen.LogLevel);
		}
		if (filename == null)
		{
			System.Console.WriteLine("Missing sourcefile. (\"Oberon /help\" for help.)");
			return ;
		}
		// mscorlib is always listed for the manifest, even when loading it fails.
		tok = "mscorlib";
		UsedAssemblies = new System.Collections.SortedList();
		UsedAssemblies.Add(tok, LoadAssembly(tok));
		tok = "OBERON";
		// OBERON is expected to supply the SET type (see IsOberonSetType); compiling continues
		// without it.
		a = LoadAssembly(tok);
		if (a != null)
		{
			UsedAssemblies.Add(tok, a);
			Assemblies[NofGivenAssemblies] = a;
			NofGivenAssemblies += 1;
		}
		else
		{
			System.Console.WriteLine("WARNING: Assembly 'OBERON' not found. SET type might not be available.");
		}
		System.Boolean sc = true;
		if (!(System.IO.File.Exists(filename)))
		{
			filename = Conc(filename, ".Mod");
			if (!(System.IO.File.Exists(filename)))
			{
				System.Console.Write("  File ");
				System.Console.Write(filename);
				System.Console.WriteLine("(.Mod) not found.");
				sc = false;
			}
		}
		if (sc)
		{
			Compile(filename);
		}
	}

    /// <summary>
    /// Sets up all static state once: the scanner and generator modules, the arrays, the reflected
    /// System types, the Guard sentinel and the Universe scope of predeclared types, constants and
    /// built-in procedures with their codes. Then CommandLine runs, which performs the compilation.
    /// </summary>
    public static void g()
	{
		if (initialized)
			return ;
		initialized = true;

        Obscan.Obscan.g();
        Obgen.Obgen.g();

		Exits = new System.Int32[MaxLoopLevels];
		Assemblies = new System.Reflection.Assembly[20];
		HexChars = new System.Char[16];
		AssemblySuffixes = new System.String[NofAssemblySuffixes];
		System.Console.WriteLine("Obparse Release $Date: 2003-02-12 22:22:40+01 $ ($Revision: 2.19 $)");
		System.Console.WriteLine("Oberon for .NET: AB, CD, EF, GH, IJ, KL");
		System.Console.WriteLine("Homepage: http://www.oberon-dotnet.example/");
		System.Console.WriteLine("");

		BodyName = "$OberonBody";
		Void = System.Type.GetType("System.Void");
		Byte = System.Type.GetType("System.Byte");
		Int32 = System.Type.GetType("System.Int32");
		Double = System.Type.GetType("System.Double");
		Char = System.Type.GetType("System.Char");
		Array = System.Type.GetType("System.Array");
		Delegate = System.Type.GetType("System.Delegate");
		SystemEnum = System.Type.GetType("System.Enum");
		UIntPtr = System.Type.GetType("System.UIntPtr");
		// Guard's next and its type's link point back to Guard, so a walk past the end of a list
		// or into Guard's members stays on Guard.
		Guard = new Obgen.Obj();
		Guard.mode = Obgen.Obgen.head;
		Guard.val = 0;
		Guard.next = Guard;
		Guard.dsc = null;
		Guard.type = new Obgen.Type();
		Guard.type.link = Guard;
		Obgen.Obgen.InitTypes(Guard);

		varImplList = null;
		// Starting from null makes Universe the one scope with no outer scope, which ends every
		// FindObj walk.
		TopScope = null;
		OpenScope();
		// The codes given to built-in procedures are the values ProcedureCall switches on through
		// x.val.
		enter(Obgen.Obgen.typ, 1, "BOOLEAN", Obgen.Obgen.boolType);
		enter(Obgen.Obgen.typ, 2, "BYTE", Obgen.Obgen.byteType);
		enter(Obgen.Obgen.typ, 3, "INTEGER", Obgen.Obgen.intType);
		enter(Obgen.Obgen.typ, 4, "REAL", Obgen.Obgen.realType);
		enter(Obgen.Obgen.typ, 5, "CHAR", Obgen.Obgen.charType);
		enter(Obgen.Obgen.typ, 6, "OBJECT", Obgen.Obgen.objType);
		enter(Obgen.Obgen.typ, 7, "RECORD", Obgen.Obgen.recType);
		enter(Obgen.Obgen.con, undef, "NIL", Obgen.Obgen.nilType);
		enter(Obgen.Obgen.con, undef, "FALSE", Obgen.Obgen.boolType);
		enter(Obgen.Obgen.con, def, "TRUE", Obgen.Obgen.boolType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.NEW, "NEW", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.HALT, "HALT", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.read, "READ", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.write, "WRITE", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.writeL, "WRITELN", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.increment, "INC", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.decrement, "DEC", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.LEN, "LEN", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.Ord, "ORD", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.Chr, "CHR", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.Abs, "ABS", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.odd, "ODD", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.asm, "ASM", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, Obgen.Obgen.setPriority, "SETPRIORITY", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.typ, 15, "SET", Obgen.Obgen.setType);
		enter(Obgen.Obgen.proc, 16, "SYSSTR", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 17, "CHARR", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 18, "ENTIER", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 19, "INCL", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 20, "EXCL", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 21, "MIN", Obgen.Obgen.sprocType);
		enter(Obgen.Obgen.proc, 22, "MAX", Obgen.Obgen.sprocType);
		Universe = TopScope;
		// Moved up in order to generate correct output
		SystemObjectCtor = GetSysObjCtor();
		HexChars[0] = '0';
		HexChars[1] = '1';
		HexChars[2] = '2';
		HexChars[3] = '3';
		HexChars[4] = '4';
		HexChars[5] = '5';
		HexChars[6] = '6';
		HexChars[7] = '7';
		HexChars[8] = '8';
		HexChars[9] = '9';
		HexChars[10] = 'A';
		HexChars[11] = 'B';
		HexChars[12] = 'C';
		HexChars[13] = 'D';
		HexChars[14] = 'E';
		HexChars[15] = 'F';
		// The bare name is tried before .dll and .exe.
		AssemblySuffixes[0] = "";
		AssemblySuffixes[1] = ".dll";
		AssemblySuffixes[2] = ".exe";
		CommandLine();
	}
}
}
