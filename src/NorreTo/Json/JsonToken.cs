/*
 * JSON token kinds numbered 1 to 11, so the default value 0 is no token.
 */
using System;

namespace NorreTo.Json
{
	internal enum JsonToken
	{
		StartObject = 1,
		EndObject = 2,
		StartArray = 3,
		EndArray = 4,
		Colon = 5,
		Comma = 6,
		String = 7,
		Number = 8,
		Null = 9,
		True = 10,
		False = 11
	}
}
