/*
 * Wraps native TM1 API calls, reached through the _dll-prefixed members, in C# methods that take
 * pool, object and property handles. Plain ints and strings are first turned into values in the
 * given pool with TM1ValIndex or TM1ValString. A failure is rethrown as a new Exception carrying
 * the caught message and its inner exception. The plain variants either turn a native error handle
 * into zero or throw on it, while the Fast variants return whatever the native call gives. Handles
 * live in value pools: TM1ValPoolCreate makes one tied to hConnectUser, and the caller must pass
 * it to TM1ValPoolDestroy, as the two view loaders at the end do in finally blocks.
 */
#region Namespaces

using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using RenneNia;
using ESObjects;

#endregion

namespace TM1APINet
{
    public partial class TM1APINetManager
    {
        //////////////////////  C# WRAPPERS FOR API'S /////////////////////
        #region API Wrappers

        // Most fo these do not have documentation as they replicate the API CALL
        private int TM1ObjectPrivate()
        {
            nint hObj = IntPtr.Zero;

            int iResult = -1;

            try
            {
                // Reads the integer held in the index value returned by the native call. Any
                // failure is rethrown, so callers never get the -1 set above.
                iResult = TM1ValIndexGet(_dllTM1ObjectPrivate());
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to determine whether the object is private.    [" + ex.Message + "]", ex.InnerException);
            }

            return iResult;
        }
        /// <summary>
        /// Follows the same path as the int overload of TM1ObjectListHandleByIndexGet: index 0
        /// gives a zero handle, and an error handle from the native call is returned unchanged for
        /// the caller to test.
        /// </summary>
        private nint TM1ObjectListHandleByIndexGetFast(nint hPool, nint hObject, nint hPropertyList, int iIndex)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // List positions start at 1, as the callers' loops from 1 to the count show, so 0
                // returns a zero handle without allocating a pool value.
                if (iIndex == 0)
                    return IntPtr.Zero;

                // The index is wrapped as a value in the same pool as the result, so both live
                // until that pool is destroyed.
                hProperty = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private Boolean TM1ValObjectCanRead(nint hObject)
        {
            Boolean bbool = false;

            try
            {
                // Asks with the user connection hConnectUser rather than a pool and returns the
                // native boolean as is. LoadTitleNamesIntoPools uses it to skip title elements the
                // user cannot read.
                bbool = _dllTM1ValObjectCanRead(hConnectUser, hObject);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get user's read permission to the object. Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return bbool;
        }

        private nint TM1ObjectListHandleByIndexGet(nint hPool, nint hObject, nint hPropertyList, int iIndex)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Position 0 is not in any list, so it short-circuits to a zero handle.
                if (iIndex == 0)
                    return IntPtr.Zero;

                // Error handles are not filtered here, so callers such as the title loader below
                // compare the result with zero and TM1IsError themselves.
                hProperty = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a handle to object.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private nint TM1ObjectListHandleByIndexGet(nint hPool, nint hObject, nint hPropertyList, nint hIndex)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // A zero index handle returns zero without a native call.
                if (hIndex == IntPtr.Zero)
                    return IntPtr.Zero;

                hProperty = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, hIndex);
                // Error handles become zero, so for this overload a zero test alone covers both
                // not-found and failure.
                if (TM1IsError(hProperty))
                    hProperty = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }
        private nint TM1ObjectListHandleByIndexGetFast(nint hPool, nint hObject, nint hPropertyList, nint hIndex)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Has no zero-index check and no error mapping; the raw native result goes back to
                // the caller.
                hProperty = _dllTM1ObjectListHandleByIndexGet(hPool, hObject, hPropertyList, hIndex);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create object handle.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }
        private nint TM1ObjectListHandleByNameGetFast(nint hPool, nint hObject, nint hPropertyList, string sName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Has no prefixing and no empty-name check; the name is wrapped as a string value
                // in hPool and passed straight through.
                hProperty = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, sName));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        /// <summary>
        /// Returns a nint to object
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hObject"></param>
        /// <param name="hPropertyList"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public nint TM1ObjectListHandleByNameGet(nint hPool, nint hObject, nint hPropertyList, string sName)
        {
            // If _objectPrefix is set and the list property is an index value of 92, 97 or 330,
            // TextUtils.AddPrefix is applied to the name before the lookup. Every other list, and
            // any case with an empty prefix, uses the name as given.
            string sFinal = sName;

            if (!String.IsNullOrEmpty(_objectPrefix))
            {
                // Only index-typed property values are inspected; a property value of any other
                // type skips prefixing.
                if (TM1ValType(hPropertyList) == TM1ValTypeIndex())
                {
                    int iIndex = TM1ValIndexGet(hPropertyList);

                    if (iIndex == 92 || iIndex == 97 || iIndex == 330)
                        sFinal = TextUtils.AddPrefix(sFinal, _objectPrefix);
                }
            }

            nint hProperty = IntPtr.Zero;

            try
            {
                // The null or empty test runs on the name after prefixing and returns a zero
                // handle without a native call.
                if (String.IsNullOrEmpty(sFinal))
                    return IntPtr.Zero;

                // Unlike the handle-name overload below, an error handle is returned as is, so
                // callers must check both zero and TM1IsError.
                hProperty = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, sFinal));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        /// <summary>
        /// Thin wrapper around TM1 C function TM1ObjectListHandleByNameGet
        /// </summary>
        /// <param name="hPool"></param>
        /// <param name="hObject"></param>
        /// <param name="hPropertyList"></param>
        /// <param name="hName"></param>
        /// <returns></returns>
        public nint TM1ObjectListHandleByNameGet(nint hPool, nint hObject, nint hPropertyList, nint hName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                hProperty = _dllTM1ObjectListHandleByNameGet(hPool, hObject, hPropertyList, hName);
                // An error result becomes zero, so callers only compare with zero.
                if (TM1IsError(hProperty))
                    hProperty = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private int TM1ObjectPrivateListCountGet(nint hPool, nint hObject, nint hPropertyList)
        {
            nint hProperty = IntPtr.Zero;
            int iResult = 0;

            try
            {
                hProperty = _dllTM1ObjectPrivateListCountGet(hPool, hObject, hPropertyList);
                // An error gives 0, so an empty private list and a failed call look the same to
                // the caller.
                if (TM1IsError(hProperty))
                    iResult = 0;
                else
                    iResult = TM1ValIndexGet(hProperty);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the list count.    [" + ex.Message + "]", ex.InnerException);
            }

            return iResult;
        }

        private nint TM1ObjectPrivateListHandleByIndexGet(nint hPool, nint hObject, nint hPropertyList, int iIndex)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Position 0 short-circuits to zero, as in the public list wrappers.
                if (iIndex == 0)
                    return IntPtr.Zero;

                hProperty = _dllTM1ObjectPrivateListHandleByIndexGet(hPool, hObject, hPropertyList, TM1ValIndex(hPool, iIndex));
                // Error handles become zero.
                if (TM1IsError(hProperty))
                    hProperty = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a string.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private nint TM1ObjectPrivateListHandleByNameGet(nint hPool, nint hObject, nint hPropertyList, string sName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // A null name and an empty name both return a zero handle before any pool value is
                // made.
                if (sName == null) return IntPtr.Zero;
                if (sName.Length == 0) return IntPtr.Zero;
                hProperty = _dllTM1ObjectPrivateListHandleByNameGet(hPool, hObject, hPropertyList, TM1ValString(hPool, sName));
                if (TM1IsError(hProperty))
                    hProperty = IntPtr.Zero;
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to locate an object.   Possibly out of memory.   [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private int TM1ObjectListCountGet(nint hPool, nint hObject, nint hPropertyList)
        {
            Boolean bIsError = false;
            // The error flag is thrown away, so through this overload an error and an empty list
            // both read as 0.
            return TM1ObjectListCountGet(hPool, hObject, hPropertyList, ref bIsError);
        }


        private int TM1ObjectListCountGet(nint hPool, nint hObject, nint hPropertyList, ref Boolean isError)
        {
            nint hProperty = IntPtr.Zero;
            int iResult = 0;
            // The flag is reset first so it reflects only this call, whatever the caller passed
            // in.
            isError = false;
            try
            {
                hProperty = _dllTM1ObjectListCountGet(hPool, hObject, hPropertyList);
                // On an error the count is 0 and isError is true; otherwise the count is read from
                // the index value.
                if (TM1IsError(hProperty))
                {
                    isError = true;
                    iResult = 0;
                }
                else
                    iResult = TM1ValIndexGet(hProperty);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the list count.    [" + ex.Message + "]", ex.InnerException);
            }

            return iResult;
        }


        private nint TM1ObjectListCountGetFast(nint hPool, nint hObject, nint hPropertyList)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Returns the raw count value handle; the caller must test TM1IsError and read it
                // with TM1ValIndexGet.
                hProperty = _dllTM1ObjectListCountGet(hPool, hObject, hPropertyList);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the list count.    [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private Boolean TM1ObjectPropertySet(nint hPool, nint hObject, nint hProperty, nint hValue)
        {
            Boolean bResult = false;

            try
            {
                // The native result value is read as a boolean; no separate TM1IsError test is
                // made on it.
                bResult = TM1ValBoolGet(_dllTM1ObjectPropertySet(hPool, hObject, hProperty, hValue));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to set the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return bResult;
        }

        private Boolean TM1ODBOPropertySet(nint hPool, nint hObject, nint hProperty, nint hValue)
        {
            Boolean bResult = false;

            try
            {
                // Same shape as TM1ObjectPropertySet, but through the ODBO entry point.
                bResult = TM1ValBoolGet(_dllTM1ODBOPropertySet(hPool, hObject, hProperty, hValue));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to set the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return bResult;
        }

        private nint TM1ObjectPropertyGet(nint hPool, nint hObject, nint hPropertyList)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // Returns the property value handle unchanged, error values included; most
                // wrappers in this file build on this call.
                hProperty = _dllTM1ObjectPropertyGet(hPool, hObject, hPropertyList);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return hProperty;
        }

        private string TM1ObjectAttributeValueGet(nint hPool, nint hObject, string sAttribName)
        {
            nint hProperty = IntPtr.Zero;
            nint hValue = IntPtr.Zero;
            string sResult = null;

            try
            {
                // Goes through the prefix-aware name lookup. A zero handle throws here, and the
                // catch below rewraps it, so the "not found" text ends up inside the outer
                // message.
                hProperty = TM1ObjectListHandleByNameGet(hPool, hObject, TM1ObjectAttributes(), sAttribName);
                if (hProperty == IntPtr.Zero)
                    throw new Exception("Attribute [" + sAttribName + "] was not found or could not be accessed.");

                if (hValue != IntPtr.Zero && !TM1IsError(hValue))
                {
                    // hValue is still zero at this point, so this read is skipped and only the
                    // read after the attribute value call below decides the result.
                    if (TM1ValType(hValue) == TM1ValTypeReal())
                        sResult = TM1ValRealGet(hValue).ToString();
                    else
                        sResult = TM1ValStringGet(hValue);
                }


                // The attribute value is allocated in hPool.
                hValue = _dllTM1ObjectAttributeValueGet(hPool, hObject, hProperty);


                // On an error value sResult stays null. Real values become text with ToString, and
                // any other type is read as a string.
                if (!TM1IsError(hValue))
                {
                    if (TM1ValType(hValue) == TM1ValTypeReal())
                        sResult = TM1ValRealGet(hValue).ToString();
                    else
                        sResult = TM1ValStringGet(hValue);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return sResult;
        }

        private nint TM1ObjectAttributeValueGetFast(nint hPool, nint hObject, nint hAttribute)
        {
            nint hRes = IntPtr.Zero;

            try
            {
                // Returns the raw value handle for the caller to test and read.
                hRes = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return hRes;
        }

        private string TM1ObjectAttributeValueGet(nint hPool, nint hObject, nint hAttribute)
        {
            nint hValue = IntPtr.Zero;
            string sResult = null;

            try
            {
                // The value is allocated in hPool. A real result is turned into text, and any
                // other type is read as a string.
                hValue = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute);

                if (!TM1IsError(hAttribute))
                {
                    if (TM1ValType(hValue) == TM1ValTypeReal())
                        sResult = TM1ValRealGet(hValue).ToString();
                    else
                        sResult = TM1ValStringGet(hValue);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return sResult;
        }

        private nint TM1ObjectAttributeValueGet(nint hPool, nint hObject, nint hAttribute, Boolean returnIntPtr)
        {
            nint hValue = IntPtr.Zero;

            try
            {
                // Returns the raw value handle from hPool, error values included, unlike the
                // string overload with the same first three parameters.
                hValue = _dllTM1ObjectAttributeValueGet(hPool, hObject, hAttribute);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object property.    [" + ex.Message + "]", ex.InnerException);
            }

            return hValue;
        }

        private int TM1ObjectType(nint hPool, nint hObject)
        {
            int iResult = 0;

            try
            {
                // Reads the type property as an index value. The title loader compares the result
                // with TM1TypeDimension() to choose between dimension and subset element lists.
                nint value = TM1ObjectPropertyGet(hPool, hObject, _dllTM1ObjectType()); // prop
                iResult = TM1ValIndexGet(value);
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object type.    [" + ex.Message + "]", ex.InnerException);
            }

            return iResult;
        }

        private unsafe void TM1ValObjectGet(IntPtr hObject, HandleRef hDestObject)
        {
            try
            {
                // Passes raw pointers for the user connection, the source object and the
                // destination handle, so the native call fills the destination in place and
                // nothing is returned.
                _dllTM1ValObjectGet(hConnectUser.ToPointer(), hObject.ToPointer(), hDestObject.Handle.ToPointer());
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to get the object.    [" + ex.Message + "]", ex.InnerException);
            }
        }

        private string TM1ObjectNameGet(nint hObject)
        {
            nint hPool = IntPtr.Zero;

            try
            {
                // Makes its own pool, so callers need none. Any exception is swallowed and ""
                // returned, and the pool is destroyed in finally on both paths.
                hPool = TM1ValPoolCreate();
                return TM1ObjectNameGet(hPool, hObject);
            }
            catch { }
            finally
            {
                TM1ValPoolDestroy(hPool);
            }

            return "";
        }

        private string TM1ObjectNameGet(nint hPool, nint hObject)
        {
            // There is no error test: the name property handle is read directly as a string.
            return TM1ValStringGet(TM1ObjectPropertyGet(hPool, hObject, TM1ObjectName()));
        }

        private nint TM1ObjectPrivateRegister(nint hPool, nint hParent, nint hObject, string sName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // The exception thrown for an error handle is caught by the catch below and
                // rewrapped, so the text from TM1ValErrorString ends up inside the outer message.
                hProperty = _dllTM1ObjectPrivateRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + ex.Message, ex.InnerException);
            }

            return hProperty;
        }

        private void TM1ObjectPrivateDelete(nint hPool, nint hObject)
        {
            try
            {
                // A native error becomes an exception that the catch rewraps with the same leading
                // text.
                nint hProperty = _dllTM1ObjectPrivateDelete(hPool, hObject);
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to delete object.  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to delete object.  Error returned:  " + ex.Message, ex.InnerException);
            }
        }

        public nint TM1ObjectRegister(nint hPool, nint hParent, nint hObject, string sName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // This is the public counterpart of TM1ObjectPrivateRegister, with the same
                // error-to-exception pattern.
                hProperty = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + ex.Message, ex.InnerException);
            }

            return hProperty;
        }

        private nint TM1ObjectRegisterForce(nint hPool, nint hParent, nint hObject, string sName)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                hProperty = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));
                // Only the TM1ErrorObjectIsRegistered code triggers the recovery: TM1ObjectDelete
                // is called on hObject, then registration is tried once more.
                if (TM1ValErrorCode(hProperty) == TM1ErrorObjectIsRegistered())
                {
                    // delete it first == clean up handle from previous action
                    TM1ObjectDelete(hPool, hObject);
                    // This retry happens at most once; if it fails with any error, the check below
                    // throws.
                    hProperty = _dllTM1ObjectRegister(hPool, hParent, hObject, TM1ValString(hPool, sName));
                }

                if (TM1IsError(hProperty))
                    throw new Exception("Unable to register object [" + sName + "].  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to register object [" + sName + "].  Error returned:  " + ex.Message, ex.InnerException);
            }

            return hProperty;
        }

        public void TM1ObjectDelete(nint hPool, nint hObject)
        {
            try
            {
                // An error handle becomes an exception carrying the server's error string.
                nint hProperty = _dllTM1ObjectDelete(hPool, hObject);
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to delete object.  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to delete object.  Error returned:  " + ex.Message, ex.InnerException);
            }
        }

        private void TM1ObjectRelease(nint hPool, nint hObject)
        {
            try
            {
                // Calls the native destroy entry point, and an error handle is turned into an
                // exception.
                nint hProperty = _dllTM1ObjectDestroy(hPool, hObject);
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to release object from memory.  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to release object from memory.  Error returned:  " + ex.Message, ex.InnerException);
            }
        }

        // Return a duplicate of an object that is independent to other in-memory local objects; otherwise returns the item handle
        // Must be destroyed by user
        public nint TM1ObjectDuplicate(nint hPool, nint hObject)
        {
            nint hProperty = IntPtr.Zero;

            try
            {
                // An error handle throws, so a returned handle is always a non-error duplicate.
                hProperty = _dllTM1ObjectDuplicate(hPool, hObject);
                if (TM1IsError(hProperty))
                    throw new Exception("Unable to duplicate object.  Error returned: " + TM1ValErrorString(hProperty));
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to duplicate object.  Error returned:  " + ex.Message, ex.InnerException);
            }

            return hProperty;
        }

        // **********  Value Pool Wrappers **************

        /// <summary>
        ///  Creates an IntPtr
        /// </summary>
        /// <returns>IntPtr</returns>
        public unsafe nint TM1ValPoolCreate()
        {
            nint hValue = IntPtr.Zero;

            try
            {
                // The pool is tied to hConnectUser through a raw pointer. Every handle later made
                // in it must be used before the pool is passed to TM1ValPoolDestroy.
                hValue = (IntPtr)_dllTM1ValPoolCreate(hConnectUser.ToPointer());
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to create a value pool.   [" + ex.Message + "]", ex.InnerException);
            }

            return hValue;
        }

        public unsafe void TM1ValPoolDestroy(IntPtr hPool)
        {
            try
            {
                // A zero pool is skipped, so a finally block can call this even when pool creation
                // threw and the variable is still zero.
                if (hPool != IntPtr.Zero)
                {
                    _dllTM1ValPoolDestroy(hPool.ToPointer());
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to destroy a value pool.   [" + ex.Message + "]", ex.InnerException);
            }
        }

        public nint TM1ValPoolGet(nint hPool, int iIndex)
        {
            nint hValue = IntPtr.Zero;

            try
            {
                if (hPool != IntPtr.Zero)
                {
                    // The int is cast to uint, so a negative index wraps: -1 becomes 4294967295. A
                    // zero pool returns a zero handle.
                    hValue = _dllTM1ValPoolGet(hPool, (uint)iIndex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to destroy a value pool.   [" + ex.Message + "]", ex.InnerException);
            }

            return hValue;
        }

        public nint TM1ValPoolGet(nint hPool, uint uIndex)
        {
            nint hValue = IntPtr.Zero;

            try
            {
                if (hPool != IntPtr.Zero)
                {
                    // Same as the int overload but without the cast.
                    hValue = _dllTM1ValPoolGet(hPool, uIndex);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to destroy a value pool.   [" + ex.Message + "]", ex.InnerException);
            }

            return hValue;
        }

        public int TM1ValPoolCount(nint hPool)
        {
            int iResult = 0;

            try
            {
                if (hPool != IntPtr.Zero)
                {
                    // A zero pool counts as 0 items.
                    iResult = _dllTM1ValPoolCount(hPool);
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Unable to the a count of pool items.   [" + ex.Message + "]", ex.InnerException);
            }

            return iResult;
        }

        // msg-70    
        /// <summary>
        /// Creates title names out of view object and loads the names into memory pools
        /// </summary>
        /// <param name="hView">A view object</param>
        /// <param name="Titles">TupleInfo structure</param>
        private void LoadTitleNamesIntoPools(nint hView, TupleInfo Titles)
        {
            int iNumTitleDims;

            nint hElem = IntPtr.Zero;
            nint hTitleSubsets = IntPtr.Zero;
            nint hTitleSubset = IntPtr.Zero;
            nint hTitleDim = IntPtr.Zero;
            nint hElemID = IntPtr.Zero;
            nint hAttrib = IntPtr.Zero;
            // hPool and hPool2 are scratch pools destroyed in finally. The results go only into
            // the pools of Titles, one value per readable title dimension, in title order.
            nint hPool = TM1ValPoolCreate();
            nint hPool2 = TM1ValPoolCreate();
            int iChosenElem;

            bool bFormatAttrExists = false;

            string[] asAttribNames = null;

            try
            {
                // Load the title names
                hTitleSubsets = TM1ObjectPropertyGet(hPool, hView, TM1ViewTitleSubsets());
                hElem = TM1ObjectPropertyGet(hPool, hView, TM1ViewTitleElements());

                // The size of the title-elements array gives the number of title dimensions.
                iNumTitleDims = TM1ValArrayMaxSize(hElem); // index


                // Ok - we need to get Elem Name + Attribute Name

                asAttribNames = new String[iNumTitleDims];

                // This first pass picks the attribute name for each title, 0-based. For example,
                // with 3 titles and a definition holding 2 TitleDims captioned "Alias" and "", the
                // names are "Alias", "Caption", "Caption".
                for (int i = 0; i < iNumTitleDims; i++)
                {
                    String sAttribName = "";

                    if (Titles.esViewDefn != null && Titles.esViewDefn.TitleDims != null && i < Titles.esViewDefn.TitleDims.Count)
                    {
                        ESTitleDefn col = Titles.esViewDefn.TitleDims[i];

                        // If the attribute is defined, get the defined name
                        // From the view title, allow it to default to "Caption" if one isn't specified in the export definition
                        sAttribName = col.Caption;
                    }

                    // If not set, set to Caption
                    if (String.IsNullOrEmpty(sAttribName))
                        sAttribName = "Caption";

                    asAttribNames[i] = sAttribName;
                }



                // The view arrays are read at positions 1 to n, so the attribute name for position
                // i sits at i - 1.
                for (int i = 1; i <= iNumTitleDims; i++)
                {
                    // The flag is reset for each title so one title's attribute does not carry
                    // over to the next.
                    bFormatAttrExists = false;

                    // capture relative position of chosen element from view
                    iChosenElem = TM1ValIndexGet(TM1ValArrayGet(hElem, i));

                    // this gets us from top panel to the dimension
                    // and the chosen element
                    hTitleSubset = TM1ValArrayGet(hTitleSubsets, i);

                    // this gets us the chosen element -- whether this mode or element mode
                    if (TM1ObjectType(hPool, hTitleSubset) == TM1TypeDimension())
                        hTitleDim = TM1ObjectListHandleByIndexGet(hPool2, hTitleSubset, TM1DimensionElements(), iChosenElem);
                    else
                        hTitleDim = TM1ObjectListHandleByIndexGet(hPool2, hTitleSubset, TM1SubsetElements(), iChosenElem);

                    // Now, Check for security for this element
                    Boolean bResult = TM1ValObjectCanRead(hTitleDim);

                    // A title the user cannot read adds nothing to any Titles pool, so those pools
                    // can hold fewer entries than there are title dimensions.
                    if (!bResult)
                    {
                        // If there is no read access to this title - we treat it the same as if it doesn't exist
                    }
                    else
                    {
                        // Now, depending on the mode, get the object from the subset or dimension
                        if (TM1ObjectType(hPool, hTitleSubset) == TM1TypeDimension())
                            hTitleDim = TM1ObjectListHandleByIndexGet(Titles.hElemPool, hTitleSubset, TM1DimensionElements(), iChosenElem);
                        else
                            hTitleDim = TM1ObjectListHandleByIndexGet(Titles.hElemPool, hTitleSubset, TM1SubsetElements(), iChosenElem);


                        // Now, based on attribute availability for this dimension, get the ID, and then, the name for either the element
                        // or the attribute
                        hElemID = TM1ObjectPropertyGet(Titles.hElemIDPool, hTitleDim, TM1ObjectName());

                        // Save the dimension name
                        TM1ObjectPropertyGet(Titles.hDimNamePool, TM1ObjectPropertyGet(hPool, hTitleDim, TM1ObjectParent()), TM1ObjectName());

                        // we have to check for the attribute here .... we can't rely on the Error or Nil Value
                        hAttrib = TM1ObjectListHandleByNameGet(hPool, hTitleDim, TM1ObjectAttributes(), asAttribNames[i - 1]);

                        // The attribute counts as present only when the handle is non-zero and not
                        // an error.
                        if (hAttrib != IntPtr.Zero)
                            if (!TM1IsError(hAttrib))
                                bFormatAttrExists = true;

                        if (bFormatAttrExists)
                        {
                            hAttrib = TM1ObjectListHandleByNameGet(hPool, hTitleDim, TM1ObjectAttributes(), asAttribNames[i - 1]);

                            // The attribute value is allocated in hElemNamePool. The returned
                            // string is not used; the pool entry is the result.
                            TM1ObjectAttributeValueGet(Titles.hElemNamePool, hTitleDim, hAttrib);
                        }
                        else
                        {
                            // sAttribName is either "Caption" or what a user put in as a caption
                            // if we can't find it, then we can default to the name
                            hElemID = TM1ObjectPropertyGet(Titles.hElemNamePool, hTitleDim, TM1ObjectName());
                        }

                        // Now get Element Type
                        hAttrib = TM1ObjectListHandleByNameGet(hPool, hTitleDim, TM1ObjectAttributes(), "Format");
                        // The Format value is added only when the lookup is not an error, so
                        // hFormatAttrPool can have fewer entries than hElemNamePool, which gets
                        // one entry per readable title.
                        if (!TM1IsError(hAttrib))
                            TM1ObjectAttributeValueGet(Titles.hFormatAttrPool, hTitleDim, hAttrib);
                    }
                }
            }
            finally
            {
                // Only the scratch pools are destroyed; the values written into the pools of
                // Titles remain.
                TM1ValPoolDestroy(hPool);
                TM1ValPoolDestroy(hPool2);
            }
        }

        // msg-01
        /// <summary>
        /// Produces cell data from a view and returns that data, plus the names of the dimensions involved
        /// </summary>
        /// <param name="hView"></param>
        /// <param name="Cols"></param>
        private nint[] LoadColumnNamesIntoPools(nint hView, TupleInfo Cols)
        {
            nint hPool = IntPtr.Zero;

            try
            {
                // If TM1ValPoolCreate throws, hPool stays zero and the finally destroy skips it.
                hPool = TM1ValPoolCreate();
                return LoadColumnNamesIntoPools(hPool, hView, Cols);
            }
            finally
            {
                // The scratch pool is destroyed after the three-argument overload returns, and
                // also when it throws.
                TM1ValPoolDestroy(hPool);
            }
        }

        #endregion
    }
}
