/*
 * Exception type that carries a list of BravozaMessage values, filled when constructed and added
 * to through the addMessage overloads.
 */
using System;
using System.Collections.Generic;

namespace Bravoza.core
{
    internal sealed class InternalException : ApplicationException
    {
        internal List<BravozaMessage> m_Messages;

        /// <summary>
        /// Copies the given list, so later changes to the caller's list do not reach this
        /// exception; a null list makes the List constructor throw ArgumentNullException.
        /// </summary>
        public InternalException(List<BravozaMessage> am)
        {
            m_Messages = new List<BravozaMessage> (am);
        }

        public InternalException() : base()
        {
            m_Messages = new List<BravozaMessage>();
        }

        public void addMessage (BravozaMessage mess)
        {
            m_Messages.Add(mess);
        }

        public void addMessage(BravozaMessageCode code, string mess)
        {
            m_Messages.Add(new BravozaMessage(code, mess));
        }

        public void addMessage(int code, string mess)
        {
            m_Messages.Add(new BravozaMessage(code, mess));
        }
    }
}
