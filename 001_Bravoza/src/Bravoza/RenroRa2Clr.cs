/*
 * Declares the contracts for a client that opens named data (sets, scalars and multidimensional
 * tables) and procedures through a session, reads and writes values addressed by tuples of
 * elements, and walks them with iterators and filters. The public Bravoza interfaces are what
 * callers use. The internal rapi4net.RAPI interfaces form a lower layer in which synchronous calls
 * report through a ref Status argument. Asynchronous calls there take a requestNr and return void,
 * and their answers arrive on a matching callback interface whose methods carry a requestNr and a
 * Status. Every RAPI interface also exposes generatedVersion and hasSameVersion.
 */
using System;
using System.Collections.Generic;
using Bravoza;
using Bravoza.core;
using armi4net;
namespace Bravoza
{
	public struct Element
	{
		/// <summary>
		/// Shared sentinel -1 for an ordinal with no value, reachable as Element.OrdinalUndefined
		/// without creating any element.
		/// </summary>
		public const int OrdinalUndefined=-1;
	}
}
namespace Bravoza
{
	public interface IBravozaObject
	{
		String Name
		{
			get;
		}
		void close();
	}
	/// <summary>
	/// Messages arrive in batches, one list per call, rather than one call per message.
	/// </summary>
	public interface ICallBack
	{
		void onMessages(IList<BravozaMessage> messages);
	}
	/// <summary>
	/// Every setting except clone is a read-write property, so a configuration can be adjusted in
	/// place after it is obtained from ISession.getConfig.
	/// </summary>
	public interface IConfig
	{
		int Timeout
		{
			get;
			set;
		}
		int MaxBufferSize
		{
			get;
			set;
		}
		int MaxFlush
		{
			get;
			set;
		}
		int MaxTransmitSize
		{
			get;
			set;
		}
		String CommunicationConfig
		{
			get;
			set;
		}
		String BravozaCommandLine
		{
			get;
			set;
		}
		bool InitLogger
		{
			get;
			set;
		}
		String LogFileName
		{
			get;
			set;
		}
		String LogConfigFileName
		{
			get;
			set;
		}
		String HostLogConfigFileName
		{
			get;
			set;
		}
		String HostCommandLine
		{
			get;
			set;
		}
		String HostFolder
		{
			get;
			set;
		}
		int ConnectTimeout
		{
			get;
			set;
		}
		bool WaitForProcedureCancel
		{
			get;
			set;
		}
		IConfig clone();
	}
	/// <summary>
	/// Common base for the three DataType shapes: DataType gives the shape, ValueType the kind of
	/// value stored, Dimension the tuple length and Cardinality the number of entries.
	/// </summary>
	public interface IData:IBravozaObject
	{
		DataType DataType
		{
			get;
		}
		ValueType ValueType
		{
			get;
		}
		int Dimension
		{
			get;
		}
		int Cardinality
		{
			get;
		}
		void empty();
	}
	/// <summary>
	/// Each value reader and single-value setter comes as a pair of overloads, one taking an ITuple
	/// and one taking a Tuple.
	/// </summary>
	public interface IDataView:IData,IBravozaObject
	{
		double getDouble(ITuple tuple);
		double getDouble(Tuple tuple);
		int getInt(ITuple tuple);
		int getInt(Tuple tuple);
		IElement getElement(ITuple tuple);
		IElement getElement(Tuple tuple);
		String getString(ITuple tuple);
		String getString(Tuple tuple);
		ISetData getIndexDomain(int dimension);
		IIterator createIterator(int tuplesAhead);
		IIterator createIterator();
		ITuple createTuple();
		IElement createElementValue();
		/// <summary>
		/// Each bulk setter has a CMO twin with the same params signature for double, int and
		/// String.
		/// </summary>
		void setValues(params Double[] values);
		void setValuesCMO(params Double[] values);
		void setValues(params int[] values);
		void setValuesCMO(params int[] values);
		void setValues(params String[] values);
		void setValuesCMO(params String[] values);
		void setValue(ITuple pos,double value);
		void setValue(Tuple pos,double value);
		void setValue(ITuple pos,int value);
		void setValue(Tuple pos,int value);
		void setValue(ITuple pos,IElement value);
		void setValue(Tuple pos,IElement value);
		void setValue(ITuple pos,String value);
		void setValue(Tuple pos,String value);
		bool tupleCompatible(ITuple tup);
		bool tupleValid(ITuple tup);
		/// <summary>
		/// Inserts take only Tuple positions, and just the int and String versions offer an
		/// insertIntoRange flag.
		/// </summary>
		void insert(Tuple pos,double value);
		void insert(Tuple pos,int value,bool insertIntoRange);
		void insert(Tuple pos,int value);
		void insert(Tuple pos,IElement value);
		void insert(Tuple pos,String value,bool insertIntoRange);
		void insert(Tuple pos,String value);
		/// <summary>
		/// Returns a bool instead of throwing, so callers must check the result to know whether
		/// buffered writes went out.
		/// </summary>
		bool flush();
	}
	/// <summary>
	/// An element can be addressed three ways, by String Label, IntLabel or Ordinal. The check_
	/// setters return a bool to report success, while the nocheck_ setters return nothing.
	/// </summary>
	public interface IElement
	{
		bool Readonly
		{
			get;
		}
		String Label
		{
			get;
			set;
		}
		int IntLabel
		{
			get;
			set;
		}
		int Ordinal
		{
			get;
			set;
		}
		void setEmpty();
		bool isEmpty();
		bool check_setLabel(String label);
		bool check_setIntLabel(int label);
		bool check_setOrdinal(int ord);
		void nocheck_setLabel(String label);
		void nocheck_setIntLabel(int label);
		void add(String label);
		void add(int label);
		void copy(IElement source);
		IElement clone();
		void close();
	}
	/// <summary>
	/// Restrictions are given one dimension at a time, by a set domain, a single element, a string
	/// label or an int label.
	/// </summary>
	public interface IFilter
	{
		void close();
		void restrict(int dim,ISetData domain);
		void restrict(int dim,IElement element);
		void restrict(int dim,String label);
		void restrict(int dim,int label);
		string ToString();
	}
	/// <summary>
	/// Cursor over tuples: next returns false when no further position exists, and Double, Int,
	/// Element and String read the value at the current position. The indexer returns the element
	/// for one dimension of the current tuple.
	/// </summary>
	public interface IIterator
	{
		void close();
		ITuple createTuple();
		bool tupleValid(ITuple tuple);
		void reset();
		bool next();
		int Dimension
		{
			get;
		}
		void getTuple(ITuple tuple);
		ITuple Tuple
		{
			get;
		}
		IElement this[int key]
		{
			get ;
		}
		double Double
		{
			get;
		}
		int Int
		{
			get;
		}
		IElement Element
		{
			get;
		}
		String String
		{
			get;
		}
	}
	/// <summary>
	/// Adds filtered access to IDataView: a filter from createFilter can drive an iterator or open
	/// a restricted view.
	/// </summary>
	public interface IMultiDimData:IDataView,IData,IBravozaObject
	{
		IIterator createIterator(IFilter filter,int tuplesAhead);
		IIterator createIterator(IFilter filter);
		IDataView openView(IFilter filter);
		IFilter createFilter();
		void sync();
	}
	public interface IProcedure:IBravozaObject
	{
		int getNumberOfArguments();
		IData getArgument(int index);
		int run(params IData[] args);
		int run(int timeout,params IData[] args);
		/// <summary>
		/// The default timeout of -1 applies when abort is called with no argument.
		/// </summary>
		bool abort(int timeout=-1);
	}
	public interface IScalarData:IData,IBravozaObject
	{
		void setValue(double value);
		void setValue(int value);
		void setValue(IElement value);
		void setValue(String value);
		IElement createElementValue();
		int Int
		{
			get;
			set;
		}
		double Double
		{
			get;
			set;
		}
		String String
		{
			get;
			set;
		}
		IElement Element
		{
			get;
			set;
		}
	}
	/// <summary>
	/// Both IScalarData and IDataView declare createElementValue; redeclaring it here hides both,
	/// so a call through an IScalarDataView reference resolves to this single member without
	/// ambiguity.
	/// </summary>
	public interface IScalarDataView:IScalarData,IData,IBravozaObject,IDataView
	{
		IElement createElementValue();
	}
	/// <summary>
	/// Objects are opened by name and returned as typed handles. updateData comes with no timeout,
	/// with a timeout, or with a list to receive the changed data.
	/// </summary>
	public interface ISession
	{
		void close();
		void setCallBack(ICallBack cb);
		IData openData(String name);
		ISetData openSet(String name);
		IScalarData openScalar(String name);
		IMultiDimData openMultiDim(String name);
		IProcedure openProcedure(String name);
		void closeAllData();
		void updateData();
		void updateData(int timeout);
		void updateData(IList<IData> changed,int timeout);
		void clearBuffers();
		IConfig getConfig();
	}
	public interface ISetData:IData,IBravozaObject
	{
		bool contains(IElement element);
		bool contains(String label);
		bool contains(int label);
		void add(int label);
		void add(String label);
		void add(IElement element);
		void appendLabels(params string[] labels);
		void setLabels(params string[] labels);
		void appendLabels(params int[] labels);
		void setLabels(params int[] labels);
		void remove(IElement element);
		void remove(int label);
		void remove(String label);
		ISetIterator createIterator();
		IElement createElement();
		bool elementCompatible(IElement pos);
	}
	public interface ISetIterator
	{
		void close();
		IElement createElement();
		bool elementCompatible(IElement element);
		void reset();
		bool next();
		void getElement(IElement pos);
		IElement element
		{
			get;
		}
	}
	/// <summary>
	/// The indexer yields the element at each position from 0 up to Dimension.
	/// </summary>
	public interface ITuple
	{
		int Dimension
		{
			get;
		}
		bool isValid();
		ITuple clone();
		bool Readonly
		{
			get;
		}
		void close();
		void copy(ITuple other);
		void setTuple(Tuple tup);
		IElement this[int index] { get; }
	}
	/// <summary>
	/// Codes carry explicit values 0 to 9, so they can be compared or converted as integers.
	/// </summary>
	public enum BravozaMessageCode
			{
				AM_OK=0,AM_Info=1,AM_Warning=2,AM_InvalidUse=3,AM_Runtime=4,AM_General=5,AM_Communication=6,
					AM_License=7,AM_Internal=8,AM_Aborted=9
			};
	public enum DataType
			{
				tMultiDimensional,tSet,tScalar
			};
	public enum ValueType
			{
				vtDouble,vtInteger,vtElement,vtString,vtBool
			};
}
namespace Bravoza.core
{
	/// <summary>
	/// Internal tuple form whose getSendTuple yields an int array, the same type as the tuples
	/// arguments of the RAPI flush methods.
	/// </summary>
	internal interface BaseTuple:ITuple
	{
		BaseElement internalGetElement(int index);
		int[] getSendTuple();
		String toLogString();
	}
	/// <summary>
	/// Matches the ref Status convention of the RAPI layer, so one call shape can wrap any
	/// status-reporting call.
	/// </summary>
	internal delegate void safeCaller(ref rapi4net.RAPI.Status status);
}
namespace rapi4net.RAPI
{
	/// <summary>
	/// Methods with a ref Status return their result directly. getSetData and the flush methods
	/// take a requestNr instead and return nothing, and IDataCallBack receives their outcome.
	/// </summary>
	internal interface IData:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		DataInfo initData(IDataCallBack idCallBack,ref Status status);
		SetDataInfo initSetData(IDataCallBack idCallBack,ref Status status);
		void initScalar(ref Valuerecord defvalue,ref Valuerecord val,ref bool readOnly,ref Status status);
		IIterator openIterator(IIteratorCallBack iteratorCallBack,ref int blocksize,ref int dataversion,ref Status status);
		IIterator openFilteredIterator(IIteratorCallBack iteratorCallBack,Filter filter,ref int blocksize,ref int dataversion,ref Status status);
		int getCardinality(ref Status status);
		void empty(ref Status status);
		void getSetData(int requestNr);
		String getRange(ref Status status);
		bool find(int[] tuple,ref Valuerecord val,ref Status status);
		void setScalarValue(Valuerecord val,ref Status status);
		/// <summary>
		/// Writes are split by value type. Each flush sends tuples as a flat int array next to a
		/// typed value array.
		/// </summary>
		void flushDoubles(int requestNr,int[] tuples,double[] values);
		void flushInts(int requestNr,int[] tuples,int[] values);
		void flushBools(int requestNr,int[] tuples,bool[] values);
		void flushStrings(int requestNr,int[] tuples,String[] values);
		/// <summary>
		/// Inserts and deletes send element numbers instead of tuples. clearFirst is given on
		/// inserts only.
		/// </summary>
		void flushInserts(int requestNr,int[] elements,bool clearFirst);
		void flushDeletes(int requestNr,int[] elements);
		IData openDataView(Filter filter,IDataCallBack idCallBack,ref Status status);
		void close();
	}
	/// <summary>
	/// flushComplete reports the Status of a flush, and onData delivers set elements with an
	/// offset, both keyed by the requestNr of the original call.
	/// </summary>
	internal interface IDataCallBack:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void flushComplete(int requestNr,Status status);
		void onData(int requestNr,int offset,int[] elements,Status status);
	}
	/// <summary>
	/// Label transfer is asynchronous: getLabels and sendNewLabels are answered through
	/// IElementSpaceCallBack.
	/// </summary>
	internal interface IElementSpace:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void getLabels(int requestNr);
		void sendNewLabels(int requestNr,String[] labels);
	}
	internal interface IElementSpaceCallBack:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		/// <summary>
		/// totalLength and offset let the names of one request arrive over several calls.
		/// </summary>
		void onElementNames(int requestNr,int totalLength,int offset,String[] names,Status status);
		void newElementNumbers(int requestNr,int[] nrs,Status status);
	}
	/// <summary>
	/// reset takes the first request number that is still valid and returns a dataVersion through a
	/// ref argument. Blocks are then requested by requestNr.
	/// </summary>
	internal interface IIterator:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void reset(int firstValidRequestNr,ref int dataVersion,ref Status status);
		void requestNextBlock(int requestNr);
		void requestSearchBlocks(int firstValidRequestNr,int nrBlocks,int[] tuple);
		void close();
	}
	/// <summary>
	/// One callback per value type. Each carries the requestNr and a seqNr with parallel tuple and
	/// value arrays.
	/// </summary>
	internal interface IIteratorCallBack:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void onDoubleData(int requestNr,int seqNr,int[] tuples,double[] values,Status status);
		void onIntData(int requestNr,int seqNr,int[] tuples,int[] values,Status status);
		void onBoolData(int requestNr,int seqNr,int[] tuples,bool[] values,Status status);
		void onStringData(int requestNr,int seqNr,int[] tuples,String[] values,Status status);
	}
	/// <summary>
	/// run passes its arguments as strings and returns nothing. The result code arrives later
	/// through onProcedureFinished, or onProcedureCancelled after cancelRun.
	/// </summary>
	internal interface IProcedure:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		int initProcedure(IProcedureCallBack idCallBack,ref Status status);
		IData getArgument(int index,ref int type,ref String name,ref Status status);
		void run(int requestNr,String[] arguments);
		void cancelRun();
		void close();
	}
	internal interface IProcedureCallBack:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void onProcedureFinished(int requestNr,int result,Status status);
		void onProcedureCancelled(int requestNr);
	}
	internal interface IServer:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		/// <summary>
		/// The client passes its API version string when creating a session and receives a RAPI
		/// session along with a Status.
		/// </summary>
		ISession createSession(String apiVersion,ISessionCallback callback,ref Status status);
	}
	internal interface ISession:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void openProject(String projectName,SessionOptions options,ref Status status);
		/// <summary>
		/// Name is passed by ref, so the call can hand a name back to the caller.
		/// </summary>
		IData getData(ref String Name,ref int type,ref Status status);
		IProcedure getProcedure(ref String Name,ref Status status);
		IElementSpace getElementSpace(String elementSpaceName,IElementSpaceCallBack esCallBack,ref Status status);
		/// <summary>
		/// Changes come back through ref arguments: a list of DataChange entries and an array of
		/// element space names.
		/// </summary>
		void getChanged(ref IList<DataChange> ChangedData,ref String[] ChangedElementSpaces,ref Status status);
		void closeAllData(ref Status status);
		void close(ref Status status);
	}
	/// <summary>
	/// Server-initiated events: status messages and shutdown notice.
	/// </summary>
	internal interface ISessionCallback:IObject
	{
		String generatedVersion();
		bool hasSameVersion();
		void onStatusMessage(Status status);
		void serverShutdown();
	}
}
