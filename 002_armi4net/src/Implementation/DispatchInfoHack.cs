/*
 * Reads and writes a dispatch record. Field 0 holds the type byte, and the type selects which one
 * of four sub-records follows, under field ids 1 to 4. Extraction and insertion use the same id
 * for each type, so both sides must agree. A type byte outside the four constants carries no
 * sub-record.
 */
namespace armi4net.Implementation
{
    using armi4net.internals;

    internal class DispatchInfoHack : DispatchInfo
	{
		/// <summary>
		/// These are the wire values of the type byte; DirectDispatch switches on them and
		/// DispatchIds.OperationType reuses them.
		/// </summary>
		internal const byte IdError = 69;
		internal const byte IdResult = 82;
		internal const byte IdNotify = 78;
		internal const byte IdInvoke = 73;

		public override void extractSelf(IPacketExtractor pe)
		{
            pe.enterScope(getFieldNameScope());
			pe.extractByte((int)DispatchIds.Field.ID.Dispatch, ref type);

			switch (type)
			{
                case IdError: pe.extractRecord<DispatchInfoError>(1, ref error); break;
				case IdResult: pe.extractRecord<DispatchInfoResult>(2, ref result); break;
                case IdNotify: pe.extractRecord<DispatchInfoNotify>(3, ref notify); break;
                case IdInvoke: pe.extractRecord<DispatchInfoInvoke>(4, ref invoke); break;
			}
			pe.leaveScope();
		}

		public override void insertSelf(IPacketInserter pi)
		{
			pi.enterScope(getFieldNameScope());
			pi.insertByte((int)DispatchIds.Field.ID.Dispatch, type);

			switch (type)
			{
                case IdError: pi.insertRecord(1, error); break;
				case IdResult: pi.insertRecord(2, result); break;
				case IdNotify: pi.insertRecord(3, notify); break;
				case IdInvoke: pi.insertRecord(4, invoke); break;
			}

			pi.leaveScope();
		}
	}
}
