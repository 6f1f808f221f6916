 #region --- Using directives --- 
using Bravoza;
using System; 
#endregion 

namespace Bravoza 
{

    /**
     * The base exception for all BRAVOZA related exceptions
     */
    public class BravozaException : System.ApplicationException
    {
        /// <summary>
        /// A base instance built without a code keeps AM_Internal; the constructor always replaces
        /// it.
        /// </summary>
        private BravozaMessageCode m_Code = BravozaMessageCode.AM_Internal;

        /**
         * @param code The message codde.
         * @param message The describing Message of the exception
         */
        public BravozaException(BravozaMessageCode code, String message): base(message)
        {
            m_Code = code;
        }

        /**
         * @return Which BravozaException type was thrown.
         */
        public BravozaMessageCode which()
        {
            return m_Code;
        }
    }

    /** 
     * Exception thrown in case BRAVOZA detects an invalid use
     * of the API
     */
    public class BravozaInvalidUseException : BravozaException
    {
        /// <summary>
        /// Each subclass fixes its code, so callers can switch on which() without type checks.
        /// </summary>
        public BravozaInvalidUseException(String message): base(BravozaMessageCode.AM_InvalidUse, message)
        {
        }
    }

    /** 
     * Exception thrown in case of a license error
     */
    public class BravozaLicenseException : BravozaException
    {
        public BravozaLicenseException(String message): base(BravozaMessageCode.AM_License, message)
        {
        }
    }

    /**
     * Exception thrown in case of a communication error
     */
    public class BravozaCommunicationException : BravozaException
    {
        public BravozaCommunicationException(String message): base(BravozaMessageCode.AM_Communication, message)
        {
        }
    }

    /**
     * Bravoza messages passed to the optional status message callback function.
     */
    public class BravozaMessage
    {
        /**
         * The message code
         */
        public BravozaMessageCode Code { get; private set; }
        /**
         * The message string
         */
        public String Message { get; private set; }
        /**
         * @param incode value used for Code
         * @param inmessage value used for Message
         */
        public BravozaMessage(int incode, String inmessage)
        {
            // The int is cast without a check, so a code outside the enum still builds a message
            // with an unnamed value.
            Code = (BravozaMessageCode)incode;
            Message = inmessage;
        }
        /**
         * @param incode value used for Code
         * @param inmessage value used for Message
         */
        public BravozaMessage(BravozaMessageCode incode, String inmessage)
        {
            Code = incode;
            Message = inmessage;
        }
    }
}
