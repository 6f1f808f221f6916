/*
 * Uri subclass used for channel addresses; every constructor forwards to System.Uri, and only
 * ToString changes behaviour.
 */
using System;
using System.Runtime.Serialization;

namespace armi4net.net
{
    class URI : Uri
    {
        public URI(string uriString)
            : base(uriString)
        {
        }

        protected URI(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
        }

        public URI(string uriString, UriKind uriKind)
            : base(uriString, uriKind)
        {
        }

        public URI(URI baseUri, string relativeUri)
            : base(baseUri, relativeUri)
        {
        }

        public URI(URI baseUri, URI relativeUri)
            : base(baseUri, relativeUri)
        {
        }

        public override string ToString()
        {
            string b = base.ToString();
            if (b.EndsWith("/"))
            {
                return b.Substring(0, b.Length - 1);
            }
            return b;
        }
    }
}
