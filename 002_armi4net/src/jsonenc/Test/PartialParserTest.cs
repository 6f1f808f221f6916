/*
 * NUnit tests for PartialParser.consumeData. One complete JSON object in a single buffer must be
 * reported complete, with the payload equal to the input. The same object split across two buffers
 * must be reported incomplete after the first part, with the payload holding that part, and
 * complete with the whole text after the second. SetUp and TearDown only log.
 */
using System.Text;
using System.Reflection;
using log4net;
using NUnit.Framework;
using Newtonsoft.Json;

namespace armi4net.jsonenc.Test
{
  [TestFixture]
  class PartialParserTest
  {
    private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    [SetUp]
    protected void SetUp()
    {
      if (logger.IsInfoEnabled)
        logger.Info("SetUp");
    }

    [TearDown]
    protected void TearDown()
    {
      if (logger.IsInfoEnabled)
        logger.Info("TearDown");
    }

    [Test]
    public void testSingleCompletePacket()
    {
      string strCompleteJson = "{ \"thestring\": \"theValue\" }";

      ByteBuffer buf = new ByteBuffer(Encoding.UTF8.GetBytes(strCompleteJson));

      string strPayload = "";

      PartialParser parser = new PartialParser();
      bool isComplete = false;

      isComplete = parser.consumeData(buf, ref strPayload);

      Assert.AreEqual( true, isComplete);
      Assert.AreEqual( strCompleteJson, strPayload);
    }

    [Test]
    public void testPartialPacket()
    {
      string strCompleteJson = "{ \"thestring\": \"theValue\" }";

      // The text is 27 characters, so the first part is 9 characters and ends inside the key
      // string; the second part holds the remaining 18.
      string strPart1 = strCompleteJson.Substring(0, strCompleteJson.Length / 3);
      string strPart2 = strCompleteJson.Substring(strPart1.Length);

      string strSum = strPart1 + strPart2;
      Assert.AreEqual(strCompleteJson, strSum);

      ByteBuffer buf1 = new ByteBuffer( Encoding.UTF8.GetBytes( strPart1));
      ByteBuffer buf2 = new ByteBuffer( Encoding.UTF8.GetBytes( strPart2));

      string strPayload = "";

      PartialParser parser = new PartialParser();
      bool isComplete = false;

      // The payload is passed by ref and grows across calls, so after the first buffer it must
      // equal exactly the first part.
      isComplete = parser.consumeData( buf1, ref strPayload);
      Assert.AreEqual( false, isComplete);
      Assert.AreEqual( strPart1, strPayload);

      // The second buffer closes the string and the object, so the parser must now report
      // completion with the joined text.
      isComplete = parser.consumeData(buf2, ref strPayload);
      Assert.AreEqual(true, isComplete);
      Assert.AreEqual(strCompleteJson, strPayload);
    }
  }
}
