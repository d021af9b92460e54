using System;

// Kind of a physical system (flags). Wheeled, Aircraft and Ship ones are mechanical.
[Flags]
public enum PhysTypeSystem
{
	None = 0,
	Aircraft = 0x01,
	Wheeled = 0x02,
	Vehicle = 0x04 | Wheeled,
	Trailer = 0x08 | Wheeled,
	Ship = 0x10,
	Person = 0x20,
	CargoItem = 0x40,
}
