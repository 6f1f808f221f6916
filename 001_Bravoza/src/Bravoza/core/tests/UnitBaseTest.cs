using System;
using System.Collections.Generic;
using log4net;

namespace Bravoza.core.tests
{
    /// <summary>
    /// Base of the SDK's unit test fixtures: a Session built with its test constructor over a
    /// MockSession, the error policies a test chooses, and the mock data the tests share.
    /// Element spaces: S0 holds English labels, S1 Spanish and S2 Swedish, each at the element
    /// number of its value; the subsets T0 to T2 and U0, U1 are their domains.
    /// </summary>
    class UnitBaseTest
    {
        private static readonly ILog logger =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        internal Session m_Session;
        internal MockSession m_MockSes;
        internal RunThreadState m_RunThreadState;
        internal MockUserCallBack m_MockCB;
        internal MockCallBackSessionClose m_MockCallBackSessionClose;
        /// <summary>Set by a test that closed the session itself.</summary>
        internal bool m_sorrykilledSession;

        internal static readonly string[] English = {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
            "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen",
            "eighteen", "nineteen", "twenty" };
        internal static readonly string[] Spanish = {
            "cero", "uno", "dos", "tres", "cuatro", "cinco", "seis", "siete", "ocho", "nueve",
            "diez", "once", "doce", "trece", "catorce", "quince", "dieciseis", "diecisiete",
            "dieciocho", "diecinueve", "veinte" };
        internal static readonly string[] Swedish = {
            "noll", "en", "tvao", "tre", "fyra", "fem", "sex", "sju", "aotta", "nio", "tio",
            "elva", "tolv", "tretton", "fjorton", "femton", "sexton", "sjutton", "arton",
            "nitton", "tjugo" };

        /// <summary>The sparse subset T0 of S0 in the 1D and sparse 3D fixtures.</summary>
        internal static readonly int[] SparseT0 = { 3, 4, 6, 7, 8, 10, 12, 17, 19, 20 };

        /// <summary>
        /// Tuples of the 3D double data, each element number a hexadecimal digit (a is 10); the
        /// value of each tuple is its 1-based position.
        /// </summary>
        private const string Data3D =
            "111 112 123 132 156 169 16a 171 174 215 217 218 221 223 234 242 257 266 281 297 311 " +
            "345 358 363 377 411 414 419 424 426 431 444 448 453 455 457 462 468 472 474 478 485 " +
            "491 496 511 515 522 525 534 546 551 552 568 571 573 575 577 579 582 588 591 593 596 " +
            "614 628 641 668 672 689 691 695 713 727 735 748 752 766 784 819 821 842 854 865 876 " +
            "916 937 958 979 981 992";

        /// <summary>
        /// The 2D data over T0 and T1: entries e0.e1:int:string, where int is the value of the
        /// int data (and the element of the element data) and string that of the string data.
        /// </summary>
        private const string Data2D =
            "1.2:2:ads 1.4:5:bee 1.6:8:art 1.9:4:cog 2.2:9:cab 2.5:6:dol 2.8:1:elm 2.10:6:jot " +
            "3.1:7:fig 3.4:3:gnu 3.7:2:dip 3.10:5:hop 4.2:8:ink 4.5:4:jam 4.7:5:kin 4.9:6:kit " +
            "5.1:2:lux 5.4:9:mow 5.8:3:hex 5.10:7:nib 6.2:5:oak 6.5:1:pen 6.8:3:nod 6.10:2:lid " +
            "7.1:4:rye 7.3:6:sod 7.6:8:tub 7.9:2:urn 8.2:7:vat 8.4:3:wig 8.7:9:yak 8.9:1:mud " +
            "8.10:1:zip 9.1:5:axe 9.3:6:bog 9.5:2:cub 9.8:4:den 10.2:8:elk 10.4:9:fox 10.6:3:gum " +
            "10.9:7:hut 10.10:4:nut";

        private static readonly int[][] Tuples2D;
        private static readonly int[] Ints2D;
        private static readonly string[] Strings2D;

        static UnitBaseTest()
        {
            string[] entries = Data2D.Split(' ');
            Tuples2D = new int[entries.Length][];
            Ints2D = new int[entries.Length];
            Strings2D = new string[entries.Length];
            for (int i = 0; i < entries.Length; i++)
            {
                string[] parts = entries[i].Split(':');
                string[] nrs = parts[0].Split('.');
                Tuples2D[i] = new[] { int.Parse(nrs[0]), int.Parse(nrs[1]) };
                Ints2D[i] = int.Parse(parts[1]);
                Strings2D[i] = parts[2];
            }
        }

        //------------------------------------------------------------------------------------------
        // set-up and tear-down
        //------------------------------------------------------------------------------------------

        protected void setUpTest()
        {
            m_sorrykilledSession = false;
            m_RunThreadState = new RunThreadState("UnitBaseTest");
            m_MockCB = new MockUserCallBack();
            m_MockCallBackSessionClose = new MockCallBackSessionClose();
            m_MockSes = new MockSession();
            m_MockSes.openSession();
            // Small buffers, so that buffered writes flush after a few changes: the smallest
            // transmit size the configuration allows and an 8 KiB buffer.
            Config config = new Config();
            config.MaxTransmitSize = 5 * 1024;
            config.MaxBufferSize = 8 * 1024;
            m_Session = new Session(config,
                armi4net.ARMI.createInstance(armi4net.ARMI.createDefaultResourceResolver(), armi4net.ARMI.createDefaultConfig()),
                m_MockSes);
        }

        protected void tearDownTest()
        {
            // A test may leave the gate closed; the pool threads must be able to finish.
            m_RunThreadState.activate();
            try
            {
                if (!m_sorrykilledSession)
                {
                    m_Session.close();
                }
            }
            catch (Exception e)
            {
                logger.Warn("tearDownTest: close", e);
            }
            finally
            {
                m_MockSes.tearDown();
            }
        }

        /// <summary>Errors go to m_MockCB and the call returns.</summary>
        protected void userIgnoreError()
        {
            m_Session.setCallBack(m_MockCB);
        }

        /// <summary>Errors go to m_MockCallBackSessionClose, which closes the session.</summary>
        protected void userCloseSessionOnError()
        {
            m_MockCallBackSessionClose.setSession(m_Session);
            m_Session.setCallBack(m_MockCallBackSessionClose);
        }

        //------------------------------------------------------------------------------------------
        // element spaces and sets
        //------------------------------------------------------------------------------------------

        protected void createElementSpace(string name, string[] labels)
        {
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, name, labels));
        }

        /// <summary>Element space S0 with twenty labels, "one" to "twenty" (element number 0 is a hole).</summary>
        protected void initElementSpace1D()
        {
            string[] labels = (string[])English.Clone();
            labels[0] = "";
            createElementSpace("S0", labels);
        }

        /// <summary>Element spaces S0 (English), S1 (Spanish) and S2 (Swedish).</summary>
        protected void initElementSpace3D()
        {
            string[] english = (string[])English.Clone();
            string[] spanish = (string[])Spanish.Clone();
            string[] swedish = (string[])Swedish.Clone();
            english[0] = "";
            english[20] = "";
            spanish[0] = "";
            swedish[0] = "";
            createElementSpace("S0", english);
            createElementSpace("S1", spanish);
            createElementSpace("S2", swedish);
        }

        protected void initRootSets1D(bool readOnly)
        {
            m_MockSes.addData(new MockSet(m_MockSes, "S0", readOnly), m_RunThreadState);
        }

        protected void initThreadedRootSet(string name, bool readOnly)
        {
            m_MockSes.addData(new MockSet(m_MockSes, name, readOnly), m_RunThreadState);
        }

        protected void initThreadedSet(string name, string parent, bool readOnly)
        {
            m_MockSes.addData(new MockSet(m_MockSes, name, parent, readOnly, Session.RemoteDataType.rtSubSet), m_RunThreadState);
        }

        /// <summary>Root set S0 over initElementSpace1D and its sparse subset T0.</summary>
        protected void initSparse1D(bool subSetReadOnly, bool rootReadOnly)
        {
            initElementSpace1D();
            initRootSets1D(rootReadOnly);
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", SparseT0, subSetReadOnly), m_RunThreadState);
        }

        /// <summary>Root sets S0 to S2 and their domains T0 to T2.</summary>
        protected void initDomainSets3D()
        {
            initElementSpace3D();
            for (int i = 0; i < 3; i++)
            {
                initThreadedRootSet("S" + i, false);
            }
            int[] domain = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10 };
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", domain, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T1", "S1", domain, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T2", "S2", domain, false), m_RunThreadState);
        }

        /// <summary>Root sets S0 to S2 and sparse domains: T0 of S0, T1 of S1 and T2 of S2.</summary>
        protected void initSparse3D()
        {
            initElementSpace3D();
            for (int i = 0; i < 3; i++)
            {
                initThreadedRootSet("S" + i, false);
            }
            m_MockSes.addData(new MockSet(m_MockSes, "T0", "S0", SparseT0, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T1", "S1", new[] { 1, 2, 4, 5, 8, 9, 12, 13, 15, 18 }, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "T2", "S2", new[] { 5, 8, 9, 11, 13, 14, 17, 18, 19, 20 }, false), m_RunThreadState);
        }

        /// <summary>U0, a subset of T0, and U1, a subset of T1.</summary>
        protected void initSubSub2D()
        {
            m_MockSes.addData(new MockSet(m_MockSes, "U0", "T0", new[] { 3, 7, 12 }, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, "U1", "T1", new[] { 2, 4, 8 }, false), m_RunThreadState);
        }

        /// <summary>The integer subset SubInt of Integers: 2, 4, 6, 8, 10 and 12.</summary>
        protected void initInt1D(bool readOnly)
        {
            int[] values = { 2, 4, 6, 8, 10, 12 };
            m_MockSes.addData(new MockSet(m_MockSes, "SubInt", "Integers", intElements(values), readOnly, Session.RemoteDataType.rtIntSet), m_RunThreadState);
        }

        private static int[] intElements(int[] values)
        {
            int[] nrs = new int[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                nrs[i] = values[i] + IntegerElementSpace.IE_OFFSET;
            }
            return nrs;
        }

        protected BaseSet getBaseSet(string name)
        {
            return (BaseSet)m_Session.openSet(name);
        }

        //------------------------------------------------------------------------------------------
        // mock data
        //------------------------------------------------------------------------------------------

        protected MockMultiDim getMockData3D(string name, bool readOnly)
        {
            string[] codes = Data3D.Split(' ');
            int[][] tuples = new int[codes.Length][];
            double[] values = new double[codes.Length];
            for (int i = 0; i < codes.Length; i++)
            {
                tuples[i] = new int[3];
                for (int j = 0; j < 3; j++)
                {
                    tuples[i][j] = Convert.ToInt32(codes[i].Substring(j, 1), 16);
                }
                values[i] = i + 1;
            }
            return new MockMultiDim(m_MockSes, name, tuples, values, readOnly);
        }

        protected MockMultiDim getMockData2D(string name)
        {
            double[] values = new double[Tuples2D.Length];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = i + 1;
            }
            return new MockMultiDim(m_MockSes, name, Tuples2D, values, false);
        }

        protected MockMultiDim getMockIntData2D(string name, bool readOnly)
        {
            return new MockMultiDim(m_MockSes, name, Tuples2D, Ints2D, readOnly);
        }

        protected MockMultiDim getMockStringData2D(string name, bool readOnly)
        {
            return new MockMultiDim(m_MockSes, name, Tuples2D, Strings2D, readOnly);
        }

        /// <summary>Element values are element numbers of the range; for an integer range, the values of Ints2D.</summary>
        protected MockMultiDim getMockElementData2D(string name, bool readOnly, string range)
        {
            int[] values = (range == "Integers" || range == "SubInt") ? intElements(Ints2D) : Ints2D;
            return new MockMultiDim(m_MockSes, name, range, Tuples2D, values, readOnly);
        }

        protected MockProcedure getMockProcedure(int delay = 0, bool respondOnCancel = true)
        {
            MockProcedure proc = new MockProcedure(m_MockSes, delay, respondOnCancel);
            proc.m_State = m_RunThreadState;
            m_MockSes.m_Proc = proc;
            return proc;
        }

        //------------------------------------------------------------------------------------------
        // tuples and elements
        //------------------------------------------------------------------------------------------

        protected BaseTuple createTuple1D()
        {
            return new Tuple(m_Session, 1, new[] { getBaseSet("T0") });
        }

        protected BaseTuple createTuple2D()
        {
            return new Tuple(m_Session, 2, new[] { getBaseSet("T0"), getBaseSet("T1") });
        }

        protected BaseTuple createTuple3D()
        {
            return new Tuple(m_Session, 3, new[] { getBaseSet("T0"), getBaseSet("T1"), getBaseSet("T2") });
        }

        protected BaseTuple createIntTuple1D()
        {
            return new Tuple(m_Session, 1, new[] { getBaseSet("SubInt") });
        }

        protected void checktup(ITuple tup, int e0, int e1)
        {
            BaseTuple baseTup = (BaseTuple)tup;
            NUnit.Framework.Assert.AreEqual(e0, baseTup.internalGetElement(0).ElementNr);
            NUnit.Framework.Assert.AreEqual(e1, baseTup.internalGetElement(1).ElementNr);
        }

        protected int getStoredElement()
        {
            return ElementSpace.StackElnr;
        }

        protected void setStoredElement(int elnr)
        {
            ElementSpace.StackElnr = elnr;
        }

        /// <summary>Temporary (negative) element numbers in the buffer of the data's main view.</summary>
        protected int tempNrsInBuffer(MultiDimAdmin data)
        {
            int count = 0;
            if (data.m_Main.m_Buffer != null)
            {
                foreach (int nr in data.m_Main.m_Buffer.m_ElementNumbers)
                {
                    if (nr < 0)
                    {
                        ++count;
                    }
                }
            }
            return count;
        }

        //------------------------------------------------------------------------------------------
        // error fixtures: data of their own with a pending change that fails when flushed
        //------------------------------------------------------------------------------------------

        private ISetData faecSet(string root, string name)
        {
            m_MockSes.addElementSpace(new MockElementSpace(m_MockSes, root, new[] { "aap", "noot", "mies" }));
            m_MockSes.addData(new MockSet(m_MockSes, root, false), m_RunThreadState);
            m_MockSes.addData(new MockSet(m_MockSes, name, root, new[] { 0, 1 }, false), m_RunThreadState);
            return m_Session.openSet(name);
        }

        protected void faec_insertSetErrorSet()
        {
            ISetData set = faecSet("FaecInsRoot", "FaecIns");
            set.add("mies");
            m_MockSes.getMockData("FaecIns").m_ErrorSetter.setDefaultError();
        }

        protected void faec_deleteSetErrorSet()
        {
            ISetData set = faecSet("FaecDelRoot", "FaecDel");
            set.remove("noot");
            m_MockSes.getMockData("FaecDel").m_ErrorSetter.setDefaultError();
        }

        protected void faec_newLabelErrorElementSpace()
        {
            ISetData set = faecSet("FaecLabRoot", "FaecLab");
            set.add("wim");
            m_MockSes.getMockElementspace("FaecLabRoot").m_ErrorSetter.setDefaultError();
        }

        protected void faec_dirtyScalarErrorSession()
        {
            m_MockSes.addData(new MockScalar("FaecScalar", m_MockSes, 1.0, false), m_RunThreadState);
            IScalarData scalar = m_Session.openScalar("FaecScalar");
            scalar.setValue(2.0);
            m_MockSes.m_ErrorSetter.setDefaultError();
        }
    }
}
