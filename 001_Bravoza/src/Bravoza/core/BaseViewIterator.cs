/*
 * Defines the iterator contract BaseView relies on: beyond the public IIterator members it adds
 * the hooks a view calls on its iterators, dtor on destruction (a no-op unless overridden),
 * parentClosed when the view closes and setOutOfDate with a data version when data changes.
 */
using System;

using log4net;

namespace Bravoza.core
{
	abstract internal class BaseViewIterator : IIterator
	{
        internal virtual void dtor() {}

        internal abstract void parentClosed();

        internal abstract void setOutOfDate(int dataVersion);

        public abstract void close();

        public abstract ITuple createTuple();

        public abstract bool tupleValid(ITuple tuple);

        public abstract void reset();

        public abstract bool next();

        public abstract int Dimension { get; }

        public abstract void getTuple(ITuple tuple);

        public abstract ITuple Tuple { get; }

        public abstract IElement this[int key] { get; }
        
		public abstract double Double { get; }

		public abstract int Int { get; }

		public abstract IElement Element { get; } 
		
		public abstract String String { get; }

	}
}
