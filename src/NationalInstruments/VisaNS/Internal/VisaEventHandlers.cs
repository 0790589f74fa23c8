/*
 * Delegates for VISA event handling: one matching the native callback, with raw handles and an int
 * return, one for managed event args, and one announcing that the last status needs refreshing.
 */
using System;

namespace NationalInstruments.VisaNS.Internal
{
	internal delegate void LastStatusNeedsUpdateEventHandler(object sender, LastStatusNeedsUpdateEventArgs e);

	internal delegate int VisaDllEventHandler(IntPtr vi, EventType eventType, IntPtr context, IntPtr userHandle);

	internal delegate void VisaGenericEventHandler(VisaEventArgs e);
}
