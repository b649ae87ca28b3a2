/*
 * Memberless marker for classes and structs, not inherited by derived types.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class ToStringAttribute : Attribute
{
}
