/*
 * Scalar mock holding a current and a default Valuerecord of double, int or element type. setValue
 * first resets injected errors. If a RunThreadState is attached and not named "getValue", it then
 * queues a scalarValueChanged notice on the session pool. Last, it copies the new value in.
 */
using System;
using rapi4net.RAPI;
using log4net;

namespace Bravoza.core.tests
{
	class MockScalar : MockBaseData
	{
		Valuerecord m_DefaultValue = new Valuerecord();
		
		internal Valuerecord m_Value = new Valuerecord();
		
		/// <summary>
		/// The initial value is an int and is widened for doubles; any other value type throws.
		/// </summary>
		public MockScalar(MockSession ses,string name,int initialvalue,int valuetype,bool readOnly) : base(ses,name,Session.RemoteDataType.rtScalar,valuetype,readOnly)
		{
			m_DefaultValue.type = valuetype;
			m_Value.type = valuetype;
			switch((Session.ValueType)valuetype)
			{
				case Session.ValueType.dtDouble :
				{
					m_Value.dval = initialvalue;
					m_DefaultValue.dval = initialvalue;
					break;
				}
				case Session.ValueType.dtElement :
				case Session.ValueType.dtInteger:
				{
					m_Value.ival = initialvalue;
					m_DefaultValue.ival = initialvalue;
					break;
				}
				default:
				{
					throw new Exception("only ints and doubles");
				}
			}
		}

		internal void attachCallBack(IDataCallBack idCallBack)
		{
			setCallBack(idCallBack);
		}

		internal bool isReadOnly()
		{
			return m_Readonly;
		}

		public override int getDataVersion()
		{
			return m_DataVersion;
		}

		public void sendNewScalarValue(object state)
		{
			MDScalarThread mto = (MDScalarThread) state;
			mto.getRun();
			m_CallBack.scalarValueChanged(mto.m_Status);
		}
		/// <summary>
		/// The queued status is snapshotted right after resetErrors, so it carries only the closed
		/// error, if that flag is set.
		/// </summary>
		public void setValue(int requestNr,tuple t,Valuerecord val)
		{
			m_ErrorSetter.resetErrors();
			if( (null != m_State) 
				&& (m_State.m_Name != "getValue"))
			{
				m_MockSes.m_Pool.addTask(sendNewScalarValue,new MDScalarThread(m_ErrorSetter.getStatus(),m_State));
			}
			m_Value.copy(val);
		}
	}
}
