/*
 * Runs one side of the ARMI handshake over a channel, driven by the channel callbacks. onRead
 * gathers incoming bytes through the partial parser until a complete JSON text is ready. It then
 * parses the text and routes it by verb (error, request, redirect or result) to the abstract
 * callbacks onHandleRequest and onHandleResult. sendRequest and sendResult build the outgoing
 * message, send turns it into UTF-8 bytes in m_SendBuffer, and onWrite drains that buffer and
 * calls onSendResultComplete once it is empty. Parse failures, version mismatches, malformed
 * members and socket close or error all go through reportError, so subclasses see every outcome
 * via onHandleResult. The channel callbacks take m_Lock themselves, but the send helpers do not.
 */
using System;
using System.Collections.Generic;
using System.Text;
using log4net;
using System.Reflection;
using Spring.Threading.Locks;
using armi4net.jsonenc;

//for JSON
using Newtonsoft.Json.Linq;

namespace armi4net.Implementation
{
    /// <summary>
    /// This class implements the client and server side of the ARMI handshake
    /// The parts sending and receiving the messages are not synchronized. All functions
    /// must be synchronized by the calling class
    /// </summary>
    abstract internal class ConnectionHandshakeBase : IChannelHandler
    {
        #region Constants
        // the ARMI protocol version
        const string g_strProtocolVersion = "1.5";

        // the ARMI id
        const string g_strArmi = "armi";
        // the request id
        const string g_strRequest = "request";
        // the provide id
        const string g_strProvide = "provide";
        // the resource id
        const string g_strResource = "resource";
        // the encoding id
        const string g_strEncoding = "encoding";
        // the result decoding id
        const string g_strResult = "result";
        // the redirect id
        const string g_strRedirect = "redirect";
        // the error id
        const string g_strError = "error";
        // the error code id
        const string g_strCode = "code";
        // the error message id
        const string g_strMessage = "message";

        #endregion

        #region Memberfunctions

        /// <summary>
        /// Callback for sendResult when complete result was send
        /// </summary>
        abstract protected void onSendResultComplete();

        /// <summary>
        /// Callback for handshake when it receives a result message
        /// </summary>
        /// <param name="result">resulting message</param>
        abstract protected void onHandleResult(ResourceResult result);

        /// <summary>
        /// Callback for handshake when it receives a request message
        /// </summary>
        /// <param name="strResource">requested resource</param>
        /// <param name="listEncoding">supported encodings</param>
        abstract protected void onHandleRequest(string strResource,
                List<string> listEncoding);

        // Constructor
        internal ConnectionHandshakeBase()
        {
            // The lock is fair and reentrant, so a subclass callback invoked while onRead or
            // onWrite holds it can take it again on the same thread without deadlocking.
            m_Lock = new Spring.Threading.Locks.ReentrantLock(true);
            // This condition is bound to m_Lock and exposed to subclasses; awaiting or signalling
            // it requires holding m_Lock.
            m_Cond = m_Lock.NewCondition();
            // A null buffer means nothing is queued for sending; hasDataToWrite and onWrite both
            // depend on this.
            m_SendBuffer = null;
            // Received text builds up here across reads until the parser reports a full message.
            m_strRecv = "";
            m_PartialParser = new armi4net.jsonenc.PartialParser();
        }

        /// <summary>
        /// This is true only while a send buffer exists and still has unwritten bytes; it turns
        /// false once onWrite drains the buffer and clears it.
        /// </summary>
        public bool hasDataToWrite
        {
            get
            {
                bool bResult = false;
                // The lock is needed because send and onWrite replace m_SendBuffer.
                m_Lock.Lock();
                try
                {
                    bResult = (m_SendBuffer != null && m_SendBuffer.HasRemaining);
                }
                finally
                {
                    m_Lock.Unlock();
                }
                return bResult;
            }
        }


        /// <summary>
        /// Called when a new socket event is available
        /// </summary>
        /// <param name="readDataStream">to read data from socket</param>
        public void onRead(IReadDataStream readDataStream)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("onRead");
            }
            m_Lock.Lock();
            try
            {
                // Each call reads into a fresh 512-byte buffer, so a longer message arrives over
                // several onRead calls and is assembled in m_strRecv.
                ByteBuffer readBuffer = new ByteBuffer(512);
                try
                {
                    readDataStream.read(readBuffer);
                    // Flip prepares the just-filled buffer to be consumed by the parser.
                    readBuffer.Flip();
                }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("onRead: ", e);
                    }
                    // Read failures are rethrown wrapped, whereas JSON failures below are reported
                    // through onHandleResult instead.
                    throw new InternalException("onRead: ", e);
                }
                
                // m_strRecv is passed by ref so the parser can extend it; when consumeData returns
                // true, the accumulated text is treated as one complete handshake message.
                if (m_PartialParser.consumeData(readBuffer, ref m_strRecv))
                {
                    JObject handshake = null;
                    try
                    {
                        handshake = JObject.Parse(m_strRecv);
                    }
                    catch (Exception e)
                    {
                        if (logger.IsWarnEnabled)
                        {
                            logger.Warn("onRead: ", e);
                        }
                        // Invalid JSON becomes a CE_JSONERROR result, and handshake stays null, so
                        // no verb dispatch follows.
                        reportError(ErrorDefine.CE_JSONERROR, "json exception : " + e.Message);
                    }

                    if (handshake != null)
                        onCompleteRecv(handshake);
                }
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Called when socket is available for write
        /// </summary>
        /// <param name="writeDataStream">to write data to socket</param>
        public void onWrite(IWriteDataStream writeDataStream)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("onWrite");
            }
            m_Lock.Lock();
            try
            {
                try
                {
                    // Send exceptions are only logged; the buffer state is still checked
                    // afterwards.
                    writeDataStream.send(m_SendBuffer);
                }
                catch (Exception e)
                {
                    if (logger.IsErrorEnabled)
                    {
                        logger.Error("onWrite: ", e);
                    }
                }
                    
                // Once every byte is written, the buffer is dropped so hasDataToWrite becomes
                // false, and onSendResultComplete runs once for that message while m_Lock is still
                // held.
                if (m_SendBuffer != null && !m_SendBuffer.HasRemaining)
                {
                    m_SendBuffer = null;
                    onSendResultComplete();
                }
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Called when socket is closed in a orderly manner
        /// </summary>
        public void onClose()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("onClose");
            }
            m_Lock.Lock();
            try
            {
                // delegate to abnormal close
                reportError(ErrorDefine.CE_SOCKETCLOSED, "socket closed");
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// Called when socket is closed due to an error
        /// </summary>
        public void onError()
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("onError");
            }
            m_Lock.Lock();
            try
            {
                // delegate to abnormal close
                reportError(ErrorDefine.CE_SOCKETCLOSED, "socket closed due to error");
            }
            finally
            {
                m_Lock.Unlock();
            }
        }

        /// <summary>
        /// decode a handshake text message
        /// </summary>
        /// <param name="handshake"></param>
        private void onCompleteRecv(JObject handshake)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("onCompleteRecv");
            }
            // The version is checked before anything else: "armi" must equal "1.5" exactly. A
            // missing member yields null, which fails Equals, so an unversioned message gets code
            // -7.
            string version = handshake.Value<string>(g_strArmi);
            if (!g_strProtocolVersion.Equals(version))
            {
                reportError(-7, "Versions do not match");
                return;
            }

            // Verbs are tested in a fixed order: error, request, redirect, result. If a message
            // carries several, only the first match is handled. The "as JObject" casts treat a
            // member of the wrong type as absent.
            JObject error = handshake[g_strError] as JObject;
            if (error != null)
            {
                handleError(error);
            }
            else
            {
                JObject request = handshake[g_strRequest] as JObject;
                if (request != null)
                {
                    handleRequest(request);
                }
                else
                {
                    // The redirect must be a JSON scalar; an object or array under "redirect"
                    // falls through to the result check.
                    string strRedirect = handshake[g_strRedirect] is JValue ? handshake.Value<string>(g_strRedirect) : null;
                    if (strRedirect != null)
                    {
                        handleRedirect(strRedirect);
                    }
                    else
                    {
                        JObject result = handshake[g_strResult] as JObject;
                        if (result != null)
                        {
                            handleResult(result);
                        }
                        else
                        {
                            reportError(ErrorDefine.CE_BADMESSAGENO, "received message does not contain a valid verb");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// handle handshake result message
        /// </summary>
        /// <param name="result"></param>
        private void handleResult(JObject result)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("handleRequest");
            }
            // A missing "encoding" member yields null here and is reported as a bad message.
            string strEncoding = result.Value<string>(g_strEncoding);
            if (strEncoding == null)
            {
                reportError(ErrorDefine.CE_BADMESSAGENO, "member 'encoding' does not exist or is not a string");
                return;
            }

            // On success, the code is CE_NONE and the data is the negotiated encoding name.
            onHandleResult(new ResourceResult(ErrorDefine.CE_NONE, strEncoding));
        }

        /// <summary>
        /// handle handshake redirect message
        /// </summary>
        /// <param name="strRedirect"></param>
        private void handleRedirect(string strRedirect)
        {
            // The redirect target travels as data with CE_REDIRECT through the same callback as a
            // result, so subclasses must tell the two apart by code.
            onHandleResult(new ResourceResult(ErrorDefine.CE_REDIRECT, strRedirect));
        }

        /// <summary>
        /// handle handshake request message
        /// </summary>
        /// <param name="request"></param>
        private void handleRequest(JObject request)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("handleRequest");
            }
            string strResource = request.Value<string>(g_strResource);
            if (strResource == null)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.Warn("handleRequest:");
                }
                reportError(ErrorDefine.CE_BADMESSAGENO,
                        "member 'resource' does not exist or is not a string");
                return;
            }

            // "encoding" must be a JSON array; a string or object under that name is rejected like
            // a missing member.
            JArray encodingArray = request.Value<JArray>(g_strEncoding);
            if (encodingArray == null)
            {
                if (logger.IsWarnEnabled)
                {
                    logger.Warn("handleRequest:");
                }
                reportError(ErrorDefine.CE_BADMESSAGENO,
                        "member 'encoding' does not exist or is not an array");
                return;
            }

            List<string> listAvailableEncodings = new List<string>();
            // Each element is read as a string; array order is kept and duplicates are not
            // removed.
            foreach (string elem in encodingArray.Values<string>())
                listAvailableEncodings.Add(elem);

            onHandleRequest(strResource, listAvailableEncodings);
        }

        /// <summary>
        /// handle handshake error message
        /// </summary>
        /// <param name="error"></param>
        private void handleError(JObject error)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("handleError");
            }
            int nCode = error.Value<int>(g_strCode);
            string strMessage = error.Value<string>(g_strMessage);

            // A non-negative code first produces a CE_BADMESSAGENO report. The received code and
            // message are then still delivered, so onHandleResult runs twice for such a message.
            if (nCode >= 0)
            {
                reportError(ErrorDefine.CE_BADMESSAGENO,
                        "member 'code' should be < 0");
            }
            onHandleResult(new ResourceResult(nCode, strMessage));
        }

        /// <summary>
        /// report an error
        /// </summary>
        /// <param name="errorCode">error code</param>
        /// <param name="strMesssage">error message</param>
        private void reportError(int errorCode, string strMesssage)
        {
            // Every error path ends here, so subclasses receive errors and successful results
            // through the single onHandleResult callback.
            onHandleResult(new ResourceResult(errorCode, strMesssage));
        }

        /// <summary>
        /// Send a request message
        /// </summary>
        /// <param name="strResource"></param>
        /// <param name="listAvailableEncodings"></param>
        protected void sendRequest(string strResource, List<string> listAvailableEncodings)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("sendRequest");
            }
            JObject handshake = new JObject();
            try
            {   
                // For example, resource "svc" with encodings ["enc1","enc2"] gives
                // {"armi":"1.5","request":{"resource":"svc","encoding":["enc1","enc2"]}}.
                handshake.Add(new JProperty(g_strArmi, g_strProtocolVersion));
                handshake.Add(new JProperty(g_strRequest, new JObject(
                    new JProperty(g_strResource, strResource),
                    new JProperty(g_strEncoding, new JArray(listAvailableEncodings.ToArray()))
                )));
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("sendRequest:", e);
                }
                throw new InternalException("sendRequest: ", e);
            }
            // send only stores the bytes; they go out on later onWrite calls. Neither method takes
            // m_Lock, so callers must hold it.
            send(handshake);
        }

        /// <summary>
        /// Send a result message
        /// </summary>
        /// <param name="r"></param>
        internal void sendResult(ResourceResult r)
        {
            JObject handshake = new JObject();
            try
            {
                handshake.Add(new JProperty(g_strArmi, g_strProtocolVersion));
                // The mapping mirrors onCompleteRecv. CE_NONE becomes a "result" object with the
                // encoding, and CE_REDIRECT becomes a "redirect" string. Any other code becomes an
                // "error" object with code and message.
                switch (r.nCode)
                {
                    case ErrorDefine.CE_NONE:
                        handshake.Add(new JProperty(g_strResult, new JObject(
                            new JProperty(g_strEncoding, r.strData)
                        )));
                        break;

                    case ErrorDefine.CE_REDIRECT:
                        handshake.Add(new JProperty(g_strRedirect, r.strData));
                        break;

                    default:
                        handshake.Add(new JProperty(g_strError, new JObject(
                            new JProperty(g_strCode, r.nCode),
                            new JProperty(g_strMessage, r.strData)
                        )));
                        break;
                }
            }
            catch (Exception e)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("sendResult:", e);
                }
                throw new InternalException("sendResult: ", e);
            }

            send(handshake);
        }

        private void send(JObject handshake)
        {
            if (logger.IsDebugEnabled)
            {
                logger.Debug("send");
            }
            // The JSON text is encoded as UTF-8 bytes, which is how onRead on the other side
            // accumulates it before parsing.
            string sendme = handshake.ToString();

            byte[] bytes = Encoding.UTF8.GetBytes(sendme);
            // Any message still in m_SendBuffer is replaced and its unsent bytes are lost, so only
            // one outgoing message is held at a time.
            m_SendBuffer = new ByteBuffer(bytes);
        }
        #endregion

        #region Memberdata

        /// <summary>
        /// This lock guards the send buffer and the receive state; it is protected so subclasses
        /// can synchronize on the same lock.
        /// </summary>
        protected ILock m_Lock;
        protected ICondition m_Cond;

        // log4net for logging
        private static readonly ILog logger =
            LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // read buffer for strings
        string m_strRecv;

        // buffer for partial parsing of strings
        private PartialParser m_PartialParser;

        /// <summary>
        /// This holds the outgoing bytes not yet written; it is null when nothing is pending.
        /// </summary>
        ByteBuffer m_SendBuffer;
        #endregion

    }
}
