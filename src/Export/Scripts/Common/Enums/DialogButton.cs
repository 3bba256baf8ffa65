/*
 * Dialog button flags combined with |, e.g. Yes|No equals 0x3.
 */
using System;

[Flags]
public enum DialogButton
{
	None = 0x0,
	Yes = 0x1,
	No = 0x2,
	Next = 0x4,
	Close = 0x8
}
