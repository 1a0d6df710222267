using UnityEngine;
using System;

public struct VehicleDamage
{
	public bool fatallyDamaged
	{
		get { return _fatallyDamaged; }
	}
	
	public void Reset()
	{
		damage = 0.0f;
		_fatallyDamaged = false;
	}

	public bool Add( Type type )
	{
		if( !allowVehicleDamage ) return false;
		
		damage += damagePerType[(int)type];
		
		if( damage < 1.0f ) return false;
		
		damage = 1.0f;
		if( fatalDamage[(int)type] ) _fatallyDamaged = true;
		
		return _fatallyDamaged;
	}
	
	public static implicit operator float( VehicleDamage d )
	{
		return d.damage;
	}
	
	public enum Type
	{
		EXPLOSION,
		FAST_WORLD_COLLISION,		// time out and death from collisions with world at high speed
		FAST_VEHICLE_COLLISION,		// time out and death from collisions with other vehicles at high speed
		SLOW_WORLD_COLLISION,		// image effect only from collisions with world at low speed
		SLOW_VEHICLE_COLLISION,		// image effect only from collisions with other vehicles at low speed
	}
	
	static private bool allowVehicleDamage = false;
	
	static private float[] damagePerType = new float[]
	{
		0.2f,
		0.1f,
		0.2f,
		0.05f,
		0.1f,
	};
	
	static private bool[] fatalDamage = new bool[]
	{
		true,
		true,
		true,
		false,
		false,
	};
	
	private float damage;
	private bool _fatallyDamaged;
}
