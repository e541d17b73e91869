/*
 * Sets how a TM1 dimension definition picks its members: by MDX expression, by subset name, or by
 * a semicolon-separated member list. Each mode clears the other two. A second method recovers a
 * managed DatabaseCallbacks object from a native pointer through a GCHandle.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal static partial class Module1
{
	internal static void ApplyMemberSelection(
		ESObjects.ESDimensionDefn defn,
		ESObjects.MemberSelectionMethod method,
		string value)
	{
		string[] members = null;
		string member = null;
		int i = 0;
		
		// Every branch casts defn to TM1DimensionDefn, so any other definition type throws
		// InvalidCastException.
		if (method == ESObjects.MemberSelectionMethod.MDX)
		{
			((ESObjects.TM1DimensionDefn)defn).Subset = "";
			((ESObjects.TM1DimensionDefn)defn).Library = null;
			((ESObjects.TM1DimensionDefn)defn).Members = new ESObjects.ESDimensionMemberList();
			((ESObjects.TM1DimensionDefn)defn).MDX = value;
		}
		else if (method == ESObjects.MemberSelectionMethod.SUBSET)
		{
			((ESObjects.TM1DimensionDefn)defn).Subset = value;
			((ESObjects.TM1DimensionDefn)defn).Library = null;
			((ESObjects.TM1DimensionDefn)defn).Members = new ESObjects.ESDimensionMemberList();
			((ESObjects.TM1DimensionDefn)defn).MDX = "";
		}
		else
		{
			((ESObjects.TM1DimensionDefn)defn).Subset = "";
			((ESObjects.TM1DimensionDefn)defn).Library = null;
			((ESObjects.TM1DimensionDefn)defn).MDX = "";
			((ESObjects.TM1DimensionDefn)defn).Members = new ESObjects.ESDimensionMemberList();
			
			char[] separators = new char[1];
			separators[0] = ';';
			
			// Example: "'A'; B;;A" splits into "'A'", " B", "" and "A". The empty piece is
			// skipped, and the duplicate A is dropped, leaving the list A, B.
			members = value.Split(separators);
			
			for (i = 0; i < members.Length; i++)
			{
				member = members[i];
				if (!string.IsNullOrEmpty(member))
				{
					char[] Quotes = new char[1];
					Quotes[0] = '\'';
					// Spaces are trimmed before quotes, so "' A '" keeps its inner spaces and
					// becomes " A ".
					member = member.Trim().Trim(Quotes);
					
					if (!((ESObjects.TM1DimensionDefn)defn).Members.Contains(member))
					{
						((ESObjects.TM1DimensionDefn)defn).Members.Add(member);
					}
				}
			}
		}
	}
	
	[SecuritySafeCritical]
	internal static unsafe DatabaseCallbacks GetDatabaseCallbacks(
		NativeHandle* ptr)
	{
		// Reads the first 64 bits at ptr as the GCHandle value.
		System.IntPtr intPtr = new System.IntPtr(*(long*)ptr);
		System.Runtime.InteropServices.GCHandle handle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (DatabaseCallbacks)handle.Target;
	}
}
