/*
 * Three serializable exceptions that stop a conversion: too many fields (with a message), a
 * cancelled conversion, and no fields.
 */
using System;

namespace Garletor.FenlaTra.Tools.GlossaryConverter.Exceptions
{
    [Serializable()]
    class MaxFieldsException : Exception
	{
		public MaxFieldsException(string message)
			: base(message)
		{ }
	}

	[Serializable()]
	class ConversionCancelledException : Exception
	{
		public ConversionCancelledException()
		{ }
	}

	[Serializable()]
	class NoFieldsException : Exception
	{
		public NoFieldsException()
		{ }
	}
}
