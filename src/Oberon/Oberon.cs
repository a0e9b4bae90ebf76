/*
 * Compiles one source module into IL assembler text. Compile opens a Scanner and reads the MODULE
 * header and IMPORT list, then Definition and Object parse the declarations recursively; class
 * text goes to Temp.IL through CW, and method bodies are produced by Obgen. Symbol tables are
 * singly linked Obj lists that start with a head node and end at the shared Guard sentinel.
 * TopScope, ObjScope and varImplList act as global stacks that every nested construct pushes and
 * pops, so these calls must stay balanced. Imported .NET types are turned into Obgen types by
 * reflection in ImportClass and ReflectClass, and each assembly touched is recorded in
 * UsedAssemblies. After parsing, PrependManifest writes the assembly manifest in front of the IL,
 * and ILasm and PEVerify may then be launched.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;

using Obscan;
using Obgen;

namespace Oberon
{
   public sealed partial class Oberon
   {
      /// <summary>
      /// Sizes Exits. StatSequence enters a new LOOP only while LoopLevel is below 3, and Object
      /// resets LoopLevel to -1, so indexes 0 to 3 are used and at most four LOOPs can be nested.
      /// </summary>
      internal const int MaxLoopLevels = 4;  // max depth of LOOPs

      /// <summary>
      /// The next constants are the kind argument of CheckTypes and FindProc. CheckTypes treats
      /// every kind from CCall upward as requiring equal parameter counts, while PCall lets the
      /// candidate keep extra formals.
      /// </summary>
      internal const int def = 1; internal const int undef = 0;
      internal const int PCall = 0;  internal const int CCall = 1; internal const int ECall = 2;
      internal const int CDecl = 3;  internal const int EDecl = 4;
      /// <summary>
      /// Check codes for CheckCompliance: retChk compares the result types of overloads, tpChk
      /// restricts exported types to OBJECT, and fldChk rejects exported fields under /cls.
      /// </summary>
      internal const int retChk = 1;  internal const int tpChk = 2; internal const int fldChk = 3;

      /// <summary>
      /// The active scanner. ImportInterfaces swaps in a scanner for an .itf file and restores this
      /// one afterwards, so every parse routine reads whichever file is current.
      /// </summary>
      internal static Scanner S;
      /// <summary>
      /// Writer for Temp.IL. Compile opens it, Obgen writes class text and code through it, and
      /// PrependManifest later copies its content after the manifest.
      /// </summary>
      internal static System.IO.StreamWriter CW;
      /// <summary>
      /// Each entry holds the head of the forward-jump chain for the EXIT statements of one LOOP
      /// nesting level; StatSequence resolves that chain with FixLink once the loop's back jump has
      /// been emitted.
      /// </summary>
      internal static int[] Exits = new int[MaxLoopLevels];  // all currently open EXITs
      internal static int LoopLevel;   // index of the innermost open loop
      /// <summary>
      /// Guard ends every Obj list. Lookups store the sought name in Guard.name before they scan,
      /// so the scan loop always stops at Guard when the name is absent; Guard.name carries no
      /// meaning between lookups.
      /// </summary>
      internal static Obj ObjScope, TopScope, Universe, Guard;
      /// <summary>
      /// Stack of scopes, linked through dsc, recording which definition variables a VAR ...
      /// IMPLEMENTS declaration has taken over; Object, Definition, Interface and ProcDecl each
      /// push a level and pop it on exit.
      /// </summary>
      internal static Obj varImplList;
      /// <summary>
      /// Name of the static module body method that InitModule emits and also calls on each
      /// imported module that has one.
      /// </summary>
      internal static string BodyName = "BEGIN";
      internal static string g_AssemblyName;
      internal static Obj SystemObjectCtor;
      /// <summary>
      /// Module names given with /I; ImportList parses the matching .itf file for each imported
      /// module named here.
      /// </summary>
      internal static ArrayList UseITF;
      /// <summary>
      /// Maps assembly name to its Assembly object, or to null for assemblies known only from an
      /// .itf file; PrependManifest writes one .assembly extern block per entry, in key order.
      /// </summary>
      internal static SortedList UsedAssemblies;

      internal const int NofAssemblySuffixes = 3;  // must match AssemblySuffixes
      /// <summary>
      /// Search list for OldGetType, terminated by a null entry. The first NofGivenAssemblies slots
      /// come from /r switches, and ImportList appends imported assemblies after them and writes
      /// the terminator.
      /// </summary>
      internal static System.Reflection.Assembly[] Assemblies;
      internal static int NofGivenAssemblies;
      /// <summary>
      /// True while an INTERFACE section or .itf file is parsed. It changes lookup rules in
      /// QualIdent, suppresses IL emission in Object and GenDefaultConstructor, and disables
      /// forward checks.
      /// </summary>
      internal static bool InInterface;
      internal static bool IsForward;
      /// <summary>
      /// Set by ProcDecl when it starts a procedure named NEW, and cleared for any other procedure;
      /// only setPriority reads it.
      /// </summary>
      internal static bool IsInConstructor;
      /// <summary>
      /// Command-line switches: CLS enables CheckCompliance, NoAsm stops after writing the IL file,
      /// Verify runs PEVerify, and IsDLL suppresses .entrypoint and adds /DLL. Object also sets
      /// IsDLL for a module without a body.
      /// </summary>
      internal static bool CLS, NoAsm, Verify, IsDLL;

      /// <summary>
      /// Reflected System.Type values that GetType and ReflectClass compare against, to spot
      /// arrays, enums, delegates and the supported literal types.
      /// </summary>
      internal static System.Type Void, Int32, Double, Byte, Char, Array, Delegate, SystemEnum, UIntPtr;

      internal static char[] HexChars = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

      internal static string[] AssemblySuffixes = {"mscorlib", "System", "System.Runtime"};

      /// <summary>
      /// Concatenation helpers called with up to five parts throughout the compiler.
      /// </summary>
      internal static string Conc(string a, string b) {return a + b;}
      internal static string Conc(string a, string b, string c) {return a + b + c;}
      internal static string Conc(string a, string b, string c, string d) {return string.Concat(a, b, c + d);}
      internal static string Conc(string a, string b, string c, string d, string e) {return string.Concat(a, b, c + d + e);}

      /// <summary>
      /// Debug helper that prints the name of each node from list up to Guard, one per line after
      /// prefix; list must be Guard-terminated and non-null.
      /// </summary>
      internal static void TraceList(Obj list, string prefix)
      {
         while(list != Guard) {
            Console.Write(prefix);
            Console.WriteLine(list.name);
            list = list.next;
         }
      }

      /// <summary>
      /// Debug dump of a scope list on the console. Members that own a scope (modules, object types
      /// and implemented definitions other than the generic object type) are printed recursively
      /// one tab deeper, with maxDepth bounding the recursion.
      /// </summary>
      internal static void PrintScope(Obj scope, int indent, int maxDepth)
      {
         int i;
         Obj ident;

         // With maxDepth 2, the top scope and one level of nested member scopes are printed; the
         // next recursive call receives 0 and returns at once.
         if(maxDepth < 1) return;
         for(i = 1; i <= indent; i++) Console.Write("\t");
         if(scope == null) {
            Console.WriteLine("[Scope NIL]");
         } else {
            ident = scope;
            Console.Write("[");
            while(ident != Guard && ident != null && ident is Obj) {
               if(ident.name == null) {
                  Console.Write("<Name is NIL>");
               } else if(ident.mode == Obgen.Obgen.head) {
                  Console.Write("<Head>");  // empty or uninitiated root scope
               } else {
                  Console.Write(ident.name);
                  Console.Write("[");
                  Console.Write(Obgen.Obgen.GetModeName(ident.mode));
                  // A del of Guard is shown as /d; any other del object is shown by its name.
                  if(ident.type.del != null)
                  {
                     if(ident.type.del == Guard)
                        Console.Write("/d");
                     else
                     {
                        Console.Write("/");
                        Console.Write(ident.type.del.name);
                     }
                  }
                  Console.Write(" ");
                  Obgen.Obgen.PrintType(ident.type, 0);
                  Console.Write("]");
               }
               // Only these members carry a member scope in type.link, so only they are expanded.
               if(ident.mode == Obgen.Obgen.mdl ||
                  ((ident.mode == Obgen.Obgen.typ || ident.mode == Obgen.Obgen.mthp) && ident.type.form == Obgen.Obgen.Object
                  && ident.type != Obgen.Obgen.objType))
               {
                  Console.WriteLine(":");
                  // Only a member whose scope is the scope being printed is caught as a cycle;
                  // longer cycles are cut off by maxDepth.
                  if(ident.type.link == scope) {
                     for(i = 1; i <= indent + 1; i++) Console.Write("\t");
                     Console.WriteLine("--- is cyclic ---");
                  } else
                     PrintScope(ident.type.link, indent + 1, maxDepth - 1);
                  for(i = 1; i <= indent; i++) Console.Write("\t");
               } else
                  Console.Write(", ");
               ident = ident.next;
            }
            if(ident == Guard)
               Console.Write("<Guard>");
            else if(!(ident is Obj))
               Console.Write("error: not an Obgen.Obj. exiting...");
            Console.WriteLine("]");
         }
      }

      /***************************************************************
      * static void OutComment(string comment)
      * -------------------------------------------------------------
      * inserts a comment into the generated textfile
      ***************************************************************/
      internal static void OutComment(string comment)
      {
         // EnterString stores the text and hands back its index in i, which PutLine then emits as
         // one line of generated code.
         int i = 0;

         Obgen.Obgen.EnterString(ref i, Oberon.Conc("// ", comment));
         Obgen.Obgen.PutLine(i);
      }

      /***************************************************************
      static void CheckCompliance(int check, string str, type type)
      ***************************************************************/
      internal static void CheckCompliance(int check, string str, Obgen.Type type)
      {
         // Checks run only when IsForward is set; the CLS checks also need the /cls switch. tpChk
         // rejects exported non-OBJECT types, retChk compares overload result types, and fldChk
         // rejects exported fields or variables.
         Obj ident;

         if(IsForward) {
            if(check == Oberon.tpChk && type.form != Obgen.Obgen.Object) {
               S.MarkAlways("implementation restriction: export of types other than OBJECT");
            } else if(CLS) {
               switch(check) {
               case Oberon.retChk:
                  // Walks the current scope; every member named str has its result type compared
                  // with type.@base, and the loop ends once a matching member is followed by
                  // Guard.
                  ident = TopScope.next;
                  for(;;) {
                     if(ident.name.CompareTo(str) != 0)
                        ident = ident.next;
                     else {
                        if(ident.type.@base != type.@base)
                           S.MarkAlways("not CLS compliant: overloaded procedures with same return type");
                        ident = ident.next;
                        if(ident == Guard)
                           break;
                     }
                  }
                  break;

               case Oberon.fldChk:
                  S.MarkAlways("not CLS compliant: export of fields or variables");
                  break;
               }
            }
         }
      }

      /***************************************************************
      static obj NewScope(obj dsc)
      ***************************************************************/
      internal static Obj NewScope(Obj dsc)
      {
         // Builds an empty scope head (mode head, empty name, list ending at Guard) whose dsc
         // links to the enclosing scope. Unlike OpenScope, it leaves TopScope unchanged.
         Obj x;

         x = new Obj();
         x.mode = Obgen.Obgen.head; x.name = "";
         x.dsc = dsc; x.next = Guard;
         return x;
      }

      /***************************************************************
      * Clones the scope and also the type of signatures.
      * This is necessary because of the scopes hi-jacking are used.
      ***************************************************************/
      internal static Obj CloneScope(Obj src)
      {
         // Copies the list node by node, starting with the head. Procedure members also get their
         // Signature type passed through CloneType, so flags such as del or isAbstract set on the
         // copy by ImplementsList or ConcreteClassFromAbstract are set on the copied type object.
         Obj newScope, dest;
         
         if(src == Guard) return Guard;
         newScope = Obgen.Obgen.CloneObj(src);
         dest = newScope; src = src.next;
         while(src != Guard) {
            dest.next = Obgen.Obgen.CloneObj(src);
            dest = dest.next; src = src.next;
            if(dest.mode == Obgen.Obgen.proc && dest.type.form == Obgen.Obgen.Signature)
               dest.type = Obgen.Obgen.CloneType(dest.type);  // clone signature
            // Forward marks are cleared on every copied member after the head; the head keeps its
            // own flag.
            dest.forward = false;
         }
         return newScope;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static Obj CloneScopeFiltered(Obj src, bool onlyAccessors)
      {
         // Copies a scope and keeps only some procedures: accessor procedures when onlyAccessors
         // is true, non-accessor ones when it is false. Constructors are always dropped and
         // non-procedure members are always kept. VarInterfaceForDef passes true, while
         // InterfaceForDef and ConcreteClassFromAbstract pass false.
         Obj newScope, dest;
         
         if(src == Guard) return Guard;
         newScope = Obgen.Obgen.CloneObj(src);
         dest = newScope; src = src.next;
         while(src != Guard) {
            if(src.mode == Obgen.Obgen.proc && src.type.form == Obgen.Obgen.Signature)
            {
               // Example: with onlyAccessors false, a procedure P and the accessor _get_A_D_x give
               // a copy that holds P only; with true, only _get_A_D_x is copied.
               if(src.type.isAccessor == onlyAccessors && src.name.CompareTo(".ctor") != 0)
               {
                  dest.next = Obgen.Obgen.CloneObj(src);
                  dest = dest.next;
                  dest.type = Obgen.Obgen.CloneType(dest.type);  // clone signature
                  dest.forward = false;
               }
            }
            else
            {
               dest.next = Obgen.Obgen.CloneObj(src);
               dest = dest.next;
               dest.forward = false;
            }
            src = src.next;
         }
         // Needed because the last copied node was cloned with its source successor, which may be
         // a procedure that was filtered out.
         dest.next = Guard;
         return newScope;
      }
      
      /***************************************************************
      * void OpenScope()
      * -------------------------------------------------------------
      * Performs all the actions involved when a procedure is 'parsed'
      ***************************************************************/
      internal static void OpenScope()
      {
         // Pushes a fresh empty scope whose dsc is the old TopScope. CloseScope pops it, so the
         // two must pair; NamedSignature keeps the popped scope reachable through type.link.
         Obj scope;
         
         scope = new Obj();
         scope.mode = Obgen.Obgen.head; scope.name = "";
         scope.dsc = TopScope; scope.next = Guard;
         TopScope = scope;
      }

      /***************************************************************
      * void CloseScope()
      * -------------------------------------------------------------
      * Performs all the actions involved when parsing a procedure is
      * completed
      ***************************************************************/
      internal static void CloseScope()
      {
         // Pops one level by following dsc. ProcDecl relies on this after setting TopScope to a
         // procedure's parameter scope, whose dsc was the enclosing scope when NamedSignature
         // opened it.
         TopScope = TopScope.dsc;
      }

      /***************************************************************
      * static void NewObj(ref Obj obj, string name, int mode)
      * -------------------------------------------------------------
      * Creates a new object of the 'mode' and 'name' into the current
      * TopScope.
      ***************************************************************/
      internal static void NewObj(ref Obj obj, string name, int mode)
      {
         // Declares name in TopScope only, with no search of enclosing scopes. A missing name is
         // appended at the tail with voidType; an existing forward declaration is reused and its
         // forward flag cleared; any other duplicate is marked, and obj then refers to the earlier
         // object.
         Obj lastObj, nextObj;

         nextObj = TopScope;
         // The sentinel takes the sought name so the unnumbered scan that follows stops at Guard
         // when the name is absent; nextObj ends as the predecessor, which is the tail node in
         // that case.
         Guard.name = name;
         while(nextObj.next.name.CompareTo(name) != 0) nextObj = nextObj.next;
         obj = nextObj.next;
         if(obj == Guard) {
            lastObj = new Obj();
            lastObj.name = name;
            lastObj.mode = mode;
            lastObj.type = Obgen.Obgen.voidType;
            lastObj.next = Guard;
            nextObj.next = lastObj;
            obj = lastObj;
         } else if(obj.forward) {
            obj.forward = false;
         }
         else
            S.Mark(Oberon.Conc("multiple definition ", name));
      }
      
      /*****************************************************************
       * void AppendObj(out obj obj, string name, int mode, obj scope) *
       *****************************************************************
       * creates a new Obj of the mode and name given and appends it to
       * the end of the list of objs of the scope given.
       *****************************************************************/
      internal static void AppendObj(ref Obj obj, string name, int mode, Obj scope)
      {
         while(scope.next != Guard) scope = scope.next;
         // Appends at the tail of scope without checking for duplicates and leaves type unset;
         // callers assign the type right away. scope must be a real head, not Guard.
         obj = new Obj();
         obj.name = name;
         obj.mode = mode;
         obj.next = scope.next;
         scope.next = obj;
      }

      /*****************************************************
       * void RemoveObj(Obj obj, Obj scope) *
       *****************************************************
       * Removes obj from scope.
       *****************************************************/
      internal static void RemoveObj(Obj obj, Obj scope)
      {
         // Unlinks obj by walking from the head to its predecessor; obj is expected to be a member
         // of scope.
         Obj proc;

         proc = scope;
         while((proc.next != obj) && (proc != Guard)) proc = proc.next;
         proc.next = obj.next;
      }

      /***************************************************************
      * internal static bool Find(ref Obj obj, string name, Obj scope)
      * -------------------------------------------------------------
      * finds a Object in the given Scope
      ***************************************************************/
      internal static bool Find(ref Obj obj, string name, Obj scope)
      {
         // Searches a single scope level, without following dsc. Returns true and sets obj to the
         // member when found; otherwise, including for a null scope, obj is Guard and the result
         // is false.
         if(scope == null) obj = Guard;
         else
         {
            obj = scope.next;
            Guard.name = name;
            while(obj.name.CompareTo(name) != 0) obj = obj.next;
         }
            
         return obj != Guard;
      }

      /***************************************************************
      * static void FindObj(ref Obj obj, string name, ref Obj scope)
      * -------------------------------------------------------------
      * finds obj in the Scope [or its parents]
      ***************************************************************/
      internal static void FindObj(ref Obj obj, string name, ref Obj scope)
      {
         // Searches scope and then each enclosing scope through dsc until a match or null. Because
         // scope is passed by ref, the caller's variable ends at the scope that matched or at
         // null; QualIdent passes a copy so TopScope is not moved.
         Obj foundObj;

         foundObj = Guard;
         for(;;) {
            if(scope == null) {
               obj = foundObj;
               break;
            }
            if(Find(ref foundObj, name, scope)) {
               obj = foundObj;
               break;
            }

            scope = scope.dsc;
         }

         return;
      }
      
      /// <summary>
      /// Like NewObj, but on an explicit scope and without errors. It returns true with R set to
      /// the existing member, or appends a new mdl object with voidType and returns false.
      /// ImportList, QualIdent and Interface use the false case to create namespace parts, and then
      /// give them a type and scope.
      /// </summary>
      internal static bool GetOrCreateObj(string Name, Obj scope, ref Obj R)
      {
         Obj lastObj, nextObj;

         nextObj = scope;
         Guard.name = Name;
         while(nextObj.next.name.CompareTo(Name) != 0) nextObj = nextObj.next; // linear search for Name
         if(nextObj.next == Guard) {
            lastObj = new Obj();
            lastObj.name = Name; lastObj.next = Guard; 
            lastObj.mode = Obgen.Obgen.mdl;
            lastObj.type = Obgen.Obgen.voidType;
            nextObj.next = lastObj; R = lastObj;
            return false;
         }
         else {
            R = nextObj.next;
            return true;
         }
      }

      /***************************************************************
      * static bool CheckTypes(type tp1, type tp2, int kind)
      ***************************************************************/
      internal static bool CheckTypes(Obgen.Type tp1, Obgen.Type tp2, int kind)
      {
         // Compares two Signature or two Array types under the rule chosen by kind; any other pair
         // matches only when both references are the same object. tp1 is the declared side and tp2
         // the candidate or actual side.
         Obj p1, p2;
         bool b;
         
         if(tp1 == tp2)
            return true;
         else if(tp1.form == tp2.form) {
            // For signatures, p1 and p2 walk the formal lists in step; the loops stop when tp2
            // runs out of var or varPar nodes.
            if(tp1.form == Obgen.Obgen.Signature) {
               if(kind == Oberon.tpChk || kind == Oberon.EDecl) {
                  // The head node's mode distinguishes kinds of procedure (for example,
                  // ReflectClass sets proc on imported ones and Signature copies the callee's),
                  // and exact matching requires it to agree.
                  if(tp1.link.mode != tp2.link.mode) return false;
               }
               p1 = tp1.link.next; p2 = tp2.link.next;
               switch(kind) {
               // Exact matching: each pair must have the same parameter mode and types that match
               // exactly under tpChk.
               case Oberon.ECall: case Oberon.EDecl:
                  while(p2.mode == Obgen.Obgen.var || p2.mode == Obgen.Obgen.varPar) {
                     if(p1.mode != p2.mode || !CheckTypes(p1.type, p2.type, Oberon.tpChk)) return false;
                     p1 = p1.next; p2 = p2.next;
                  } break;
               // Call matching: each actual type in tp2 must be assignable to the formal type in
               // tp1. Parameter modes are not compared.
               case Oberon.PCall: case Oberon.CCall:
                  while(p2.mode == Obgen.Obgen.var || p2.mode == Obgen.Obgen.varPar) {
                     if(!CheckAssign(p1.type, p2.type)) return false;
                     p1 = p1.next; p2 = p2.next;
                  } break;
               // Overload conflict test: a pair assignable in neither direction makes the two
               // signatures distinct. A pair that is assignable in some direction but differs in
               // mode or exact type returns true at once, without looking at the remaining
               // parameters.
               case Oberon.CDecl:
                  while(p2.mode == Obgen.Obgen.var || p2.mode == Obgen.Obgen.varPar) {
                     if(!CheckAssign(p1.type, p2.type) && !CheckAssign(p2.type, p1.type)) return false;
                     if(p1.mode != p2.mode || !CheckTypes(p1.type, p2.type, Oberon.tpChk))
                        return true;
                     p1 = p1.next; p2 = p2.next;
                  } break;
               } /* case */
               // For every kind from CCall upward, tp1 may not have parameters left over. PCall
               // skips this, so Param can match a prefix of the actual parameters against a longer
               // overload.
               if(kind >= Oberon.CCall)
               {
                  if(p1.mode == Obgen.Obgen.var || p1.mode == Obgen.Obgen.varPar) return false;
               }
               // ParamList and Param build the actual-parameter signature with a null result type;
               // here it takes the candidate's result type, so the result comparison on the next
               // line passes for call matching.
               if(tp2.@base == null) tp2.@base = tp1.@base;
               // CDecl ignores result types, so two overloads that differ only in result still
               // count as conflicting.
               b = (kind == Oberon.CDecl) || CheckTypes(tp1.@base, tp2.@base, Oberon.tpChk);
               return b;
            } if(tp1.form == Obgen.Obgen.Array) {
               b = tp1.val == -1 || tp1.val == tp2.val;
               switch(kind) {
               case Oberon.PCall: case Oberon.CCall: case Oberon.CDecl:
                  b = b && CheckAssign(tp1.next, tp2.next); break;
               case Oberon.ECall: case Oberon.EDecl:
                  b = b && CheckTypes(tp1.next, tp2.next, Oberon.tpChk);
                  break;
               } /* case */
               return b;
            }
         }
         return false;
      }

      /***************************************************************
      static bool CheckAssign(type tp1, type tp2)
      ***************************************************************/
      internal static bool CheckAssign(Obgen.Type tp1, Obgen.Type tp2)
      {
         // Assignment compatibility of a value of type tp2 to a target of type tp1. It holds for
         // identical types; call-compatible signatures and arrays; an Integer target whose val
         // exceeds the source's; REAL from any integer; any object into the generic object type;
         // NIL into reference objects and procedure variables; and strings to or from arrays of
         // CHAR in either direction.
         return tp1 == tp2 ||
            CheckTypes(tp1, tp2, Oberon.CCall) ||
            tp1.form == Obgen.Obgen.Integer && tp2.form == Obgen.Obgen.Integer && tp1.val > tp2.val ||
            tp1 == Obgen.Obgen.realType && tp2.form == Obgen.Obgen.Integer ||
            tp1.form == Obgen.Obgen.Object && tp2.form == Obgen.Obgen.Object &&
            (tp1 == Obgen.Obgen.objType || tp1.kind == Obgen.Obgen.reference && tp2 == Obgen.Obgen.nilType) ||
            tp1.form == Obgen.Obgen.Signature && tp2 == Obgen.Obgen.nilType ||
            tp1 == Obgen.Obgen.strType && tp2.form == Obgen.Obgen.Array && tp2.next == Obgen.Obgen.charType ||
            tp2 == Obgen.Obgen.strType && tp1.form == Obgen.Obgen.Array && tp1.next == Obgen.Obgen.charType
         ;
      }

      /***************************************************************
      * static bool FindProc(ref Obj proc, Obj scope, char[] name)
      * -------------------------------------------------------------
      * if scope is null then proc has to be an alias to some scope
      ***************************************************************/
      internal static bool FindProc(ref Obj proc, Obj scope, char[] name, Obgen.Type type, int kind)
      {
         // Resolves name and signature to a procedure. On success it returns true and proc is the
         // predecessor of the match, so callers use proc.next. With scope null, the search resumes
         // after proc inside proc.dsc's chain, which lets callers step through further overloads.
         Guard.name = new string(name);
         // When resuming, scope only matters for moving outward later: it becomes proc's declaring
         // scope, or Universe when that is null.
         if(scope == null) {
            scope = proc.dsc;
            if(scope == null) scope = Universe;
         } else proc = scope;
         while(true)
         {
            while(proc.next.name.CompareTo(new string(name)) != 0) proc = proc.next;
            // foundProc is the next member with this name, or Guard when the current scope has no
            // more.
            Obj foundProc = proc.next;
            if(foundProc == Guard) {
            } else {
               // A same-named member whose type does not fit is skipped, and the scan continues
               // after it to find another overload.
               if(CheckTypes(foundProc.type, type, kind))
                  return true;
               else {
                     if(foundProc.type.form != Obgen.Obgen.Signature) S.Mark("overloading with nonprocedure type");
                     proc = foundProc;
                     continue;  // search for overloaded procedure
               }
            }
            // Declaration kinds look only at the scope they were given. On failure, proc is left
            // at that scope's last node, whose next is Guard, which NewProc uses to append there.
            if(kind == Oberon.EDecl || kind == Oberon.CDecl) return false;
            else {
               // in case of a constructor
               if(new string(name).CompareTo(".ctor") == 0) return false;
               // else
               scope = scope.dsc; proc = scope;
               // Calls move outward one scope at a time; once dsc is null the loop ends, proc
               // becomes Guard, and false is returned.
               if(scope == null) break;
            }

         };proc = Guard;
         return false;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void NewProc(ref Obj obj, ref bool exp, string name, Obgen.Type type, Obj oScope)
      {
         // Enters a procedure into TopScope. An exact redeclaration reuses the earlier object and
         // replaces its type; an alias left by InsertAliases becomes the real declaration;
         // anything else appends a new object. exp is always cleared, so export is decided later.
         Obj metaProc = null;
         Obj newProc;

         // An exact match is either the completion of a forward declaration or a repeated
         // declaration; its type is overwritten with the new signature.
         if(FindProc(ref obj, TopScope, name.ToCharArray(), type, Oberon.EDecl) && !obj.next.alias) {
            obj = obj.next;
            if(obj.type.isFinal) S.Mark(Oberon.Conc("cannot overload final procedure ", name));
            obj.type = type;  // overwrite forward type
         } else if(obj.next.alias) {
            obj = obj.next;
            obj.alias = false; obj.type = type; exp = false;
         } else {
            newProc = new Obj();
            // If another overload conflicts under CDecl, every conflicting overload and the new
            // one get sigReq, so calls to them must give an explicit signature. Example: P(x:
            // INTEGER) and P(x: REAL) conflict, since an INTEGER is assignable to REAL.
            if(FindProc(ref metaProc, TopScope, name.ToCharArray(), type, Oberon.CDecl)) {
               CheckCompliance(Oberon.retChk, name, type);
               do {
                  metaProc = metaProc.next;
                  metaProc.sigReq = true;
               } while(FindProc(ref metaProc, null, name.ToCharArray(), type, Oberon.CDecl));
               newProc.sigReq = true;
            } else {
               newProc.sigReq = false; metaProc.next.sigReq = false;
            }
            newProc.name = name; newProc.mode = Obgen.Obgen.proc; newProc.type = type;
            newProc.dsc = oScope; exp = false;  // force non-exported procedures until the implementation
            newProc.next = Guard;
            // After the failed exact search, obj is the last node of TopScope, so the new
            // procedure is appended at the tail.
            obj.next = newProc; obj = newProc;
         }
      }

      /************************
      * static void Eat(int S) *
      ************************
      * descr: eats the symbol expected and prints an error message if not found
      *************************/
      internal static void Eat(int expected)
      {
         // Consumes the expected symbol, or marks it as missing without advancing so the caller
         // can resync.
         if(S.sym == expected) S.Next();
         else S.MarkSym(expected);
      }

      /***************************
      * static type GetType(int type) *
      ***************************
      * descr: converts a system type to an oberon type 
      ***************************/
      internal static bool IsOberonDef(System.Type sysType)
      {
         // Definition writes a static $OberonDefinition field into every definition class, so its
         // presence on a reflected type means that type was compiled from a DEFINITION.
         bool r;
         
         r = sysType.GetField("$OberonDefinition") != null;
         return r;
      }

      internal static bool IsEnumType(System.Type sysType)
      {
         return sysType.IsSubclassOf(SystemEnum);
      }

      /// <summary>
      /// Resolves a type name by reflection, first with Type.GetType and then in each Assembly of
      /// the null-terminated Assemblies list. Returns null when no assembly has it.
      /// </summary>
      internal static System.Type OldGetType(string name)
      {
         System.Type r;
         int i;
         string typeName;

         // correct the name to support nested types
         typeName = name.Replace('/', '+');
         // search the external reference objects
         r = System.Type.GetType(typeName);
         // Example: "A.B/C" is first turned into "A.B+C", the nested-type form that reflection
         // expects.
         i = 0;
         while(r == null && Assemblies[i] != null)
         {
            r = Assemblies[i].GetType(typeName);
            i++;
         }
         return(r);
      }

      /// <summary>
      /// Turns reflection's nested-type separator into the IL assembler one: "A.B+C" becomes
      /// "A.B/C". This is the inverse of the replacement in OldGetType.
      /// </summary>
      internal static string FixedTypeName(System.Type type)
      {
         string r;

         r = type.FullName;
         r = r.Replace('+', '/');
         return(r);
      }

      /// <summary>
      /// Maps a reflected type to a compiler type. System.Array maps to arrType; array types become
      /// open arrays (val -1) of the recursively mapped element type. Other types come from the
      /// registry, or are created as forward types that are reflected only when their members are
      /// needed.
      /// </summary>
      internal static Obgen.Type GetType(System.Type sysType)
      {
         System.Type refType;
         string assemblyName, qualName;
         Obgen.Type r = null;
         
         if(Obgen.Obgen.LogLevel > 2 && sysType == null)
            Console.WriteLine("### GetType: Error: sysType is NIL");
         // Only System.Array itself maps to arrType; arrays of concrete element types take the
         // next branch.
         if(sysType == Array)
         {
            r = Obgen.Obgen.arrType;
         }
         else
            if(sysType.IsArray)
         {
            // Example: int[][] gives an open array whose element is an open array of the mapped
            // Int32 type.
            r = new Obgen.Type();
            r.form = Obgen.Obgen.Array; r.val = -1;
            r.next = GetType(sysType.GetElementType());
         }
         else
         {
            int tK;
            
            qualName = FixedTypeName(sysType);
            // By-ref and pointer types are looked up without their suffix, so a VAR parameter of
            // type System.Int32& maps to the same compiler type as Int32. If that lookup fails,
            // sysType stays the by-ref type.
            if(qualName.EndsWith("&") || qualName.EndsWith("*"))
            {
               qualName = qualName.Substring(0, qualName.Length - 1);
               refType = OldGetType(qualName);
               if(refType != null) sysType = refType;
            }
            if(!Obgen.Obgen.GetRegisteredType(qualName, ref r))
            {
               bool b;
               System.Reflection.Assembly assembly;
               
               // Value types become record kind and all others reference kind; the kind is passed
               // to GetForwardType.
               if(sysType.IsValueType) tK = Obgen.Obgen.record;
               else tK = Obgen.Obgen.reference;
               assembly = System.Reflection.Assembly.GetAssembly(sysType);
               assemblyName = assembly.GetName().Name;
               if(Obgen.Obgen.LogLevel > 2)
               {
                  Console.Write("GetType: not registered ");
                  Console.WriteLine(qualName);
               }
               // Every assembly that defines a mapped type is recorded here for the manifest.
               if(!UsedAssemblies.Contains(assemblyName))
                  UsedAssemblies.Add(assemblyName, assembly);
               b = Obgen.Obgen.GetForwardType(qualName, assemblyName, tK, ref r);
               // Definition and enum markers are set on the new forward type straight away, so
               // they are known before the type's members are imported.
               r.isDef = IsOberonDef(sysType);
               if(IsEnumType(sysType)) r.form = Obgen.Obgen.Enum;
            }
            if(Obgen.Obgen.LogLevel > 2) Console.WriteLine(" done");
         }

         return r;
      }

      /***************************************************************
      * void ImportParList(System.Reflection.ParameterInfo[] PA)
      ***************************************************************/
      internal static void ImportParList(System.Reflection.ParameterInfo[] PA, int selfplus)
      {
         // Declares one parameter per reflected ParameterInfo in the current TopScope, which the
         // caller has opened. Parameters are named arg0, arg1 and so on, and by-ref ones get mode
         // varPar. val is the argument slot; instance methods pass selfplus 1, which leaves slot 0
         // for the instance.
         int i;
         int varsuffix;
         Obj P = null;

         for(i = 0; i <= PA.Length - 1; i++)  // POS 0-based
         {
            if(PA[i].ParameterType.IsByRef) varsuffix = Obgen.Obgen.varPar;
            else varsuffix = Obgen.Obgen.var;
            NewObj(ref P, Conc("arg", Convert.ToString(i)), varsuffix);
            // Example: an instance method (int a, ref string b) gives arg0 with val 1 and mode
            // var, and arg1 with val 2 and mode varPar.
            P.val = i + selfplus;
            P.type = GetType(PA[i].ParameterType);
         }
      }

      /// <summary>
      /// InitModule uses this to find a body method in a reflected module class that has no entry
      /// in the symbol table.
      /// </summary>
      internal static bool MethodExists(string ClassName, string MethodName)
      {
         System.Type sysType;
         
         sysType = OldGetType(ClassName);
         if(sysType == null) return false;
         else
         {
            if(sysType.GetMethod(MethodName) != null) return true;
         }
         return false;
      }

      /// <summary>
      /// Fills dest.link with members of the named reflected type: enum literals, constructors,
      /// methods and fields, skipping private ones. The member scope temporarily becomes TopScope,
      /// so NewObj and NewProc insert there, and the old TopScope is restored before returning.
      /// Returns false only when the type cannot be found.
      /// </summary>
      internal static bool ReflectClass(string ClassName, Obgen.Type dest)
      {
         System.Type sysType, sysType2;
         System.Reflection.MethodInfo[] Methods;
         System.Reflection.MethodInfo Method;
         System.Reflection.ConstructorInfo[] Constrs;
         System.Reflection.FieldInfo Field;
         System.Reflection.FieldInfo[] Fields;
         System.Reflection.ConstructorInfo Constructor;
         int i;
         Obgen.Type ST;
         Obj saveScope;
         Obj CObj = null, ProcObj = null, FieldObj = null, TemObj = null;
         bool forward = false;
         string GetStr = null;
         string SetStr;
         string resClassName;
         string assemblyName;

         if(Obgen.Obgen.LogLevel > 0)
         {
            Console.Write("Reflect class: ");
            Console.Write(ClassName);
         }

         sysType = OldGetType(ClassName);
         if(sysType == null)
         {
            if(Obgen.Obgen.LogLevel > 0) Console.WriteLine(" not found.");
            return false;
         }
         if(Obgen.Obgen.LogLevel > 0) Console.WriteLine(" found.");
         
         // The defining assembly is recorded for the manifest.
         System.Reflection.Assembly assembly = System.Reflection.Assembly.GetAssembly(sysType);
         assemblyName = assembly.GetName().Name;
         if(!UsedAssemblies.Contains(assemblyName))
            UsedAssemblies.Add(assemblyName, assembly);

         // NewObj, NewProc and OpenScope all work on TopScope, so it is pointed at the class scope
         // until the end of this method.
         saveScope = TopScope;
         TopScope = dest.link;
         // isDef is cleared here and set again only when the fields loop meets the static marker
         // field.
         dest.isDef = false;
         // Only enums whose underlying type is int32 get their literals imported, as constants
         // typed with dest itself.
         if(sysType.IsEnum)
         {
            sysType2 = Enum.GetUnderlyingType(sysType);
            if(sysType2 == Int32)
            {
               Fields = sysType.GetFields();
               for(i = 0; i <= Fields.Length - 1; i++)
               {
                  Field = Fields[i];
                  if(!Field.IsPrivate && Field.IsLiteral)
                  {
                     NewObj(ref TemObj, Field.Name, Obgen.Obgen.con);
                     // The argument of GetValue is ignored for static fields, and literal fields
                     // are static.
                     TemObj.val = Convert.ToInt32(Field.GetValue(Field));
                     TemObj.type = dest;
                  }
               }
            }
            else S.Mark(Conc("underlying type ", sysType2.FullName, " of enum ", sysType.FullName, " not supported."));
            dest.form = Obgen.Obgen.Enum;
         }
         else
         {
            if(sysType.IsValueType) dest.kind = Obgen.Obgen.record;
            else dest.kind = Obgen.Obgen.reference;
            if(sysType.IsSubclassOf(Delegate)) dest.form = Obgen.Obgen.Delegate;
            dest.isSealed = sysType.IsSealed; dest.isAbstract = sysType.IsAbstract; dest.isIntf = sysType.IsInterface;
            // constructor
            Constrs = sysType.GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            for(i = 0; i <= Constrs.Length - 1; i++)
            {
               Constructor = Constrs[i];
               // NonPublic in the binding flags also brings in protected and internal
               // constructors. The name test keeps instance constructors and drops the static
               // .cctor.
               if(!Constructor.IsPrivate && Constructor.Name.CompareTo(".ctor") == 0)
               {
                  ST = new Obgen.Type();
                  ST.@base = Obgen.Obgen.voidType; ST.kind = dest.kind;
                  ST.form = Obgen.Obgen.Signature;
                  // The parameter scope is opened on top of dest.link, marked as proc, and closed
                  // again right after, so it stays reachable only through ST.link.
                  OpenScope();
                  ST.link = TopScope;
                  TopScope.mode = Obgen.Obgen.proc;
                  ImportParList(Constructor.GetParameters(), 0);
                  // MetaSignature stores in ST.val the reference text for this member, built from
                  // the class, assembly and member names; calls later emit that reference.
                  Obgen.Obgen.MetaSignature(ref ST.val, TopScope, ST.@base, ClassName.ToCharArray(), assemblyName.ToCharArray(), Constructor.Name.ToCharArray());
                  CloseScope();
                  // Going through NewProc gives overloaded constructors the same conflict marking
                  // and sigReq handling as declared procedures.
                  NewProc(ref CObj, ref forward, ".ctor", ST, dest.link);
               }
            }
            
            // resClassName first serves to build the accessor prefixes. Example: ClassName "A.Def"
            // gives "_get_A_Def_" and "_set_A_Def_", the names GenDefVarAccessors creates for
            // definition variables.
            resClassName = ClassName.Replace('.', '_');
            GetStr = Conc("_get_", resClassName, "_"); SetStr = Conc("_set_", resClassName, "_");
            // methods
            Methods = sysType.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            for(i = 0; i <= Methods.Length - 1; i++)
            {
               Method = Methods[i];
               if(!Method.IsPrivate)
               {
                  ST = new Obgen.Type();
                  ST.@base = GetType(Method.ReturnType);
                  ST.kind = dest.kind;
                  ST.form = Obgen.Obgen.Signature;
                  OpenScope();
                  ST.link = TopScope;
                  ST.isStatic = Method.IsStatic;
                  ST.isAbstract = Method.IsAbstract;
                  ST.isFinal = Method.IsFinal;
                  ST.isVirtual = Method.IsVirtual;
                  resClassName = Method.Name;
                  // Methods whose names start with those prefixes are flagged as accessors;
                  // CloneScopeFiltered and ImplementsList treat them apart from ordinary
                  // procedures.
                  ST.isAccessor = resClassName.StartsWith(GetStr) || resClassName.StartsWith(SetStr);
                  // Instance methods number their arguments from 1, since slot 0 holds the
                  // instance.
                  if(Method.IsStatic)
                     ImportParList(Method.GetParameters(), 0);
                  else
                     ImportParList(Method.GetParameters(), 1);
                  Obgen.Obgen.MetaSignature(ref ST.val, TopScope, ST.@base, ClassName.ToCharArray(), assemblyName.ToCharArray(), resClassName.ToCharArray());
                  CloseScope();
                  // A method is added only if dest.link has no member with the same name and exact
                  // signature yet.
                  if(!FindProc(ref ProcObj, TopScope, resClassName.ToCharArray(), ST, Oberon.EDecl))
                     NewProc(ref CObj, ref forward, resClassName, ST, dest.link);
               }
            }
            // fields
            Fields = sysType.GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
            for(i = 0; i <= Fields.Length - 1; i++)
            {
               Field = Fields[i];
               if(!Field.IsPrivate)
               {
                  // The marker field is not imported as a member; it only marks dest as a
                  // definition.
                  if(Field.IsStatic && Field.Name.CompareTo("$OberonDefinition") == 0) dest.isDef = true;
                  else
                  {
                     // Literal fields become constants, with int32 and char values kept in val and
                     // double values in realVal; other literal types are marked but still
                     // declared. The unnumbered lines below give static fields mode -fld and
                     // instance fields mode fld.
                     if(Field.IsLiteral) {
                        NewObj(ref FieldObj, Field.Name, Obgen.Obgen.con);
                        sysType2 = Field.FieldType;
                        if(sysType2 == Int32 || sysType2 == Char)
                           FieldObj.val = Convert.ToInt32(Field.GetValue(Field));
                        else if(sysType2 == Double)
                           FieldObj.realVal = Convert.ToDouble(Field.GetValue(Field));
                        else {
                           S.Mark(Conc("assembly ", assemblyName, ": class ", ClassName, ": other fields than int32 or char not implemented"));
                           Console.Write(sysType2.Name); Console.Write(" "); Obgen.Obgen.PrintType(GetType(sysType2), 0);
                        }
                     } else if(Field.IsStatic) NewObj(ref FieldObj, Field.Name, -Obgen.Obgen.fld);
                     else NewObj(ref FieldObj, Field.Name, Obgen.Obgen.fld);
                     FieldObj.type = GetType(Field.FieldType);
                     // Integer constants from 0 to 255 are retyped as byte, the same way Factor
                     // types such literals. Example: a constant 200 becomes byteType, while 300
                     // stays intType.
                     if(FieldObj.mode == Obgen.Obgen.con && FieldObj.type == Obgen.Obgen.intType && FieldObj.val >= 0 && FieldObj.val <= 255 )
                        FieldObj.type = Obgen.Obgen.byteType;
                     // SetVal gives the field its reference text from the class and assembly
                     // names.
                     Obgen.Obgen.SetVal(FieldObj, ClassName, "", assemblyName, 0);
                  }
               }
            }
         }
         // For an imported definition, dest.@base becomes the companion interface named ClassName
         // with the suffix I. Each _get_ accessor also yields a pfield member named by the rest of
         // the accessor name, typed with its result type. Example: with GetStr "_get_A_Def_",
         // accessor "_get_A_Def_count" gives pfield "count".
         if(dest.isDef)
         {  // otherwise dest.base points to its interface
            // ImportClass may call ReflectClass again, which swaps TopScope and restores it, so
            // TopScope is still dest.link when this returns.
            if(!ImportClass(Conc(ClassName, "I"), ref dest.@base))
               S.Mark(Conc("interface for definition ", ClassName, " not found."));
            ProcObj = TopScope.next;
            while(ProcObj != Guard) {
               if(ProcObj.mode == Obgen.Obgen.proc && ProcObj.type.form == Obgen.Obgen.Signature && ProcObj.name.StartsWith(GetStr))
               {
                  resClassName = ProcObj.name.Substring(GetStr.Length);
                  NewObj(ref FieldObj, resClassName, Obgen.Obgen.pfield);
                  FieldObj.type = ProcObj.type.@base;
               }
               ProcObj = ProcObj.next;
            }
         }
         TopScope = saveScope;

         return true;
      }

      /// <summary>
      /// Resolves className, and if that fails and the name has no dot, tries "X.X", the namespace
      /// and class pair that Compile emits for a module. className is updated by ref. Example:
      /// "Out" is retried as "Out.Out".
      /// </summary>
      internal static System.Type SysTypeForName(ref string className)
      {
         System.Type sysType;

         sysType = OldGetType(className);
         if(sysType == null && className.IndexOf('.') == -1)
         {
            className = Conc(className, ".", className);
            sysType = OldGetType(className);
         }
         return sysType;
      }

      internal static void GetSysTypeInfo(System.Type sysType, ref string className, ref string assemblyName, ref int typeKind, ref bool isSealed)
      {
         className = FixedTypeName(sysType);
         assemblyName = System.Reflection.Assembly.GetAssembly(sysType).GetName().Name;
         if(sysType.IsValueType) typeKind = Obgen.Obgen.record;
         else typeKind = Obgen.Obgen.reference;
         isSealed = sysType.IsSealed;
      }

      /// <summary>
      /// Binds className to a reflected type and, unless the type is already registered, completes
      /// dest as a forward type, names it and registers it before reflecting its members.
      /// Registering first means a member of the class that refers to the class itself finds it in
      /// GetType instead of importing it again.
      /// </summary>
      internal static bool ImportClass(string className, ref Obgen.Type dest)
      {
         string assemblyName = null;
         int typeKind = 0;
         bool isSealed = false;

         if(Obgen.Obgen.LogLevel > 1)
         {
            Console.Write("ImportClass ");
            Console.WriteLine(className);
         }
         System.Type sysType;
         sysType = SysTypeForName(ref className);
         if(sysType != null)
         {
            // An already registered type is returned as it is, without reflecting again.
            if(!Obgen.Obgen.GetRegisteredType(className, ref dest))
            {
               if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("  not registered");
               GetSysTypeInfo(sysType, ref className, ref assemblyName, ref typeKind, ref isSealed);
               Obgen.Obgen.ImplementForwardType(className, ref dest);
               dest.kind = typeKind;
               dest.isSealed = isSealed;
               if(dest.val == 0) // not initialized, otherwise it contains the assembly name
                  Obgen.Obgen.SetTypeName(dest, className, assemblyName);
               Obgen.Obgen.RegisterType(className, dest);
               if(!ReflectClass(className, dest))
               {
                  Console.WriteLine("### Oberon.ImportClass: fatal error");
               }
            }
            if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("  ImportClass done.");
            return(true);
         }
         else
         {
            if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("  ImportClass done. got sysType");
            return(false);
         }
      }

      /// <summary>
      /// Completes a type that GetType created as a forward type by reflecting its members. It acts
      /// only when GetForwardTypeName supplies a name, and clears isFwdImport so the import is not
      /// repeated.
      /// </summary>
      internal static void ImportForwardType(Obgen.Type t)
      {
         string name = null;
         
         if(Obgen.Obgen.GetForwardTypeName(t, ref name))
         {
            if(Obgen.Obgen.LogLevel > 1)
            {
               Console.Write("ImportForwardType ");
               Console.WriteLine(name);
            }
            Obgen.Obgen.ImplementForwardType(name, ref t);
            Obgen.Obgen.RegisterType(name, t);
            if(!ReflectClass(name, t))
            {
               Console.WriteLine("### Oberon.ImportForwardType: fatal error");
            }
            t.isFwdImport = false;
         }
      }
      
      /***************************************************************
      * void QualIdent(ref Obj obj)
      * -------------------------------------------------------------
      * searches an object in the currently opened scopes graph
      ***************************************************************/
      internal static void QualIdent(ref Obj obj, ref Obj prevObj, ref string fullName)
      {
         // Parses a possibly dotted name. obj becomes the last object reached, prevObj its
         // container (Guard for a plain identifier), and fullName the dotted name, using "/" after
         // a type for nested types. Missing namespace parts are created and .NET types are
         // imported on demand, except in interface files.
         Obj tempObj = null;
         Obj localScope;
         string restName;
         string tempName;
         string metaName;
         string qualName;
         string separator;
         System.Type sysType;
         string assemblyName = null;
         int typeKind = 0;
         bool isSealed = false;
         Obgen.Type localType = null;
         System.Reflection.Assembly assembly;
         bool prev;

         prevObj = Guard;
         metaName = S.str;
         localScope = TopScope;
         // The first identifier is searched through all enclosing scopes, on a copy of TopScope.
         FindObj(ref obj, S.str, ref localScope); restName = S.str; S.Next();
         // An unknown first identifier followed by a period is taken as the root of a namespace: a
         // new mdl object with its own scope is prepended to TopScope.
         if(obj == Guard)
         {
            if(S.sym == Scanner.period)
            {
               obj = new Obj();
               obj.name = restName;
               obj.mode = Obgen.Obgen.mdl;
               obj.type = Obgen.Obgen.voidType;
               obj.type = new Obgen.Type();
               obj.type.link = NewScope(TopScope);
               obj.next = TopScope.next;
               TopScope.next = obj;
            }
            else
               if(!InInterface) S.Mark(Oberon.Conc("undefined Identifier ", restName));
         }
         // Only modules, types and implemented definitions have member scopes, so the loop
         // continues only through them.
         if(obj.mode == Obgen.Obgen.mdl || obj.mode == Obgen.Obgen.typ || obj.mode == Obgen.Obgen.mthp)
         {
            localScope = obj.type.link;
            separator = ".";
            while((S.sym == Scanner.period) && (obj.mode == Obgen.Obgen.mdl || obj.mode == Obgen.Obgen.typ || obj.mode == Obgen.Obgen.mthp)) {
               S.Next();
               if(S.sym != Scanner.ident) {
                  S.MarkAlways("ident. expected");
                  tempName = "_noIdent_";
               } else
                  tempName = S.str;
               // Example: for Sys.Outer.Inner, once Outer is known as a type the name grows to
               // "Sys.Outer/Inner", the nested-type form used in IL.
               metaName = Conc(metaName, separator, tempName);
               prevObj = obj;
               S.Next();
               // In interface files, names are only looked up, and a part that is not found leaves
               // localScope unchanged.
               if(InInterface) {
                  if(Find(ref obj, tempName, localScope))
                     localScope = obj.type.link;
               } else if(S.sym == Scanner.period) {
                  if(GetOrCreateObj(tempName, localScope, ref obj))
                  {
                     if(obj.type.isFwdImport) ImportForwardType(obj.type);
                  }
                  else if(ImportClass(metaName, ref obj.type))
                     (obj.mode) = Obgen.Obgen.typ;
                  else
                  {
                     (obj.mode) = Obgen.Obgen.mdl; obj.type = new Obgen.Type();
                     obj.type.link = NewScope(localScope);
                  };
                  localScope = obj.type.link;
               }
               else if(!Find(ref obj, tempName, localScope))
               {
                  // The final part is missing from the scope. A registered type of that name is
                  // entered as a type member; otherwise a reflected type is entered as a forward
                  // type, with its members read later, and its assembly is recorded.
                  qualName = metaName;
                  if(Obgen.Obgen.GetRegisteredType(qualName, ref localType))
                  {
                     AppendObj(ref obj, tempName, Obgen.Obgen.typ, localScope);
                     obj.type = localType;
                  }
                  else
                  {
                     sysType = SysTypeForName(ref qualName);
                     if(sysType != null)
                     {
                        GetSysTypeInfo(sysType, ref qualName, ref assemblyName, ref typeKind, ref isSealed);
                        AppendObj(ref obj, tempName, Obgen.Obgen.typ, localScope);
                        prev = Obgen.Obgen.GetForwardType(qualName, assemblyName, typeKind, ref obj.type);
                        obj.type.isDef = IsOberonDef(sysType);
                        if(IsEnumType(sysType)) obj.type.form = Obgen.Obgen.Enum;
                        obj.type.isSealed = isSealed;
                        assembly = System.Reflection.Assembly.GetAssembly(sysType);
                        if(!UsedAssemblies.Contains(assemblyName))
                           UsedAssemblies.Add(assemblyName, assembly);
                     }
                     else
                        S.Mark("undefined identifier");
                  }
               }
               // ImplementsList enters each implemented definition into ObjScope under its full
               // dotted name, so a name that matches such an entry resolves to the implementing
               // object's view of that definition.
               if(Find(ref tempObj, metaName, ObjScope))
               {
                  obj = tempObj; localScope = obj.type.link;
               }
               // Any further names after a type are nested types, so the separator becomes "/".
               if(obj.mode == Obgen.Obgen.typ)
                  separator = "/";
            }
         }
         fullName = metaName;
      }

      /***************************************************************
      *
      * definition of procedures concerning the parsing of a statement's
      * components
      *
      * void Factor(ref item x)
      * void Term(ref item x)
      * void SimpleExpression(ref item x)
      * void Expression(ref item x)
      *
      ***************************************************************/
      internal static void Selector(ref Obgen.Item x, bool viaInstanceRef, bool viaTypeRef)
      {
         // Applies postfix selectors while they follow: indexing, calls, casts written as T(x) and
         // member access. viaInstanceRef and viaTypeRef record whether the last step reached x
         // through an instance or through a type name; ProcedureCall uses them to check static
         // versus instance access and to decide whether to load SELF.
         Obj obj = null;
         Obgen.Item y = default(Obgen.Item);
         int nextSym;

         while(S.sym == Scanner.lbrak || S.sym == Scanner.period || S.sym == Scanner.lparen || S.sym == Scanner.lbrace)
         {
            if(S.sym == Scanner.lbrak)
            {
               // a[i, j] is compiled as a[i][j]: a comma acts like a new opening bracket for the
               // next index.
               do {
                  Obgen.Obgen.Load(x); S.Next(); Expression(ref y);
                  if(x.type.form == Obgen.Obgen.Array)
                  {
                     if(y.type.form != Obgen.Obgen.Integer) S.Mark("not an integer");
                     else if(y.mode == Obgen.Obgen.Const)
                     {
                        // Constant indexes are range-checked at compile time. Example: with ARRAY
                        // 10, index 10 or -1 is marked; with an open array (val -1) only negative
                        // indexes are caught.
                        if(y.val < 0
                           || (x.type.val != -1) && (y.val >= x.type.val))
                           S.Mark("index out of range");
                     }
                     Obgen.Obgen.Index(ref x, ref y);
                  } else S.Mark("not an array");
                  if(S.sym == Scanner.comma) nextSym = Scanner.lbrak;
                  else
                  {
                     Eat(Scanner.rbrak);
                     // After the closing bracket, a following '[' continues the same loop, so
                     // a[i][j] and a[i, j] take the same path.
                     nextSym = S.sym;
                  }
               }while(nextSym == Scanner.lbrak);
            } else if(x.type.form == Obgen.Obgen.Signature)
            {
               ProcedureCall(ref x, viaInstanceRef, viaTypeRef);
               // A call's result is not reached through the earlier instance or type, so both
               // flags are cleared before any further selector.
               viaInstanceRef = false; viaTypeRef = false;
            } else if(x.obj.mode == Obgen.Obgen.typ || x.obj.type.isDef)
            {
               // A type name or definition followed by parentheses is a cast. Definitions cast to
               // their interface type in @base when they have one.
               Eat(Scanner.lparen); Factor(ref y);
               if(Obgen.Obgen.LogLevel > 1) {Console.Write("y.val -> "); Console.WriteLine(Obgen.Obgen.GetString(y.val)); }
               if(x.type.isDef && x.type.@base != null)
                  Obgen.Obgen.LoadAndCast(ref y, x.type.@base);
               else
                  Obgen.Obgen.LoadAndCast(ref y, x.type);
               // The cast result replaces x for any further selectors.
               x = Obgen.Obgen.CloneItem(y);
               if(Obgen.Obgen.LogLevel > 1) { Console.Write("x.val -> "); Console.WriteLine(Obgen.Obgen.GetString(x.val)); };
               Eat(Scanner.rparen);
            }
            else if(x.type.form == Obgen.Obgen.Object)
            {
               if(S.sym != Scanner.period) S.MarkSym(Scanner.period);
               S.Next();
               if(S.sym == Scanner.ident) {  // S.sym must be ident
                  // The generic object type has no member scope, so member access on it is
                  // rejected.
                  if(x.type == Obgen.Obgen.objType && x.type.link == Guard) // generic type
                     S.Mark("generic type object has no fields");
                  else
                  {
                     // A forward-imported type must have its members reflected before the member
                     // can be found.
                     if(x.type.isFwdImport) ImportForwardType(x.type);
                     if(!Find(ref obj, S.str, x.type.link))
                        S.Mark(Conc("undefined ", S.str));
                     if(Obgen.Obgen.LogLevel > 5)
                     {
                        Console.Write("x.type -> "); Console.WriteLine(x.type.fullName);
                        Console.Write("obj: "); Console.Write(obj.name);
                        Console.Write(" mode="); Console.WriteLine(obj.mode);
                        PrintScope(x.type.link, 0, 1);
                     }
                     S.Next();
                     Obgen.Obgen.Member(ref x, obj);
                     // The member was reached through an instance, so a method selected next must
                     // not be static.
                     viaInstanceRef = true; viaTypeRef = false;
                  }
               } else S.Mark("ident? [Selector]");
            }
            else {
               // The symbol is skipped so the loop cannot stall on the same token.
               S.Mark("invalid selector"); S.Next(); }
         }
      }

      internal static void Factor(ref Obgen.Item x)
      {
         Obj obj = null, qualType = null;
         int i;
         int r = 0;
         Obgen.Item y = default(Obgen.Item);
         char[] ch;
         string fullName = default(string);
         
         // Symbols ordered below lparen cannot start a factor; they are marked and skipped until
         // one that can.
         if(S.sym < Scanner.lparen) {
            S.Mark("ident? [Factor]");
            do S.Next(); while(S.sym < Scanner.lparen);
         }
         if(S.sym == Scanner.ident)
         {
            QualIdent(ref obj, ref qualType, ref fullName);
            Obgen.Obgen.MakeItem(ref x, obj);
            // For a plain identifier, QualIdent leaves qualType as Guard, so the object itself
            // decides how it was reached.
            if(qualType == Guard) qualType = obj;
            // Static members carry negative modes, hence the absolute value. Variable-like objects
            // from var to meth that are not procedures count as instance references; type names
            // other than definitions count as type references.
            i = Math.Abs(qualType.mode);
            bool b1 = i >= Obgen.Obgen.var && i <= Obgen.Obgen.meth && qualType.type.form != Obgen.Obgen.Signature;
            bool b2 = qualType.mode == Obgen.Obgen.typ && !qualType.type.isDef;
            Selector(ref x, b1, b2);
            // x IS T needs an object on the left and an object type or implemented definition on
            // the right.
            if(S.sym == Scanner.@is)
            {
               S.Next();
               QualIdent(ref obj, ref qualType, ref fullName);
               // A definition is tested against its interface type. A clone is used so the shared
               // definition object keeps its own type.
               if(obj.type.isDef && obj.type.@base != null)
               {
                  obj = Obgen.Obgen.CloneObj(obj);
                  obj.type = obj.type.@base;
               }
               Obgen.Obgen.MakeItem(ref y, obj);
               if(x.type.form != Obgen.Obgen.Object || (y.obj.mode != Obgen.Obgen.typ && y.obj.mode != Obgen.Obgen.mthp))
                  S.Mark("type object required");
               Obgen.Obgen.Relation(Scanner.@is, ref x, ref y);
            }
         }
         else if(S.sym == Scanner.@string)
         {
            // A string literal becomes a constant item whose val is the index of the stored text.
            Obgen.Obgen.EnterString(ref r, S.str);
            Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.strType, r);
            S.Next();
         }
         else if(S.sym == Scanner.@char) {
            ch = S.str.ToCharArray();
            Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.charType, Convert.ToInt32(ch[0]));
            S.Next();
         }
         else if(S.sym == Scanner.num)
         {
            // Non-negative literals up to 255 are typed byte and all others integer. Example: 255
            // gives byteType, 256 gives intType. A leading minus is handled in SimpleExpression,
            // so negative values do not arrive here.
            if(S.val >= 0 && S.val <= 255 )
               Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.byteType, S.val);
            else
               Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.intType, S.val);
            S.Next();
         }
         else if(S.sym == Scanner.real)
         {
            Obgen.Obgen.MakeConstItem2(ref x, Obgen.Obgen.realType, S.realVal);
            if(Obgen.Obgen.LogLevel > 0) { Console.Write("Factor: x.realVal="); Console.WriteLine(x.realVal); }
            S.Next();
         }
         else if(S.sym == Scanner.lparen)
         {
            S.Next(); Expression(ref x); Eat(Scanner.rparen);
         }
         else if(S.sym == Scanner.not)
         {
            // NOT binds to a single factor, so NOT a = b negates only a.
            S.Next(); Factor(ref x); Obgen.Obgen.Op1(Scanner.not, ref x);
         }
         else
         {
            S.Mark("factor?");
            Obgen.Obgen.MakeItem(ref x, Guard);
         }
      }

      /// <summary>
      /// Parses factors joined by the multiplicative operators, whose symbols lie from times to
      /// and.
      /// </summary>
      internal static void Term(ref Obgen.Item x)
      {
         int op;
         Obgen.Item y = default(Obgen.Item);

         Factor(ref x);
         while(S.sym >= Scanner.times && S.sym <= Scanner.and) {
            op = S.sym;
            // A non-constant left operand is loaded; constants stay unloaded so Op2 can fold them.
            S.Next(); if(Math.Abs(x.mode) > Obgen.Obgen.Const) Obgen.Obgen.Load(x);
            // For '&', Op1 is given the left operand before the right one is compiled, since the
            // conditional code of '&' depends on it.
            if(op == Scanner.and) Obgen.Obgen.Op1(op, ref x); Factor(ref y);
            Obgen.Obgen.Op2(op, ref x, ref y);
         }
      }

      /// <summary>
      /// Parses terms joined by additive operators, whose symbols lie from plus to or. A leading
      /// minus makes x the constant 0 and leaves the minus in place as a binary operator, so -a is
      /// compiled as 0 - a.
      /// </summary>
      internal static void SimpleExpression(ref Obgen.Item x)
      {
         int op;
         Obgen.Item y = default(Obgen.Item);

         if(S.sym == Scanner.minus)
            Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.intType, 0);
         else
         {
            if(S.sym == Scanner.plus) S.Next();
            Term(ref x);
         }
         while(S.sym >= Scanner.plus && S.sym <= Scanner.or) {
            op = S.sym;
            S.Next();
            if(Math.Abs(x.mode) > Obgen.Obgen.Const)
               Obgen.Obgen.Load(x);
            // A literal equal to int.MinValue after a minus is taken as a factor and added instead
            // of subtracted. Example: -2147483648 becomes 0 + int.MinValue when the scanner
            // delivers that value. A multiplicative operator right after it is marked as overflow,
            // since that literal cannot start a term.
            if(S.val == int.MinValue && S.sym == Scanner.num && op == Scanner.minus)
            {
               Factor(ref y);
               if(S.sym >= Scanner.times && S.sym <= Scanner.and) S.Mark("overflow");
               op = Scanner.plus;
            } else if(op == Scanner.or)
            {
               // '|' gets the same early Op1 treatment as '&' in Term.
               Obgen.Obgen.Op1(op, ref x);
               Term(ref y);
            } else
               Term(ref y);
            Obgen.Obgen.Op2(op, ref x, ref y);
         }
      }

      /// <summary>
      /// At most one relation is allowed; its left side is always loaded, even when constant.
      /// </summary>
      internal static void Expression(ref Obgen.Item x)
      {
         int op;
         Obgen.Item y = default(Obgen.Item);

         SimpleExpression(ref x);
         if(S.sym >= Scanner.eql && S.sym <= Scanner.@in)
         {
            op = S.sym; S.Next();
            Obgen.Obgen.Load(x); SimpleExpression(ref y);
            Obgen.Obgen.Relation(op, ref x, ref y);
         }
      }

      /// <summary>
      /// A non-constant result is marked and replaced with the integer 1, so callers such as array
      /// sizes still get a usable value.
      /// </summary>
      internal static void ConstExpression(ref Obgen.Item x)
      {
         Expression(ref x);
         if(x.mode != Obgen.Obgen.Const)
         {
            Obgen.Obgen.PrintItem(x, 0);
            S.Mark("not constant");
            x.mode = Obgen.Obgen.Const;
            x.type = Obgen.Obgen.intType; x.val = 1;
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Param(ref Obgen.Type tp, ref Obgen.Item x, ref Obj scope, ref Obj obj, ref Obj apar, ref Obj fpar)
      {
         // Compiles one actual parameter, appends its type to the actual signature apar, and
         // advances fpar to the matching formal. If the value does not fit, an explicit signature
         // leads to a cast; otherwise another overload accepting the actuals so far is searched,
         // and x switches to it.
         Obgen.Item y = default(Obgen.Item);

         Expression(ref y);
         apar.next = new Obj(); apar = apar.next; apar.type = y.type;
         apar.mode = Obgen.Obgen.var;
         apar.next = Guard;
         fpar = fpar.next;
         // The null result type lets CheckTypes adopt the candidate's result type during the
         // overload search.
         tp.@base = null;
         if(CheckAssign(fpar.type, y.type))
         {
            // NIL passed for a procedure-typed formal is loaded as the integer 0.
            if(fpar.type.form == Obgen.Obgen.Signature && y.type == Obgen.Obgen.nilType)
               Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
            Obgen.Obgen.LoadPar(fpar, ref y);
         } else if(x.sigReq) {
            Obgen.Obgen.LoadAndCast(ref y, fpar.type);
            Obgen.Obgen.LoadPar(fpar, ref y);
         }
         else if(FindProc(ref obj, scope, x.obj.name.ToCharArray(), tp, Oberon.PCall))
         {
            obj = obj.next; Obgen.Obgen.MakeItem(ref x, obj);
            apar = tp.link; fpar = x.type.link;
            // fpar is realigned in step with the actual list, so it lands on the new overload's
            // formal for the current position. Example: for the third actual, fpar ends on the
            // third formal.
            while(apar.next != Guard) { apar = apar.next; fpar = fpar.next; }
            Obgen.Obgen.LoadPar(fpar, ref y);
         } else
         {
            S.Mark("overloading not found [param]");
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void ParamList(ref Obgen.Item x, Obj scope)
      {
         // Compiles a parenthesized actual list for x, building an actual signature as it goes,
         // and settles the overload once all actuals are known. The closing parenthesis is
         // consumed at the end.
         Obgen.Type formaltype;
         Obj actobj;
         Obj apar, fpar;
         
         actobj = x.obj;
         formaltype = new Obgen.Type();
         formaltype.form = Obgen.Obgen.Signature;
         formaltype.@base = null;
         formaltype.link = new Obj();
         formaltype.link.next = Guard;
         apar = formaltype.link;
         fpar = x.type.link;
         if(S.sym != Scanner.rparen)
         {
            Param(ref formaltype, ref x, ref scope, ref actobj, ref apar, ref fpar);
            while(S.sym == Scanner.comma)
            {
               S.Next();
               Param(ref formaltype, ref x, ref scope, ref actobj, ref apar, ref fpar);
            }
         }
         fpar = fpar.next;
         if(S.sym != Scanner.rparen)
         {
            S.Mark(") or , ?");
         } else
         if(fpar.mode != Obgen.Obgen.var && fpar.mode != Obgen.Obgen.varPar)  // e.g. there are still formal parameters left
         {
            // Reached when the next node after the last matched formal is not a parameter. If x
            // was not chosen through an explicit signature and a later overload also matches these
            // actuals exactly, the call is marked as needing a signature or cast.
            if(!x.sigReq && FindProc(ref actobj, null, x.obj.name.ToCharArray(), formaltype, Oberon.CCall))
            {
               S.Mark("provide signature or cast generic type(s)");
            }
         }
         else if(!x.sigReq && FindProc(ref actobj, scope, x.obj.name.ToCharArray(), formaltype, Oberon.CCall))
         {
            // Formals remain, so an overload in scope whose parameter count equals the actual
            // count is looked for instead.
            Obgen.Obgen.MakeItem(ref x, actobj.next);
         } else S.Mark("too few parameters");
         S.Next();
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Signature(ref Obgen.Item x, Obj scope, bool isCtor)
      {
         // Parses an explicit signature such as {(INTEGER, VAR REAL): BOOLEAN}. For a normal call
         // it selects the overload by exact match; for a constructor the parsed signature becomes
         // x.type and ProcedureCall matches it later. sigReq is set, so Param casts each actual to
         // its formal.
         Obgen.Type formaltype;
         Obj fpar;
         string procName;
         
         formaltype = new Obgen.Type();
         formaltype.form = Obgen.Obgen.Signature;
         formaltype.next = null;
         fpar = new Obj(); formaltype.link = fpar;
         if(isCtor)
         {
            formaltype.isVirtual = true;
            // The constructor head gets mode meth; for other procedures the head mode is copied
            // from the callee, since exact matching compares head modes.
            fpar.mode = Obgen.Obgen.meth; procName = ".ctor";
         }
         else
         {
            fpar.mode = x.type.link.mode; procName = x.obj.name;
         }
         Eat(Scanner.lparen);
         while(S.sym != Scanner.rparen) {
            fpar.next = new Obj(); fpar = fpar.next;
            if(S.sym == Scanner.var) { S.Next(); fpar.mode = Obgen.Obgen.varPar; }
            else fpar.mode = Obgen.Obgen.var;
            // Parameter types are parsed in static context with an empty name, so they are type
            // references only.
            Type(ref fpar.type, "", "", "", -Obgen.Obgen.meth, false, false);
            if(S.sym == Scanner.comma) S.Next();
            else if(S.sym != Scanner.rparen) S.Mark(", or ) expected");
         }
         Eat(Scanner.rparen);
         fpar.next = Guard;
         if(S.sym == Scanner.colon) {
            S.Next();
            Type(ref formaltype.@base, "", "", "", -Obgen.Obgen.meth, false, false);
         } else formaltype.@base = Obgen.Obgen.voidType;
         if(isCtor) x.type = formaltype;
         else if(FindProc(ref fpar, scope, procName.ToCharArray(), formaltype, Oberon.ECall))
            Obgen.Obgen.MakeItem(ref x, fpar.next);
         else
            S.Mark("no procedure matches signature");
         Eat(Scanner.rbrace);
         x.sigReq = true;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void ProcedureCall(ref Obgen.Item x, bool viaInstanceRef, bool viaTypeRef)
      {
         Obj scope, obj = null;
         Obgen.Item x1 = default(Obgen.Item);
         Obgen.Item y = default(Obgen.Item);
         Obgen.Type T;
         int r = 0;
         int n;
         int t;
         bool b = default(bool);
         bool selfLoaded;

         // Standard procedures share sprocType and are told apart by x.val; everything else is a
         // user procedure or method call.
         if(x.type == Obgen.Obgen.sprocType) {
            if(x.val == Obgen.Obgen.NEW) {
               x1 = new Obgen.Item();
               // NEW may carry an explicit constructor signature before its parameter list, as
               // NEW{(T)}(p, arg).
               if(S.sym == Scanner.lbrace) { S.Next(); Signature(ref x1, x.type.link, true); b = true; }
               else b = false;
            }
            Eat(Scanner.lparen);
            
               switch(x.val) {
               case Obgen.Obgen.NEW: Factor(ref x);
                    if(x.type.isFwdImport) ImportForwardType(x.type);
                    // For objects, PrepStore on the target comes first; then the constructor
                    // arguments are compiled, and New and Store finish the assignment.
                    if(x.type.form == Obgen.Obgen.Object) {
                        Obgen.Obgen.PrepStore(ref x);
                        if(x.type != Obgen.Obgen.objType) {
                           // The comma before the constructor arguments is optional, so both
                           // NEW(p) and NEW(p, a) parse.
                           if(S.sym == Scanner.comma) S.Next();
                           scope = x.type.link;
                           if(b) {
                              if(!FindProc(ref obj, scope, ".ctor".ToCharArray(), x1.type, Oberon.ECall))
                                 S.Mark("no constructor with this signature");
                              x1.obj = obj.next;
                              x1.val = obj.next.val;
                           }
                           else
                           {
                              // Without a signature, the first constructor found is taken, and
                              // ParamList may later switch to an overload that fits the actuals.
                              if(!Find(ref obj, ".ctor", scope))
                                 S.Mark("no constructor found at current protection level");
                              Obgen.Obgen.MakeItem(ref x1, obj);
                              if(obj.sigReq && !b)
                                 S.Mark("signature required");
                           }
                           ParamList(ref x1, scope);
                        } else {
                           // The generic object type takes no constructor arguments; the cloned
                           // item with the base type is used for New.
                           Eat(Scanner.rparen); x1 = Obgen.Obgen.CloneItem(x); x1.type = x1.type.@base;
                        }
                        Obgen.Obgen.New(ref x1); Obgen.Obgen.Store(ref x, ref x1);
                        x.type = Obgen.Obgen.voidType;
                     } else if(x.type.form == Obgen.Obgen.Array) {
                        // n is the array rank, and T ends on the element type. Example: ARRAY *, *
                        // OF INTEGER has rank 2, so NEW(a, 3, 4) loads two integer lengths and
                        // AllocArr gets t = 2.
                        n = 0; T = x.type;
                        while(T.form == Obgen.Obgen.Array) {n++; T = T.next; }
                        Obgen.Obgen.PrepStore(ref x);
                        t = 0;
                        do {
                           Eat(Scanner.comma); Expression(ref x1); Obgen.Obgen.Load(x1);
                           if(x1.type.form != Obgen.Obgen.Integer) S.Mark("must be of type integer");
                           t++;
                        } while(t != n && S.sym == Scanner.comma);
                        Eat(Scanner.rparen);
                        Obgen.Obgen.AllocArr(t, x, T);
                        x.type = Obgen.Obgen.voidType;
                    } else if(x.type.form == Obgen.Obgen.Delegate) {
                        Obgen.Obgen.PrepStore(ref x);
                        if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("delegate");
                        scope = x.type.link;
                        b = Find(ref obj, ".ctor", scope);
                        x1.obj = obj.next;
                        x1.val = obj.next.val;
                        Obgen.Obgen.MakeItem(ref x1, obj);
                        Eat(Scanner.comma); Expression(ref y); y.mode = Obgen.Obgen.Const;
                        if(y.obj.dsc == ObjScope)  // it's a local method
                           Obgen.Obgen.LoadSelf();
                        Obgen.Obgen.Load(y);
                        Obgen.Obgen.New(ref x1); Obgen.Obgen.Store(ref x, ref x1);
                        x.type = Obgen.Obgen.voidType;
                        Eat(Scanner.rparen);
                    } else {
                        S.Mark("not an object, delegate or dynamic array"); }
                    break;

               case Obgen.Obgen.HALT: Expression(ref x); Obgen.Obgen.Halt(ref x); Eat(Scanner.rparen); x.type = Obgen.Obgen.voidType; break;
               case Obgen.Obgen.read:
                  while(S.sym == Scanner.ident)
                  {
                     Factor(ref x);
                     Obgen.Obgen.PrepStore(ref x);
                     Obgen.Obgen.Read(ref x, ref x1);
                     Obgen.Obgen.Store(ref x, ref x1);
                     if(S.sym == Scanner.comma) S.Next();
                  }
                  Eat(Scanner.rparen); x.type = Obgen.Obgen.voidType;
                  break;
               // For writeL, only the last argument, the one not followed by a comma, asks Write
               // for a line break. With no arguments at all, WriteLn is emitted.
               case Obgen.Obgen.write:
               case Obgen.Obgen.writeL:
                  b = false;
                  while(S.sym == Scanner.plus || S.sym == Scanner.minus || S.sym == Scanner.lparen || S.sym == Scanner.not || S.sym == Scanner.num || S.sym == Scanner.@char || S.sym == Scanner.@string || S.sym == Scanner.ident)
                  {
                     b = true;
                     Expression(ref x1);
                     // A condition still held as jumps is turned into a boolean value before
                     // conversion to a string.
                     if(x1.mode == Obgen.Obgen.cjump) Obgen.Obgen.Cond2Bool(ref x1);
                     Obgen.Obgen.LoadAndConv(ref x1, Obgen.Obgen.strType);
                     Obgen.Obgen.Write(ref x1, x.val == Obgen.Obgen.writeL && S.sym != Scanner.comma);
                     if(S.sym == Scanner.comma) S.Next();
                  }
                  if(!b) Obgen.Obgen.WriteLn();
                  Eat(Scanner.rparen); x.type = x.type.@base;
                  break;
               // INC(v) or INC(v, n): x1 is a loaded copy of v, the step is added, and the result
               // is stored back. The default step is the constant 1 of v's type.
               case Obgen.Obgen.increment: Factor(ref x); x1 = Obgen.Obgen.CloneItem(x);
                  Obgen.Obgen.PrepStore(ref x); Obgen.Obgen.Load(x1);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  if(S.sym == Scanner.comma) {S.Next(); Expression(ref y);}
                  else {
                     y = new Obgen.Item();
                     y.mode = Obgen.Obgen.Const;
                     y.type = x.type; y.val = 1;
                  }
                  Obgen.Obgen.Op2(Scanner.plus, ref x1, ref y);
                  Eat(Scanner.rparen); Obgen.Obgen.Store(ref x, ref x1);
                  x.type = Obgen.Obgen.voidType;
                  break;
               // DEC mirrors INC but subtracts the step.
               case Obgen.Obgen.decrement: Factor(ref x); x1 = Obgen.Obgen.CloneItem(x);
                  Obgen.Obgen.PrepStore(ref x); Obgen.Obgen.Load(x1);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  if(S.sym == Scanner.comma) {S.Next(); Expression(ref y);}
                  else {
                     y = new Obgen.Item();
                     y.mode = Obgen.Obgen.Const;
                     y.type = x.type; y.val = 1;
                  }
                  Obgen.Obgen.Op2(Scanner.minus, ref x1, ref y);
                  Eat(Scanner.rparen);
                  Obgen.Obgen.Store(ref x, ref x1); x.type = Obgen.Obgen.voidType;
                  break;
               // LEN(a) or LEN(a, d) with a constant d of at least 0. d selects the dimension. A
               // fixed length is folded to a constant; an open dimension, or a non-array operand,
               // is measured at run time.
               case Obgen.Obgen.LEN:
                  Factor(ref x);
                  if(S.sym == Scanner.comma) {
                     S.Next(); ConstExpression(ref y);
                     if(y.val<0) S.Mark("must not be less than 0");
                  } else Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
                  Eat(Scanner.rparen);
                  if(x.type.form == Obgen.Obgen.Array)
                  {
                     T = x.type; n = 0;
                     // Example: for ARRAY 10 OF ARRAY * OF INTEGER, LEN(a, 0) folds to 10, while
                     // LEN(a, 1) reaches the open dimension and uses Len at run time.
                     while(T.form == Obgen.Obgen.Array && n < y.val)
                     {
                        T = T.next; n++;
                     }
                     if(T.form != Obgen.Obgen.Array)
                        S.Mark("larger than array rank");
                     else if(T.val != -1)
                     {
                        x.mode = Obgen.Obgen.Const;
                        x.type = Obgen.Obgen.intType;
                        x.val = T.val;
                     }
                     else
                     {
                        Obgen.Obgen.Load(x); Obgen.Obgen.Len(ref x, y);
                     }
                  }
                  else
                  {
                     Obgen.Obgen.Load(x);
                     Obgen.Obgen.Len(ref x, y);
                  }
                  break;
               // ORD converts a CHAR through Convert.ToInt32; an enumeration value is left on the
               // stack as it is, and either way the result is typed INTEGER.
               case Obgen.Obgen.Ord:
                  Expression(ref x); Obgen.Obgen.Load(x); Eat(Scanner.rparen);
                  if(x.type == Obgen.Obgen.charType) {
                     Obgen.Obgen.EnterString(ref r, "int32 [mscorlib]System.Convert::ToInt32(char)");
                     Obgen.Obgen.PutCall(r);
                  } else if(x.type.form != Obgen.Obgen.Enum)
                     S.Mark("CHAR or enumeration type expected");
                  x.type = Obgen.Obgen.intType;
                  break;
               case Obgen.Obgen.Chr:
                  Expression(ref x); Obgen.Obgen.Load(x);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  Eat(Scanner.rparen);
                  Obgen.Obgen.EnterString(ref r, "char [mscorlib]System.Convert::ToChar(int32)");
                  Obgen.Obgen.PutCall(r);
                  x.type = Obgen.Obgen.charType;
                  break;
               case Obgen.Obgen.Abs:
                  Expression(ref x); Obgen.Obgen.Load(x);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  Eat(Scanner.rparen);
                  Obgen.Obgen.EnterString(ref r, "int32 [mscorlib]System.Math::Abs(int32)");
                  Obgen.Obgen.PutCall(r);
                  break;
               // ODD(x) is compiled as x MOD 2 # 0. Example: ODD(7) compares 1 with 0 and yields
               // TRUE.
               case Obgen.Obgen.odd:
                  Expression(ref x); Obgen.Obgen.Load(x);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  x1 = new Obgen.Item();
                  x1.mode = Obgen.Obgen.Const;
                  x1.type = x.type; x1.val = 2;
                  Obgen.Obgen.Op2(Scanner.mod, ref x, ref x1);
                  x1.mode = Obgen.Obgen.Const; x1.val = 0;
                  Obgen.Obgen.Relation(Scanner.neq, ref x, ref x1);
                  Eat(Scanner.rparen); break;
               // The argument must be a string literal, and its text is written into the generated
               // code as a line of its own.
               case Obgen.Obgen.asm:
                  Expression(ref x);
                  if(x.mode != Obgen.Obgen.Const || x.type != Obgen.Obgen.strType) S.Mark("string literal expected");
                  else {
                     Obgen.Obgen.PutLine(x.val);
                     Eat(Scanner.rparen);
                  }
                  x.type = Obgen.Obgen.voidType;
                  break;
               // Sets the priority of the current thread. This is marked inside constructors,
               // since the thread only starts in the object's body.
               case Obgen.Obgen.setPriority:
                  if(IsInConstructor)
                     S.Mark("Thread only starts in the active object's body. Priority cannot be set in constructor!");
                  Obgen.Obgen.EnterString(ref r, "call class [mscorlib]System.Threading.Thread [mscorlib]System.Threading.Thread::get_CurrentThread ()");
                  Obgen.Obgen.PutLine(r);
                  Expression(ref x);
                  Obgen.Obgen.Load(x);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER expected");
                  Eat(Scanner.rparen);
                  Obgen.Obgen.EnterString(ref r, "callvirt void [mscorlib]System.Threading.Thread::set_Priority (value class [mscorlib]System.Threading.ThreadPriority )");
                  Obgen.Obgen.PutLine(r);
                  x.type = Obgen.Obgen.voidType;
                  break;
               default: S.Mark("unknown special procedure"); break;
               }
         } else {
            // Overloads are searched from the procedure's declaring scope, or from TopScope when
            // it has none.
            if(x.obj.dsc != null) scope = x.obj.dsc; else scope = TopScope;
            if(S.sym == Scanner.lbrace)
            {
               S.Next();
               Signature(ref x, scope, false);
               b = true;
            } else {
               b = false;
            }
            selfLoaded = false;
            // When the call was not reached through an instance or type and the procedure is not
            // static, the receiver is loaded before the arguments. A procedure inherited through a
            // delegate field loads that field; otherwise SELF is loaded.
            if(!viaInstanceRef && !viaTypeRef && !x.type.isStatic)  // load self if necessary
            {
               if(x.type.del != null && x.type.del != Guard)  // delegate instance
               {
                  Obgen.Obgen.MakeItem(ref y, x.type.del);
                  Obgen.Obgen.Load(y);
               }
               else   // self
               {
                  Obgen.Obgen.LoadSelf();
                  selfLoaded = true;
               }
            }
            Eat(Scanner.lparen);
            ParamList(ref x, scope);
            // These checks come after ParamList, because ParamList may have switched x to another
            // overload.
            if(viaInstanceRef && x.type.isStatic)
               S.Mark("cannot access a class method via an instance reference");
            else if(viaTypeRef && !x.type.isStatic)
               S.Mark("cannot access an instance method via a type reference");
            if(x.sigReq && !b)
               S.Mark("signature required");
            else if(selfLoaded && x.type.isStatic)
               S.Mark("signature required (2)");
            // A negative val on the signature type is marked as a forward call, and no CALL is
            // emitted.
            if(x.type.val < 0)
               S.Mark("forward call");
            else
               Obgen.Obgen.CALL(ref x);
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Case(Obgen.Type retType)
      {
         // Compiles CASE as a switch table. lb holds the table bounds in val and mode, and
         // LabelList collects one entry per label value with the code position of its arm.
         // Unmatched values reach the FJump chain L0, which is resolved to the ELSE code or the
         // end.
         int low, high, i, L0, L1;
         bool Return;
         Obj lb, LabelList, label, newLabel;
         Obgen.Item x = default(Obgen.Item);

         S.Next(); Expression(ref x); Obgen.Obgen.Load(x);
         Eat(Scanner.of);
         // PutSwitch is given lb before its bounds and label list are filled in; they are
         // completed after the arms are parsed.
         lb = new Obj(); Obgen.Obgen.PutSwitch(lb);
         L0 = 0; 
         Obgen.Obgen.FJump(ref L0);
         LabelList = null;
         L1 = 0;
         Return = false;
         do
         {
            // '|' separates the arms, so it is eaten only before the second and later arms.
            if(L1 > 0 && S.sym == Scanner.bar) Eat(Scanner.bar);
            for(;;)
            {
               ConstExpression(ref x);
               low = x.val; high = low;
               if(S.sym == Scanner.upto)
               {
                  S.Next(); ConstExpression(ref x);
                  high = x.val;
               }
               if(high < low) S.Mark("impossible range");
               // A range gives one label per value. Example: 3..5 enters 3, 4 and 5, each pointing
               // at this arm's code position.
               for(i = low; i <= high; i++)
               {
                  if(LabelList == null)
                  {
                     lb.val = i;
                     lb.mode = i;
                  }
                  else
                  {
                     if(i < lb.val) lb.val = i;
                     if(i > lb.mode) lb.mode = i;
                  }
                  label = LabelList;
                  // Duplicate labels are found by a linear scan of the labels entered so far.
                  while(label != null)
                  {
                     if(label.val == i)
                        S.Mark("multiple definition of CASE label");
                     label = label.next;
                  }
                  newLabel = new Obj(); newLabel.next = LabelList; LabelList = newLabel;
                  LabelList.val = i; LabelList.mode = Obgen.Obgen.pc;
               }
               if(S.sym != Scanner.comma) break;
               S.Next();
            }
            Eat(Scanner.colon); Obgen.Obgen.Label(Obgen.Obgen.pc);
            StatSequence(retType, ref Return);
            // Every arm ends with a jump added to chain L1, which is resolved after the ELSE part.
            Obgen.Obgen.FJump(ref L1);
         } while(S.sym == Scanner.bar);
         // lb becomes the head of the label list, and its dsc.val keeps the position that
         // unmatched values jump to.
         lb.next = LabelList; LabelList = lb;
         LabelList.dsc = new Obj();
         Obgen.Obgen.FixLink(L0);
         if(S.sym == Scanner.@else)
         {
            Eat(Scanner.@else);
            LabelList.dsc.val = Obgen.Obgen.pc;
            Obgen.Obgen.Label(Obgen.Obgen.pc);
            StatSequence(retType, ref Return);
         }
         else LabelList.dsc.val = Obgen.Obgen.pc;
         Obgen.Obgen.FixLink(L1);
         Eat(Scanner.end);
      }

      /// <summary>
      /// Parses statements separated by semicolons until a symbol that closes a sequence.
      /// endsWithReturn works in and out: callers pass true to ask, and it stays true only if the
      /// last statement ends in RETURN on every path. Example: an IF whose branches and ELSE all
      /// RETURN keeps it true; a trailing WHILE clears it.
      /// </summary>
      internal static void StatSequence(Obgen.Type retType, ref bool endsWithReturn)
      {
         Obj obj;
         Obgen.Item x = default(Obgen.Item), y = default(Obgen.Item), z = default(Obgen.Item), loopVar;
         int L0, L1, L2;
         bool nestedReturn = default(bool), EW2 = default(bool);

         for(;;)
         {
            obj = Guard;
            // Symbols ordered below ident cannot start a statement; they are skipped after one
            // mark.
            if (S.sym < Scanner.ident) {
               S.Mark("statement?[1]");
               do S.Next(); while (S.sym < Scanner.ident);
            }
            switch(S.sym)
            {
            case Scanner.ident:
               nestedReturn = false;
               // The unnumbered test after the assignment branch marks a function call used as a
               // statement, since its result type is not void.
               Factor(ref x);
               // '=' in place of ':=' is marked and then compiled as an assignment.
               if(S.sym == Scanner.eql) { S.MarkSym(Scanner.becomes); S.sym = Scanner.becomes;}
               if(S.sym == Scanner.becomes)
               {
                  Obgen.Obgen.PrepStore(ref x);
                  S.Next(); Expression(ref y);
                  if(y.mode == Obgen.Obgen.cjump) Obgen.Obgen.Cond2Bool(ref y);
                  // Assigning a procedure requires a procedure with exactly the variable's
                  // signature; y then takes that overload's type. NIL is stored as integer 0.
                  if(Math.Abs(x.mode) > Obgen.Obgen.Const && x.type.form == Obgen.Obgen.Signature) // assign procedure variable
                  {
                     if(y.type == Obgen.Obgen.nilType) Obgen.Obgen.MakeConstItem(ref y, Obgen.Obgen.intType, 0);
                     else {
                        if(!FindProc(ref obj, TopScope, y.obj.name.ToCharArray(), x.type, Oberon.ECall))
                           S.Mark("procedure types must match exactly");
                        y.type = obj.next.type;
                     }
                  }
                  else if(!CheckAssign(x.type, y.type))
                     S.Mark("incompatible assignment");
                  else if(x.type == Obgen.Obgen.objType && y.type != Obgen.Obgen.objType)
                     Obgen.Obgen.LoadAndCast(ref y, x.type);
                  Obgen.Obgen.LoadAndConv(ref y, x.type);
                  Obgen.Obgen.Store(ref x, ref y);
               } else if(x.type != Obgen.Obgen.voidType)
                  S.Mark("illegal statement or procedure call of a function");
               break;

            case Scanner.@if:
               nestedReturn = false;
               // CJump leaves in x.val the chain of jumps taken when the condition is false; each
               // FixLink(x.val) resolves it to the start of the next branch.
               S.Next(); Expression(ref x);
               Obgen.Obgen.CJump(ref x); Eat(Scanner.then);
               // nestedReturn is set to true before the first branch, so the branches' answers are
               // ANDed together by the recursive calls.
               nestedReturn = true;
               StatSequence(retType, ref nestedReturn);
               L0 = 0;
               while(S.sym == Scanner.elsif)
               {
                  S.Next();
                  // A branch that ends in RETURN needs no jump to the end; every other branch adds
                  // one to chain L0.
                  if(!nestedReturn) Obgen.Obgen.FJump(ref L0);
                  Obgen.Obgen.FixLink(x.val);
                  Expression(ref x); Obgen.Obgen.CJump(ref x);
                  Eat(Scanner.then);
                  StatSequence(retType, ref nestedReturn);
               }
               if(S.sym == Scanner.@else)
               {
                  S.Next();
                  if(!nestedReturn) Obgen.Obgen.FJump(ref L0);
                  Obgen.Obgen.FixLink(x.val);
                  StatSequence(retType, ref nestedReturn);
               } else
               {
                  Obgen.Obgen.FixLink(x.val);
                  // Without ELSE the IF can fall through, so it never counts as ending in RETURN.
                  nestedReturn = false;
               }
               Obgen.Obgen.FixLink(L0);
               Eat(Scanner.end);
               break;
            case Scanner.@while:
               nestedReturn = false;
               S.Next();
               // L0 marks the loop head, so BJump returns there to test the condition again.
               L0 = Obgen.Obgen.pc;
               Expression(ref x);
               Obgen.Obgen.CJump(ref x);
               Eat(Scanner.@do);
               StatSequence(retType, ref EW2);
               Obgen.Obgen.BJump(L0);
               Obgen.Obgen.FixLink(x.val);
               Eat(Scanner.end);
               break;
            case Scanner.repeat:
               nestedReturn = false;
               S.Next(); L0 = Obgen.Obgen.pc;
               StatSequence(retType, ref EW2);
               if(S.sym != Scanner.until) S.Mark("UNTIL?");
               S.Next(); Expression(ref x); Obgen.Obgen.CJump(ref x);
               // FixLink2 points the false-condition jumps back to L0, so the body repeats until
               // the condition is true.
               Obgen.Obgen.FixLink2(x.val, L0);
               break;
            // FOR v := a TO b [BY c] DO. The limit expression is compiled after L0, so it is
            // evaluated again on every pass. The step must be constant; a negative step tests v >=
            // b, any other tests v <= b. Example: FOR i := 1 TO 9 BY 2 runs for 1, 3, 5, 7 and 9.
            case Scanner.@for:
               nestedReturn = false;
               S.Next();
               Factor(ref x);
               if(x.type.form != Obgen.Obgen.Integer) S.Mark("INTEGER type required");
               if(S.sym == Scanner.eql) { S.MarkSym(Scanner.becomes); S.sym = Scanner.becomes;}
               if(S.sym == Scanner.becomes) {
                  // y is an unprepared copy of the loop variable, used for the test; loopVar keeps
                  // another copy for the increment after the body.
                  y = Obgen.Obgen.CloneItem(x);
                  Obgen.Obgen.PrepStore(ref x);
                  S.Next(); Expression(ref z);
                  if(!CheckAssign(x.type, z.type)) S.Mark("incompatible assignment");
                  Obgen.Obgen.Store(ref x, ref z);
                  L0 = Obgen.Obgen.pc;
                  Eat(Scanner.to);
                  loopVar = Obgen.Obgen.CloneItem(y);
                  Obgen.Obgen.Load(y);
                  Expression(ref z);
                  if(S.sym == Scanner.by) {
                     S.Next(); ConstExpression(ref x);
                     L1 = x.val;
                  } else L1 = 1;
                  if(L1 < 0) Obgen.Obgen.Relation(Scanner.geq, ref y, ref z);
                  else Obgen.Obgen.Relation(Scanner.leq, ref y, ref z);
                  // L2 is the exit chain of the test; it is resolved after the increment and the
                  // back jump.
                  Obgen.Obgen.CJump(ref y); L2 = y.val;
                  Obgen.Obgen.MakeConstItem(ref z, Obgen.Obgen.intType, L1);
                  Eat(Scanner.@do); StatSequence(retType, ref EW2); Eat(Scanner.end);
                  y = Obgen.Obgen.CloneItem(loopVar); Obgen.Obgen.PrepStore(ref loopVar);
                  Obgen.Obgen.Op2(Scanner.plus, ref y, ref z);
                  Obgen.Obgen.Store(ref loopVar, ref y);
                  Obgen.Obgen.BJump(L0);
                  Obgen.Obgen.FixLink(L2);
               }
               break;
            case Scanner.loop:
               nestedReturn = false;
               S.Next();
               // LOOP nesting beyond four levels is marked, and then no new Exits slot is taken.
               if(LoopLevel < MaxLoopLevels - 1) 
               {
                  LoopLevel++; Exits[LoopLevel] = 0;
               } else S.Mark("too many loop levels");
               L0 = Obgen.Obgen.pc;
               StatSequence(retType, ref EW2);
               Obgen.Obgen.BJump(L0);
               // All EXITs of this loop land right after its back jump.
               Obgen.Obgen.FixLink(Exits[LoopLevel]);
               LoopLevel--;
               Eat(Scanner.end);
               break;
            case Scanner.exit:
               nestedReturn = false;
               S.Next();
               // EXIT joins the chain of the innermost open LOOP; with LoopLevel at -1 there is
               // none.
               if(LoopLevel >= 0) Obgen.Obgen.FJump(ref Exits[LoopLevel]);
               else S.Mark("exit without loop");
               break;
            case Scanner.@return:
               nestedReturn = false;
               S.Next();
               // A procedure without a result type returns a void constant, and then no expression
               // is parsed.
               if(retType != Obgen.Obgen.voidType) Expression(ref x); else Obgen.Obgen.MakeConstItem(ref x, Obgen.Obgen.voidType, 0);
               Obgen.Obgen.Return(ref x);
               if(!CheckAssign(retType, x.type)) S.Mark("invalid result type");
               nestedReturn = true;
               break;
            case Scanner.@case: nestedReturn = false; Case(retType); break;
            }
            // The sequence stops when the next symbol is ordered after RETURN or lies from END to
            // ELSIF in the scanner's numbering; otherwise a semicolon must separate statements.
            if(S.sym > Scanner.@return || (S.sym >= Scanner.end && S.sym <= Scanner.elsif)) break;
            if(S.sym == Scanner.semicolon) S.Next(); else { S.Mark("; ?"); S.Next(); }
         };
         // Only the answer for the last statement is kept, since nestedReturn is reset at the
         // start of each statement.
         endsWithReturn = endsWithReturn && nestedReturn;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void IdentList(int mode, ref Obj first)
      {
         // Declares a comma-separated list of names in TopScope with the given mode, each
         // optionally exported with '*'. first receives the first name; NewObj appends the others
         // after it, so callers walk from first to Guard.
         Obj x = null;

         if(S.sym == Scanner.ident)
         {
            NewObj(ref first, S.str, mode); S.Next();
            if(S.sym == Scanner.times) {
               first.export = true; Eat(Scanner.times);
            }
            while(S.sym == Scanner.comma)
            {
               S.Next();
               if(S.sym == Scanner.ident)
               {
                  NewObj(ref x, S.str, mode); S.Next();
                  if(S.sym == Scanner.times) {
                     x.export = true; Eat(Scanner.times);
                  }
               } else S.Mark("identifier expected");
            }
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void FPSection(ref int parnr, ref int mode, char[] nameSpace, char[] className)
      {
         // Declares one group of formal parameters sharing a type, with or without VAR. Each gets
         // the next argument number in parnr. Example: in a method, (a, b: INTEGER; VAR c: REAL)
         // numbers a, b and c as 1, 2 and 3.
         Obj obj, first = null;
         Obgen.Type tp = null;

         if(S.sym == Scanner.var)
         {
            S.Next(); IdentList(Obgen.Obgen.varPar, ref first);
         }
         else IdentList(Obgen.Obgen.var, ref first);
         Eat(Scanner.colon);
         Type(ref tp, new string(nameSpace), new string(className), "", mode, false, false);
         obj = first;
         while(obj != Guard)
         {
            obj.type = tp;
            obj.val = parnr;
            parnr++;
            obj = obj.next;
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void NamedSignature(ref Obgen.Type type, int mode, char[] name, char[] nameSpace, char[] className)
      {
         // Builds a Signature type for a procedure heading. Parameters go into a scope opened here
         // and kept as type.link after CloseScope; ProcDecl later reuses that scope for the
         // procedure's locals. A negative mode means a static procedure.
         type = new Obgen.Type();
         type.form = Obgen.Obgen.Signature;
         type.kind = Obgen.Obgen.reference;
         type.isStatic = mode < 0;
         OpenScope();
         int parnr;
         
         // Instance procedures number their parameters from 1, leaving slot 0 for SELF.
         if(mode > 0) parnr = 1;
         else parnr = 0;
         if(S.sym == Scanner.lparen)
         {
            S.Next();
            if(S.sym == Scanner.rparen) S.Next();
            else
            {
               FPSection(ref parnr, ref mode, nameSpace, className);
               while(S.sym == Scanner.semicolon)
               {
                  S.Next();
                  FPSection(ref parnr, ref mode, nameSpace, className);
               }
               Eat(Scanner.rparen);
            }
         }
         if(S.sym == Scanner.colon)
         {
            S.Next();
            Type(ref type.@base, new string(nameSpace), new string(className), "", mode, false, false);
         }
         else
            type.@base = Obgen.Obgen.voidType;
         // The reference text of the procedure, built from its class, name and the current
         // assembly, is stored in type.val.
         Obgen.Obgen.MetaSignature(ref type.val, TopScope, type.@base, className, g_AssemblyName.ToCharArray(), name);
         type.link = TopScope; CloseScope();
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Type(ref Obgen.Type type, string nameSpace, string className, string name, int mode, bool forward, bool export)
      {
         // Parses a type. A type identifier either names an existing type or, for a named
         // declaration, starts an OBJECT or RECORD body; arrays, procedure types and enumerations
         // follow. For an enumeration, the IL value class is written at once.
         Obj obj = null, first = null, prevObj = null;
         Obgen.Type tp, newt;
         Obgen.Item x = default(Obgen.Item);
         bool typeobject;
         string objName = null;

         if(S.sym != Scanner.ident && S.sym != Scanner.array && S.sym != Scanner.procedure && S.sym != Scanner.record && S.sym != Scanner.lparen) {
            S.Mark("type?");
            do S.Next(); while(S.sym != Scanner.ident && S.sym < Scanner.array);
         }
         if(S.sym == Scanner.ident)
         {
            QualIdent(ref obj, ref prevObj, ref objName);
            if(obj.mode == Obgen.Obgen.typ)
            {
               // A type identifier that resolves to the generic object type while a name is being
               // declared means an object or record body follows; options in braces only accept
               // the @this symbol, which makes the object a thread.
               if(obj.type == Obgen.Obgen.objType && name.CompareTo("") != 0)
               {
                  typeobject = false;
                  if(S.sym == Scanner.lbrace)
                  {
                     while(S.sym != Scanner.rbrace)
                     {
                        S.Next();
                        if(S.sym == Scanner.@this) typeobject = true;
                        else S.Mark("unknown option");
                        S.Next();
                     }
                     Eat(Scanner.rbrace);
                  }
                  int typeKind;
                  
                  if(obj.name.CompareTo("RECORD") == 0) typeKind = Obgen.Obgen.record; else typeKind = Obgen.Obgen.reference;
                  // voidType means a first declaration; otherwise the type was declared forward,
                  // and its existing scope is reattached under TopScope and reused.
                  if(type == Obgen.Obgen.voidType)
                     Object(ref type, nameSpace, name, Obgen.Obgen.fld, null, typeKind, typeobject, false, forward, export);
                  else
                  {
                     type.link.dsc = TopScope;
                     Object(ref type, nameSpace, name, Obgen.Obgen.fld, type.link, typeKind, typeobject, false, forward, export);
                  }
               }
               else
               {
                  type = obj.type;
                  if(forward) S.Mark("invalid forward declaration");
               }
            }
            else
            {
               S.Mark("identifier is not a type");
               type = obj.type;
            }
         }
         else if(S.sym == Scanner.array)
         {
            // ARRAY a, b OF T builds a header node and then one node per dimension; the header is
            // dropped at the end. A '*' or a plain ARRAY OF gives an open dimension with val -1.
            type = new Obgen.Type(); type.form = Obgen.Obgen.Array;
            type.link = Guard; type.kind = Obgen.Obgen.reference;
            tp = type;
            do {
               S.Next(); newt = new Obgen.Type(); newt.form = Obgen.Obgen.Array;
               newt.link = Guard; newt.kind = Obgen.Obgen.reference;
               if(S.sym == Scanner.times)
               {
                  S.Next(); newt.val = -1;
               }
               else if(S.sym == Scanner.of)
               {
                  newt.val = -1;
               }
               else
               {
                  ConstExpression(ref x);
                  if(x.type.form != Obgen.Obgen.Integer) S.Mark("constant integer expected");
                  else if(x.val > 0) newt.val = x.val;
                  else S.Mark("size must be greater than zero");
                  // A fixed size after an open dimension is marked. Example: ARRAY 3, * OF CHAR is
                  // accepted, ARRAY *, 3 OF CHAR is not.
                  if(tp.val == -1) S.Mark("initial in not initial allocated array not allowed");
               }
               tp.next = newt; tp = newt;
            } while(S.sym == Scanner.comma);
            // The element type hangs from the last dimension node.
            Eat(Scanner.of); Type(ref tp.next, nameSpace, className, "", mode, false, false);
            type = type.next;
         }
         else if(S.sym == Scanner.procedure)
         {
            S.Next();
            NamedSignature(ref type, mode, name.ToCharArray(), nameSpace.ToCharArray(), className.ToCharArray());
         }
         else if(S.sym == Scanner.lparen)
         {
            // (A, B, C) declares an enumeration whose constants get the values 0, 1 and 2 and
            // share the enclosing export flag. The constants are typed INTEGER while MetaFields
            // writes them, then retyped to the enumeration.
            S.Next();
            type = new Obgen.Type();
            type.form = Obgen.Obgen.Enum;
            type.kind = Obgen.Obgen.record;
            Obgen.Obgen.SetTypeName(type, Conc(nameSpace, ".", name), "");
            OpenScope();
            type.link = TopScope;
            IdentList(Obgen.Obgen.con, ref first);
            CloseScope();
            Eat(Scanner.rparen);
            obj = type.link.next; int i = 0;
            while(obj != Guard)
            {
               obj.type = Obgen.Obgen.intType;
               obj.val = i;
               obj.export = export;
               i++;
               obj = obj.next;
            }
            string line;
            if(export) line = ".class value public ";
            else line = ".class value ";
            Obgen.Obgen.OutLn(CW, Oberon.Conc(line, name, " extends System.Enum {").ToCharArray());
            Obgen.Obgen.OutLn(CW, ".field public specialname rtspecialname int32 value__".ToCharArray());
            Obgen.Obgen.MetaFields(type.link, CW);
            obj = type.link.next; i = 0;
            while(obj != Guard)
            {
               obj.type = type;
               obj = obj.next;
            }
            Obgen.Obgen.OutLn(CW, "}".ToCharArray());
         }
         else {
            // After an error the type falls back to INTEGER, so later code still has a type to
            // work with.
            type = Obgen.Obgen.intType;
            S.Mark("ident? [Type]");
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Declarations(char[] nameSpace, char[] className, int mode)
      {
         // Parses CONST, TYPE, VAR and INTERFACE sections in any order and any number, until
         // another symbol follows. varIndex numbers the variables across all VAR sections for
         // SetVal.
         Obj obj = null, first = null, tempObj = null, implObj = null;
         Obgen.Item x = default(Obgen.Item);
         Obgen.Type type = null;
         int varIndex;
         string objName = null;
         bool more;
         
         // Symbols ordered before CONST, other than END, cannot start a declaration and are
         // skipped after one mark.
         if(S.sym < Scanner.@const && S.sym != Scanner.end)
         {
            S.Mark("declaration expected");
            do S.Next(); while (S.sym < Scanner.@const && S.sym != Scanner.end);
         }
         varIndex = 0;
         more = true;
         while(more)
         {
            switch(S.sym)
            {
            case Scanner.@const:
               S.Next();
               while(S.sym == Scanner.ident) {
                  CheckCompliance(Oberon.fldChk, "", null);
                  NewObj(ref obj, S.str, Obgen.Obgen.con);
                  S.Next();
                  if(S.sym == Scanner.times) {
                     obj.export = true; Eat(Scanner.times);
                  }
                  Eat(Scanner.eql);
                  ConstExpression(ref x);
                  obj.val = x.val; obj.realVal = x.realVal;
                  obj.type = x.type;
                  Eat(Scanner.semicolon);
               }
               break;
            case Scanner.type:
               S.Next();
               while(S.sym == Scanner.ident) {
                  NewObj(ref obj, S.str, Obgen.Obgen.typ);
                  S.Next();
                  // '*' (export) and '^' (forward) may follow a type name in either order.
                  while(S.sym == Scanner.times || S.sym == Scanner.arrow) {
                     if(S.sym == Scanner.times) { obj.export = true; Eat(Scanner.times); }
                     if(S.sym == Scanner.arrow) { obj.forward = true; Eat(Scanner.arrow); }
                  }
                  Eat(Scanner.eql);
                  Type(ref obj.type, new string(nameSpace), new string(className), obj.name, -Obgen.Obgen.meth, obj.forward, obj.export);
                  CheckCompliance(Oberon.tpChk, null, obj.type);
                  Eat(Scanner.semicolon);
               }
               break;
            case Scanner.var:
               S.Next();
               while(S.sym == Scanner.ident)
               {
                  CheckCompliance(Oberon.fldChk, null, null);
                  IdentList(mode, ref first);
                  Eat(Scanner.colon);
                  int dummy;
                  // With STATIC, the variables' mode becomes the absolute value of mode, since
                  // undef is 0; without it, mode is kept. Example: mode -fld becomes fld.
                  if(S.sym == Scanner.@static)
                  {
                     dummy = Math.Abs(mode)-Oberon.undef;
                     Eat(Scanner.@static);
                  }
                  else dummy = mode;
                  Type(ref type, new string(nameSpace), new string(className), "", -Obgen.Obgen.meth, false, false);
                  obj = first;
                  while(obj != Guard)
                  {
                     obj.type = type;
                     obj.mode = dummy;
                     Obgen.Obgen.SetVal(obj, new string(className), Oberon.Conc(new string(nameSpace), ".", new string(className)), g_AssemblyName, varIndex);
                     if(Obgen.Obgen.LogLevel > 2) {
                        Console.Write("Decl: "); Console.Write(obj.name); Console.Write(" (");
                        Console.Write(varIndex); Console.Write(") mode = "); Console.WriteLine(obj.mode);
                     }
                     varIndex++;
                     obj = obj.next;
                  }
                  // VAR v: T IMPLEMENTS D.x lets one variable stand for definition variables of
                  // implemented definitions. Each is recorded in varImplList under the
                  // definition's name and the variable name joined with '_', with dots turned into
                  // '_' as well, and with dsc pointing at the variable.
                  if(S.sym == Scanner.implements)
                  {
                     if(first.next != Guard) {
                        S.Mark("only one variable allowed");
                        first.next = Guard;
                     }
                     S.Next();
                     while(S.sym == Scanner.ident) {
                        QualIdent(ref obj, ref tempObj, ref objName);
                        if(obj == Guard || tempObj.mode != Obgen.Obgen.mthp)
                           S.Mark("definition not implemented by this object type");
                        else if(obj.mode != Obgen.Obgen.pfield)
                           S.Mark("not a definition variable");
                        else
                        {
                           // The forward flag marks the definition variable as implemented, which
                           // CheckIfDefVarsImplemented looks for.
                           obj.forward = true;
                           // Example: definition A.D with variable x gives the key "A_D_x".
                           objName = Conc(tempObj.type.name, "_", obj.name);
                           objName = objName.Replace('.', '_');  // fix nested class ident
                           if(obj.type != type) S.Mark("type mismatch");
                           if(GetOrCreateObj(objName, varImplList, ref implObj))
                           {
                              // An existing key that is not a desig object clashes with another
                              // name; one whose dsc is set was already implemented by another
                              // variable.
                              if(implObj.mode != Obgen.Obgen.desig)
                                 S.Mark("name clash");
                              else if(implObj.dsc != null)
                                 S.Mark(Conc("already implemented by ", implObj.dsc.name));
                           }
                           implObj.mode = Obgen.Obgen.desig;
                           implObj.type = type;
                           implObj.dsc = first;  // objects own scope
                        }
                        if(S.sym == Scanner.comma) S.Next();
                     }
                  }
                  Eat(Scanner.semicolon);
               }
               break;
            case Scanner.@interface:
               // Procedures in an INTERFACE section describe external code, so ProcDecl runs in
               // interface mode and emits no bodies.
               InInterface = true;
               S.Next();
               ProcDecl(nameSpace, className, -Obgen.Obgen.fld, false, false, false, SystemObjectCtor, null);
               InInterface = false;
               break;
            default:
               more = false;
               break;
            }
         }
         // Forward declarations still pending at the end of the sections only cause a warning.
         if(!InInterface)
         {
            obj = TopScope.next;
            while(obj != Guard)
            {
               if(obj.forward) System.Console.WriteLine(Conc("WARNING: forward declaration ", obj.name, " not implemented"));
               obj = obj.next;
            }
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void FixDelegateProcs(Obj scope, string inClass)
      {
         // For every implemented definition reached through a delegate field (del other than
         // Guard), writes a forwarding method for each of its procedures whose del is set: it
         // loads the field, passes the arguments on, calls the procedure and returns. Procedures
         // that the object overrides have del cleared by ProcDecl and are skipped.
         Obj obj, proc;
         Obgen.Item x = default(Obgen.Item);

         obj = scope.next;
         Obgen.Obgen.OutLn(CW, "// Begin FixDelegateProcs".ToCharArray());
         while(obj != Guard)
         {
            if(obj.mode == Obgen.Obgen.mthp && obj.type.del != Guard)
            {
               proc = obj.type.link;
               proc = proc.next;
               while(proc != Guard)
               {
                  if(proc.mode == Obgen.Obgen.proc && proc.type.form == Obgen.Obgen.Signature && proc.type.del != null)  // not Guard
                  {
                     if(proc.type.del != Guard) // valid instance
                     {
                        // Forwarders are virtual and final, so they can implement the interface
                        // method.
                        proc.type.isVirtual = true; proc.type.isFinal = true;
                        Obgen.Obgen.MetaLocals(proc, proc.type.link, Oberon.CW, 0, true);
                        Obgen.Obgen.MakeItem(ref x, proc.type.del);
                        Obgen.Obgen.Load(x); Obgen.Obgen.PassArgs(proc, 1, false);  // with self
                        Obgen.Obgen.MakeItem(ref x, proc);
                        Obgen.Obgen.CALL(ref x);
                        Obgen.Obgen.Return();
                        Obgen.Obgen.OutCode(Oberon.CW);
                        // After the forwarder is written, the procedure's reference text is
                        // rebuilt against inClass.
                        Obgen.Obgen.MetaSignature(ref proc.type.val, proc.type.link, proc.type.@base, inClass.ToCharArray(), "".ToCharArray(), proc.name.ToCharArray());
                     }
                  }
                  proc = proc.next;
               }
            }
            obj = obj.next;
         }
         Obgen.Obgen.OutLn(CW, "// End FixDelegateProcs".ToCharArray());
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void CheckIfProcsImplemented(Obj scope)
      {
         // Checks an object scope after its procedures are parsed. An abstract procedure of an
         // implemented definition that is still abstract is marked and then cleared so it is
         // reported once; pending forward declarations only warn; abstract procedures of the
         // object itself are marked.
         Obj obj, proc;

         obj = scope.next;
         while(obj != Guard)
         {
            if(obj.mode == Obgen.Obgen.mthp)
            {
               proc = obj.type.link.next;
               while(proc != Guard)
               {
                  if(proc.mode == Obgen.Obgen.proc && proc.type.form == Obgen.Obgen.Signature && proc.type.isAbstract)
                  {  // not overridden
                     S.MarkAlways(Conc("procedure ", obj.name, ".", proc.name, " not implemented"));
                     proc.type.isAbstract = false;
                  }
                  proc = proc.next;
               }
            } else if (obj.forward) {
               System.Console.WriteLine(Conc("WARNING: forward declaration ", obj.name, " not implemented"));
            }
            else if(obj.mode == Obgen.Obgen.proc && obj.type.form == Obgen.Obgen.Signature && obj.type.isAbstract)
               S.MarkAlways(Conc("abstract procedure ", obj.name, " not implemented"));
            obj = obj.next;
         }
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void CheckIfDefVarsImplemented(Obj scope)
      {
         // Marks every definition variable of an implemented definition that no VAR ... IMPLEMENTS
         // has claimed, since those set forward on it.
         Obj obj, proc;

         obj = scope.next;
         while(obj != Guard)
         {
            if(obj.mode == Obgen.Obgen.mthp)
            {
               proc = obj.type.link.next;
               while(proc != Guard)
               {
                  if(proc.mode == Obgen.Obgen.pfield && !proc.forward)  // not overridden
                     S.Mark(Oberon.Conc("definition variable ", obj.name, ".", proc.name, " not implemented"));
                  proc = proc.next;
               }
            }
            obj = obj.next;
         }
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void GenInitDelegatesCode(Obj scope)
      {
         // Emits, for each implemented definition with a delegate field, code that creates the
         // concrete class through the constructor kept in the field's dsc and stores it in the
         // field. The walk stops at the first non-mthp member, relying on ImplementsList having
         // entered these before Declarations adds anything.
         Obj obj;
         Obgen.Item x = default(Obgen.Item);
         Obgen.Item y = default(Obgen.Item);
         
         obj = scope.next;
         while(obj.mode == Obgen.Obgen.mthp)
         {
            if(obj.type.del != Guard)  // instance
            {
               Obgen.Obgen.MakeItem(ref x, obj.type.del);
               Obgen.Obgen.PrepStore(ref x);
               Obgen.Obgen.PassArgs(obj.type.del.dsc, 0, false);
               Obgen.Obgen.MakeItem(ref y, obj.type.del.dsc);
               Obgen.Obgen.New(ref y);
               Obgen.Obgen.Store(ref x, ref y);
            }
            obj = obj.next;
         }
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void GenDefaultConstructor(string className, Obj baseCtor, bool isThread, bool inDefinition)
      {
         // Declares a parameterless .ctor in TopScope and, outside interfaces, writes its body:
         // load SELF, call the base constructor, create the delegate fields, run InitArrPtr on the
         // object's fields and, for active objects, start the thread.
         Obj ctor = null;
         Obgen.Type ST;
         Obgen.Item x = default(Obgen.Item);
         string ctorName = ".ctor";
         
         NewObj(ref ctor, ctorName, Obgen.Obgen.proc);
         OpenScope();
         TopScope.mode = Obgen.Obgen.proc;
         ST = new Obgen.Type();
         ST.form = Obgen.Obgen.Signature;
         ST.@base = Obgen.Obgen.voidType;
         ST.link = TopScope;
         Obgen.Obgen.MetaSignature(ref ST.val, TopScope, ST.@base, className.ToCharArray(), g_AssemblyName.ToCharArray(), ctorName.ToCharArray());
         CloseScope();
         ctor.type = ST; ctor.dsc = ObjScope;
         if(!InInterface)
         {
            Obgen.Obgen.OutLn(CW, "// default constructor".ToCharArray());
            Obgen.Obgen.MetaLocals(ctor, ctor.type.link, Oberon.CW, Obgen.Obgen.fld, true);
            Obgen.Obgen.LoadSelf();
            Obgen.Obgen.PassArgs(baseCtor, 0, !inDefinition);
            Obgen.Obgen.MakeItem(ref x, baseCtor);
            Obgen.Obgen.CALL(ref x);
            GenInitDelegatesCode(TopScope);
            Obgen.Obgen.InitArrPtr(ObjScope);
            if(isThread)
               Obgen.Obgen.GenThreadStartCode(className.ToCharArray());
            Obgen.Obgen.Return();
            Obgen.Obgen.OutCode(Oberon.CW);
         }
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void ProcDecl(char[] nameSpace, char[] className, int mode, bool genCtor, bool isThread, bool isDefinition, Obj baseCtor, Obgen.Type selfType)
      {
         // Parses a run of procedure declarations. Each gets a signature, is entered or matched to
         // a definition procedure named after IMPLEMENTS, and then has its body compiled, or is
         // written as an abstract method in a definition. Afterwards a default constructor is
         // generated if none was declared, and the object's obligations are checked.
         Obj obj = null, procObj = null, tempObj = null, objSelf = null;
         Obgen.Type type = null;
         Obgen.Type ctorType = null;
         Obgen.Item x = default(Obgen.Item);
         string procName, tempName, metaName, line;
         int procMode;
         bool procExternal = false;
         bool exp, hasbody, procForward = default(bool), noStaticProcExternal;

         // STATIC and VIRTUAL are only accepted in interface sections; otherwise mode's sign
         // chooses instance or static.
         while(S.sym == Scanner.@static || S.sym == Scanner.@virtual || S.sym == Scanner.procedure) {
            exp = false; procForward = false;
            if(S.sym == Scanner.@static) {
               if(!InInterface)
                  S.Mark("STATIC only in interfaces to other languages");
               procMode = -Obgen.Obgen.meth; S.Next();
            } else if(S.sym == Scanner.@virtual) {
               if(!InInterface)
                  S.Mark("VIRTUAL only in interfaces to other languages");
               procMode = Obgen.Obgen.meth; S.Next();
            } else if(mode > 0) procMode = Obgen.Obgen.meth; else procMode = -Obgen.Obgen.meth;
            Eat(Scanner.procedure);
            if(S.sym == Scanner.arrow) { procForward = true; Eat(Scanner.arrow); }
            if(S.sym == Scanner.ident)
            {
               procName = S.str; S.Next();
               // A procedure named NEW is the constructor and is entered as .ctor.
               if(procName.CompareTo("NEW") == 0) { procName = ".ctor"; IsInConstructor = true; } else IsInConstructor = false;
               if(S.sym == Scanner.times) { exp = true; Eat(Scanner.times); }
               NamedSignature(ref type, procMode, procName.ToCharArray(), nameSpace, className);
               // Procedures declared in a definition start as abstract and virtual; a procedure
               // with a body has the abstract flag cleared when its body is compiled.
               type.isAbstract = isDefinition; type.isVirtual = isDefinition;
               if(S.sym != Scanner.implements)
               {
                  NewProc(ref obj, ref procExternal, procName, type, ObjScope);
               }
               else if(isDefinition)
               {
                  S.Mark("implements not allowed");
                  do S.Next(); while(S.sym != Scanner.semicolon);
               }
               else {
                  // Example: IMPLEMENTS A.B.P leaves metaName "A.B" and tempName "P".
                  S.Next(); metaName = ""; tempName = S.str;
                  S.Next();
                  while(S.sym == Scanner.period) 
                  {
                     S.Next();
                     if(metaName.CompareTo("") == 0) metaName = tempName;
                     else metaName = Conc(metaName, ".", tempName);
                     tempName = S.str;
                     Eat(Scanner.ident);
                  }
                  // The definition must already be in ObjScope as an implemented definition, which
                  // ImplementsList enters under its dotted name.
                  if(Find(ref tempObj, metaName, ObjScope) && tempObj.mode == Obgen.Obgen.mthp)
                  {
                     if(procForward)
                     {  // error: procedures implemented via INTERFACE don't need a forward declaration
                        S.Mark("forward declaration not allowed");
                        procForward = false;
                     }
                     // If no procedure of the definition has this exact signature, the mismatch is
                     // reported, with a hint when only the signature differs, and the procedure is
                     // still declared so parsing can go on.
                     if(!FindProc(ref obj, tempObj.type.link, tempName.ToCharArray(), type, Oberon.ECall))
                     {
                        line = Conc("procedure ", tempName, " not in interface");
                        if(Find(ref procObj, tempName, tempObj.type.link) && procObj.mode == Obgen.Obgen.proc
                           && procObj.type.form == Obgen.Obgen.Signature)
                           line = Conc(line, " (signature mismatch)");
                        S.MarkAlways(line);
                        NewProc(ref obj, ref procExternal, procName, type, ObjScope);
                     }
                     else { // replace interfacing type with definition type
                        // On a match, the definition's procedure takes this declaration's
                        // parameter scope, its type object is reused, and its reference text is
                        // rebuilt for className. A different local name is passed to
                        // OverrideMethod, and NewProc then takes over the alias that InsertAliases
                        // left.
                        obj = obj.next; obj.type.link = type.link; type = obj.type;
                        type.isAbstract = false;
                        Obgen.Obgen.MetaSignature(ref type.val, type.link, type.@base, className, "".ToCharArray(), procName.ToCharArray());
                        if(procName.CompareTo(tempName) != 0)
                        {
                           Obgen.Obgen.OverrideMethod(metaName, tempName, new string(className), procName, type);
                        }
                        NewProc(ref obj, ref procExternal, procName, type, ObjScope);
                     }
                     // Implementing procedures are exported and virtual, and final except inside
                     // definitions; clearing del stops FixDelegateProcs from writing a forwarder
                     // for them.
                     exp = true; obj.type.isVirtual = true; obj.type.isFinal = isDefinition ? false : true;
                     obj.type.del = null;
                  } else
                  {
                     if(metaName.CompareTo("") != 0) S.Mark(Conc("object type does not implement definition ", metaName));
                     NewProc(ref obj, ref procExternal, procName, type, ObjScope);
                  }
               }
               Eat(Scanner.semicolon);
               // A body is present only if VAR, CONST or BEGIN follows the heading.
               hasbody = S.sym == Scanner.var || S.sym == Scanner.@const || S.sym == Scanner.begin;
               if(procForward) 
               {
                  if(hasbody) S.Mark("no declaration sequence or body allowed in forward declaration");
               }
               else if(!(InInterface || isDefinition || hasbody))
               {
                  S.Mark("declaration sequence or procedure body expected");
                  procForward = true;
               }
               obj.forward = procForward;
               // A constructor must not return a value; a valid one is remembered so no default
               // constructor is generated.
               if(obj.name.CompareTo(".ctor") == 0) 
               {
                  if(obj.type.@base == Obgen.Obgen.voidType) ctorType = obj.type;
                  else S.Mark("invalid constructor");
                  if(!InInterface)
                  {
                     if(hasbody) Obgen.Obgen.InitArrPtr(ObjScope);
                  }
               }
               if(!InInterface)
               {
                  if(hasbody)
                  {
                     // The parameter scope becomes the local scope, and the CloseScope after the
                     // body pops it.
                     TopScope = obj.type.link;
                     varImplList = NewScope(varImplList);
                     Declarations(nameSpace, className, procMode);
                     varImplList = varImplList.dsc;
                     obj.type.isAbstract = false;
                     obj.type.forceNonVirt = isDefinition;
                     Obgen.Obgen.MetaLocals(obj, TopScope, Oberon.CW, procMode, procExternal || exp);
                     // An explicit constructor starts, like the default one, by calling the base
                     // constructor and creating the delegate fields.
                     if(genCtor && obj.name.CompareTo(".ctor") == 0)
                     {
                        Obgen.Obgen.LoadSelf();
                        Obgen.Obgen.PassArgs(baseCtor, 0, false);
                        Obgen.Obgen.MakeItem(ref x, baseCtor);
                        Obgen.Obgen.CALL(ref x);
                        GenInitDelegatesCode(TopScope);
                        if(isThread)
                           Obgen.Obgen.GenThreadStartCode(className);
                     }
                     // SELF is declared in the local scope with the object's type passed in
                     // selfType.
                     NewObj(ref objSelf, "SELF", Obgen.Obgen.self);
                     objSelf.type = selfType;
                     Eat(Scanner.begin);
                     // The flag asks StatSequence whether the body ends in RETURN; if it does not,
                     // a function is marked for a missing return and a Return is added at the end.
                     noStaticProcExternal = true;
                     Obgen.Obgen.InitArrPtr(TopScope);
                     StatSequence(obj.type.@base, ref noStaticProcExternal);
                     if(obj.type.@base != Obgen.Obgen.voidType && !noStaticProcExternal) S.Mark("missing return");
                     Eat(Scanner.end);
                     // The name after END may be dotted; NEW is compared as .ctor.
                     if(S.sym == Scanner.ident) {
                        procName = S.str;
                        S.Next();
                        while(S.sym == Scanner.period) {
                           S.Next();
                           procName = Conc(procName, ".", S.str);
                           Eat(Scanner.ident);
                        }
                        if(procName.CompareTo("NEW") == 0)     // NEW is reserved for constructor
                           procName = ".ctor";
                        if(procName.CompareTo(obj.name) != 0)
                           S.Mark("procedure name doesn't match");
                     } else S.Mark("identifier expected");
                     if(!noStaticProcExternal) Obgen.Obgen.Return();
                     Obgen.Obgen.GenErrorCode();
                     Obgen.Obgen.OutCode(Oberon.CW);
                     CloseScope();
                     Eat(Scanner.semicolon);
                  }
               }
               // In a definition, a procedure without a body is written as an abstract virtual
               // method, with assembly visibility unless it is exported.
               if(!hasbody)
               {
                  if(isDefinition)
                  {
                     if(isDefinition && !exp && !procExternal)
                        line = ".method assembly";
                     else
                        line = ".method public";
                     Obgen.Obgen.OutLn(CW, Conc(line, " newslot virtual abstract instance ", Conc(Obgen.Obgen.GetTypeName(obj.type.@base), " ", obj.name, Obgen.Obgen.paramStr(ref objSelf, obj.type.link, false)), " il managed { }").ToCharArray());
                  }
               }
            } else S.Mark("procedure name missing");
         }
         
         if(ctorType == null) 
         {
            if(genCtor) GenDefaultConstructor(new string(className), baseCtor, isThread, isDefinition);
         }
         
         // Implementation checks and delegate forwarders apply only to ordinary objects, not to
         // interfaces, definitions or a trailing forward declaration.
         if(!(InInterface || procForward || isDefinition))
         {
            CheckIfProcsImplemented(TopScope);
            FixDelegateProcs(TopScope, new string(className));
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void InitModule(string className)
      {
         // Writes the head of the static module body method, which is the entry point unless a DLL
         // is built. Through $BodyInitialized it runs only once, and it first calls the body of
         // each imported module that has one. The method is not closed here: the buffered
         // statement code that Object passes to OutCode follows it.
         Obgen.Obgen.OutLn(CW, Oberon.Conc(".method static public void ", BodyName, " () {").ToCharArray());
         if(!IsDLL)
            Obgen.Obgen.OutLn(CW, ".entrypoint".ToCharArray());
         Obgen.Obgen.OutLn(CW, Oberon.Conc("  ldsfld bool ", className, "::$BodyInitialized").ToCharArray());
         Obgen.Obgen.OutLn(CW, "  brfalse L$InitBody".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  ret".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  L$InitBody:".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  ldc.i4 1".ToCharArray());
         Obgen.Obgen.OutLn(CW, Oberon.Conc("  stsfld bool ", className, "::$BodyInitialized").ToCharArray());

         Obj depMod; // the dependent module
         Obj depBody = null;

         // Imported modules are members of the scope enclosing the module's own scope.
         depMod = TopScope.dsc.next;
         while(depMod != Guard)
         {
            if(depMod.mode == Obgen.Obgen.mdl)
            {
               // An imported module's body is called if the symbol table has it, or if reflection
               // finds it on the class "M.M".
               if(Find(ref depBody, BodyName, depMod.type.link) || MethodExists(Conc(depMod.name, ".", depMod.name), BodyName))
               {
                  Obgen.Obgen.OutLn(CW, Oberon.Conc("  call void ", Oberon.Conc("[", depMod.name, "]", Oberon.Conc(depMod.name, ".", depMod.name)), "::", BodyName, "()").ToCharArray());
               }
            }
            depMod = depMod.next;
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void InterfaceForDef(Obgen.Type source, string name, string qualName, ref Obgen.Type itfClass)
      {         
         // Registers qualName as a new type, gives it a copy of the definition's members without
         // accessors or constructors, and writes the interface through InterfaceFromClass.
         bool b;

         b = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref itfClass);
         Obgen.Obgen.ImplementForwardType(qualName, ref itfClass);
         Obgen.Obgen.RegisterType(qualName, itfClass);
         itfClass.form = Obgen.Obgen.Object;
         itfClass.link = CloneScopeFiltered(source.link, false);
         Obgen.Obgen.InterfaceFromClass(itfClass, name, qualName, Oberon.CW);
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void VarInterfaceForDef(Obgen.Type source, string name, string qualName, ref Obgen.Type itfClass)
      {         
         // Same as InterfaceForDef, but the copy keeps only the _get_ and _set_ accessors, giving
         // the interface for definition variables.
         bool b;
         
         b = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref itfClass);
         Obgen.Obgen.ImplementForwardType(qualName, ref itfClass);
         Obgen.Obgen.RegisterType(qualName, itfClass);
         itfClass.form = Obgen.Obgen.Object;
         itfClass.link = CloneScopeFiltered(source.link, true);  // only accessors
         Obgen.Obgen.InterfaceFromClass(itfClass, name, qualName, Oberon.CW);
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void ConcreteClassFromAbstract(Obgen.Type source, string name, string qualName, bool export, ref Obgen.Type concClass)
      {
         // Registers qualName as the concrete class of a definition, copies its members without
         // accessors, writes the class, and clears the abstract flag on the copied procedures.
         Obj obj;
         bool b;
         
         b = Obgen.Obgen.GetForwardType(qualName, "", Obgen.Obgen.reference, ref concClass);
         Obgen.Obgen.ImplementForwardType(qualName, ref concClass);
         Obgen.Obgen.RegisterType(qualName, concClass);
         concClass.form = Obgen.Obgen.Object;
         // first clone the scope, then create the class code
         concClass.link = CloneScopeFiltered(source.link, false);
         Obgen.Obgen.ConcreteClassFromAbstract(source, name, export, Oberon.CW);
         obj = concClass.link.next;
         while(obj != Guard)
         {
            if(obj.mode == Obgen.Obgen.proc && obj.type.form == Obgen.Obgen.Signature)
            {
               obj.type.isAbstract = false;
            }
            obj = obj.next;
         }
      }

      /// <summary>
      /// True for an imported interface that has no companion class named with the suffix C
      /// implementing it. A type from the current module, whose assemblyName is empty, never
      /// counts.
      /// </summary>
      internal static bool IsPureInterface(Obj ident, string name)
      {
         if(ident != Guard && ident.type.assemblyName.CompareTo("") == 0)  // assemblyName not set
            return false;
         else
         {
            System.Type sysType;
            sysType = SysTypeForName(ref name);
            if(sysType.IsInterface)
            {
               System.Type impl;
               
               impl = OldGetType(Conc(name, "C"));
               return !(impl != null && impl.GetInterface(name) == sysType);
            }
            else return false;
         }
      }
      
      /***************************************************************
      * static bool FindDefinitionClasses(Obj ident, string name, string nameSpace, ref type itfClass,
      *    ref type varItfClass, ref type abstrClass, ref type concClass, ref Obj delCtor)
      * -------------------------------------------------------------
      * ident is the definition in the Oberon sources or Guard
      * derivation: concClass -> abstrClass -> itfClass ...
      ***************************************************************/
      internal static bool FindDefinitionClasses(Obj ident, string name, string nameSpace, ref Obgen.Type itfClass, 
         ref Obgen.Type varItfClass, ref Obgen.Type abstrClass, ref Obgen.Type concClass, ref Obj delCtor)
      {
         // Finds the classes behind a definition: the interface, the accessor interface, the
         // abstract class and the concrete class, plus a constructor delCtor for the concrete
         // class. Definitions of this module are looked up by the names Definition registered;
         // imported ones are reflected, and missing pieces may be generated. Returns false when
         // something required is missing.
         Obgen.Type classType = null;
         Obgen.Type concType;
         
         if(Obgen.Obgen.LogLevel > 1) {Console.Write("FindDefinitionClasses '"); Console.Write(name); Console.WriteLine("'"); };
         itfClass = null; varItfClass = null; abstrClass = null; concClass = null;
         if(ident != Guard && ident.type.assemblyName.CompareTo("") == 0)  // assemblyName not set
         {
            if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("  declared in current module");
            abstrClass = ident.type;  // this type is used to find the constructor
            name = abstrClass.name;  // should be same as ident.name
            // Definition registered these three companions with the suffixes I, VI and C; the
            // absence of any of them fails the lookup.
            if(!Obgen.Obgen.GetRegisteredType(Conc(name, "I"), ref itfClass)) return false;
            if(!Obgen.Obgen.GetRegisteredType(Conc(name, "VI"), ref varItfClass)) return false;
            if(!Obgen.Obgen.GetRegisteredType(Conc(name, "C"), ref concClass)) return false;
         }
         else
         {
            System.Type sysType;
            System.Type impl;
            string qualName2;
            
            if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("  external declaration");
            sysType = SysTypeForName(ref name);
            if(sysType == null || !ImportClass(name, ref classType)) return false;
            // An imported interface with a class named with the suffix C that implements it uses
            // that class as the concrete class. Without one it is a pure interface: only itfClass
            // is set, and the function returns with abstrClass null.
            if(sysType.IsInterface)
            {
               qualName2 = Conc(name, "C");
               impl = OldGetType(qualName2);
               if(impl != null && impl.GetInterface(name) == sysType)
               {
                  if(!ImportClass(qualName2, ref concClass)) return false;
                  itfClass = classType;
                  abstrClass = classType;  // this type is used to find the constructor
               }
               else {
                  itfClass = classType;
                  return true;
               }
            }
            else
            {
               // For a class, the interface is the one named with the suffix I; failing that, the
               // class's only interface; failing that, one generated here.
               impl = sysType.GetInterface(Conc(name, "I"));
               if(impl == null)
               {
                  System.Type[] itfs;
                  
                  itfs = sysType.GetInterfaces();
                  if(itfs.Length == 1) impl = itfs[0];
               }
               if(impl != null)
               {
                  if(!ImportClass(FixedTypeName(impl), ref itfClass)) return false;
               }
               else // generate the interface on the fly
               {
                  qualName2 = Conc(name, "I");
                  qualName2 = qualName2.Replace('.', '_');
                  InterfaceForDef(classType, qualName2, Conc(nameSpace, ".", qualName2), ref itfClass);
               }
               // A missing accessor interface is allowed, so varItfClass just stays null.
               if(!ImportClass(Conc(name, "VI"), ref varItfClass))
                  varItfClass = null;  // don't abort, because import is only a hint that the class already exists
               if(classType.isAbstract)
               {
                  qualName2 = Conc(name, "C");
                  impl = OldGetType(qualName2);
                  // A class named with the suffix C deriving directly from the abstract class is
                  // imported as the concrete class.
                  if(impl != null && impl.BaseType == sysType)
                  {
                     if(!ImportClass(qualName2, ref concClass))
                        return false;
                  }
                  else
                  {
                     qualName2 = qualName2.Replace('.', '_');
                     ConcreteClassFromAbstract(classType, qualName2, Conc(nameSpace, ".", qualName2), false, ref concClass);
                  }
               }
               else
                  concClass = classType;
               abstrClass = classType;  // this type is used to find the constructor
            }
         }

         // The concrete class is created through the abstract class's constructor, so its absence
         // fails the lookup.
         if(!Find(ref delCtor, ".ctor", abstrClass.link))
         {
            if(Obgen.Obgen.LogLevel > 1) Console.WriteLine("FindDefinitionClasses: ctor in abstrClass not found");
            return false;
         }
         // lies about abstrClass.ctor signature
         delCtor = Obgen.Obgen.CloneObj(delCtor);
         concType = Obgen.Obgen.CloneType(delCtor.type);
         delCtor.type = concType;
         Obgen.Obgen.MetaSignature(ref concType.val, concType.link, concType.@base, concClass.name.ToCharArray(), concClass.assemblyName.ToCharArray(), delCtor.name.ToCharArray());

         // The interface becomes the base of the abstract type. The type is then copied along with
         // its scope, and procedures with no exact match in the interface are dropped from the
         // copy. Example: a helper procedure missing from the interface is not reachable through
         // the definition.
         abstrClass.@base = itfClass;
         abstrClass = Obgen.Obgen.CloneType(abstrClass);
         abstrClass.link = CloneScope(abstrClass.link);
         // removes procedures that are not part of the interface
         Obj x, y, z = null;
         x = abstrClass.link; y = x.next;
         while(y != Guard)
         {
            if(y.mode == Obgen.Obgen.proc && y.type.form == Obgen.Obgen.Signature && !FindProc(ref z, itfClass.link, y.name.ToCharArray(), y.type, Oberon.ECall))
            {
               y = y.next; x.next = y;
            }
            else
            {
               x = y; y = y.next;
            }
         }

         return true;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void InsertAliases(Obj scope)
      {
         // For each implemented definition in scope, appends an alias for every procedure other
         // than the constructor, so a later declaration in the object binds to it through NewProc.
         // If the scope already holds an exact match, typically an alias from an earlier
         // definition, that entry is removed instead.
         Obj thisObj, otherObj, x = null, mdl;
         
         // goto end of scope
         thisObj = scope;
         while(thisObj.next != Guard) thisObj = thisObj.next;
         
         // Only ImplementsList's entries and earlier aliases are in the scope at this point, since
         // Declarations runs after it.
         mdl = scope.next;
         while(mdl != Guard)
         {
            if(mdl.mode == Obgen.Obgen.mthp)  // delegate
            {
               otherObj = mdl.type.link.next;
               while(otherObj != Guard)
               {
                  if(otherObj.mode == Obgen.Obgen.proc && otherObj.type.form == Obgen.Obgen.Signature && otherObj.name.CompareTo(".ctor") != 0)
                  // similar declarations
                  {
                     if(FindProc(ref x, scope, otherObj.name.ToCharArray(), otherObj.type, Oberon.EDecl))
                     {
                        // FindProc leaves x as the predecessor of the match, so this unlinks the
                        // match.
                        x.next = x.next.next;  // remove twice declared method
                     } else
                     {  // insert alias
                        x = Obgen.Obgen.CloneObj(otherObj);
                        x.alias = true; x.next = Guard;
                        thisObj.next = x;
                        thisObj = x;
                     }
                  }
                  otherObj = otherObj.next;
               }
            }
            mdl = mdl.next;
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void ImplementsList(ref string signature, string inClass, string inNameSpace, int mode, ref Obj baseCtor)
      {
         // Parses an IMPLEMENTS list and builds the class header in signature. The first entry
         // that is a class becomes the base class; the others are implemented through their
         // interfaces, and those with a concrete class get a delegate field $d1, $d2 and so on.
         // baseCtor is the base constructor, System.Object's by default.
         Obj metaModule = null;
         Obj newMetaModule = null;
         Obj tempObj = null;
         string metaName;
         string tempName = null;
         int i;
         Obgen.Type itfClass, varItfClass, abstrClass, concClass, newType;
         Obj ctorProc = null, delsScope = null;

         signature = "";
         baseCtor = SystemObjectCtor;
         metaName = "";
         if(S.sym == Scanner.implements)
         {    // object type extension (multiple inheritance possible)
            i = 0; itfClass = null; varItfClass = null; abstrClass = null; concClass = null;
            do
            {
               S.Next(); 
               QualIdent(ref metaModule, ref tempObj, ref tempName);
               if(metaModule.type.isFwdImport)
                  ImportForwardType(metaModule.type);
               if(metaModule == Guard)
                  S.Mark("definition not found");
               else if(S.sym != Scanner.comma && S.sym != Scanner.semicolon)
               {
                  // Extra symbols after a name are skipped up to the next comma, semicolon or
                  // declaration keyword.
                  while(S.sym != Scanner.comma && S.sym != Scanner.semicolon && S.sym < Scanner.@const)
                     S.Next();
               }
               else
               {
                  // A type that is not a definition is accepted only as an imported class (with an
                  // assembly name) or as a module.
                  if(!metaModule.type.isDef) // this check is also done in FindDefinitionClasses
                  {
                     if(metaModule.mode != Obgen.Obgen.typ || metaModule.type.assemblyName.CompareTo("") == 0)
                     {
                        if(metaModule.mode != Obgen.Obgen.mdl)
                        {
                           S.Mark("not a definition");
                           continue;
                        }
                     }
                  }
                  if(metaModule.type.kind != Obgen.Obgen.reference)
                     S.Mark("cannot implement value classes");
                  else if(metaModule.type.isSealed)
                     S.Mark("cannot implement sealed classes");
                  else
                  {
                     bool b = false;
                     // Only the first entry can be a base class. Its parameterless constructor is
                     // preferred, then any constructor, and failing both a parameterless
                     // constructor object is made up for it.
                     if(!IsPureInterface(metaModule, tempName) && i == 0)
                     {
                        abstrClass = Obgen.Obgen.CloneType(metaModule.type);
                        abstrClass.link = CloneScope(abstrClass.link);
                        ctorProc = null;
                        newType = new Obgen.Type();
                        newType.form = Obgen.Obgen.Signature;
                        newType.@base = Obgen.Obgen.voidType;
                        newType.link = NewScope(abstrClass.link);
                        newType.link.mode = Obgen.Obgen.proc;
                        newType.kind = abstrClass.kind;
                        if(FindProc(ref baseCtor, abstrClass.link, ".ctor".ToCharArray(), newType, Oberon.EDecl))
                        {
                           if(Obgen.Obgen.LogLevel > 0) Console.WriteLine("ImplementsList: found .ctor with no params");
                           baseCtor = baseCtor.next;
                        }
                        else if(!Find(ref baseCtor, ".ctor", abstrClass.link))
                        {
                           newType = new Obgen.Type();
                           newType.form = Obgen.Obgen.Signature;
                           newType.@base = Obgen.Obgen.voidType;
                           newType.link = NewScope(abstrClass.link);
                           newType.kind = abstrClass.kind;
                           Obgen.Obgen.MetaSignature(ref newType.val, abstrClass.link, newType.@base, abstrClass.name.ToCharArray(), abstrClass.assemblyName.ToCharArray(), ".ctor".ToCharArray());
                           baseCtor = new Obj(); baseCtor.mode = Obgen.Obgen.proc; baseCtor.name = ".ctor"; baseCtor.type = newType;
                        }
                     }
                     else
                        b = !FindDefinitionClasses(metaModule, tempName, inNameSpace, ref itfClass, ref varItfClass, ref abstrClass, ref concClass, ref ctorProc);
                     if(b)
                        S.Mark("cannot implement this definition");
                     else
                     {
                        // A pure interface as the first entry leaves no base class, so i moves to
                        // 1 and the header uses implements without extends.
                        if(i == 0 && abstrClass == null)
                           i = 1;  // with single inheritance OBJECTs MUST implement an definition
                        // Example: IMPLEMENTS A.Base, B.Def gives " extends A.Base implements "
                        // followed by B.Def's interface name, plus a field $d1 holding B.Def's
                        // concrete class.
                        if(i == 0) signature = Conc(" extends ", metaModule.type.fullName);
                        else if(i == 1) signature = Conc(signature, " implements ", itfClass.fullName);
                        else signature = Conc(signature, ", ", itfClass.fullName);
                        if(varItfClass != null)
                        {
                           if(metaName.CompareTo("") == 0) metaName = varItfClass.fullName;
                           else metaName = Conc(metaName, ", ", varItfClass.fullName);
                        }
                        // The definition is entered in the object scope under its dotted name with
                        // mode mthp, and its type is either a copy of the interface or the
                        // abstract class.
                        NewObj(ref newMetaModule, tempName, Obgen.Obgen.mthp);
                        if(abstrClass == null)
                        {
                           newMetaModule.type = Obgen.Obgen.CloneType(itfClass);
                           newMetaModule.type.link = CloneScope(itfClass.link);
                           delsScope = Guard;
                        }
                        else
                        {
                           newMetaModule.type = abstrClass;
                           if(i > 0)    // there are more definitions that will be appended
                           {
                              NewObj(ref delsScope, Conc("$d", Convert.ToString(i)), mode);
                              delsScope.type = concClass; delsScope.dsc = ctorProc;
                              Obgen.Obgen.SetVal(delsScope, inClass, "", g_AssemblyName, 0);
                           }
                           else
                              delsScope = Guard;
                        }
                        // del is the delegate field object, or Guard when the definition is the
                        // base class or a plain interface with no field.
                        newMetaModule.type.del = delsScope;
                        
                        // set's the type's definition Obj
                        tempObj = newMetaModule.type.link.next;
                        // Concrete, non-accessor procedures are forwarded through the delegate
                        // field; every member's dsc is set to the implementing object's scope.
                        while(tempObj != Guard)
                        {
                           if(!tempObj.type.isAbstract && !tempObj.type.isAccessor)
                              tempObj.type.del = delsScope;
                           tempObj.dsc = ObjScope;
                           tempObj = tempObj.next;
                        }

                        i++;
                     }
                  }
               }
            } while(S.sym == Scanner.comma);
            Eat(Scanner.semicolon);
            // Accessor interfaces gathered on the way are appended to the header's implements
            // list.
            if(metaName.CompareTo("") != 0)  // varItfClass not null
            {
               if(i > 1) signature = Conc(signature, ", ", metaName);
               else signature = Conc(signature, " implements ", metaName);
            }
            if(Obgen.Obgen.LogLevel > 3)  // trace
            {
               Console.WriteLine("Before InsertAliases:"); PrintScope(TopScope, 0, 2);
            }
            InsertAliases(TopScope);
            if(Obgen.Obgen.LogLevel > 3)  // trace
            {
               Console.WriteLine("After InsertAliases:"); PrintScope(TopScope, 0, 2);
            }
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Object(ref Obgen.Type type, string nameSpace, string name, int mode, Obj natItfScope, int typeKind, bool isThread, bool isDefinition, bool isForward, bool isExport)
      {
         // Parses an OBJECT, RECORD or module body: it pushes the scopes, registers the type,
         // handles IMPLEMENTS and declarations, writes the class header and fields, compiles the
         // procedures and body, checks the END name and pops everything again. The test
         // TopScope.dsc.dsc == Universe is how the module's own object is told apart from nested
         // ones.
         bool body;
         Obj saveObjScope;
         bool isJustLinkable, isPublic;
         string metaName, unqualName, signature = null;
         Obj baseCtor = null;

         // A type declared forward brings its existing scope, which is reused instead of opening a
         // new one.
         if(natItfScope != null) TopScope = natItfScope; else OpenScope();
         // Resetting to -1 makes the first LOOP in this object use Exits slot 0.
         LoopLevel = -1;
         saveObjScope = ObjScope;
         ObjScope = TopScope;
         varImplList = NewScope(varImplList);

         isJustLinkable = typeKind != Obgen.Obgen.reference;
         metaName = Conc(nameSpace, ".", name);
         // The type is public when GetForwardType returns true or when it is exported.
         isPublic = Obgen.Obgen.GetForwardType(metaName, "", typeKind, ref type) || isExport;
         if(!InInterface && !isForward) {
            Obgen.Obgen.ImplementForwardType(metaName, ref type);
            Obgen.Obgen.RegisterType(metaName, type);
            type.form = Obgen.Obgen.Object;
         }
         type.link = TopScope;

         Obgen.Obgen.SetTypeName(type, metaName, g_AssemblyName);
         ImplementsList(ref signature, metaName, nameSpace, mode, ref baseCtor);
         Declarations(nameSpace.ToCharArray(), metaName.ToCharArray(), mode);
         CheckIfDefVarsImplemented(TopScope);

         if(!InInterface && !isForward)
         {
            unqualName = ".class sealed ";
            // Value types extend System.ValueType, which replaces any header built from
            // IMPLEMENTS.
            if(isJustLinkable)
            {
               unqualName = Conc(unqualName, "value ");
               signature = " extends System.ValueType";
            }
            if(isDefinition)
            {
               unqualName = Conc(unqualName, "public abstract ");
            }
            else if(isPublic || TopScope.dsc.dsc == Universe)
            {
               unqualName = Conc(unqualName, "public ");
            }
            Obgen.Obgen.OutLn(CW, Conc(unqualName, name, signature, " {").ToCharArray());
            Obgen.Obgen.MetaFields(TopScope, Oberon.CW);
            // The module class gets the flag that keeps InitModule's body from running twice.
            if(TopScope.dsc.dsc == Universe)
            {
               Obgen.Obgen.OutLn(CW, ".field static private bool $BodyInitialized".ToCharArray());
            }
            Obgen.Obgen.MetaAccessorsForType(varImplList, Oberon.CW);
            // A constructor is generated only for reference objects that are neither the module
            // nor a definition.
            body = !(TopScope.dsc.dsc == Universe || isDefinition || typeKind != Obgen.Obgen.reference);
            ProcDecl(nameSpace.ToCharArray(), metaName.ToCharArray(), mode, body, isThread, isDefinition, baseCtor, type);
            if (S.sym == Scanner.begin) {
               S.Next();
               // A module body initializes the module's arrays; a body on any other object is
               // allowed only for active objects.
               if(TopScope.dsc.dsc == Universe) Obgen.Obgen.InitArrPtr(TopScope); else if(!isThread)
                  S.Mark("implementation restriction: must use OBJECT option {ACTIVE}");
               StatSequence(Obgen.Obgen.voidType, ref body);
               Obgen.Obgen.Return();
               Obgen.Obgen.GenErrorCode();
               // The statements were compiled into Obgen's buffer first; the method head is
               // written now, and OutCode then places the buffered code after it.
               if(TopScope.dsc.dsc == Universe)
               {
                  InitModule(metaName);
               } else
                  Obgen.Obgen.OutLn(CW, ".method public void run () {".ToCharArray());
               Obgen.Obgen.OutCode(Oberon.CW);
            } else if(isThread) S.Mark("expected BEGIN for OBJECT option {ACTIVE}");
            else if(TopScope.dsc.dsc == Universe) {
               // A module without BEGIN is built as a library, with an empty body that still runs
               // imported bodies.
               IsDLL = true;
               Obgen.Obgen.InitArrPtr(TopScope);
               Obgen.Obgen.Return(); Obgen.Obgen.GenErrorCode();
               InitModule(metaName); Obgen.Obgen.OutCode(Oberon.CW);
            }
            Obgen.Obgen.OutLn(CW, "}".ToCharArray());
         }
         else ProcDecl(nameSpace.ToCharArray(), metaName.ToCharArray(), mode, false, false, false, baseCtor, type);
         Eat(Scanner.end);
         if (S.str.CompareTo(name) != 0) S.Mark("no match");
         Eat(Scanner.ident);
         CloseScope();
         ObjScope = saveObjScope;
         // Unlinking the finished scope from its enclosing scope keeps searches through the type's
         // members inside the type.
         type.link.dsc = null;
         varImplList = varImplList.dsc;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void GenDefVarAccessors(string defName, int typeKind)
      {
         // Sets up a definition's variables. It registers the accessor interface name with the
         // suffix VI, adds a field $typeInst of that type, writes a constructor storing its
         // argument there, and declares and writes a _get_ and _set_ accessor for each definition
         // variable.
         Obj objms = null, objmsg = null, param = null, temp, objacc = null;
         string str;
         Obgen.Type resType = null;
         Obgen.Type tempType;

         str = Conc(defName, "VI");
         // A name with the suffix VI that is already registered or known clashes with the
         // generated type.
         if(Obgen.Obgen.GetRegisteredType(str, ref resType) || Obgen.Obgen.GetForwardType(str, g_AssemblyName, Obgen.Obgen.reference, ref resType))
            S.Mark(Conc(str, " is reserved for internal type"));
         Obgen.Obgen.RegisterType(str, resType);
         NewObj(ref objms, "$typeInst", Obgen.Obgen.fld);
         objms.type = resType;
         Obgen.Obgen.SetVal(objms, defName, "", g_AssemblyName, 0);
         
         str = ".ctor";
         NewObj(ref objmsg, str, Obgen.Obgen.proc);
         objmsg.dsc = ObjScope;
         objmsg.export = true;
         OpenScope();
         tempType = new Obgen.Type(); objmsg.type = tempType;
         tempType.form = Obgen.Obgen.Signature;
         tempType.@base = Obgen.Obgen.voidType;
         tempType.link = TopScope;
			tempType.kind = typeKind;
         NewObj(ref param, "typeInst", Obgen.Obgen.var);
         param.type = resType;
         Obgen.Obgen.MetaSignature(ref tempType.val, TopScope, tempType.@base, defName.ToCharArray(), g_AssemblyName.ToCharArray(), str.ToCharArray());
         CloseScope();
         Obgen.Obgen.OutLn(CW, "".ToCharArray());
         Obgen.Obgen.OutLn(CW, "// GenDefVarAccessors".ToCharArray());
         str = ".method public specialname rtspecialname instance void .ctor (";
         str = Conc(str, Obgen.Obgen.GetTypeName(objms.type), " typeInst) {");
         Obgen.Obgen.OutLn(CW, str.ToCharArray());
         Obgen.Obgen.OutLn(CW, ".locals ()".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  ldarg 0".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  call instance void [mscorlib]System.Object::.ctor()".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  ldarg 0".ToCharArray());
         Obgen.Obgen.OutLn(CW, "  ldarg 1".ToCharArray());
         // The constructor calls System.Object's constructor and stores argument 1 into $typeInst.
         Obgen.Obgen.OutLn(CW, Oberon.Conc("  stfld ", Obgen.Obgen.GetString(objms.val)).ToCharArray());
         Obgen.Obgen.Return();
         Obgen.Obgen.OutCode(Oberon.CW);

         // generate get_ and set_ accessors for each definition variable
         temp = TopScope;
         // The walk starts at the scope head, whose mode is head, so only real members are
         // considered.
         while(temp != Guard)
         {
            if(temp.mode == Obgen.Obgen.pfield)
            {
               // Example: definition A.Def with variable x gives the accessors "_get_A_Def_x" and
               // "_set_A_Def_x", the names ReflectClass later recognizes.
               str = Conc(defName.Replace('.', '_'), "_", temp.name);
               tempType = new Obgen.Type(); tempType.form = Obgen.Obgen.Signature;
               tempType.@base = temp.type; tempType.link = NewScope(TopScope);
               tempType.kind = typeKind;
               tempType.isAccessor = true;
               bool a = false;
               NewProc(ref objacc, ref a, Conc("_get_", str), tempType, TopScope);
               OpenScope();
               tempType = new Obgen.Type(); tempType.form = Obgen.Obgen.Signature;
               tempType.@base = Obgen.Obgen.voidType; tempType.link = TopScope;
               tempType.kind = typeKind;
               tempType.isAccessor = true;
               NewObj(ref param, "val", Obgen.Obgen.var);
               param.type = temp.type;
               // The setter's value is argument 1, after the instance.
               param.val = 1;
               CloseScope();
               a = false;
               NewProc(ref objacc, ref a, Conc("_set_", str), tempType, TopScope);

               Obgen.Obgen.MetaAccessorsForDef(str, temp, objms, Oberon.CW);
               if(Obgen.Obgen.LogLevel > 1)
               {
                  Console.Write("GenDefVarAccessor: "); Console.Write(temp.name); Console.Write(" mode="); Console.WriteLine(temp.mode);
               }
            }
            temp = temp.next;
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Definition(string nameSpace)
      {
         // Parses each DEFINITION Name[*]; ... END Name;. It writes an abstract class that carries
         // the marker field and implements the interface named with the suffix I, declares its
         // variables as definition variables, and generates accessors and abstract procedures. It
         // then builds the I, VI and C companion classes. ObjScope points at the definition while
         // it is parsed and is restored at the end.
         Obj obj, defObj = null, oldScope;
         string defName, metaName, temp;
         Obgen.Type itfClass = default(Obgen.Type);
         
         oldScope = ObjScope;
         while(S.sym == Scanner.definition)
         {
            S.Next();
            if(S.sym != Scanner.ident) {
               S.MarkSym(Scanner.ident);
               return;
            }
            defName = S.str; metaName = Conc(nameSpace, ".", defName);
            S.Next();
            bool export;
            if(S.sym == Scanner.times) { S.Next(); export = true; } else export = false;
            Eat(Scanner.semicolon);
            Obgen.Obgen.OutLn(CW, "".ToCharArray());
            Obgen.Obgen.OutLn(CW, Conc("// Definition ", metaName).ToCharArray());
            temp = ".class ";
            if(export) temp = Conc(temp, "public ");
            temp = Conc(temp, "abstract ", defName);
            // The header names the interface before it exists; InterfaceForDef produces it after
            // the definition is parsed.
            temp = Conc(temp, " implements ", Conc(metaName, "I"));
            Obgen.Obgen.OutLn(CW, Conc(temp, " {").ToCharArray());
            Obgen.Obgen.OutLn(CW, ".field static public bool $OberonDefinition".ToCharArray());

            Obgen.Obgen.ImplementForwardType(metaName, ref itfClass);
            Obgen.Obgen.RegisterType(metaName, itfClass);
            itfClass.form = Obgen.Obgen.Object;
            itfClass.kind = Obgen.Obgen.reference;
            itfClass.isAbstract = true;
            itfClass.isDef = true;
            NewObj(ref defObj, defName, Obgen.Obgen.typ);
            OpenScope(); ObjScope = TopScope;
            defObj.type = itfClass;
            itfClass.link = TopScope;
            Obgen.Obgen.SetTypeName(itfClass, metaName, g_AssemblyName);
            varImplList = NewScope(varImplList);
            // Passing pfield as the mode makes every VAR in a definition a definition variable.
            Declarations(nameSpace.ToCharArray(), defName.ToCharArray(), Obgen.Obgen.pfield);
            varImplList = varImplList.dsc;
            GenDefVarAccessors(metaName, itfClass.kind);
            Obgen.Obgen.MetaFields(TopScope, Oberon.CW);
            if (S.sym == Scanner.procedure)
               ProcDecl(defName.ToCharArray(), metaName.ToCharArray(), Obgen.Obgen.fld, false, false, true, SystemObjectCtor, itfClass);
            obj = TopScope.next;
            while(obj != Guard)
            {
               if(obj.forward)
               {
                  S.Mark(Conc("forward declaration ", obj.name, " not implemented [1]"));
                  obj.forward = false;
               }
               // ProcDecl set forceNonVirt on procedures with bodies in the definition; it is
               // cleared once the definition is finished.
               if(obj.mode == Obgen.Obgen.proc && obj.type.form == Obgen.Obgen.Signature)
                  obj.type.forceNonVirt = false; // restore procedures to normal
               obj = obj.next;
            }
            CloseScope(); ObjScope = null;
            Obgen.Obgen.OutLn(CW, Conc("} // end of definition ", defName).ToCharArray());
            Eat(Scanner.end);
            if(S.str.CompareTo(defName) != 0) S.Mark("no match");
            Eat(Scanner.ident);
            Eat(Scanner.semicolon);
            // The interface is stored as the definition's @base, where FindDefinitionClasses and
            // casts look for it; itfClass is then reused as scratch for the VI and C types.
            InterfaceForDef(defObj.type, Conc(defName, "I"), Conc(metaName, "I"), ref defObj.type.@base);
            if(Obgen.Obgen.LogLevel > 5)
            {
               Console.WriteLine("Scope of I:"); PrintScope(defObj.type.link, 0, 2);
            }
            VarInterfaceForDef(defObj.type, Conc(defName, "VI"), Conc(metaName, "VI"), ref itfClass);
            if(Obgen.Obgen.LogLevel > 5)
            {
               Console.WriteLine("Scope of VI:"); PrintScope(defObj.type.link, 0, 2);
            }
            ConcreteClassFromAbstract(defObj.type, Conc(defName, "C"), Conc(metaName, "C"), export, ref itfClass);
            if(Obgen.Obgen.LogLevel > 5)
            {
               Console.WriteLine("Scope of C:"); PrintScope(defObj.type.link, 0, 2);
            }
         }
         ObjScope = oldScope;
      }
      
      /***************************************************************
      *
      ***************************************************************/
      internal static void ImportList()
      {
         // Parses IMPORT A, B.C;. Each dotted name gets a chain of namespace objects, and the
         // assembly with that name is loaded and appended to Assemblies after the /r ones. For a
         // one-part name whose class "A.A" exists, that module class is imported and registered
         // under "A".
         Obj obj = null, tempObj = null, localScope;
         System.Reflection.Assembly assembly;
         int i;
         string meta;
         string typeName;
         
         i = NofGivenAssemblies;
         do {
            S.Next();
            if(S.sym != Scanner.ident) S.Mark("module name expected");
            meta = S.str;
            localScope = TopScope;
            if(GetOrCreateObj(meta, localScope, ref obj))
               localScope = obj.type.link;
            else {  // add reference
               obj.type = new Obgen.Type();
               localScope = NewScope(localScope);
               obj.type.link = localScope;
            }
            tempObj = obj;
            S.Next();
            while(S.sym == Scanner.period)
            {
               S.Next();
               if(S.sym != Scanner.ident) S.Mark("identifier expected");
               if(GetOrCreateObj(S.str, localScope, ref tempObj))
                  localScope = tempObj.type.link;
               else { // add reference
                  tempObj.type = new Obgen.Type();
                  localScope = NewScope(localScope);
                  tempObj.type.link = localScope;
               }
               meta = Conc(meta, ".", S.str);
               S.Next();
            }
            assembly = Obparse.Obparse.LoadAssembly(meta);
            if(assembly != null)
            {
               Assemblies[i] = assembly; i++;
               typeName = Conc(meta, ".", meta);
               if(tempObj == obj && OldGetType(typeName) != null)
               {
                  if(!ImportClass(typeName, ref obj.type))
                  {
                     System.Console.WriteLine("### Oberon.ImportList: fatal error");
                  }
                  Obgen.Obgen.RegisterType(meta, obj.type);
                  // The module class is also entered in its own scope as a type named after the
                  // module.
                  AppendObj(ref tempObj, meta, Obgen.Obgen.typ, obj.type.link);
                  tempObj.type = obj.type;
               }
            }
            else S.Mark(Conc("loading assembly '", meta, "' failed"));
            // A matching /I switch makes the import read the module's .itf file as well.
            if(UseITF.Contains(meta))
               ImportInterfaces(meta, meta);
         } while(S.sym == Scanner.comma);
         // Terminates the search list read by OldGetType.
         Assemblies[i] = null;
         Eat(Scanner.semicolon);
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Interface(string Name, string AssemblyName)
      {
         // Parses INTERFACE Name.Sub ...; END Name.Sub; from an .itf file, describing an external
         // assembly. Each namespace part gets a scope, the assembly is recorded with no Assembly
         // object, and the declarations and procedures are entered without emitting code. Example:
         // Lib.Util gives fullName "Lib.Util" and className "Lib.Util.Util".
         Obj scope, o = null;
         string objName, nameSpace, className, fullName;

         InInterface = true; g_AssemblyName = AssemblyName; 
         scope = TopScope;
         S.Next();
         if(S.sym != Scanner.ident) S.Mark("Namespace ident expected");
         if(S.str.CompareTo(Name) != 0) S.Mark("Namespace does not match filename");
         objName = S.str;
         nameSpace = S.str;
         if(GetOrCreateObj(S.str, TopScope, ref o))
            TopScope = o.type.link;
         else {
            OpenScope();
            o.type = new Obgen.Type();
            o.type.link = TopScope;
         }
         // The namespace object's val keeps the index of the stored assembly name.
         Obgen.Obgen.EnterString(ref o.type.val, AssemblyName);
         // With a null Assembly, PrependManifest writes version 0:0:0:0 for this reference.
         if(!UsedAssemblies.Contains(AssemblyName))
            UsedAssemblies.Add(AssemblyName, null);
         S.Next();
         while(S.sym == Scanner.period)
         {  // namespace hierarchy
            S.Next(); objName = Conc(objName, ".", S.str);
            nameSpace = S.str;
            if(GetOrCreateObj(S.str, TopScope, ref o))
               TopScope = o.type.link;
            else {
               OpenScope();
               o.type = new Obgen.Type();
               o.type.link = TopScope;
            }
            Eat(Scanner.ident);
         }
         Eat(Scanner.semicolon);
         fullName = objName;
         className = Conc(objName, ".", nameSpace);
         varImplList = NewScope(varImplList);
         Declarations(fullName.ToCharArray(), className.ToCharArray(), -Obgen.Obgen.fld);
         varImplList = varImplList.dsc;
         ObjScope = TopScope;
         ProcDecl(fullName.ToCharArray(), className.ToCharArray(), -Obgen.Obgen.fld, false, false, false, SystemObjectCtor, null);
         ObjScope = null;
         Eat(Scanner.end);
         objName = S.str; S.Next();
         while(S.sym == Scanner.period)
         {
            S.Next();
            objName = Oberon.Conc(objName, ".", S.str);
            S.Next();
         }
         TopScope = scope;
         if(fullName.CompareTo(objName) != 0) S.Mark(Conc("END does not match [1]", fullName, objName));
         Eat(Scanner.semicolon);
         InInterface = false; g_AssemblyName = "";
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void ImportInterfaces(string Name, string AssemblyName)
      {
         // Parses the file Name.itf with its own scanner and restores the previous scanner
         // afterwards. The file is read as a series of INTERFACE sections until end of file or
         // MODULE.
         Scanner Sold;
         string str;

         Sold = S;
         str = Name + ".itf";
         S = new Scanner(str);
         if(S != null) {
            S.Next();
            while(!S.EOF && S.sym != Scanner.module)
            {
               if(S.sym == Scanner.@interface)
                  Interface(Name, AssemblyName);
               else {
                  S.Mark("INTERFACE expected.");
                  // Any other symbol is marked, and the rest of the file is skipped.
                  do S.Next(); while(!S.EOF);
               }
            }
            S = Sold;
         } else {
            S = Sold;
            S.Mark(Conc("INTERFACE definition file not found (", str, ")."));
         }
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void PrependManifest(string src, string dst, string @namespace)
      {
         // Writes the final IL file: .module and .assembly for the output, an .assembly extern
         // block for every assembly in UsedAssemblies, then every line of the temporary file,
         // which is then deleted.
         FileStream newFile, ilFile;
         StreamWriter writer;
         StreamReader reader;
         bool atEof;
         string line;
         int i;
         System.Reflection.Assembly assembly;
         System.Reflection.AssemblyName asmName;
         Version version;
         byte[] key;

         if(File.Exists(dst))
            File.Delete(dst);
         newFile = new FileStream(dst, FileMode.Create, FileAccess.Write);
         writer = new StreamWriter(newFile);
         if(IsDLL)
            Obgen.Obgen.OutLn(writer, Conc(".module ", @namespace, ".dll").ToCharArray());
         else
            Obgen.Obgen.OutLn(writer, Conc(".module ", @namespace, ".exe").ToCharArray());
         Obgen.Obgen.OutLn(writer, Conc(".assembly ", @namespace).ToCharArray());
         Obgen.Obgen.OutLn(writer, "{ .hash algorithm 0x00008004 .ver 0:0:0:0 }".ToCharArray());
         for(i = 0; i <= UsedAssemblies.Count - 1; i++)
         {
            Obgen.Obgen.OutLn(writer, Conc(".assembly extern ", (string)UsedAssemblies.GetKey(i)).ToCharArray());
            Obgen.Obgen.OutLn(writer, "{".ToCharArray());
            assembly = (System.Reflection.Assembly)UsedAssemblies.GetByIndex(i);
            if(assembly != null)
               asmName = assembly.GetName();
            else
               asmName = null;
            if(asmName == null)
               Obgen.Obgen.OutLn(writer, "  .ver 0:0:0:0".ToCharArray());
            else
            {
               // A public key token is written only when the referenced assembly reports one; the
               // version is written in all four parts.
               key = asmName.GetPublicKeyToken();
               if(key != null)
               {
                  Obgen.Obgen.OutLn(writer, Conc(".publickeytoken = (", new string(Obparse.Obparse.HexStrFromBytes(key)), ")").ToCharArray());
               }
               version = asmName.Version;
               line = Conc(".ver ", Convert.ToString(version.Major), ":", Convert.ToString(version.Minor));
               line = Conc(line, ":", Convert.ToString(version.Build), ":", Convert.ToString(version.Revision));
               Obgen.Obgen.OutLn(writer, line.ToCharArray());
            }
            Obgen.Obgen.OutLn(writer, "}".ToCharArray());
         }
         
         ilFile = new FileStream(src, FileMode.Open, FileAccess.Read);
         reader = new StreamReader(ilFile);
         atEof = false;
         while(!atEof)
         {
            line = reader.ReadLine();
            if(line != null)
               writer.WriteLine(line);
            else
               atEof = true;
         }
         writer.Close();
         reader.Close();
         File.Delete(src);
      }

      /// <summary>
      /// Starts name with optional arguments. When blocking, it spins until the process exits and
      /// returns the exit code; otherwise, or when no process object is returned, the result is 0.
      /// </summary>
      internal static int LaunchProcess(string name, string args, bool blocking)
      {
         System.Diagnostics.Process proc;
         int r;
         if(args.Length == 0)
            proc = System.Diagnostics.Process.Start(name);
         else
            proc = System.Diagnostics.Process.Start(name, args);
         if(proc != null && blocking == true)
         {
            while(proc.HasExited == false) { }
            r = proc.ExitCode;
         } else r = 0;
         return r;
      }

      /***************************************************************
      *
      ***************************************************************/
      internal static void Compile(string FileName)
      {
         // Compiles one source file: it reads MODULE Name;, writes a .namespace wrapper to
         // Temp.IL, and parses imports, definitions and the module object. Without errors it
         // prepends the manifest into Name.IL and may run ILasm and PEVerify. Example: module
         // Hello yields Hello.IL and, when assembled, Hello.EXE or Hello.DLL.
         Obj obj, newMod = null;
         FileStream newFile;
         string metaName, command;
         string assmName = "mscorlib";
         
         InInterface = false; IsForward = false; g_AssemblyName = "";
         UsedAssemblies = new SortedList();
         // mscorlib is always referenced, whatever the module imports.
         UsedAssemblies.Add(assmName, Obparse.Obparse.LoadAssembly(assmName));  // mscorlib contains most of System..
         S = new Scanner(FileName);
         Obgen.Obgen.Open(S);
         S.Next();
         // A missing MODULE or module name stops before any output file is created.
         if(S.sym != Scanner.module) { S.Mark("module?"); return; }
         S.Next();
         if(S.sym != Scanner.ident) { S.MarkSym(Scanner.ident); return; }
         metaName = S.str;
         S.Next();
         Eat(Scanner.semicolon);
         newFile = new FileStream("Temp.IL", FileMode.Create, FileAccess.Write);
         CW = new StreamWriter(newFile);
         // The module is entered as a type in the current scope; its type becomes the module class
         // when Object parses the body.
         NewObj(ref newMod, metaName, Obgen.Obgen.typ);  // module root scope
         newMod.type = new Obgen.Type();
         Obgen.Obgen.OutLn(CW, Conc(Conc(".namespace ", metaName), " {").ToCharArray());
         OpenScope();
         obj = TopScope; // universe
         if(S.sym == Scanner.import)
            ImportList();
         // Definitions and the module body are parsed only when the header and imports produced no
         // error.
         if(!S.hasError)
         {
            Definition(metaName);
            Object(ref newMod.type, metaName, metaName, -Obgen.Obgen.fld, null, Obgen.Obgen.reference, false, false, false, true);
            Eat(Scanner.period);
         }
         Obgen.Obgen.OutLn(CW, "}".ToCharArray());
         CloseScope();
         CW.Close();
         if(!S.hasError) {
            PrependManifest("Temp.IL", Oberon.Conc(metaName, ".IL"), metaName);
            if(NoAsm)
            {
               Console.Write("  "); Console.Write(metaName); Console.WriteLine(".IL generated.");
            } else
            {
               command = Conc(metaName, ".IL");
               if(IsDLL)
                  command = Conc(command, " /DLL");
               Console.Write("  assembling ");
               // ILasm's exit code of 0 is taken as success, and the output name follows from the
               // /dll switch.
               if(LaunchProcess("ILasm", command, true) == 0)
               {
                  Console.WriteLine("done.");
                  if(IsDLL)
                     assmName = Conc(metaName, ".DLL");
                  else
                     assmName = Conc(metaName, ".EXE");
                  Console.WriteLine(Conc("  ", assmName, " generated."));
                  if(Verify)
                  {
                     Console.Write("  verifying ");
                     if(LaunchProcess("PEVerify", assmName, true) == 0)
                        Console.WriteLine("successful.");
                     else
                        Console.WriteLine("failed.");
                  }
               }
               else
                  Console.WriteLine("failed.");
            }
         }
      }

      /// <summary>
      /// Prepends an object to TopScope without checking for duplicates, so its name hides any
      /// existing member of the same name.
      /// </summary>
      internal static void enter(int cl, int n, string name, Obgen.Type type)
      {
         Obj obj;

         obj = new Obj();
         obj.mode = cl; obj.val = n; obj.name = name;
         obj.type = type; obj.dsc = null;
         obj.next = TopScope.next; TopScope.next = obj;
      }

      /// <summary>
      /// Builds a parameterless .ctor object whose reference text names System.Object in mscorlib.
      /// ProcDecl and ImplementsList receive such an object through SystemObjectCtor as the default
      /// base constructor.
      /// </summary>
      internal static Obj GetSysObjCtor()
      {
         Obgen.Type newType;
         Obj obj = null;
          
         NewObj(ref obj, ".ctor", Obgen.Obgen.proc);
         newType = new Obgen.Type();
         newType.form = Obgen.Obgen.Signature;
         newType.@base = Obgen.Obgen.voidType;
         newType.link = NewScope(TopScope);
         Obgen.Obgen.MetaSignature(ref newType.val, TopScope, newType.@base, "System.Object".ToCharArray(), "mscorlib".ToCharArray(), ".ctor".ToCharArray());
         obj.type = newType; obj.dsc = ObjScope;
         return obj;
      }
      
      internal static void Usage(string prog)
      {
         Console.WriteLine("Usage:");
         Console.Write(prog); Console.WriteLine(" <FileName> [/r:<assembly>] [/cls] [/noasm] [/v] [/dll]");
      }

      /// <summary>
      /// Supplies the value of a switch from the next command-line argument when none was attached
      /// with ':'. Example: "/r lib.dll" takes "lib.dll" and advances i; returns false when no
      /// argument is left.
      /// </summary>
      internal static bool Optarg(ref string arg, string[] Params, ref int i)
      {
         if(arg == null)
         {
            if(i < Params.Length)
            {
               arg = Params[i];
               i++;
            }
            else
            {
               return false;
            }
         }
         return true;
      }
      
      /// <summary>
      /// Reads switches starting with '/' or '-', case-insensitively, with a value after ':' or in
      /// the next argument. I, R and L take a value, while CLS, NOASM, V and DLL are flags; other
      /// switch names are ignored. The single non-switch argument is the source file, and Compile
      /// is called only when that file exists.
      /// </summary>
      internal static void CommandLine()
      {
         string[] cmdArgs;
         int argi;
         int i;
         string param;
         string arg = null;
         string FileName = null;
         
         Obgen.Obgen.LogLevel = 0;
         CLS = false; NoAsm = false; Verify = false; IsDLL = false; NofGivenAssemblies = 0;
         UseITF = new ArrayList();
         // Index 0 holds the program itself, so parsing starts at 1.
         argi = 1;
         cmdArgs = Environment.GetCommandLineArgs();
         while(argi < cmdArgs.Length)
         {
            param = cmdArgs[argi];
            argi++;
            if(param[0] == '/' || param[0] == '-')
            {
               param = param.Substring(1);
               i = param.IndexOf(':');
               if(i > 0)
               {
                  arg = param.Substring(i + 1);
                  param = param.Substring(0, i);
               }
               else
               {
                  arg = null;
               }
               param = param.ToUpper();
               if(param.Equals("I"))
               {
                  if(!Optarg(ref arg, cmdArgs, ref argi))
                  {
                     Usage(cmdArgs[0]);
                     return;
                  }
                  // Example: "/I:Lib.itf" records "Lib", the name ImportList compares with
                  // imported modules.
                  if(arg.ToUpper().EndsWith(".ITF"))
                     arg = arg.Substring(0, arg.LastIndexOf('.'));
                  if(!UseITF.Contains(arg)) i = UseITF.Add(arg);
               }
               else if(param.Equals("R"))
               {
                  if(!Optarg(ref arg, cmdArgs, ref argi))
                  {
                     Usage(cmdArgs[0]);
                     return;
                  }
                  Assembly assembly;
                  // Each assembly given with /r is loaded now and searched by OldGetType ahead of
                  // imported ones.
                  assembly = Obparse.Obparse.LoadAssembly(arg);
                  if(assembly != null)
                  {
                     Assemblies[NofGivenAssemblies] = assembly;
                     NofGivenAssemblies++;
                  } else
                  {
                     Console.Write("Assembly '"); Console.Write(arg); Console.WriteLine("' not found");
                  }
               }
               else if(param.Equals("L"))
               {
                  if(!Optarg(ref arg, cmdArgs, ref argi))
                  {
                     Usage(cmdArgs[0]);
                     return;
                  }
                  Obgen.Obgen.LogLevel = Convert.ToInt32(arg);
               }
               else if(param.Equals("CLS"))
                  CLS = true;
               else if(param.Equals("NOASM"))
                  NoAsm = true;
               else if(param.Equals("V"))
                  Verify = true;
               else if(param.Equals("DLL"))
                  IsDLL = true;
            } else if(FileName == null)
               FileName = param;
            else {
               Usage(cmdArgs[0]);
               return;
            }
         }
         if(Obgen.Obgen.LogLevel > 0) {Console.Write("  log level is "); Console.WriteLine(Obgen.Obgen.LogLevel);}
         if(FileName == null)
         {
            Usage(cmdArgs[0]);
            return;
         }
         bool b = true;
         // A name that is not an existing file is retried with ".Mod". Example: "Hello" becomes
         // "Hello.Mod".
         if(!File.Exists(FileName))
         {
            FileName = Conc(FileName, ".Mod");
            if(!File.Exists(FileName))
            {
               Console.Write("  File "); Console.Write(FileName); Console.WriteLine("(.Mod) not found.");
               b = false;
            }
         }
         if(b) Compile(FileName);
      }
   }
}
