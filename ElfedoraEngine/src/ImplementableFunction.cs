/*
 * Marks methods that same-named non-public subclass methods replace through
 * Code.CallImplementation.
 */
using System;

public class ImplementableFunction : Attribute
{
}
