/*
 * Value-type description of a SECS message; equality compares stream, function and name.
 */
using System;

namespace BRAVANIA.SecsGem.Gem.Standards;

public readonly record struct GemMessageDef(byte Stream, byte Function, string Name) : IEquatable<GemMessageDef>
{
	public byte Stream { get; init; } = Stream;
	public byte Function { get; init; } = Function;
	public string Name { get; init; } = Name;
	/// <summary>
	/// Stream 1, Function 13 gives "S1F13".
	/// </summary>
	public string Code => $"S{Stream}F{Function}";
	public string DisplayName => Code + " " + Name;
}
