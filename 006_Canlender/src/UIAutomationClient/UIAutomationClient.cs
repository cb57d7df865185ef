/*
 * Declares a small set of UI Automation COM types as embedded interop types: a tree-scope enum and
 * the automation, element and value-pattern interfaces, used to build conditions, find elements
 * and read values.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace UIAutomationClient
{
    [TypeIdentifier("944de083-8fb8-45cf-bcb7-c477acb2f897", "UIAutomationClient.TreeScope")]
    public enum TreeScope
    {
        TreeScope_None,
        TreeScope_Element,
        TreeScope_Children = 2,
        TreeScope_Descendants = 4,
        TreeScope_Parent = 8,
        TreeScope_Ancestors = 0x10,
        /// <summary>
        /// 7 is the bitwise union of Element (1), Children (2) and Descendants (4); Element takes 1
        /// implicitly after None's 0.
        /// </summary>
        TreeScope_Subtree = 7
    }

    /// <summary>
    /// InterfaceType 1 is ComInterfaceType.InterfaceIsIUnknown, so calls go through the vtable
    /// rather than IDispatch.
    /// </summary>
    [TypeIdentifier, Guid("30CBE57D-D9D0-452A-AB13-7AC5AC4825EE")]
    [ComImport, InterfaceType((short)1)]
    public interface IUIAutomation
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IUIAutomationElement GetRootElement();
        
        /// <summary>
        /// The condition value is marshaled as a COM VARIANT.
        /// </summary>
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IUIAutomationCondition CreatePropertyCondition([In] int propertyId, [In, MarshalAs(UnmanagedType.Struct)] object value);
    }

    [TypeIdentifier, Guid("D22108AA-8AC5-49A5-837B-37BBB3D7591E"), ComImport, InterfaceType((short)1)]
    public interface IUIAutomationElement
    {
        [return: MarshalAs(UnmanagedType.Interface)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        IUIAutomationElement FindFirst([In] TreeScope scope, [In, MarshalAs(UnmanagedType.Interface)] IUIAutomationCondition condition);
       
        [return: MarshalAs(UnmanagedType.IUnknown)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        object GetCurrentPattern([In] int patternId);
    }

    [ComImport, Guid("A94CD8B1-0844-4CD6-9D2D-640537AB39E9"), TypeIdentifier, InterfaceType((short)1)]
    public interface IUIAutomationValuePattern
    {
        [DispId(0x60010001)]
        string CurrentValue { [MethodImpl(MethodImplOptions.InternalCall)] [return: MarshalAs(UnmanagedType.BStr)] get; }
    }
}
