/*
 * Small holder types: a delegate wrapper, captioned object holders (one also carrying an id), and
 * generic pairs. PairRef compares its two members by reference, and PairComparer lets PairRef
 * serve as a dictionary or set key.
 */
using System;
using System.Collections.Generic;

public class ActionContainer
{
	public Action f;
	public ActionContainer(Action f) {
		this.f = f;
	}
}

public class ObjectContainer
{
	public object value;
	public string caption = String.Empty;

	public ObjectContainer() {
		// With no arguments the value starts as a fresh object rather than null.
		value = new object();
	}

	public ObjectContainer(string cap, object val) {
		caption = cap;
		value = val;
	}
}

public class ObjectContainerIn
{
	public object value;
	public string caption = String.Empty;
	public string id = String.Empty;

	public ObjectContainerIn(string _id) {
		value = new object();
		id = _id;
	}

	public ObjectContainerIn(string _id, string cap, object val) {
		caption = cap;
		value = val;
		id = _id;
	}

}

public class Pair<T1,T2>
{
	public T1 First;
	public T2 Second;

	public Pair() {}
}

public class PairRef<T1,T2> where T1:class where T2:class
{
	public T1 First;
	public T2 Second;

	public static bool operator ==(PairRef<T1,T2> p1, PairRef<T1,T2> p2) {		
		// If either side is null, the pair counts as equal only when both are null.
		if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null)) return ReferenceEquals(p1, p2);
		// With the class constraint, == on T1 and T2 compares references and ignores any Equals
		// overrides, so members must be the same instances.
		return p1.First == p2.First && p1.Second == p2.Second;
	}

	public static bool operator != (PairRef<T1,T2> p1, PairRef<T1,T2> p2) {		
		if (ReferenceEquals(p1, null) || ReferenceEquals(p2, null)) return !ReferenceEquals(p1, p2);
		return p1.First != p2.First || p1.Second != p2.Second;
	}
	
	public int GetHashCode(PairRef<T1,T2> p) {
		return p.First.GetHashCode() + p.Second.GetHashCode();
	}

	public override bool Equals(object p) {
		PairRef<T1,T2> _p = p as PairRef<T1,T2>;		
		return _p.First == First && _p.Second == Second;
	}

	public override int GetHashCode() {
		// The hash is the sum of the member hashes, so (a,b) and (b,a) get the same hash.
		return First.GetHashCode() + Second.GetHashCode();
	}
}

public class PairComparer<T1,T2>: IEqualityComparer<PairRef<T1,T2>> where T1:class where T2:class
{
	public bool Equals(PairRef<T1,T2> p1, PairRef<T1,T2> p2) {
		// Uses the same reference test as the == operator, so comparer and operator agree.
		return p1.First == p2.First && p1.Second == p2.Second;
	}
	
	public int GetHashCode(PairRef<T1,T2> p) {
		return p.GetHashCode();
	}
}
