/*
 * Empty class marked obsolete; it holds no members or behaviour.
 */
using System;

[Obsolete]
public class MultiableStruct
{
}
