namespace armi4net.net
{
    internal class SelectEvent
    {
        public SelectEvent()
        { 
        }

        /// <summary>
        /// Bit flags combined with | and tested with &amp;, so each value must stay a distinct
        /// power of two.
        /// </summary>
        public static readonly int Read = 1;

        /// <summary>
        /// Activate Write events.
        /// </summary>
        public static readonly int Write = 2;

        /// <summary>
        /// Activate Error events.
        /// Errors events are returned from the select call, if no socket enabled for Read and Write events errors will always be empty.
        /// </summary>
        public static readonly int Error = 4;
    }
}
