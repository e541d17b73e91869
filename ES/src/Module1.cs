/*
 * Static helpers work on native memory reached by casting one pointer type to another and reading
 * or writing 8-byte slots. Counts come from subtracting two stored addresses and dividing by a
 * fixed stride of 464, 64, 48 or 16 bytes. Iterators keep an element pointer at offset 0; they
 * move by adding a stride and are compared by that pointer alone. The Reserve helpers take their
 * target size from the matching Calculate*Growth method. The ownership helpers pass a non-null
 * control block to gza before storing it, and the release helpers hand a reference-count base to
 * gyz. A case-insensitive comparison built on _strnicmp and a search-and-replace loop sit
 * alongside.
 */
using System.Runtime.InteropServices;
using EvviTix.ES.Definitions;
using EvviTix.ES.Objects;
using EvviTix.ES.Utils;

internal partial class Module1
{
	/// <summary>
	/// Passes _First and _Last together with the EdgeListProxy of self, cast to eg, to lxk.
	/// </summary>
	internal static unsafe void DestroyRange(Std.Native.dn* self, Std.Native.gj* _First, Std.Native.gj* _Last)
	{
		lxk(_First, _Last, EdgeListProxy((Std.Native.eg*)self));
	}

	/// <summary>
	/// The count comes from lwx applied to GetProxy(self), with a default NilTag as the second
	/// argument; the zero the local starts with is always overwritten.
	/// </summary>
	internal static unsafe ulong CountItems(Std.Native.dn* self)
	{
		ulong count = default(ulong);
		Std.Native.NilTag nil = default(Std.Native.NilTag);
		count = lwx(GetProxy((Std.Native.eg*)self), nil);
		return count;
	}

	internal static unsafe ulong CountEntries(Std.Native.dn* self)
	{
		// Subtraction binds tighter than the shift, so the byte distance between the slots read
		// through nyp and iqr is divided by 64; a distance of 192 bytes gives 3.
		return (ulong)(*(long*)nyp((Std.Native.eg*)self) - *(long*)iqr((Std.Native.eg*)self) >> 6);
	}

	internal static unsafe Std.Native.rj* GetHead(Std.Native.rf* self)
	{
		return ofy((Std.Native.StdRecord18*)self);
	}

	internal static unsafe Std.Native.rg* GetAllocator(Std.Native.rf* self)
	{
		return ofw((Std.Native.StdRecord18*)self);
	}

	internal static unsafe ulong CountNodes(Std.Native.rd* self)
	{
		// Divides by 464, the same stride TryAllocate uses to place its end slot; 1392 bytes
		// between the nyl and MemberListFirst slots gives 3, and integer division drops any
		// remainder.
		return (ulong)((*(long*)nyl((Std.Native.rf*)self) - *(long*)MemberListFirst((Std.Native.rf*)self)) / 464);
	}

	internal static unsafe Std.Native.gh* GetProxy(Std.Native.eg* self)
	{
		return ofx((Std.Native.ht*)self);
	}

	internal static unsafe ulong CountSlots(Std.Native.dn* self)
	{
		// Same formula as CountEntries but measured from EdgeListStart instead of iqr, so the two
		// results differ whenever those slots hold different addresses.
		return (ulong)(*(long*)nyp((Std.Native.eg*)self) - *(long*)EdgeListStart((Std.Native.eg*)self) >> 6);
	}

	internal static unsafe Member* FindMember(Std.Native.rd* self, Member* _First, Member* _Last, Member* _Ptr)
	{
		Member* result = isf(_First, _Last, _Ptr, MemberListProxy((Std.Native.rf*)self));
		return result;
	}

	internal static unsafe Std.Native.gj* FindPosition(Std.Native.dn* self, Std.Native.gj* _First, Std.Native.gj* _Last, Std.Native.gj* _Ptr)
	{
		Std.Native.gj* result = isg(_First, _Last, _Ptr, EdgeListProxy((Std.Native.eg*)self));
		return result;
	}

	internal static unsafe void Dispose(Std.Native.rk* self)
	{
		// Passing flags 0 means the value from iry has its member list cleared, but delete is not
		// called on it.
		DestroyAndFree(iry(self), 0u);
	}

	/// <summary>
	/// A non-null control block is given to gza before isc receives it; a null _Other_rep skips
	/// that call and goes to isc unchanged.
	/// </summary>
	internal static unsafe void AssignOwnership(Std.Native.re* self, Std.Native.rd* _Other_ptr, Std.Native._Ref_count_base* _Other_rep)
	{
		if (_Other_rep != null)
		{
			gza(_Other_rep);
		}
		isc(self, _Other_ptr, _Other_rep);
	}

	internal static unsafe Std.Native.rc* CopyAssign(Std.Native.rc* self, Std.Native.rc* _Right)
	{
		// _Right is passed through lxm before it is cast to re. Self is returned so that calls can
		// chain.
		iqg((Std.Native.re*)self, (Std.Native.re*)lxm(_Right));
		return self;
	}

	internal static unsafe Std.Native.rc* Reset(Std.Native.rc* self)
	{
		// Uses the one-argument iqg, the form CopyAssign uses with a source added.
		iqg((Std.Native.re*)self);
		return self;
	}

	/// <summary>
	/// The list is always cleared, and only bit 0 of flags decides whether delete also runs with a
	/// size of 24. Flags 1 or 3 free the storage; flags 0 or 2 do not. The pointer is returned in
	/// both cases, so after a freeing call it must not be used.
	/// </summary>
	internal static unsafe void* DestroyAndFree(Std.Native.rd* self, uint flags)
	{
		ClearMemberList(self);
		if ((flags & 1) != 0)
		{
			delete(self, 24uL);
		}
		return self;
	}

	internal static unsafe void AssignShared(Std.Native.rc* self, Std.Native.rd* _Px, Std.Native._Ref_count_base* _Rx)
	{
		isc((Std.Native.re*)self, _Px, _Rx);
		IgnoreArguments(_Px, _Rx);
	}

	internal static unsafe void ReleaseRef(Std.Native.rk* self)
	{
		// Casts self to the standard-library reference-count base and passes it to gyz;
		// ReleaseControl, ReleaseControlBlock and ReleaseStateBlock do the same for their own
		// types.
		gyz((Std.Native._Ref_count_base*)self);
	}

	/// <summary>
	/// All three slots are zeroed before anything is checked, so a zero capacity returns false and
	/// leaves them zero. When MemberListCapacity is below the request, irb is called and the slots
	/// stay zero. Otherwise lwv supplies the start, the second slot copies it and the third is set
	/// to start + _Capacity * 464. Both nonzero branches report true. Example: capacity 3 puts the
	/// third slot 1392 bytes past the start.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool TryAllocate(Std.Native.rd* self, ulong _Capacity)
	{
		*(long*)MemberListStart((Std.Native.rf*)self) = 0L;
		*(long*)iqi((Std.Native.rf*)self) = 0L;
		*(long*)iqh((Std.Native.rf*)self) = 0L;
		bool result;
		if (_Capacity == 0L)
		{
			result = false;
		}
		else
		{
			if (MemberListCapacity(self) < _Capacity)
			{
				irb(self);
			}
			else
			{
				*(long*)MemberListStart((Std.Native.rf*)self) = lwv(MemberListProxy((Std.Native.rf*)self), _Capacity);
				*(long*)iqi((Std.Native.rf*)self) = *(long*)MemberListStart((Std.Native.rf*)self);
				*(long*)iqh((Std.Native.rf*)self) = *(long*)MemberListStart((Std.Native.rf*)self) + (long)_Capacity * 464L;
			}
			result = true;
		}
		return result;
	}

	internal static unsafe Std.Native.rb* GetBeginIterator(Std.Native.rd* self, Std.Native.rb* iterator)
	{
		// The begin iterator takes its element pointer from the slot read through nym, while
		// GetEndIterator reads MemberListFirst; both attach GetHead(self) as the container.
		InitIterator(iterator, (Member*)(*(long*)nym((Std.Native.rf*)self)), (Std.Native._Container_base0*)GetHead((Std.Native.rf*)self));
		return iterator;
	}

	internal static unsafe Std.Native.rb* GetEndIterator(Std.Native.rd* self, Std.Native.rb* iterator)
	{
		InitIterator(iterator, (Member*)(*(long*)MemberListFirst((Std.Native.rf*)self)), (Std.Native._Container_base0*)GetHead((Std.Native.rf*)self));
		return iterator;
	}

	internal static unsafe Std.Native.rb* InitIterator(Std.Native.rb* self, Member* _Parg, Std.Native._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		lmr((Std.Native._Iterator_base0*)self, _Pvector);
		return self;
	}

	internal static unsafe Std.Native.rf* ConstructWithAllocator(Std.Native.rf* self, Std.Native.rg* _Al)
	{
		Std.Native._One_then_variadic_args_t v = default(Std.Native._One_then_variadic_args_t);
		// Builds self with a default _One_then_variadic_args_t tag and the allocator passed
		// through lxu.
		lxv((Std.Native.StdRecord18*)self, v, lxu(_Al));
		return self;
	}

	internal static unsafe Member* FindPointer(Std.Native.rd* self, Std.Native.rb _First, Std.Native.rb _Last, Member* _Ptr)
	{
		Member* result = ist(_First, _Last, _Ptr, MemberListProxy((Std.Native.rf*)self));
		return result;
	}

	internal static unsafe Member* GetIteratorTarget(Std.Native.rb* self)
	{
		return (Member*)(*(long*)self);
	}

	/// <summary>
	/// The limit for _strnicmp is the longer of the two strlen values, so the comparison runs to
	/// the end of the longer string. Example: "abc" against "ABCD" gives a limit of 4; the first
	/// three characters match ignoring case, then the terminator is compared with 'd', so the
	/// result is negative. Strings that match ignoring case give 0. Both arguments must be non-null
	/// and null-terminated.
	/// </summary>
	internal static unsafe int CompareStringsIgnoreCase(sbyte* s1, sbyte* s2)
	{
		ulong maxLength = 0uL;
		maxLength = ((strlen(s1) <= strlen(s2)) ? strlen(s2) : strlen(s1));
		return _strnicmp(s1, s2, maxLength);
	}

	/// <summary>
	/// The search starts at position 0. Each time ldo returns a position other than ulong.MaxValue,
	/// lys is called there with ldp(search) and replace. The next search then starts ldp(replace)
	/// further on, so a hit at 4 with ldp(replace) equal to 3 resumes at 7.
	/// </summary>
	internal static unsafe void ReplaceAll(Std.Native.ao* str, Std.Native.ao* search, Std.Native.ao* replace)
	{
		ulong position = 0uL;
		while (true)
		{
			position = ldo(str, search, position);
			// ulong.MaxValue is the only value that ends the loop.
			if (position == ulong.MaxValue)
			{
				break;
			}
			lys(str, position, ldp(search), replace);
			position += ldp(replace);
		}
	}

	internal static unsafe double VariantToDouble(Variant* self)
	{
		double result = iun(self);
		return result;
	}

	internal static unsafe void ReleaseDefinition(Std.Native.ro* self)
	{
		// A null head calls nothing; otherwise iwh receives the allocator and the head, which is
		// looked up a second time.
		if (GetSubsetDefnHead(self) != null)
		{
			iwh(GetSubsetDefnAllocator((Std.Native.rt*)self), GetSubsetDefnHead(self));
		}
	}

	/// <summary>
	/// Same pattern as ReleaseDefinition: a null head skips iwj.
	/// </summary>
	internal static unsafe void ReleaseSubset(Std.Native.rp* self)
	{
		if (GetSubsetHead(self) != null)
		{
			iwj(GetSubsetAllocator((Std.Native.ru*)self), GetSubsetHead(self));
		}
	}

	internal static unsafe Subset* GetSubset(Std.Native.bc* self)
	{
		return GetSubsetPtr((Std.Native.rv*)self);
	}

	internal static unsafe void DestroySubset(Std.Native.bc* self)
	{
		ivz((Std.Native.rv*)self);
	}

	internal static unsafe Std.Native.bc* AssignSubset(Std.Native.bc* self, Std.Native.bc* _Other)
	{
		// iwb runs on self first, the one step ResetSubset performs, and only then does iyp copy
		// from _Other.
		iwb((Std.Native.rv*)self);
		iyp((Std.Native.rv*)self, (Std.Native.rv*)_Other);
		return self;
	}

	internal static unsafe Std.Native.bc* ResetSubset(Std.Native.bc* self)
	{
		iwb((Std.Native.rv*)self);
		return self;
	}

	/// <summary>
	/// Negation of IsEqualIter, which compares only the pointer at offset 0.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotEqualIter(Std.Native.bp* self, Std.Native.bp* _Right)
	{
		return !IsEqualIter(self, _Right);
	}

	internal static unsafe Std.Native.rq* IncrementIterator(Std.Native.rq* self)
	{
		// Casts self to bp and advances it with AdvanceIter, then returns self so the moved
		// iterator can be used directly.
		AdvanceIter((Std.Native.bp*)self);
		return self;
	}

	internal static unsafe Std.Native.bd* GetIteratorValue(Std.Native.rq* self)
	{
		return (Std.Native.bd*)DerefIter((Std.Native.bp*)self);
	}

	/// <summary>
	/// Negation of IsEqualRange.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotEqualRange(Std.Native.bm* self, Std.Native.bm* _Right)
	{
		return !IsEqualRange(self, _Right);
	}

	internal static unsafe Std.Native.rr* AdvanceIterator(Std.Native.rr* self)
	{
		AdvanceRange((Std.Native.bm*)self);
		return self;
	}

	internal static unsafe Std.Native.ba* DereferenceIter(Std.Native.rr* self)
	{
		return (Std.Native.ba*)DerefRange((Std.Native.bm*)self);
	}

	internal static unsafe Std.Native.rr* InitBeginIterator(Std.Native.dj* self, Std.Native.rr* iterator)
	{
		// Begin uses the pointer read through hhq, InitEndIterator the one read through
		// GetBaSlots; both use GetSetSentinel as the container.
		InsertRange(iterator, (Std.Native.ba*)(*(long*)hhq((Std.Native.fk*)self)), (Std.Native._Container_base0*)GetSetSentinel((Std.Native.fk*)self));
		return iterator;
	}

	internal static unsafe Std.Native.rr* InitEndIterator(Std.Native.dj* self, Std.Native.rr* iterator)
	{
		InsertRange(iterator, (Std.Native.ba*)(*(long*)GetBaSlots((Std.Native.fk*)self)), (Std.Native._Container_base0*)GetSetSentinel((Std.Native.fk*)self));
		return iterator;
	}

	internal static unsafe Std.Native.dj* InitContainer(Std.Native.dj* self)
	{
		InitSubsetList((Std.Native.fk*)self);
		return self;
	}

	internal static unsafe Member* GetMember(Std.Native.ba* self)
	{
		// GetAttrMember reads the same pointer through the same path.
		return (Member*)GetMemberPtr((Std.Native.fl*)self);
	}

	internal static unsafe SubsetDefn* GetSubsetDefinition(Std.Native.az* self)
	{
		return (SubsetDefn*)GetSubsetDefnPtr((Std.Native.rw*)self);
	}

	internal static unsafe void DestroySubsetDefn(Std.Native.az* self)
	{
		iwc((Std.Native.rw*)self);
	}

	/// <summary>
	/// iwe runs on self before iyq copies from _Other, the same order AssignSubset uses.
	/// </summary>
	internal static unsafe Std.Native.az* AssignSubsetDefn(Std.Native.az* self, Std.Native.az* _Other)
	{
		iwe((Std.Native.rw*)self);
		iyq((Std.Native.rw*)self, (Std.Native.rw*)_Other);
		return self;
	}

	/// <summary>
	/// The second parameter is not read; only iwe runs.
	/// </summary>
	internal static unsafe Std.Native.az* ResetSubsetDefn(Std.Native.az* self, void* unused)
	{
		iwe((Std.Native.rw*)self);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotEqualAttrDefnIter(Std.Native.bn* self, Std.Native.bn* _Right)
	{
		return !IsEqualAttrIter(self, _Right);
	}

	internal static unsafe Std.Native.rs* AdvanceAttrDefn(Std.Native.rs* self)
	{
		AdvanceAttrIter((Std.Native.bn*)self);
		return self;
	}

	internal static unsafe AttributeDefn* GetAttributeDefn(Std.Native.rs* self)
	{
		return (AttributeDefn*)DerefAttrIter((Std.Native.bn*)self);
	}

	internal static unsafe AttributeDefn* GetAttributeAt(Std.Native.dk* self, ulong _Pos)
	{
		// Reads the base pointer from the GetAttributeDefnSlots slot and adds _Pos * 64 bytes, so
		// _Pos 2 gives base + 128. The address is computed directly, so _Pos must stay within the
		// stored elements.
		return (AttributeDefn*)(*(long*)GetAttributeDefnSlots((Std.Native.fp*)self) + (long)(_Pos * 64));
	}

	internal static unsafe Std.Native.rs* BeginAttributeDefn(Std.Native.dk* self, Std.Native.rs* iterator)
	{
		// Begin uses the pointer read through hic. EndAttributeDefn uses GetAttributeDefnSlots,
		// the same base GetAttributeAt indexes from.
		InsertAttrDefn(iterator, (AttributeDefn*)(*(long*)hic((Std.Native.fp*)self)), (Std.Native._Container_base0*)GetAttributeSentinel((Std.Native.fp*)self));
		return iterator;
	}

	internal static unsafe Std.Native.rs* EndAttributeDefn(Std.Native.dk* self, Std.Native.rs* iterator)
	{
		InsertAttrDefn(iterator, (AttributeDefn*)(*(long*)GetAttributeDefnSlots((Std.Native.fp*)self)), (Std.Native._Container_base0*)GetAttributeSentinel((Std.Native.fp*)self));
		return iterator;
	}

	internal static unsafe Std.Native.dk* InitAttributeDefns(Std.Native.dk* self)
	{
		InitMemberDefnList((Std.Native.fp*)self);
		return self;
	}

	internal static unsafe MemberDefn* GetMemberDefnAt(Std.Native.dl* self, ulong _Pos)
	{
		// Uses a 48-byte stride from the GetMemberDefnSlots base, so _Pos 3 gives base + 144. The
		// same 48 divides the distance in GetMemberDefnCount2 and GetMemberDefnListSize.
		return (MemberDefn*)(*(long*)GetMemberDefnSlots((Std.Native.fs*)self) + (long)(_Pos * 48));
	}

	internal static unsafe Std.Native.dl* InitMemberDefns(Std.Native.dl* self)
	{
		InitMemberDefnVector((Std.Native.fs*)self);
		return self;
	}

	internal static unsafe Std.Native.rq* BeginAttribute(Std.Native.dm* self, Std.Native.rq* iterator)
	{
		// Begin uses the pointer read through hhn and EndAttribute the one read through
		// GetBdSlots, both with GetNodeSentinel as the container.
		InsertIter(iterator, (Std.Native.bd*)(*(long*)hhn((Std.Native.fh*)self)), (Std.Native._Container_base0*)GetNodeSentinel((Std.Native.fh*)self));
		return iterator;
	}

	internal static unsafe Std.Native.rq* EndAttribute(Std.Native.dm* self, Std.Native.rq* iterator)
	{
		InsertIter(iterator, (Std.Native.bd*)(*(long*)GetBdSlots((Std.Native.fh*)self)), (Std.Native._Container_base0*)GetNodeSentinel((Std.Native.fh*)self));
		return iterator;
	}

	internal static unsafe Std.Native.dm* InitAttributes(Std.Native.dm* self)
	{
		InitAttributeList((Std.Native.fh*)self);
		return self;
	}

	internal static unsafe Attribute* GetAttribute(Std.Native.bd* self)
	{
		return (Attribute*)GetAttributePtr((Std.Native.ee*)self);
	}

	internal static unsafe Std.Native.rm* GetSubsetDefnAllocator(Std.Native.rt* self)
	{
		return lyt((Std.Native.rx*)self);
	}

	internal static unsafe Std.Native.rn* GetSubsetAllocator(Std.Native.ru* self)
	{
		return lyu((Std.Native.ry*)self);
	}

	internal static unsafe Subset* GetSubsetPtr(Std.Native.rv* self)
	{
		// GetSubsetPtr, GetSubsetDefnPtr and GetAttributePtr each treat the first 8 bytes of self
		// as the stored pointer.
		return (Subset*)(*(long*)self);
	}

	internal static unsafe SubsetDefn* GetSubsetDefnPtr(Std.Native.rw* self)
	{
		return (SubsetDefn*)(*(long*)self);
	}

	internal static unsafe Attribute* GetAttributePtr(Std.Native.ee* self)
	{
		return (Attribute*)(*(long*)self);
	}

	internal static unsafe SubsetDefn* GetSubsetDefnHead(Std.Native.ro* self)
	{
		// Reads the slot returned by GetSubsetDefnSlot, while ReleaseSubsetDefnHead zeroes the
		// slot from GetSubsetDefnHolder.
		return (SubsetDefn*)(*(long*)GetSubsetDefnSlot((Std.Native.rt*)self));
	}

	internal static unsafe Subset* GetSubsetHead(Std.Native.rp* self)
	{
		return (Subset*)(*(long*)GetSubsetSlot((Std.Native.ru*)self));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEqualIter(Std.Native.bp* self, Std.Native.bp* _Right)
	{
		NoOpIterAssign(self, _Right);
		// Only the 8-byte pointer at offset 0 is compared; whatever the init helpers stored after
		// it plays no part.
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe Std.Native.bp* AdvanceIter(Std.Native.bp* self)
	{
		*(long*)self = *(long*)self + 16L;
		return self;
	}

	internal static unsafe Std.Native.bd* DerefIter(Std.Native.bp* self)
	{
		return (Std.Native.bd*)(*(long*)self);
	}

	internal static unsafe Std.Native.rq* InsertIter(Std.Native.rq* self, Std.Native.bd* _Parg, Std.Native._Container_base0* _Pvector)
	{
		InitPointerIterator((Std.Native.bp*)self, _Parg, _Pvector);
		return self;
	}

	internal static unsafe Std.Native.fh* InitAttributeList(Std.Native.fh* self)
	{
		Std.Native._Zero_then_variadic_args_t v = default(Std.Native._Zero_then_variadic_args_t);
		// Builds the hc view of self with a default _Zero_then_variadic_args_t tag;
		// InitSubsetList, InitMemberDefnList and InitMemberDefnVector follow the same pattern.
		lzh((Std.Native.hc*)self, v);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEqualRange(Std.Native.bm* self, Std.Native.bm* _Right)
	{
		NoOpRangeAssign(self, _Right);
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe Std.Native.bm* AdvanceRange(Std.Native.bm* self)
	{
		*(long*)self = *(long*)self + 16L;
		return self;
	}

	internal static unsafe Std.Native.ba* DerefRange(Std.Native.bm* self)
	{
		return (Std.Native.ba*)(*(long*)self);
	}

	internal static unsafe Std.Native.rr* InsertRange(Std.Native.rr* self, Std.Native.ba* _Parg, Std.Native._Container_base0* _Pvector)
	{
		InitSetIterator((Std.Native.bm*)self, _Parg, _Pvector);
		return self;
	}

	internal static unsafe Std.Native.fk* InitSubsetList(Std.Native.fk* self)
	{
		Std.Native._Zero_then_variadic_args_t v = default(Std.Native._Zero_then_variadic_args_t);
		lzi((Std.Native.he*)self, v);
		return self;
	}

	internal static unsafe Member* GetMemberPtr(Std.Native.fl* self)
	{
		return (Member*)(*(long*)self);
	}

	internal static unsafe void NoOpCopy(Std.Native.dj* self, Std.Native.ba* first, Std.Native.ba* last)
	{
	}

	internal static unsafe void ReserveSubsets(Std.Native.dj* self, ulong _Count)
	{
		// Does nothing when GetSubsetCount already reaches _Count. Otherwise hkp is called first
		// if CountSetNodes minus GetBaListCount is below _Count. ixr then gets the target from
		// CalculateSubsetGrowth for GetBaListCount + _Count, so a list count of 4 and _Count 6 ask
		// for at least 10.
		if (GetSubsetCount(self) < _Count)
		{
			if (CountSetNodes(self) - GetBaListCount(self) < _Count)
			{
				hkp(self);
			}
			ixr(self, CalculateSubsetGrowth(self, GetBaListCount(self) + _Count));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsInSubsetRange(Std.Native.dj* self, Std.Native.ba* _Ptr)
	{
		// True only when _Ptr is at or after the address from GetSetSlot and strictly before the
		// one from nvl, both passed through lks; a pointer equal to the upper address is outside.
		bool result = _Ptr < lks(*(long*)nvl((Std.Native.fk*)self)) && lks(*(long*)GetSetSlot((Std.Native.fk*)self)) <= _Ptr;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEqualAttrIter(Std.Native.bn* self, Std.Native.bn* _Right)
	{
		NoOpAttrIterAssign(self, _Right);
		return *(long*)self == *(long*)_Right;
	}

	internal static unsafe Std.Native.bn* AdvanceAttrIter(Std.Native.bn* self)
	{
		*(long*)self = *(long*)self + 64L;
		return self;
	}

	internal static unsafe AttributeDefn* DerefAttrIter(Std.Native.bn* self)
	{
		return (AttributeDefn*)(*(long*)self);
	}

	internal static unsafe Std.Native.rs* InsertAttrDefn(Std.Native.rs* self, AttributeDefn* _Parg, Std.Native._Container_base0* _Pvector)
	{
		InitAttributeIterator((Std.Native.bn*)self, _Parg, _Pvector);
		return self;
	}

	internal static unsafe Std.Native.fp* InitMemberDefnList(Std.Native.fp* self)
	{
		Std.Native._Zero_then_variadic_args_t v = default(Std.Native._Zero_then_variadic_args_t);
		lzj((Std.Native.StdRecord06*)self, v);
		return self;
	}

	internal static unsafe void NoOpAttrDefnAssign(Std.Native.dk* self, AttributeDefn* first, AttributeDefn* last)
	{
	}

	internal static unsafe void ReserveAttributeDefns2(Std.Native.dk* self, ulong _Count)
	{
		// Same steps as ReserveSubsets, using the attribute-definition counts, hkw, ixv and
		// CalculateAttrDefnGrowth.
		if (GetAttrDefnCount(self) < _Count)
		{
			if (CountAttributeNodes(self) - GetAttributeDefnCount(self) < _Count)
			{
				hkw(self);
			}
			ixv(self, CalculateAttrDefnGrowth(self, GetAttributeDefnCount(self) + _Count));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsInAttributeDefnRange(Std.Native.dk* self, AttributeDefn* _Ptr)
	{
		// Same half-open check: the lower bound comes from GetAttributeSlot and the upper from
		// nvo, both through lkt.
		bool result = _Ptr < lkt(*(long*)nvo((Std.Native.fp*)self)) && lkt(*(long*)GetAttributeSlot((Std.Native.fp*)self)) <= _Ptr;
		return result;
	}

	internal static unsafe Std.Native.fs* InitMemberDefnVector(Std.Native.fs* self)
	{
		Std.Native._Zero_then_variadic_args_t v = default(Std.Native._Zero_then_variadic_args_t);
		lzk((Std.Native.StdRecord08*)self, v);
		return self;
	}

	internal static unsafe void NoOpMemberDefnAssign(Std.Native.dl* self, MemberDefn* first, MemberDefn* last)
	{
	}

	internal static unsafe void ReserveMemberDefns2(Std.Native.dl* self, ulong _Count)
	{
		// Same steps as ReserveSubsets, using the member-definition counts, hld, ixy and
		// CalculateMemberDefnGrowth.
		if (GetMemberDefnCount2(self) < _Count)
		{
			if (CountMemberNodes(self) - GetMemberDefnCount(self) < _Count)
			{
				hld(self);
			}
			ixy(self, CalculateMemberDefnGrowth(self, GetMemberDefnCount(self) + _Count));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsInMemberDefnRange(Std.Native.dl* self, MemberDefn* _Ptr)
	{
		bool result = _Ptr < lku(*(long*)nvr((Std.Native.fs*)self)) && lku(*(long*)GetMemberSlot((Std.Native.fs*)self)) <= _Ptr;
		return result;
	}

	internal static unsafe void NoOpAttributeAssign(Std.Native.dm* self, Std.Native.bd* first, Std.Native.bd* last)
	{
	}

	internal static unsafe void ReserveAttributes(Std.Native.dm* self, ulong _Count)
	{
		// Same steps as ReserveSubsets, using GetAttributeCount, GetLookupCount, hlg, iyb and
		// CalculateAttributeGrowth.
		if (GetAttributeCount(self) < _Count)
		{
			if (CountPointerNodes(self) - GetLookupCount(self) < _Count)
			{
				hlg(self);
			}
			iyb(self, CalculateAttributeGrowth(self, GetLookupCount(self) + _Count));
		}
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsInAttributeRange(Std.Native.dm* self, Std.Native.bd* _Ptr)
	{
		// Half-open check with bounds from GetNodeSlot and nvi, both through lkv.
		bool result = _Ptr < lkv(*(long*)nvi((Std.Native.fh*)self)) && lkv(*(long*)GetNodeSlot((Std.Native.fh*)self)) <= _Ptr;
		return result;
	}

	internal static unsafe SubsetDefn** GetSubsetDefnSlot(Std.Native.rt* self)
	{
		return lyv((Std.Native.rx*)self);
	}

	internal static unsafe Subset** GetSubsetSlot(Std.Native.ru* self)
	{
		return lyw((Std.Native.ry*)self);
	}

	internal static unsafe void NoOpIterAssign(Std.Native.bp* self, Std.Native.bp* other)
	{
	}

	internal static unsafe void NoOpRangeAssign(Std.Native.bm* self, Std.Native.bm* other)
	{
	}

	internal static unsafe ulong CalculateSubsetGrowth(Std.Native.dj* self, ulong _Count)
	{
		ulong result = GetSubsetListSize(self);
		// Proposes 1.5 times the current size when CountSetNodes minus half the size is still at
		// least the size, and 0 otherwise; the larger of that and _Count is returned. Example:
		// size 10 with CountSetNodes 100 proposes 15, so _Count 12 returns 15 and _Count 20
		// returns 20. With CountSetNodes 12, the check 12 - 5 < 10 fails, giving 0, so _Count is
		// returned. Size 0 also yields _Count.
		ulong growth = (ulong)((CountSetNodes(self) - result / 2 >= result) ? ((long)(result + result / 2)) : 0);
		result = growth;
		if (result < _Count)
		{
			result = _Count;
		}
		return result;
	}

	internal static unsafe ulong GetSubsetCount(Std.Native.dj* self)
	{
		// The shift by 4 applies after the subtraction, so 80 bytes between the nwd and nvl slots
		// gives 5; GetSubsetListSize measures from GetSetSlot instead of nvl.
		ulong result = (ulong)(*(long*)nwd((Std.Native.fk*)self) - *(long*)nvl((Std.Native.fk*)self) >> 4);
		return result;
	}

	internal static unsafe void NoOpAttrIterAssign(Std.Native.bn* self, Std.Native.bn* other)
	{
	}

	internal static unsafe ulong CalculateAttrDefnGrowth(Std.Native.dk* self, ulong _Count)
	{
		ulong result = GetAttrDefnListSize(self);
		// Same rule as CalculateSubsetGrowth; size 7 proposes 7 + 3 = 10 because 7 / 2 truncates
		// to 3.
		ulong growth = (ulong)((CountAttributeNodes(self) - result / 2 >= result) ? ((long)(result + result / 2)) : 0);
		result = growth;
		if (result < _Count)
		{
			result = _Count;
		}
		return result;
	}

	internal static unsafe ulong GetAttrDefnCount(Std.Native.dk* self)
	{
		// The shift by 6 divides by 64, the step AdvanceAttrIter takes.
		ulong result = (ulong)(*(long*)nwf((Std.Native.fp*)self) - *(long*)nvo((Std.Native.fp*)self) >> 6);
		return result;
	}

	internal static unsafe ulong CalculateMemberDefnGrowth(Std.Native.dl* self, ulong _Count)
	{
		ulong result = GetMemberDefnListSize(self);
		// Same rule as CalculateSubsetGrowth, using GetMemberDefnListSize and CountMemberNodes.
		ulong growth = (ulong)((CountMemberNodes(self) - result / 2 >= result) ? ((long)(result + result / 2)) : 0);
		result = growth;
		if (result < _Count)
		{
			result = _Count;
		}
		return result;
	}

	internal static unsafe ulong GetMemberDefnCount2(Std.Native.dl* self)
	{
		// Because 48 is not a power of two, this divides rather than shifts; 96 bytes gives 2.
		ulong result = (ulong)((*(long*)nwh((Std.Native.fs*)self) - *(long*)nvr((Std.Native.fs*)self)) / 48);
		return result;
	}

	internal static unsafe ulong CalculateAttributeGrowth(Std.Native.dm* self, ulong _Count)
	{
		ulong result = GetAttributeListSize(self);
		// Same rule as CalculateSubsetGrowth, using GetAttributeListSize and CountPointerNodes.
		ulong growth = (ulong)((CountPointerNodes(self) - result / 2 >= result) ? ((long)(result + result / 2)) : 0);
		result = growth;
		if (result < _Count)
		{
			result = _Count;
		}
		return result;
	}

	internal static unsafe ulong GetAttributeCount(Std.Native.dm* self)
	{
		ulong result = (ulong)(*(long*)nwb((Std.Native.fh*)self) - *(long*)nvi((Std.Native.fh*)self) >> 4);
		return result;
	}

	internal static unsafe ulong GetSubsetListSize(Std.Native.dj* self)
	{
		// Measured from the GetSetSlot address, the lower bound IsInSubsetRange checks, up to the
		// nwd address.
		ulong result = (ulong)(*(long*)nwd((Std.Native.fk*)self) - *(long*)GetSetSlot((Std.Native.fk*)self) >> 4);
		return result;
	}

	internal static unsafe ulong GetAttrDefnListSize(Std.Native.dk* self)
	{
		ulong result = (ulong)(*(long*)nwf((Std.Native.fp*)self) - *(long*)GetAttributeSlot((Std.Native.fp*)self) >> 6);
		return result;
	}

	internal static unsafe ulong GetMemberDefnListSize(Std.Native.dl* self)
	{
		ulong result = (ulong)((*(long*)nwh((Std.Native.fs*)self) - *(long*)GetMemberSlot((Std.Native.fs*)self)) / 48);
		return result;
	}

	internal static unsafe ulong GetAttributeListSize(Std.Native.dm* self)
	{
		ulong result = (ulong)(*(long*)nwb((Std.Native.fh*)self) - *(long*)GetNodeSlot((Std.Native.fh*)self) >> 4);
		return result;
	}

	internal static unsafe Std.Native.az* AssignSubsetDefnFrom(Std.Native.az* self, Std.Native.ro* _Right)
	{
		iwe((Std.Native.rw*)self);
		// Arguments are evaluated left to right, so ReleaseSubsetDefnHead zeroes _Right's holder
		// slot before the allocator is copied by value. izi receives the detached pointer and that
		// copy after iwe has already cleared self.
		izi(self, ReleaseSubsetDefnHead(_Right), *GetSubsetDefnAllocator((Std.Native.rt*)_Right));
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullSubsetDefn(Std.Native.az* _Left, void* unused)
	{
		// The second parameter is not read; the result is true exactly when the stored SubsetDefn
		// pointer is null.
		bool result = GetSubsetDefnValue(_Left) == null;
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotEqualMemberPtr(Std.Native.ba* _Left, void* _Right)
	{
		// IsNullAttribute ignores _Right, so the result is true when the Member pointer stored in
		// _Left is non-null.
		return !IsNullAttribute(_Left, _Right);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNotNullSubsetDefn(Std.Native.az* _Left, void* _Right)
	{
		return !IsNullSubsetDefn(_Left, _Right);
	}

	internal static unsafe Std.Native.ba* FindSubsetPtr(Std.Native.dj* self, Std.Native.ba* _First, Std.Native.ba* _Last, Std.Native.ba* _Ptr)
	{
		// Forwards the range and target with the set allocator to izm; FindAttrDefnPtr,
		// FindMemberDefnPtr and FindAttributePtr do the same with izn, izo and izp.
		Std.Native.ba* result = izm(_First, _Last, _Ptr, GetSetAllocator((Std.Native.fk*)self));
		return result;
	}

	internal static unsafe AttributeDefn* FindAttrDefnPtr(Std.Native.dk* self, AttributeDefn* _First, AttributeDefn* _Last, AttributeDefn* _Ptr)
	{
		AttributeDefn* result = izn(_First, _Last, _Ptr, GetAttributeAllocator((Std.Native.fp*)self));
		return result;
	}

	internal static unsafe MemberDefn* FindMemberDefnPtr(Std.Native.dl* self, MemberDefn* _First, MemberDefn* _Last, MemberDefn* _Ptr)
	{
		MemberDefn* result = izo(_First, _Last, _Ptr, GetMemberAllocator((Std.Native.fs*)self));
		return result;
	}

	internal static unsafe Std.Native.bd* FindAttributePtr(Std.Native.dm* self, Std.Native.bd* _First, Std.Native.bd* _Last, Std.Native.bd* _Ptr)
	{
		Std.Native.bd* result = izp(_First, _Last, _Ptr, GetNodeAllocator((Std.Native.fh*)self));
		return result;
	}

	internal static unsafe void AssignSubsetOwnership(Std.Native.rv* self, Subset* _Other_ptr, Std.Native._Ref_count_base* _Other_rep)
	{
		// A non-null control block goes to gza before izc stores the pair;
		// AssignSubsetDefnOwnership does the same with ize.
		if (_Other_rep != null)
		{
			gza(_Other_rep);
		}
		izc(self, _Other_ptr, _Other_rep);
	}

	internal static unsafe void AssignSubsetDefnOwnership(Std.Native.rw* self, SubsetDefn* _Other_ptr, Std.Native._Ref_count_base* _Other_rep)
	{
		if (_Other_rep != null)
		{
			gza(_Other_rep);
		}
		ize(self, _Other_ptr, _Other_rep);
	}

	internal static unsafe SubsetDefn* ReleaseSubsetDefnHead(Std.Native.ro* self)
	{
		SubsetDefn* result = default(SubsetDefn*);
		// The head is read before its holder slot is zeroed, so the returned value is the pointer
		// held before the call; a null head returns null.
		SubsetDefn* ptr = GetSubsetDefnHead(self);
		*(long*)GetSubsetDefnHolder((Std.Native.rt*)self) = 0L;
		result = ptr;
		return result;
	}

	internal static unsafe void CopySubsetAssign(Std.Native.bc* self, Std.Native.bc* _Other)
	{
		izd((Std.Native.rv*)self, (Std.Native.rv*)_Other);
	}

	internal static unsafe SubsetDefn* GetSubsetDefnValue(Std.Native.az* self)
	{
		return (SubsetDefn*)GetSubsetDefnPtr((Std.Native.rw*)self);
	}

	internal static unsafe Std.Native.az* AssignSubsetDefnCopy(Std.Native.az* self, Std.Native.az* _Right)
	{
		// _Right passes through lzp before the two-argument iwe; ClearSubsetDefn and
		// ResetSubsetDefn use the one-argument form.
		iwe((Std.Native.rw*)self, (Std.Native.rw*)lzp(_Right));
		return self;
	}

	internal static unsafe Std.Native.az* ClearSubsetDefn(Std.Native.az* self)
	{
		iwe((Std.Native.rw*)self);
		return self;
	}

	internal static unsafe Std.Native.bd* AssignAttributeCopy(Std.Native.bd* self, Std.Native.bd* _Right)
	{
		// _Right passes through lzq before the two-argument hjs; ResetAttribute uses the
		// one-argument form.
		hjs((Std.Native.ee*)self, (Std.Native.ee*)lzq(_Right));
		return self;
	}

	internal static unsafe Std.Native.bd* ResetAttribute(Std.Native.bd* self)
	{
		hjs((Std.Native.ee*)self);
		return self;
	}

	internal static unsafe SubsetDefn** GetSubsetDefnHolder(Std.Native.rt* self)
	{
		return ogc((Std.Native.rx*)self);
	}

	internal static unsafe Std.Native.bc* AssignSubsetFrom(Std.Native.bc* self, Std.Native.rp* _Right)
	{
		iwb((Std.Native.rv*)self);
		// Same order as AssignSubsetDefnFrom: iwb clears self, then ReleaseSubsetHead detaches
		// _Right's head before its allocator is copied for jac.
		jac(self, ReleaseSubsetHead(_Right), *GetSubsetAllocator((Std.Native.ru*)_Right));
		return self;
	}

	internal static unsafe void AssignSubsetDefnShared(Std.Native.az* self, SubsetDefn* _Px, Std.Native._Ref_count_base* _Rx)
	{
		// ize stores the pair before IgnoreArguments receives the same values;
		// AssignAttributeShared follows this order with hsz.
		ize((Std.Native.rw*)self, _Px, _Rx);
		IgnoreArguments(_Px, _Rx);
	}

	internal static unsafe void AssignAttributeShared(Std.Native.bd* self, Attribute* _Px, Std.Native._Ref_count_base* _Rx)
	{
		hsz((Std.Native.ee*)self, _Px, _Rx);
		IgnoreArguments(_Px, _Rx);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsNullAttribute(Std.Native.ba* _Left, void* unused)
	{
		// The second parameter is not read; the result depends only on the offset-0 pointer that
		// GetAttrMember returns.
		bool result = GetAttrMember(_Left) == null;
		return result;
	}

	internal static unsafe void ReleaseControl(Std.Native.rz* self)
	{
		gyz((Std.Native._Ref_count_base*)self);
	}

	internal static unsafe void ReleaseControlBlock(Std.Native.kb* self)
	{
		gyz((Std.Native._Ref_count_base*)self);
	}

	internal static unsafe Subset* ReleaseSubsetHead(Std.Native.rp* self)
	{
		Subset* result = default(Subset*);
		Subset* ptr = GetSubsetHead(self);
		*(long*)ResolveSubsetPointers((Std.Native.ru*)self) = 0L;
		result = ptr;
		return result;
	}

	internal static unsafe Member* GetAttrMember(Std.Native.ba* self)
	{
		return (Member*)GetMemberPtr((Std.Native.fl*)self);
	}

	internal static unsafe void ReleaseStateBlock(Std.Native.sa* self)
	{
		gyz((Std.Native._Ref_count_base*)self);
	}
}
