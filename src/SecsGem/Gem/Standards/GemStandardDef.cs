/*
 * Value-type record holding a standard's code, name and description, equal when all three strings
 * match.
 */
using System;

namespace BRAVANIA.SecsGem.Gem.Standards;

public readonly record struct GemStandardDef(string Code, string Name, string Description) : IEquatable<GemStandardDef>
{
	public string Code { get; init; } = Code;
	public string Name { get; init; } = Name;
	public string Description { get; init; } = Description;
}
