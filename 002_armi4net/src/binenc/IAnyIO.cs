/*
 * Binary reader and writer for one enclosed type, with its type id byte and put and get methods.
 */
using System;

namespace armi4net.binenc

{
	interface IAnyIO
	{
		Type getEnclosedType();

		byte getBinTypeId();

		void put(Object obj, PacketInserter pi);

		Object get(PacketExtractor pe);
	}
}
