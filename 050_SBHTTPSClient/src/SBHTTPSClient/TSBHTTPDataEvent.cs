/*
 * Declares a callback type that passes a raw memory pointer and size to handlers.
 */
using System;

namespace SBHTTPSClient
{
	/// <summary>
	/// Handlers and invokers need an unsafe context, since Buffer is an untyped pointer.
	/// </summary>
	public unsafe delegate void TSBHTTPDataEvent(object Sender, void* Buffer, int Size);
}
