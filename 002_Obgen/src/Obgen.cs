using System;

namespace Obgen
{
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
