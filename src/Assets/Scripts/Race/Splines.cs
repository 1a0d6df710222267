/*
 * Read-only wrapper around a spline array, with lookups by index, by name or by reference.
 */
using UnityEngine;

public class Splines {
	
	private Spline[] _splines = null;	
	public Spline[] splines {
		get {
			return _splines;
		}
		private set {
			_splines = value;
		}
	}
	
	public Splines(Spline[] theSplines) {
		splines = theSplines;
	}
	
	public Spline this[int i] {
	  // Neither the indexer nor Length checks for a null array.
	  get { return _splines[i]; }
	}
	
	public int Length {
		get {
			return (splines.Length);
		}
	}
	
	public Spline FindSpline(string splineName) {
		foreach (Spline s in splines) {
			if (s.name == splineName) {
				return (s);
			}
		}
		
		return (null);
	}
	
	/// <summary>
	/// Returns the first spline with that name, or -1 when none match.
	/// </summary>
	public short FindSplineIndex(string splineName) {
		for (short i = 0 ; i < splines.Length ; ++i) {
			if (splines[i].name == splineName) {
				return (i);
			}
		}
		
		return(-1);
	}
	
	public short FindSplineIndex(Spline spline) {
		for (short i = 0 ; i < splines.Length ; ++i) {
			if (splines[i] == spline) {
				return (i);
			}
		}
		
		return(-1);
	}
}
