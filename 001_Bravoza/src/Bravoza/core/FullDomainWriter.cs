/*
 * Writes a flat array of values, one value per combination of several domain sets, to the wrapped
 * data object one block at a time. init multiplies the set cardinalities, checks the product
 * against the array length and creates one cyclic iterator per set. doSetValuesCMO or
 * doSetValuesRMO then loops: each pass fills m_ElementBlock with the next tuples, the subclass's
 * writeValues fills a value block of equal length from its source array, and the writer is handed
 * to m_Admin.flushDomainWriter. Positions and indexes carry over between passes, so init must run
 * once before either loop.
 */
using System;

namespace Bravoza.core
{
    using System.Reflection;
    using log4net;
    using System.Collections.Generic;
    using rapi4net.RAPI;

    internal abstract class FullDomainWriter
    {
        protected FullDomainWriter()
        {
        }
        /// <summary>
        /// Must be called before either doSetValues method. Sets of 3 and 4 elements give an
        /// expected count of 3 * 4 = 12, so amountOfValues must be 12. The iterators follow the
        /// order of the sets array, which fixes which set each tuple position refers to.
        /// </summary>
        internal void init(string logname, BaseSet[] sets, int amountOfValues, int blocksize, rapi4net.RAPI.IData wrapped, int requestnr, ErrorHandler errorhandler, MultiDimAdmin admin)
        {
            m_logName = logname;
            m_Wrapped = wrapped;
            m_RequestNr = requestnr;
            m_Dimension = sets.Length;
            m_ErrorHandlerOfData = errorhandler;
            m_Blocksize = blocksize;
            m_Admin = admin;

            // Starts at 1 so the loop forms a product; a set of cardinality 0 makes the whole
            // product 0.
            m_AmountOfValues = 1;
            iterators = new BaseSetIterator[m_Dimension];
            for (int i = 0; i < m_Dimension; i++)
            {
                 m_AmountOfValues *= sets[i].internalGetCardinality();
                 iterators[i] = sets[i].internalCreateIterator();
            }

            // A mismatch is reported through the data's error handler, with both the given and the
            // computed count in the message.
            if (m_AmountOfValues != amountOfValues)
            {
                  // we didn't allocate the memory for iterators and m_currentPosition
                  // so in the next round they are null and a NullPointerException will
                  // occur.
                  m_Dimension = 0;
                  m_ErrorHandlerOfData.localError(
                        BravozaMessageCode.AM_Runtime,
                        "The arraysize: " + amountOfValues + " is not the product of the" +
                        " cardinality of the domainsets: " + m_AmountOfValues + ".");
            }
        }

        /// In case the BravozaData is CMO then the tuples are ordered in a clockwise fashion
        /// Note that 0 easily occurs
        ///
        /// Therefore the next routine skip tuples in which a zero occurs
        ///
        public void generateTuplesCMO(int amount)
        {
            // Each call rebuilds the block from scratch with amount tuples of m_Dimension element
            // numbers each, flattened, so it holds amount * m_Dimension ints.
            m_ElementBlock.Clear();
            int cnt = 0;
            // Only the first call has no position yet: it takes the first element of every set as
            // the first tuple and counts it toward amount, while later calls continue from the
            // tuple left in m_CurrentPosition.
            if ( m_CurrentPosition == null)
            {
                m_CurrentPosition = new int[m_Dimension];
                for (int j=0; j<m_Dimension; j++)
                {
                     m_CurrentPosition [j] = iterators[j].cyclicNextElNr ();
                     m_ElementBlock.Add (m_CurrentPosition[j]);
                }
                cnt++;
            }
            while (cnt++ < amount)
            {
                // Steps like an odometer with the first set varying fastest; a 0 from an iterator
                // is treated as a wrap, so that iterator is read again and the carry moves to the
                // next set. With sets yielding 5,6 and 7,8 the tuples are (5,7), (6,7), then set 0
                // gives 0, is re-read as 5 and set 1 steps to 8, giving (5,8), then (6,8). Since
                // all passes together request exactly the product of cardinalities, the carry
                // never has to go past the last set.
                int i = 0;
                m_CurrentPosition[i] = iterators[i].cyclicNextElNr();
                while ( m_CurrentPosition[i] == 0)
                {
                    m_CurrentPosition[i] = iterators [i].cyclicNextElNr ();
                    i++;
                    m_CurrentPosition[i] = iterators[i].cyclicNextElNr(); //for 1 bigger means more to the left
                }

                for (int j=0; j<m_Dimension; j++)
                {
                     m_ElementBlock.Add (m_CurrentPosition[j]);
                  }
            }
        }

        /// In case the BravozaData is RMO then the tuples are ordered in a row major fashion
        /// Note that 0 easily occurs
        ///
        /// Therefore the next routine skip tuples in which a zero occurs
        ///
        public void generateTuplesRMO(int amount)
        {
            m_ElementBlock.Clear();
            int cnt = 0;
            if ( m_CurrentPosition == null)
            {
                  m_CurrentPosition = new int[m_Dimension];
                 for (int j=0; j<m_Dimension; j++)
                      {
                     m_CurrentPosition [j] = iterators[j].cyclicNextElNr ();
                     m_ElementBlock.Add (m_CurrentPosition[j]);
                  }
                  cnt++;
            }
            while (cnt++ < amount)
            {
                // Same stepping as generateTuplesCMO but starting from the last set, so the last
                // set varies fastest and a carry moves toward index 0: sets 5,6 and 7,8 give
                // (5,7), (5,8), (6,7), (6,8).
                int i = m_Dimension - 1;
                m_CurrentPosition[i] = iterators[i].cyclicNextElNr();
                while ( m_CurrentPosition[i] == 0)
                {
                     m_CurrentPosition [i] = iterators [i].cyclicNextElNr ();
                     i--;
                     m_CurrentPosition[i] = iterators[i].cyclicNextElNr(); //for 1 bigger means more to the right
                }

                for (int j=0; j<m_Dimension; j++)
                {
                     m_ElementBlock.Add (m_CurrentPosition[j]);
                  }
            }
        }

        internal void doSetValuesCMO()
        {
            // Needs a positive m_Blocksize, since each pass lowers the remaining count by it. With
            // 10 values and a block size of 4 the passes handle 4, 4 and 2 values, leaving the
            // count at 6, 2 and -2, which ends the loop.
            while (m_AmountOfValues > 0)
            {
                int localAmount = System.Math.Min (m_AmountOfValues, m_Blocksize);
                m_AmountOfValues -= m_Blocksize;
                // Tuples are built before values so that when m_Admin receives this writer, the
                // k-th value in the value block belongs to the k-th tuple in m_ElementBlock.
                generateTuplesCMO (localAmount);
                writeValues (localAmount);
                m_Admin.flushDomainWriter (this);
            }
        }

        internal void doSetValuesRMO()
        {
            // Same block loop as doSetValuesCMO, with the last set varying fastest in the tuples.
            while (m_AmountOfValues > 0)
            {
                int localAmount = System.Math.Min (m_AmountOfValues, m_Blocksize);
                m_AmountOfValues -= m_Blocksize;
                generateTuplesRMO (localAmount);
                writeValues (localAmount);
                m_Admin.flushDomainWriter (this);
            }
        }

        /// <summary>
        /// Implementations clear their value block and append the next amountOfValues source
        /// values, starting at m_CurrentValueIndex.
        /// </summary>
        internal abstract void writeValues(int amountOfValues);
        /// <summary>
        /// Implementations pass the request number, m_ElementBlock and their own value block to the
        /// wrapped data object.
        /// </summary>
        internal abstract void flush();

        /// <summary>
        /// Flattened tuples of the current pass, written by the generateTuples methods and read by
        /// the subclasses' flush.
        /// </summary>
        protected List<int> m_ElementBlock = new List<int>();

        /// <summary>
        /// Both loggers are initialized in this base class, so DeclaringType is FullDomainWriter
        /// and every subclass logs under that name; the tracer adds the prefix "trace.".
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger
            (MethodBase.GetCurrentMethod().DeclaringType);

        protected static readonly ILog tracer = LogManager.GetLogger
            ("trace." + MethodBase.GetCurrentMethod().DeclaringType);

        protected int m_Dimension;
        /// <summary>
        /// Null until the first generateTuples call; afterwards it holds the last tuple produced,
        /// which the next pass advances from.
        /// </summary>
        protected int[] m_CurrentPosition;
        /// <summary>
        /// This index and m_EndValueIndex start at 0 and grow across passes: after passes of 4 and
        /// 4 values both are 8, so the third pass reads the source array from index 8.
        /// </summary>
        protected int m_CurrentValueIndex;
        protected int m_EndValueIndex;
        private BaseSetIterator[] iterators;

        protected rapi4net.RAPI.IData m_Wrapped;
        protected int       m_RequestNr;
        protected ErrorHandler  m_ErrorHandlerOfData;
        /// <summary>
        /// Values still to be written; set by init to the product of cardinalities and lowered by
        /// the block size on each pass.
        /// </summary>
        private int m_AmountOfValues;
        private int m_Blocksize;
        protected string m_logName;

        private MultiDimAdmin m_Admin;
    }

    /// <summary>
    /// Converts each int source value to double and sends both blocks through flushDoubles.
    /// </summary>
    internal sealed class FullDomainWriterIntToDouble : FullDomainWriter
    {
        public FullDomainWriterIntToDouble(int[] values)
        {
            m_IntValues = values;
            m_ValueBlock = new List<double>();
        }

        internal override void writeValues(int amountOfValues)
        {
            // The end index moves first and the copy runs until the current index reaches it, so
            // after every call both indexes are equal.
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            while (m_CurrentValueIndex < m_EndValueIndex)
            {
                m_ValueBlock.Add((double) m_IntValues[m_CurrentValueIndex++]);
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushDoubles(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushDoubles(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private int[] m_IntValues;
        private List<double> m_ValueBlock;
    }

    /// <summary>
    /// Maps int source values to element numbers, through the range when it is an IntegerSubSet and
    /// otherwise by adding IntegerElementSpace.IE_OFFSET.
    /// </summary>
    internal sealed class FullDomainWriterIntToElNr : FullDomainWriter
    {
        public FullDomainWriterIntToElNr(int[] values, BaseSet range)
        {
            m_IntValues = values;
            // Any other range type, or null, leaves m_Range null and selects the offset mapping in
            // writeValues.
            if (range is IntegerSubSet)
                m_Range = (IntegerSubSet) range;

            m_ValueBlock = new List<int>();
        }

        /// <summary>
        /// Calls dataAvailable on the range when there is one; with the offset mapping it does
        /// nothing.
        /// </summary>
        public void initRange()
        {
            if (m_Range != null)
                m_Range.dataAvailable();
        }

        internal override void writeValues(int amountOfValues)
        {
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            if (m_Range != null)
            {
                // Here we have to take the memo into account
                while (m_CurrentValueIndex < m_EndValueIndex)
                {
                    int elnr = m_Range.getElNrDataLoaded(m_IntValues[m_CurrentValueIndex++]);
                    // An unknown label is reported and the pass aborted with InternalException;
                    // the pre-decrement steps back to the value just read, so the message names it
                    // and m_CurrentValueIndex is left pointing at it.
                    if (elnr == BaseElement.ElementNotPresent)
                    {
                        m_ErrorHandlerOfData.localError(BravozaMessageCode.AM_InvalidUse, "The label '" +
                            m_IntValues[--m_CurrentValueIndex] + "' is not part of the range " + m_Range.Name
                           + ".");
                        throw new InternalException();
                    }
                    m_ValueBlock.Add(elnr);
                }
            }
            else
            {
                while (m_CurrentValueIndex < m_EndValueIndex)
                {
                    // A source value of 3 becomes IE_OFFSET + 3.
                    m_ValueBlock.Add(IntegerElementSpace.IE_OFFSET + m_IntValues[m_CurrentValueIndex++]);
                }
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushInts(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushInts(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private IntegerSubSet m_Range;
        private int[] m_IntValues;
        private List<int> m_ValueBlock;
    }

    /// <summary>
    /// Passes int source values unchanged to flushInts.
    /// </summary>
    internal sealed class FullDomainWriterIntToInt : FullDomainWriter
    {
        public FullDomainWriterIntToInt(int[] values)
        {
            m_IntValues = values;
            m_ValueBlock = new List<int>();
        }

        internal override void writeValues(int amountOfValues)
        {
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            while (m_CurrentValueIndex < m_EndValueIndex)
            {
                m_ValueBlock.Add(m_IntValues[m_CurrentValueIndex++]);
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushInts(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushInts(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private int[] m_IntValues;
        private List<int> m_ValueBlock;
    }

    /// <summary>
    /// Passes double source values unchanged to flushDoubles.
    /// </summary>
    internal sealed class FullDomainWriterDoubleToDouble : FullDomainWriter
    {
        public FullDomainWriterDoubleToDouble(double[] values)
        {
            m_DoubleValues = values;
            m_ValueBlock = new List<double>();
        }

        internal override void writeValues(int amountOfValues)
        {
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            while (m_CurrentValueIndex < m_EndValueIndex)
            {
                m_ValueBlock.Add(m_DoubleValues[m_CurrentValueIndex++]);
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushDoubles(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushDoubles(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private double[] m_DoubleValues;
        private List<double> m_ValueBlock;
    }

    /// <summary>
    /// Passes string source values unchanged to flushStrings.
    /// </summary>
    internal sealed class FullDomainWriterStringToString : FullDomainWriter
    {
        public FullDomainWriterStringToString(string[] values)
        {
            m_StringValues = values;
            m_ValueBlock = new List<string>();
        }

        internal override void writeValues(int amountOfValues)
        {
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            while (m_CurrentValueIndex < m_EndValueIndex)
            {
                m_ValueBlock.Add(m_StringValues[m_CurrentValueIndex++]);
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushDoubles(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushStrings(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private string[] m_StringValues;
        private List<string> m_ValueBlock;
    }
    /// <summary>
    /// Maps string labels to element numbers of a label set and sends them through flushInts.
    /// </summary>
    internal sealed class FullDomainWriterStringToElNr : FullDomainWriter
    {

        public FullDomainWriterStringToElNr(string[] values, BaseSet range)
        {
            m_StringValues = values;
            // The explicit cast throws InvalidCastException for a range that is not a
            // BaseLabelSet; a null range stays null.
            m_Range = (BaseLabelSet) range;
            m_ValueBlock = new List<int>();
        }

        public void initRange()
        {
            if (m_Range != null)
                m_Range.dataAvailable();
        }

        internal override void writeValues(int amountOfValues)
        {
            m_EndValueIndex += amountOfValues;
            m_ValueBlock.Clear();
            while (m_CurrentValueIndex < m_EndValueIndex)
            {
                string curValue = m_StringValues[m_CurrentValueIndex++];
                // Null and empty labels become element number 0 without a lookup, so they are
                // never reported as unknown labels.
                if ( curValue == null || curValue == "")
                {
                    m_ValueBlock.Add(0);
                }
                else
                {
                    int elnr = m_Range.getElNrDataLoaded(curValue);
                    // Unknown labels are handled as in FullDomainWriterIntToElNr: the index steps
                    // back to name the label in the message, then InternalException stops the
                    // pass.
                    if (elnr == BaseElement.ElementNotPresent)
                    {
                        m_ErrorHandlerOfData.localError(BravozaMessageCode.AM_InvalidUse, "The label '" +
                            m_StringValues[--m_CurrentValueIndex] + "' is not part of the range " + m_Range.Name
                           + ".");
                        throw new InternalException();
                    }
                    m_ValueBlock.Add(elnr);
                }
            }
        }

        internal override void flush()
        {
            logger.InfoFormat("{0}: flushInts(reqNr: {1} )", m_logName, m_RequestNr);
            m_Wrapped.flushInts(m_RequestNr, m_ElementBlock.ToArray(), m_ValueBlock.ToArray());
        }

        private BaseLabelSet  m_Range;
        private string[] m_StringValues;
        private List<int> m_ValueBlock;
    }
}
