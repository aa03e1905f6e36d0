/*
 * Marker attribute, allowed only on classes, with no data of its own.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class PrimaryObject : Attribute
{
}
