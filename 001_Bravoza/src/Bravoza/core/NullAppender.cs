/*
 * A log4net appender that drops every logging event; only its Name, starting as "NullAppender",
 * can be read or changed.
 */
using System;
using log4net.Appender;
using log4net.Core;

namespace Bravoza.core
{
	class NullAppender:IAppender
	{

		internal NullAppender()
		{
			strName= "NullAppender";
		}

		public void Close()
		{
			// do nothing
		}

		public void DoAppend(LoggingEvent loggingEvent)
		{
			// do nothing
		}


		String strName;

		#region IAppender Members

		public string Name
		{
			get
			{
				return strName;
			}
			set
			{
				strName= value;
			}
		}

		#endregion
	}
}
