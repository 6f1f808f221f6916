/*
 * Supplies the "json" wire format: it creates outgoing packets and receivers, and turns one record
 * into UTF-8 JSON bytes and back without any packet. storeRecord drives the record's insertSelf
 * into a PacketInserter that fills a fresh JObject. loadRecord parses the bytes and drives
 * extractSelf through a PacketExtractor.
 */
using System;
using System.Reflection;
using System.Text;
using log4net;
using Newtonsoft.Json.Linq;

namespace armi4net.jsonenc
{
    class PacketProtocol : IPacketProtocol
    {
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public String Name
        {
            get { return "json"; }
        }

        public IPacket createOutPacket(ICore theCore)
        {
            // The 1 marks an outgoing packet; PacketReceiver builds incoming ones with 2.
            return new Packet(theCore, 1, "");     // outgoing packet
        }

        public IPacketReceiver createPacketReceiver(ICore theCore)
        {
            return new PacketReceiver(theCore);
        }

        public void storeRecord(IRecord record, out byte[] arrayBytes)
        {
            JObject active = new JObject();
            // Core and packet are null; only the JObject is written. The inserter's scope stack
            // starts empty, so insertSelf must enter its own scope before it inserts anything.
            PacketInserter inser = new PacketInserter(null, null, active);
            record.insertSelf(inser);
            string json = active.ToString();
            arrayBytes = Encoding.UTF8.GetBytes(json);
        }

        public void loadRecord(IRecord record, byte[] arrayBytes)
        {       
            try
            {
                string json = Encoding.UTF8.GetString(arrayBytes);
                JObject obj = JObject.Parse(json);
                PacketExtractor extr = new PacketExtractor(null, null, obj);
                record.extractSelf(extr);
            }
            catch (Exception ex)
            {
                if (logger.IsErrorEnabled)
                {
                    logger.Error("loadRecord: ", ex);
                }
                // Any failure, such as malformed JSON, is logged and then rethrown as
                // InternalException.
                throw new InternalException("loadRecord:", ex);
            }
        }
    }
}
