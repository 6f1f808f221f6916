/*
 * Holds an injectable error status for one mock object. Replies read it through copyStatus or
 * getStatus. When m_Closed is set, an extra error message is added to the copy only, and the
 * stored status is left unchanged.
 */
using rapi4net.RAPI;

namespace Bravoza.core.tests
{
	class MockError
	{
		Status m_Status = new Status();

		public const int MOCK_ERROR = 5;

		internal MockError()
		{
			m_Status.flags = 0;
		}
	
		internal void setDefaultError()
		{
			m_Status.flags = 1;
			StatusMessage msg = new StatusMessage();
			msg.code = 5;
			msg.message = "muhahahahahaha";
			m_Status.messages.Add(msg);
		}
	
		internal void resetErrors()
		{
			m_Status.flags = 0;
			m_Status.messages.Clear();
		}
	
		/// <summary>
		/// Sets the flag and appends a message, so repeated calls pile up messages until
		/// resetErrors.
		/// </summary>
		internal void setCustomError(BravozaMessageCode code,string message)
		{
			m_Status.flags = 1;
			StatusMessage msg = new StatusMessage();
			msg.code = (int)code;
			msg.message = message;
			m_Status.messages.Add(msg);
		}
	
		/// <summary>
		/// Appends to the caller's message list instead of replacing it, and overwrites only the
		/// flags.
		/// </summary>
		internal void copyStatus(Status status)
		{
			status.flags = m_Status.flags;
			foreach(StatusMessage m in m_Status.messages)
			{
				status.messages.Add(m);
			}
			if(m_Closed)
			{
				setClosedError(status);
			}
		}
	
		internal Status getStatus()
		{
			Status status = new Status();
			copyStatus(status);
			return status;
		}
	
		private void setClosedError(Status status)
		{
			status.flags = 1;
			StatusMessage msg = new StatusMessage();
			msg.code = 5;
			msg.message = "Handle is incorrect";
			status.messages.Add(msg);
		}

		/// <summary>
		/// Starts true; the owner must set it false before replies are free of the closed error.
		/// </summary>
		public bool m_Closed = true;

	}
}
