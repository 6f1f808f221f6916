/*
 * Turns back-end messages into exceptions: OK, info and warning codes pass silently, and each
 * other code throws its matching exception class, with an unlisted code becoming a plain
 * BravozaException carrying the code.
 */
using System.Collections.Generic;

namespace Bravoza.core
{
    sealed internal class DefaultCallBack : ICallBack
    {
        public void onMessages(IList<BravozaMessage> messages)
        {
            // Messages are handled in list order and the first error-level one throws, so any
            // after it are not examined.
            foreach (BravozaMessage m in messages)
            {
                switch (m.Code)
                {
                    case BravozaMessageCode.AM_OK:
                    case BravozaMessageCode.AM_Info:
                    case BravozaMessageCode.AM_Warning:
                        break;
                    case BravozaMessageCode.AM_Runtime:
                        throw new BravozaRuntimeException(m.Message);
                    case BravozaMessageCode.AM_InvalidUse:
                        throw new BravozaInvalidUseException(m.Message);
                    case BravozaMessageCode.AM_License:
                        throw new BravozaLicenseException(m.Message);
                    case BravozaMessageCode.AM_Communication:
                        throw new BravozaCommunicationException(m.Message);
                    default:
                        throw new BravozaException(m.Code, m.Message);
                }
            }
        }
    }
}
