/*
 * Defines the records exchanged with a remote peer and the client stubs that turn local calls into
 * remote requests. Each record writes its fields through an IPacketInserter and reads them back
 * through an IPacketExtractor, inside a scope opened with that record's field-name array. The *Ids
 * classes supply those arrays and the matching field numbers. Value narrows Valuerecord so that
 * only the field picked by its type tag is sent. Each stub method creates a request by method
 * number, writes its arguments in order inside the method's input-name scope, and executes it;
 * when a completion handler is given, the handler reads the results back.
 */
using System;
using System.Collections.Generic;
using armi4net;

namespace rapi4net.RAPI {
/// <summary>
/// Tagged single value built on Valuerecord: the inherited type field holds one of the VALTYPE
/// codes and decides which one of dval, ival or sval is meaningful, serialized, compared and
/// printed.
/// </summary>
internal class Value : Valuerecord 	{
    /// <summary>
    /// Tag codes stored in the inherited type field; NA is the constructor default and means no
    /// value is held.
    /// </summary>
    public const int VALTYPE_NA = 0;
    
    public const int VALTYPE_DOUBLE = 1;
    
    public const int VALTYPE_INT = 2;
    
    public const int VALTYPE_ELEM = 3;
    
    public const int VALTYPE_BOOL = 4;
    
    public const int VALTYPE_STRING = 5;
    
    /// <summary>
    /// Only the tag is set; dval, ival and sval keep the Valuerecord defaults of 0.0, 0 and "".
    /// </summary>
    public Value ()
    {
        type = VALTYPE_NA;
    }
    
    /// <summary>
    /// Each constructor and setter writes the tag together with its payload field, so tag and
    /// payload always change as a pair through these members.
    /// </summary>
    public Value (double value)
    {
        type = VALTYPE_DOUBLE;
        dval = value;
    }
    
    public Value (string value)
    {
        type = VALTYPE_STRING;
        sval = value;
    }
    
    /// <summary>
    /// Elements share ival storage with plain ints and differ only in the tag, so setElement(4) and
    /// setInt(4) hold the same ival but do not compare equal.
    /// </summary>
    public void setElement (int value)
    {
        type = VALTYPE_ELEM;
        ival = value;
    }
    
    public void setInt (int value)
    {
        type = VALTYPE_INT;
        ival = value;
    }
    
    /// <summary>
    /// Booleans are kept as 1 or 0 in ival, so setboolean(true) leaves ival = 1 and ToString gives
    /// "1".
    /// </summary>
    public void setboolean (bool value)
    {
        type = VALTYPE_BOOL;
        ival = value ? 1 : 0;
    }
    
    /// <summary>
    /// Reads the tag first, because the tag decides which single payload field follows; this must
    /// mirror insertSelf exactly or the fields fall out of step.
    /// </summary>
    override public void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (ValuerecordIds.Field.ID.type, ref type);
        // The switch uses the tag just read from the packet, not the tag held before the call.
        switch (type) {
        case VALTYPE_DOUBLE:
            pe.extractDouble (ValuerecordIds.Field.ID.dval, ref dval);
            break;
        case VALTYPE_STRING:
            pe.extractString (ValuerecordIds.Field.ID.sval, ref sval);
            break;
        // Covers INT, ELEM, BOOL, NA and any unrecognised tag, all of which carry their payload in
        // ival.
        default:
            pe.extractInt (ValuerecordIds.Field.ID.ival, ref ival);
            break;
        }
        pe.leaveScope ();
    }
    
    /// <summary>
    /// Writes the tag and then one payload field, for example Value(2.5) gives type = 1 followed by
    /// dval = 2.5; the base class would write all four fields instead.
    /// </summary>
    override public void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (ValuerecordIds.Field.ID.type, type);
        switch (type) {
        case VALTYPE_DOUBLE:
            pi.insertDouble (ValuerecordIds.Field.ID.dval, dval);
            break;
        case VALTYPE_STRING:
            pi.insertString (ValuerecordIds.Field.ID.sval, sval);
            break;
        default:
            pi.insertInt (ValuerecordIds.Field.ID.ival, ival);
            break;
        }
        pi.leaveScope ();
    }
    
    /// <summary>
    /// Overload taking a Value rather than an override of object.Equals, so it is only chosen when
    /// the argument is statically a Value. Null gives false, tags must match, then only the field
    /// the tag selects is compared.
    /// </summary>
    public Boolean Equals (Value val)
    {
        if (val == null)
            return false;
        // A tag mismatch is unequal even when the stored numbers agree, e.g. setInt(1) versus
        // setboolean(true).
        if (val.type != type)
            return false;
        switch (type) {
        case VALTYPE_DOUBLE:
            // Exact double comparison; values that print alike but differ in the last bit are
            // unequal.
            return dval == val.dval;
        case VALTYPE_INT:
        case VALTYPE_ELEM:
        case VALTYPE_BOOL:
            return ival == val.ival;
        case VALTYPE_STRING:
            // String == compares contents, not references.
            return sval == val.sval;
        default:
            // Two NA values, or two values with the same unknown tag, compare equal whatever their
            // payload fields hold.
            return true;
        }
    }
    
    /// <summary>
    /// Copies all four fields into rec, including the ones the tag marks as unused, so rec ends up
    /// as a full copy of this record.
    /// </summary>
    public void GetValue (Valuerecord rec)
    {
        rec.type = type;
        rec.ival = ival;
        rec.dval = dval;
        rec.sval = sval;
    }
    
    /// <summary>
    /// Formats only the field the tag selects; NA and unknown tags give an empty string.
    /// </summary>
    override public String ToString ()
    {
        switch (type) {
        case VALTYPE_DOUBLE:
            // double.ToString() without a format uses the current culture, so the decimal
            // separator may differ between machines.
            return dval.ToString ();
        case VALTYPE_INT:
        case VALTYPE_ELEM:
        case VALTYPE_BOOL:
            // INT, ELEM and BOOL all print the raw ival, so true prints as "1" and false as "0".
            return ival.ToString ();
        case VALTYPE_STRING:
            return sval;
        default:
            return "";
        }
    }
};

/// <summary>
/// Four-field record that sends every field on every transfer, in the order type, dval, ival, sval.
/// </summary>
internal class Valuerecord : IRecord
{

    public int type;
    
    public double dval;
    
    public int ival;
    
    public string sval;
    
    /// <summary>
    /// sval starts as "" rather than null, so a fresh record can be inserted without a null string.
    /// </summary>
    public Valuerecord ()
    {
        type = 0;
        dval = 0.0;
        ival = 0;
        sval = "";
    }

    /// <summary>
    /// Reads all four fields in a fixed order; insertSelf writes them in the same order, and Value
    /// overrides both pairs to send one payload field only.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (ValuerecordIds.Field.ID.type, ref type);
        pe.extractDouble (ValuerecordIds.Field.ID.dval, ref dval);
        pe.extractInt (ValuerecordIds.Field.ID.ival, ref ival);
        pe.extractString (ValuerecordIds.Field.ID.sval, ref sval);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (ValuerecordIds.Field.ID.type, type);
        pi.insertDouble (ValuerecordIds.Field.ID.dval, dval);
        pi.insertInt (ValuerecordIds.Field.ID.ival, ival);
        pi.insertString (ValuerecordIds.Field.ID.sval, sval);
        pi.leaveScope ();
    }
        
    /// <summary>
    /// Field-name table for this record; the ID constants used above are indexes into it.
    /// </summary>
    public string[] getFieldNameScope ()
    {
        return ValuerecordIds.Field.Names;
    }
}

/// <summary>
/// Record pairing an integer code with a text message; Status carries a list of them.
/// </summary>
internal class StatusMessage : IRecord
{

    /// <summary>
    /// The meaning of particular code values is not defined in this code.
    /// </summary>
    public int code;
    
    public string message;
    
    /// <summary>
    /// Starts with code 0 and an empty message.
    /// </summary>
    public StatusMessage ()
    {
        code = 0;
        message = "";
    }

    /// <summary>
    /// Reads code and then message, the same order insertSelf writes them.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (StatusMessageIds.Field.ID.code, ref code);
        pe.extractString (StatusMessageIds.Field.ID.message, ref message);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (StatusMessageIds.Field.ID.code, code);
        pi.insertString (StatusMessageIds.Field.ID.message, message);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return StatusMessageIds.Field.Names;
    }
}

/// <summary>
/// Record holding an integer flag word and a sequence of StatusMessage entries; the stubs below
/// send it as the trailing argument of data calls.
/// </summary>
internal class Status : IRecord
{

    public int flags;
    
    public IList<StatusMessage> messages;
    
    /// <summary>
    /// The list starts empty rather than null, so a new Status can be inserted without extra setup.
    /// </summary>
    public Status ()
    {
        flags = 0;
        messages = new List<StatusMessage> ();
    }

    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (StatusIds.Field.ID.flags, ref flags);
        // messages is passed by ref so the extractor is able to replace the list object instead of
        // filling the existing one.
        pe.extractRecordSequence (StatusIds.Field.ID.messages, ref messages);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (StatusIds.Field.ID.flags, flags);
        // Inserts each StatusMessage as a nested record sequence under the messages field.
        pi.insertRecordSequence (StatusIds.Field.ID.messages, messages);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return StatusIds.Field.Names;
    }
}

/// <summary>
/// Record describing a data item: an integer Dimension, two string arrays of set names and a
/// read-only flag.
/// </summary>
internal class DataInfo : IRecord
{

    public int Dimension;
    
    public string[] RootSets;
    
    public string[] DomainSets;
    
    public bool ReadOnly;
    
    public DataInfo ()
    {
        Dimension = 0;
        // The arrays start empty rather than null, so a fresh record serializes as zero-length
        // sequences.
        RootSets = new string[0];
        DomainSets = new string[0];
        ReadOnly = false;
    }

    /// <summary>
    /// Field order on read is Dimension, RootSets, DomainSets, ReadOnly, matching insertSelf and
    /// the DataInfoIds table.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (DataInfoIds.Field.ID.Dimension, ref Dimension);
        // Both string arrays are passed by ref, so the extractor is able to supply new array
        // instances.
        pe.extractStringSequence (DataInfoIds.Field.ID.RootSets, ref RootSets);
        pe.extractStringSequence (DataInfoIds.Field.ID.DomainSets, ref DomainSets);
        pe.extractBool (DataInfoIds.Field.ID.ReadOnly, ref ReadOnly);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (DataInfoIds.Field.ID.Dimension, Dimension);
        pi.insertStringSequence (DataInfoIds.Field.ID.RootSets, RootSets);
        pi.insertStringSequence (DataInfoIds.Field.ID.DomainSets, DomainSets);
        pi.insertBool (DataInfoIds.Field.ID.ReadOnly, ReadOnly);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return DataInfoIds.Field.Names;
    }
}

/// <summary>
/// Record with a parent set name and a read-only flag, sent in the order ParentSet, ReadOnly.
/// </summary>
internal class SetDataInfo : IRecord
{

    public string ParentSet;
    
    public bool ReadOnly;
    
    public SetDataInfo ()
    {
        ParentSet = "";
        ReadOnly = false;
    }

    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractString (SetDataInfoIds.Field.ID.ParentSet, ref ParentSet);
        pe.extractBool (SetDataInfoIds.Field.ID.ReadOnly, ref ReadOnly);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertString (SetDataInfoIds.Field.ID.ParentSet, ParentSet);
        pi.insertBool (SetDataInfoIds.Field.ID.ReadOnly, ReadOnly);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return SetDataInfoIds.Field.Names;
    }
}

/// <summary>
/// Record describing one procedure argument as three integer codes plus a name; the codes are
/// passed through as plain ints without checks here.
/// </summary>
internal class ProcedureArg : IRecord
{

    public int dimension;
    
    public int type;
    
    public int inout;
    
    public string name;
    
    public ProcedureArg ()
    {
        dimension = 0;
        type = 0;
        inout = 0;
        name = "";
    }

    /// <summary>
    /// Reads dimension, type, inout and name in that order, the same order insertSelf writes them.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractInt (ProcedureArgIds.Field.ID.dimension, ref dimension);
        pe.extractInt (ProcedureArgIds.Field.ID.type, ref type);
        pe.extractInt (ProcedureArgIds.Field.ID.inout, ref inout);
        pe.extractString (ProcedureArgIds.Field.ID.name, ref name);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertInt (ProcedureArgIds.Field.ID.dimension, dimension);
        pi.insertInt (ProcedureArgIds.Field.ID.type, type);
        pi.insertInt (ProcedureArgIds.Field.ID.inout, inout);
        pi.insertString (ProcedureArgIds.Field.ID.name, name);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return ProcedureArgIds.Field.Names;
    }
}

/// <summary>
/// Record holding the ordered list of ProcedureArg entries for one procedure.
/// </summary>
internal class ProcedureInfo : IRecord
{

    public IList<ProcedureArg> arguments;
    
    public ProcedureInfo ()
    {
        // Starts with an empty list so a procedure with no arguments serializes as an empty
        // sequence.
        arguments = new List<ProcedureArg> ();
    }

    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractRecordSequence (ProcedureInfoIds.Field.ID.arguments, ref arguments);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertRecordSequence (ProcedureInfoIds.Field.ID.arguments, arguments);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return ProcedureInfoIds.Field.Names;
    }
}

/// <summary>
/// Record naming a data item together with an integer version number.
/// </summary>
internal class DataChange : IRecord
{

    public string DataName;
    
    public int DataVersion;
    
    public DataChange ()
    {
        DataName = "";
        DataVersion = 0;
    }

    /// <summary>
    /// Reads DataName and then DataVersion, matching insertSelf.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractString (DataChangeIds.Field.ID.DataName, ref DataName);
        pe.extractInt (DataChangeIds.Field.ID.DataVersion, ref DataVersion);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertString (DataChangeIds.Field.ID.DataName, DataName);
        pi.insertInt (DataChangeIds.Field.ID.DataVersion, DataVersion);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return DataChangeIds.Field.Names;
    }
}

/// <summary>
/// Record made of a string array of domains and an int array of elements; nothing here ties their
/// lengths together.
/// </summary>
internal class Filter : IRecord
{

    public string[] domains;
    
    public int[] elements;
    
    public Filter ()
    {
        // Both arrays start empty, so an unfilled Filter sends two empty sequences.
        domains = new string[0];
        elements = new int[0];
    }

    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractStringSequence (FilterIds.Field.ID.domains, ref domains);
        pe.extractIntSequence (FilterIds.Field.ID.elements, ref elements);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertStringSequence (FilterIds.Field.ID.domains, domains);
        pi.insertIntSequence (FilterIds.Field.ID.elements, elements);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return FilterIds.Field.Names;
    }
}

/// <summary>
/// Record carrying a command-line string and an integer MaxTransmitSize, both zero or empty by
/// default.
/// </summary>
internal class SessionOptions : IRecord
{

    public string BravozaCommandline;
    
    public int MaxTransmitSize;
    
    public SessionOptions ()
    {
        BravozaCommandline = "";
        MaxTransmitSize = 0;
    }

    /// <summary>
    /// Reads the command line first and the size second, matching insertSelf.
    /// </summary>
    public virtual void extractSelf (IPacketExtractor pe)
    {
        pe.enterScope (getFieldNameScope ());
        pe.extractString (SessionOptionsIds.Field.ID.BravozaCommandline, ref BravozaCommandline);
        pe.extractInt (SessionOptionsIds.Field.ID.MaxTransmitSize, ref MaxTransmitSize);
        pe.leaveScope ();
    }

    public virtual void insertSelf (IPacketInserter pi)
    {
        pi.enterScope (getFieldNameScope ());
        pi.insertString (SessionOptionsIds.Field.ID.BravozaCommandline, BravozaCommandline);
        pi.insertInt (SessionOptionsIds.Field.ID.MaxTransmitSize, MaxTransmitSize);
        pi.leaveScope ();
    }
        
    public string[] getFieldNameScope ()
    {
        return SessionOptionsIds.Field.Names;
    }
}

/// <summary>
/// Field tables for Valuerecord; each ID constant equals the position of its name in Names, and the
/// record methods pass these IDs together with the Names array given to enterScope, so both must be
/// changed together.
/// </summary>
internal class ValuerecordIds
{
    public class Field
    {
        public static string[] Names = { "type", "dval", "ival", "sval" };
        public class ID
        {
            public const int type = 0;
            public const int dval = 1;
            public const int ival = 2;
            public const int sval = 3;
        }
    }
}

/// <summary>
/// Same pattern for StatusMessage: code at position 0, message at position 1.
/// </summary>
internal class StatusMessageIds
{
    public class Field
    {
        public static string[] Names = { "code", "message" };
        public class ID
        {
            public const int code = 0;
            public const int message = 1;
        }
    }
}

/// <summary>
/// Field table for Status, where messages holds a record sequence.
/// </summary>
internal class StatusIds
{
    public class Field
    {
        public static string[] Names = { "flags", "messages" };
        public class ID
        {
            public const int flags = 0;
            public const int messages = 1;
        }
    }
}

/// <summary>
/// Four-entry table whose order matches the read and write order in DataInfo.
/// </summary>
internal class DataInfoIds
{
    public class Field
    {
        public static string[] Names = { "Dimension", "RootSets", "DomainSets", "ReadOnly" };
        public class ID
        {
            public const int Dimension = 0;
            public const int RootSets = 1;
            public const int DomainSets = 2;
            public const int ReadOnly = 3;
        }
    }
}

/// <summary>
/// Field table for SetDataInfo: ParentSet at 0, ReadOnly at 1.
/// </summary>
internal class SetDataInfoIds
{
    public class Field
    {
        public static string[] Names = { "ParentSet", "ReadOnly" };
        public class ID
        {
            public const int ParentSet = 0;
            public const int ReadOnly = 1;
        }
    }
}

/// <summary>
/// Four-entry table matching the ProcedureArg field order.
/// </summary>
internal class ProcedureArgIds
{
    public class Field
    {
        public static string[] Names = { "dimension", "type", "inout", "name" };
        public class ID
        {
            public const int dimension = 0;
            public const int type = 1;
            public const int inout = 2;
            public const int name = 3;
        }
    }
}

/// <summary>
/// ProcedureInfo has a single field, so its only ID is 0.
/// </summary>
internal class ProcedureInfoIds
{
    public class Field
    {
        public static string[] Names = { "arguments" };
        public class ID
        {
            public const int arguments = 0;
        }
    }
}

/// <summary>
/// Field table for DataChange: DataName at 0, DataVersion at 1.
/// </summary>
internal class DataChangeIds
{
    public class Field
    {
        public static string[] Names = { "DataName", "DataVersion" };
        public class ID
        {
            public const int DataName = 0;
            public const int DataVersion = 1;
        }
    }
}

/// <summary>
/// Field table for Filter: domains at 0, elements at 1.
/// </summary>
internal class FilterIds
{
    public class Field
    {
        public static string[] Names = { "domains", "elements" };
        public class ID
        {
            public const int domains = 0;
            public const int elements = 1;
        }
    }
}

/// <summary>
/// Field table for SessionOptions: BravozaCommandline at 0, MaxTransmitSize at 1.
/// </summary>
internal class SessionOptionsIds
{
    public class Field
    {
        public static string[] Names = { "BravozaCommandline", "MaxTransmitSize" };
        public class ID
        {
            public const int BravozaCommandline = 0;
            public const int MaxTransmitSize = 1;
        }
    }
}

/// <summary>
/// Client-side proxy for an IIteratorCallBack on the other side of a connection; every call is
/// turned into a numbered request on the wrapped remote object.
/// </summary>
internal class IteratorCallBackStub : IIteratorCallBack, IObject {
	/// <summary>
	/// Set once by the constructor; every call and identity check goes through it.
	/// </summary>
	private IRemoteObject remoteObject;
	/// <summary>
	/// Sends a request with no arguments and waits on a completion handler that reads an empty
	/// result scope.
	/// </summary>
	public void heartbeat() {
		heartbeat_Result completion = new heartbeat_Result();
		// Method numbers are positional: 0 heartbeat, 1 getVersion, 2 to 5 the four data
		// callbacks.
		IRemoteRequest request = remoteObject.createRequest( 0, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.heartbeat.InArg.Names );
		inserter.leaveScope();
		request.execute();
	}
	/// <summary>
	/// Round-trip call whose answer is filled in by getVersion_Result.complete during execute.
	/// </summary>
	public string getVersion() {
		getVersion_Result completion = new getVersion_Result();
		IRemoteRequest request = remoteObject.createRequest( 1, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.getVersion.InArg.Names );
		inserter.leaveScope();
		request.execute();
		// returnValue has no initializer, so it is null unless complete extracted a string.
		return completion.returnValue;
	}
	/// <summary>
	/// One-way call: no completion handler is given, and nothing is read back.
	/// </summary>
	public void onDoubleData(int requestNr, int seqNr, int[ ] tuples, double[ ] values, Status status) {
		// A TimeOutException from any step in the try block is swallowed, so the caller gets no
		// sign that the call timed out.
		try {
		IRemoteRequest request = remoteObject.createRequest( 2, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.onDoubleData.InArg.Names );
		inserter.insertInt( IteratorCallBackIds.Method.onDoubleData.InArg.ID.requestNr, requestNr );
		inserter.insertInt( IteratorCallBackIds.Method.onDoubleData.InArg.ID.seqNr, seqNr );
		inserter.insertIntSequence( IteratorCallBackIds.Method.onDoubleData.InArg.ID.tuples, tuples );
		inserter.insertDoubleSequence( IteratorCallBackIds.Method.onDoubleData.InArg.ID.values, values );
		// Arguments must be inserted in the same order as the peer reads them; status goes last as
		// a nested record.
		inserter.insertRecord( IteratorCallBackIds.Method.onDoubleData.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// Same shape as onDoubleData, with the values sent as an int sequence under method number 3.
	/// </summary>
	public void onIntData(int requestNr, int seqNr, int[ ] tuples, int[ ] values, Status status) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 3, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.onIntData.InArg.Names );
		inserter.insertInt( IteratorCallBackIds.Method.onIntData.InArg.ID.requestNr, requestNr );
		inserter.insertInt( IteratorCallBackIds.Method.onIntData.InArg.ID.seqNr, seqNr );
		inserter.insertIntSequence( IteratorCallBackIds.Method.onIntData.InArg.ID.tuples, tuples );
		inserter.insertIntSequence( IteratorCallBackIds.Method.onIntData.InArg.ID.values, values );
		inserter.insertRecord( IteratorCallBackIds.Method.onIntData.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// Same shape again, with bool values under method number 4.
	/// </summary>
	public void onBoolData(int requestNr, int seqNr, int[ ] tuples, bool[ ] values, Status status) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 4, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.onBoolData.InArg.Names );
		inserter.insertInt( IteratorCallBackIds.Method.onBoolData.InArg.ID.requestNr, requestNr );
		inserter.insertInt( IteratorCallBackIds.Method.onBoolData.InArg.ID.seqNr, seqNr );
		inserter.insertIntSequence( IteratorCallBackIds.Method.onBoolData.InArg.ID.tuples, tuples );
		inserter.insertBoolSequence( IteratorCallBackIds.Method.onBoolData.InArg.ID.values, values );
		inserter.insertRecord( IteratorCallBackIds.Method.onBoolData.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// Same shape again, with string values under method number 5.
	/// </summary>
	public void onStringData(int requestNr, int seqNr, int[ ] tuples, string[ ] values, Status status) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 5, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorCallBackIds.Method.onStringData.InArg.Names );
		inserter.insertInt( IteratorCallBackIds.Method.onStringData.InArg.ID.requestNr, requestNr );
		inserter.insertInt( IteratorCallBackIds.Method.onStringData.InArg.ID.seqNr, seqNr );
		inserter.insertIntSequence( IteratorCallBackIds.Method.onStringData.InArg.ID.tuples, tuples );
		inserter.insertStringSequence( IteratorCallBackIds.Method.onStringData.InArg.ID.values, values );
		inserter.insertRecord( IteratorCallBackIds.Method.onStringData.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	public IteratorCallBackStub( IRemoteObject remoteObject ) {
		this.remoteObject = remoteObject;
	}
	public IRemoteObject getRemoteObject() {
		return remoteObject;
	}
	/// <summary>
	/// Delegates to the remote object; the stub keeps no id of its own.
	/// </summary>
	public int getLocalObjectId() {
		return remoteObject.getLocalObjectId();
	}
	/// <summary>
	/// Returns true only when otherObject is an IteratorCallBackStub whose remote object
	/// refersToSame this one.
	/// </summary>
	public bool refersToSameObject( IObject otherObject ) {
		try {
		   // For another stub type the cast throws and the catch returns false; for null the cast
		   // succeeds but reading otherStub.remoteObject throws, so null also gives false.
		   IteratorCallBackStub otherStub = (IteratorCallBackStub)otherObject;
		   return remoteObject.refersToSame( otherStub.remoteObject );
		} catch (Exception) {
		   return false;
		}
	}
	/// <summary>
	/// Fixed version string compiled into this stub, compared against the peer's answer in
	/// hasSameVersion.
	/// </summary>
	public string generatedVersion() {
		return "66de61c7ba200953161ef13e4cbf9eb4a1b587f0";
	}
	/// <summary>
	/// Costs a full remote round trip through getVersion; if the peer returns null the result is
	/// false.
	/// </summary>
	public bool hasSameVersion() {
		return ( getVersion() == generatedVersion() );
	}
	/// <summary>
	/// Reads the empty result scope of heartbeat so the request can complete.
	/// </summary>
	private class heartbeat_Result: BaseCompletionHandler {
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( IteratorCallBackIds.Method.heartbeat.OutArg.Names );
			pe.leaveScope( );
		}
	}
	/// <summary>
	/// Holds the string read from the reply so getVersion can return it after execute.
	/// </summary>
	private class getVersion_Result: BaseCompletionHandler {
		public string returnValue;
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( IteratorCallBackIds.Method.getVersion.OutArg.Names );
			pe.extractString( IteratorCallBackIds.Method.getVersion.OutArg.ID.returnValue, 
			                  ref this.returnValue );
			pe.leaveScope( );
		}
	}
}

/// <summary>
/// Client-side proxy for an IIterator; method numbers are 0 heartbeat, 1 getVersion, 2 reset, 3
/// requestNextBlock, 4 requestSearchBlocks and 5 close.
/// </summary>
internal class IteratorStub : IIterator, IObject {
	private IRemoteObject remoteObject;
	public void heartbeat() {
		heartbeat_Result completion = new heartbeat_Result();
		IRemoteRequest request = remoteObject.createRequest( 0, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.heartbeat.InArg.Names );
		inserter.leaveScope();
		request.execute();
	}
	public string getVersion() {
		getVersion_Result completion = new getVersion_Result();
		IRemoteRequest request = remoteObject.createRequest( 1, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.getVersion.InArg.Names );
		inserter.leaveScope();
		request.execute();
		return completion.returnValue;
	}
	/// <summary>
	/// The only round-trip call here with arguments: it sends firstValidRequestNr plus the current
	/// dataVersion and status, and writes the reply back into the caller's ref parameters.
	/// </summary>
	public void reset(int firstValidRequestNr, ref int dataVersion, ref Status status) {
		reset_Result completion = new reset_Result();
		// The completion handler is seeded with the caller's values before sending, so any field
		// complete does not overwrite keeps what the caller passed in.
		completion.dataVersion = dataVersion;
		completion.status = status;
		IRemoteRequest request = remoteObject.createRequest( 2, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.reset.InArg.Names );
		inserter.insertInt( IteratorIds.Method.reset.InArg.ID.firstValidRequestNr, firstValidRequestNr );
		inserter.insertInt( IteratorIds.Method.reset.InArg.ID.dataVersion, dataVersion );
		inserter.insertRecord( IteratorIds.Method.reset.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		// Copied back only after execute returns, so the ref arguments stay unchanged if execute
		// throws.
		dataVersion = completion.dataVersion;
		status = completion.status;
	}
	/// <summary>
	/// One-way request for the next block, tagged with requestNr; a timeout is ignored.
	/// </summary>
	public void requestNextBlock(int requestNr) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 3, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.requestNextBlock.InArg.Names );
		inserter.insertInt( IteratorIds.Method.requestNextBlock.InArg.ID.requestNr, requestNr );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// One-way request carrying nrBlocks and a tuple as an int sequence; a timeout is ignored.
	/// </summary>
	public void requestSearchBlocks(int firstValidRequestNr, int nrBlocks, int[ ] tuple) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 4, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.requestSearchBlocks.InArg.Names );
		inserter.insertInt( IteratorIds.Method.requestSearchBlocks.InArg.ID.firstValidRequestNr, firstValidRequestNr );
		inserter.insertInt( IteratorIds.Method.requestSearchBlocks.InArg.ID.nrBlocks, nrBlocks );
		inserter.insertIntSequence( IteratorIds.Method.requestSearchBlocks.InArg.ID.tuple, tuple );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// One-way close with no arguments; a timeout is ignored here as well.
	/// </summary>
	public void close() {
		try {
		IRemoteRequest request = remoteObject.createRequest( 5, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( IteratorIds.Method.close.InArg.Names );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	public IteratorStub( IRemoteObject remoteObject ) {
		this.remoteObject = remoteObject;
	}
	public IRemoteObject getRemoteObject() {
		return remoteObject;
	}
	public int getLocalObjectId() {
		return remoteObject.getLocalObjectId();
	}
	/// <summary>
	/// Same identity rule as the callback stub: anything other than a non-null IteratorStub
	/// compares as not the same.
	/// </summary>
	public bool refersToSameObject( IObject otherObject ) {
		try {
		   IteratorStub otherStub = (IteratorStub)otherObject;
		   return remoteObject.refersToSame( otherStub.remoteObject );
		} catch (Exception) {
		   return false;
		}
	}
	/// <summary>
	/// Constant compared with the remote answer in hasSameVersion.
	/// </summary>
	public string generatedVersion() {
		return "f064cb62215db4cc06d1c31642b0b559f56eb221";
	}
	public bool hasSameVersion() {
		return ( getVersion() == generatedVersion() );
	}
	private class heartbeat_Result: BaseCompletionHandler {
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( IteratorIds.Method.heartbeat.OutArg.Names );
			pe.leaveScope( );
		}
	}
	private class getVersion_Result: BaseCompletionHandler {
		public string returnValue;
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( IteratorIds.Method.getVersion.OutArg.Names );
			pe.extractString( IteratorIds.Method.getVersion.OutArg.ID.returnValue, 
			                  ref this.returnValue );
			pe.leaveScope( );
		}
	}
	/// <summary>
	/// Receives reset's out values; its fields start as the caller's values and are then
	/// overwritten from the reply.
	/// </summary>
	private class reset_Result: BaseCompletionHandler {
		public int dataVersion;
		public Status status;
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( IteratorIds.Method.reset.OutArg.Names );
			pe.extractInt( IteratorIds.Method.reset.OutArg.ID.dataVersion, 
			               ref this.dataVersion );
			// status is passed by ref, so the extractor is able to replace the Status object the
			// caller supplied.
			pe.extractRecord<Status>( IteratorIds.Method.reset.OutArg.ID.status, 
			                          ref this.status );
			pe.leaveScope( );
		}
	}
}

/// <summary>
/// Client-side proxy for an IDataCallBack; method numbers are 0 heartbeat, 1 getVersion, 2
/// flushComplete and 3 onData.
/// </summary>
internal class DataCallBackStub : IDataCallBack, IObject {
	private IRemoteObject remoteObject;
	public void heartbeat() {
		heartbeat_Result completion = new heartbeat_Result();
		IRemoteRequest request = remoteObject.createRequest( 0, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( DataCallBackIds.Method.heartbeat.InArg.Names );
		inserter.leaveScope();
		request.execute();
	}
	public string getVersion() {
		getVersion_Result completion = new getVersion_Result();
		IRemoteRequest request = remoteObject.createRequest( 1, completion );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( DataCallBackIds.Method.getVersion.InArg.Names );
		inserter.leaveScope();
		request.execute();
		return completion.returnValue;
	}
	/// <summary>
	/// One-way notice carrying a request number and a Status record; a timeout is ignored.
	/// </summary>
	public void flushComplete(int requestNr, Status status) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 2, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( DataCallBackIds.Method.flushComplete.InArg.Names );
		inserter.insertInt( DataCallBackIds.Method.flushComplete.InArg.ID.requestNr, requestNr );
		inserter.insertRecord( DataCallBackIds.Method.flushComplete.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	/// <summary>
	/// One-way delivery of an element array at an offset, followed by a Status record; a timeout is
	/// ignored.
	/// </summary>
	public void onData(int requestNr, int offset, int[ ] elements, Status status) {
		try {
		IRemoteRequest request = remoteObject.createRequest( 3, null );
		IPacketInserter inserter = request.getPacketInserter();
		inserter.enterScope( DataCallBackIds.Method.onData.InArg.Names );
		inserter.insertInt( DataCallBackIds.Method.onData.InArg.ID.requestNr, requestNr );
		inserter.insertInt( DataCallBackIds.Method.onData.InArg.ID.offset, offset );
		inserter.insertIntSequence( DataCallBackIds.Method.onData.InArg.ID.elements, elements );
		inserter.insertRecord( DataCallBackIds.Method.onData.InArg.ID.status, status );
		inserter.leaveScope();
		request.execute();
		} catch (TimeOutException) {
			// do nothing
		}
	}
	public DataCallBackStub( IRemoteObject remoteObject ) {
		this.remoteObject = remoteObject;
	}
	public IRemoteObject getRemoteObject() {
		return remoteObject;
	}
	public int getLocalObjectId() {
		return remoteObject.getLocalObjectId();
	}
	/// <summary>
	/// Returns false when otherObject is null or is not a DataCallBackStub, because the resulting
	/// exception is caught.
	/// </summary>
	public bool refersToSameObject( IObject otherObject ) {
		try {
		   DataCallBackStub otherStub = (DataCallBackStub)otherObject;
		   return remoteObject.refersToSame( otherStub.remoteObject );
		} catch (Exception) {
		   return false;
		}
	}
	/// <summary>
	/// Constant version string for this stub, checked against the peer in hasSameVersion.
	/// </summary>
	public string generatedVersion() {
		return "e495be9edd7bcd89023cc49dcc2c659b1a9426be";
	}
	/// <summary>
	/// Makes a remote getVersion call each time it is used and compares the answer with
	/// generatedVersion.
	/// </summary>
	public bool hasSameVersion() {
		return ( getVersion() == generatedVersion() );
	}
	/// <summary>
	/// Reads the empty result scope of heartbeat.
	/// </summary>
	private class heartbeat_Result: BaseCompletionHandler {
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( DataCallBackIds.Method.heartbeat.OutArg.Names );
			pe.leaveScope( );
		}
	}
	/// <summary>
	/// Stores the version string read from the reply for getVersion to return.
	/// </summary>
	private class getVersion_Result: BaseCompletionHandler {
		public string returnValue;
		override public void complete( IPacketExtractor pe ) {
			pe.enterScope( DataCallBackIds.Method.getVersion.OutArg.Names );
			pe.extractString( DataCallBackIds.Method.getVersion.OutArg.ID.returnValue, 
			                  ref this.returnValue );
			pe.leaveScope( );
		}
	}
}
}
