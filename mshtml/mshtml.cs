/*
 * Declares COM interop interfaces for the parts of the browser's HTML document object model that
 * RouterReset uses: finding an element by id, setting an attribute, clicking, and listing elements
 * by tag. Each interface carries a COM GUID and TypeIdentifier, so it matches equivalent interface
 * declarations elsewhere, and its members are called by their DispIds. Only the members declared
 * here can be called through these types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace mshtml
{
	[ComImport]
	[TypeIdentifier]
	[Guid("3050F485-98B5-11CF-BB82-00AA00BDCE0B")]
	public interface IHTMLDocument3
	{
		/// <summary>
		/// Returns null when no element has that id, which is why RouterReset checks each result
		/// before using it.
		/// </summary>
		[DispId(1088)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IHTMLElement getElementById([In][MarshalAs(UnmanagedType.BStr)] string v);
	}
	[ComImport]
	[Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
	[TypeIdentifier]
	public interface IHTMLElement
	{
		/// <summary>
		/// lFlags defaults to 1, so callers pass only a name and a value; the value is marshaled as
		/// a VARIANT.
		/// </summary>
		[DispId(-2147417611)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void setAttribute([In][MarshalAs(UnmanagedType.BStr)] string strAttributeName, [In][MarshalAs(UnmanagedType.Struct)] object AttributeValue, [In] int lFlags = 1);

		/// <summary>
		/// Fires the element's click as a user click would, so the page's own handlers run, such as
		/// submitting the login form.
		/// </summary>
		[DispId(-2147417079)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void click();

		[DispId(-2147417085)]
		string innerText
		{
			[DispId(-2147417085)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(-2147417084)]
		string outerHTML
		{
			[DispId(-2147417084)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}
	[ComImport]
	[TypeIdentifier]
	[Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
	public interface IHTMLDocument2
	{
		[DispId(1004)]
		IHTMLElement body
		{
			[DispId(1004)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}
	}

	[ComImport]
	[Guid("3050F434-98B5-11CF-BB82-00AA00BDCE0B")]
	[TypeIdentifier]
	public interface IHTMLElement2
	{
		/// <summary>
		/// Searches the descendants of this element; RouterReset reaches it by casting an
		/// IHTMLElement to IHTMLElement2, a COM interface query.
		/// </summary>
		[DispId(-2147417027)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IHTMLElementCollection getElementsByTagName([In][MarshalAs(UnmanagedType.BStr)] string v);
	}
	[ComImport]
	[TypeIdentifier]
	[Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
	[DefaultMember("item")]
	public interface IHTMLElementCollection : IEnumerable
	{
		/// <summary>
		/// The custom marshaler turns the COM enumerator into an IEnumerator, which is what lets
		/// foreach walk the collection.
		/// </summary>
		[DispId(-4)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();

		/// <summary>
		/// Takes a name or an index as a VARIANT, and either one may be omitted.
		/// </summary>
		[DispId(0)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.IDispatch)]
		object item([In][Optional][MarshalAs(UnmanagedType.Struct)] object name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object index);
	}
}
