/*
 * Gives the one-byte tokens of a binary object encoding and the kinds of values that can be
 * described.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.BinaryObjects
{
	public enum Token : byte
	{
		END = 0x00,
		ROOT = 0x01,
		DICTIONARY = 0x02,
		INTEGER = 0x03,
		BOOLEAN = 0x04,
		STRING = 0x05,
		ARRAY = 0x06,
		BINARY = 0x07,
		BYTE = 0x08,
	}

	public enum Types
	{
		Int,
		String,
		Bool,
		Array,
		Dictionary,
		Binary,
		Byte,
	}
}
