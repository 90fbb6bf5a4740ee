/*
 * Exception raised by the provider. It carries either a plain message or an AseErrorCollection
 * whose first error supplies Message. The failover subtype adds only a separate type that callers
 * can catch.
 */
using System;

namespace Sybase.Data.AseClient
{
	/// <summary>
	/// Summary description for AseException.
	/// </summary>
    [Serializable]
    public class AseException : SystemException
	{
		AseErrorCollection _errors = null;

		internal AseException() : base()
		{
		}
		
		internal AseException(string s) : base(s)
		{
		}
		
		internal AseException(string s, Exception e) : base(s, e)
		{
		}

		internal AseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context): base(info, context)
		{
		}

		/// <summary>
		/// Builds a one-entry collection for a driver message number. The message language comes
		/// from the given connection when there is one, otherwise from the provider's default
		/// language.
		/// </summary>
		internal AseException(DriverMsgNumber msgNum) : this(msgNum, null)
		{
		}

		internal AseException(DriverMsgNumber msgNum, AseConnection connection)
		{
			string language = "";
			if (_errors != null)
			{
				language = _errors.connection.OldConnection.Language;
			}
			else if (connection != null)
			{
				language = connection.OldConnection.Language;
			}
			else
			{
                language = AseConnection.GetDefaultLanguage();				
			}

			AseError error = AseError.GetIweFromMsgNumber(msgNum, language);

			_errors = new AseErrorCollection(1);
			_errors.errorList.Add(error);
		}
	
		internal AseException(AseErrorCollection errors)
		{
			_errors = errors;
		}

		public override string Message
		{
			get
			{
				// Exceptions built from a string have no error collection, so they fall back to
				// the base message.
				if (_errors == null)
				{
					return base.Message;
				}
				else
				{
					return _errors.Message;
				}
			}
		}

		public AseErrorCollection Errors
		{
			get
			{
				return _errors;
			}
		}
    }

    [Serializable]
    public sealed class AseFailoverException : AseException
    {
        internal AseFailoverException() : base()
        {
        }

        internal AseFailoverException(string s) : base(s)
        {
        }

        internal AseFailoverException(string s, Exception e) : base(s, e)
        {
        }

        internal AseFailoverException(AseErrorCollection errors)
            : base(errors)
        {
        }

        private AseFailoverException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
