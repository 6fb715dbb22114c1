/*
 * Serialization member value kinds numbered 1 to 3. No member is 0.
 */
using System;

namespace NorreTo.Serialization
{
	public enum MemberValueType
	{
		Object = 1,
		Array = 2,
		Primitive = 3
	}
}
