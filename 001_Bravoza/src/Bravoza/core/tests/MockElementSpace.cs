/*
 * Mock element space that keeps its labels in a list and answers asynchronously. getLabels and
 * sendNewLabels each build reply objects that share one fresh RunThreadState and queue them on the
 * session pool. Each then starts a ThreadDelay thread on that state. The pool tasks block in
 * getRun until the delay thread releases the state, so replies arrive about m_delay later. New
 * labels are appended and reported back as element numbers, and the space's name is added to the
 * session's changed list.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using log4net;
using rapi4net.RAPI;

namespace Bravoza.core.tests
{
	class MockElementSpace : ElementSpaceSkeleton
	{
		MockSession m_MockSes;

		IElementSpaceCallBack m_CallBack;

		/// <summary>
		/// Delay handed to each new ThreadDelay; tests change it between calls.
		/// </summary>
		internal int m_delay;

		/// <summary>
		/// Number of labels per onElementNames block in getLabels.
		/// </summary>
		int m_blockSize;

		internal string m_Name;

		internal MockError m_ErrorSetter = new MockError();

		internal List<string> m_Labels = new List<string>();

		/// <summary>
		/// Keeps a reference to every delayer created; entries are only added.
		/// </summary>
		List<ThreadDelay> m_Delayers = new List<ThreadDelay>();

		internal MockElementSpace(MockSession ses,string Name,string[] labels,int blocksize,int delay) 
		{
			m_Labels.AddRange(labels);
			m_Name = Name;
			m_MockSes = ses;
			m_delay = delay;
			m_blockSize = blocksize;
			m_ErrorSetter.m_Closed = false;
		}
	
		/// <summary>
		/// Defaults to four labels per block and no delay.
		/// </summary>
		internal MockElementSpace(MockSession ses,string Name,string[] labels) : this(ses,Name,labels,4,0)
		{
		}
	
		internal void setCallBack(IElementSpaceCallBack cb)
		{
			m_CallBack = cb;
		}

		public void sendLabels(Object state)
		{
			MESThreadOnElementNames mto = (MESThreadOnElementNames) state;
			mto.getRun();
			m_CallBack.onElementNames(mto.m_requestNr,mto.m_totalLength,mto.m_offset,mto.m_strings.ToArray(),mto.m_Status);
		}
	
		/// <summary>
		/// Splits the labels into consecutive blocks of m_blockSize, each tagged with its offset.
		/// For example, 10 labels with block size 4 give blocks at offsets 0, 4 and 8 holding 4, 4
		/// and 2 labels.
		/// </summary>
		public override void getLabels(int requestNr)
		{
			int nLabels = m_Labels.Count;

			RunThreadState state = new RunThreadState("MockElSpaceGetLabels");

			// The state is reset before the tasks are queued, so they wait until the delay thread
			// runs.
			state.reset();

			ThreadDelay td = new ThreadDelay(state,m_delay);

			m_Delayers.Add(td);
		
			List<MESThreadOnElementNames> threadsObjects = new List<MESThreadOnElementNames>();

			// An empty space still gets one empty block, so the client always receives a reply.
			if(0 == nLabels)
			{
				MESThreadOnElementNames MESTobj = new MESThreadOnElementNames(m_ErrorSetter.getStatus(),requestNr,state,0,0);
				threadsObjects.Add(MESTobj);
			}
			else
			{
				for(int i=0;i<nLabels;)
				{
					MESThreadOnElementNames MESTobj = new MESThreadOnElementNames(m_ErrorSetter.getStatus(),requestNr,state,nLabels,i);
					for(int j=0;j< m_blockSize ;j++)
					{
						MESTobj.m_strings.Add(m_Labels[i]);
						// The inner loop advances i itself and ends the block early at the last
						// label.
						if(++i == nLabels)
						{
							break;
						}
					}
					threadsObjects.Add(MESTobj);
				}
			}


			m_MockSes.m_Pool.addTasks(sendLabels,threadsObjects.ToArray());

			// The delay thread starts only after queueing; it releases the state that all queued
			// blocks wait on.
			Thread t = new Thread(new ThreadStart(td.run));
			t.Start();
		}

		public void sendNewNumbers(Object state)
		{
			MESThreadNewElements mto = (MESThreadNewElements) state;
			mto.getRun();
			m_CallBack.newElementNumbers(mto.m_requestNr,mto.m_newNumbers,mto.m_Status);
		}
	
		/// <summary>
		/// Maps each label to an element number: a label already present gives its index, and a new
		/// label is appended and gets the count before the append. For example, with labels [x, y],
		/// the request [y, z] yields [1, 2].
		/// </summary>
		public override void sendNewLabels(int requestNr, string[] labels)
		{
			int currentSize = m_Labels.Count;

			int amount = labels.Length;

			RunThreadState state = new RunThreadState("sendNewLabels");

			state.reset();	

			ThreadDelay td = new ThreadDelay(state,m_delay);

			m_Delayers.Add(td);

			MESThreadNewElements mto = new MESThreadNewElements(m_ErrorSetter.getStatus(),requestNr,state,amount);

			// Raises capacity once for all labels that may be appended.
			m_Labels.Capacity = currentSize + amount;

			for(int i=0;i<amount;i++)
			{
				if(m_Labels.Contains(labels[i]))
				{
					mto.m_newNumbers[i] = m_Labels.FindIndex(s => s.Equals(labels[i],StringComparison.InvariantCultureIgnoreCase));
				}
				else
				{
					mto.m_newNumbers[i] = m_Labels.Count;
					m_Labels.Add(labels[i]);
				}
			}

			m_MockSes.m_changedElementSpaces.Add(m_Name);

			m_MockSes.m_Pool.addTask(sendNewNumbers,mto);

			Thread t = new Thread(new ThreadStart(td.run));
			t.Start();
		}
	}
}
