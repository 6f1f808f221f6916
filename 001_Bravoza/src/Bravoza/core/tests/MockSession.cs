/*
 * Session mock keeping data objects by case-insensitive name and element spaces by exact name,
 * with a four-worker pool started on construction. Lookups copy the session's error status into
 * the reply and then reset the injected errors, so an error set on the session affects just the
 * next such reply. getChanged hands out the accumulated changed data and element space names and
 * clears both lists. Tests add objects, register changes and call tearDown to stop the pool.
 */
using System;
using System.Collections.Generic;

namespace Bravoza.core.tests
{
    using rapi4net.RAPI;
   internal class MockSession:SessionSkeleton
    {
      internal MockProcedure m_Proc;
      internal MockThreadPool m_Pool;
      internal MockError m_ErrorSetter = new MockError();

      internal Dictionary<string, MockElementSpace> m_ElementSpaces = new Dictionary<string, MockElementSpace>();
      internal List<string> m_changedElementSpaces = new List<string>();
      internal List<MockBaseData> m_changedData = new List<MockBaseData>();

      /// <summary>
      /// Case-insensitive under the current culture, so names differing only in case collide on
      /// Add.
      /// </summary>
      internal Dictionary<string, MockBaseData> m_Data = new Dictionary<string, MockBaseData>(StringComparer.CurrentCultureIgnoreCase);

      internal MockSession()
      {
          m_Pool = new MockThreadPool(4);
          m_Pool.start();
          m_ErrorSetter.m_Closed = false;
      }

      internal void tearDown()
      {
          m_Pool.stop(0);

      }


      /// <summary>
      /// Attaching a state makes the object's flush callbacks run on the pool behind that state;
      /// Add throws on a duplicate name.
      /// </summary>
      internal void addData(MockBaseData data,RunThreadState state)
      {
          data.m_State = state;
          m_Data.Add(data.m_Name, data);
      }

      internal void addData(MockScalar data)
      {
          m_Data.Add(data.m_Name, data);
      }

      /// <summary>
      /// Throws on unknown names rather than returning null.
      /// </summary>
      internal MockBaseData getMockData(String name)
      {
          MockBaseData baseData;
          if (!m_Data.TryGetValue(name, out baseData))
          {
              throw new Exception(" something wrong with MockData collection");
          }
          return baseData;
      }

      internal void addElementSpace(MockElementSpace mockElementSpace)
      {
          m_ElementSpaces.Add(mockElementSpace.m_Name, mockElementSpace);
      }


      /// <summary>
      /// Returns null for unknown names.
      /// </summary>
      internal MockElementSpace getMockElementspace(String name)
      {
          MockElementSpace result;
          m_ElementSpaces.TryGetValue(name, out result);
          return result;
      }


      public override void openProject(String projectName, SessionOptions options, ref Status status)
      {
          m_ErrorSetter.copyStatus(status);
      }

      /// <summary>
      /// rtAnySet, rtScalar and rtMultiDimensional act as bit groups and flag an error only if no
      /// bit is shared with the object's type; rtAnyData skips the check; any other request must
      /// match exactly. The object's real type and stored name are written back either way.
      /// </summary>
      public override IData getData(ref  String Name,ref int type, ref Status status)
      {
          MockBaseData baseData = getMockData(Name);
          if (baseData == null)
          {
              m_ErrorSetter.setCustomError(BravozaMessageCode.AM_InvalidUse, "identifier not found");
          }
          else
          {
              Session.RemoteDataType requestedType = (Session.RemoteDataType)type;
              switch (requestedType)
              {
                  case Session.RemoteDataType.rtAnySet:
                  case Session.RemoteDataType.rtScalar:
                  case Session.RemoteDataType.rtMultiDimensional:
                      if ((requestedType & baseData.m_Type) == 0)
                      {
                          m_ErrorSetter.setCustomError(BravozaMessageCode.AM_InvalidUse, "identifier not of requested type");
                      }
                      break;
                  case Session.RemoteDataType.rtAnyData: //no type check
                      break;
                  default:
                      if (requestedType != baseData.m_Type)
                      {
                          m_ErrorSetter.setCustomError(BravozaMessageCode.AM_InvalidUse, "identifier not of requested type");
                      }
                      break;
              }
              type = (int)baseData.m_Type;
              Name = baseData.m_Name;
          }
          m_ErrorSetter.copyStatus(status);
          m_ErrorSetter.resetErrors();
          // Marks the object open so its later replies are free of the closed error.
          baseData.m_ErrorSetter.m_Closed = false;
          return baseData;
      }

      /// <summary>
      /// Returns the procedure held in m_Proc and marks it open.
      /// </summary>
      public override IProcedure getProcedure(ref String Name,ref Status status)
      {
          m_ErrorSetter.copyStatus(status);
          m_Proc.m_ErrorSetter.m_Closed = false;

          return m_Proc;
      }

      /// <summary>
      /// For an unknown name the error goes into the returned status along with a null result; the
      /// errors are reset after copying.
      /// </summary>
      public override IElementSpace getElementSpace(String elementSpaceName,
          IElementSpaceCallBack esCallBack,ref Status status)
      {
          MockElementSpace result = getMockElementspace(elementSpaceName);
          if (result == null)
          {
              m_ErrorSetter.setCustomError(BravozaMessageCode.AM_InvalidUse, "No elementspace by this name!");
          }
          else
          {
              result.setCallBack(esCallBack);
          }
          m_ErrorSetter.copyStatus(status);
          m_ErrorSetter.resetErrors();
          return result;
      }

      /// <summary>
      /// One entry per queued change, each with the version at the time of this call, so repeated
      /// changes give repeated entries with the same current version. Both lists are cleared after
      /// copying.
      /// </summary>
      public override void getChanged(ref IList<DataChange> ChangedData, ref String[] ChangedElementSpaces, 
                                      ref Status status)
      {
          ChangedElementSpaces = m_changedElementSpaces.ToArray();
          foreach (MockBaseData baseData in m_changedData)
          {
              DataChange cd = new DataChange();
              cd.DataName = baseData.m_Name;
              cd.DataVersion = baseData.getDataVersion();
              ChangedData.Add(cd);
          }
          m_ErrorSetter.copyStatus(status);
          m_changedData.Clear();
          m_changedElementSpaces.Clear();
      }


      /// <summary>
      /// Status is copied before closing, so it lacks this call's closed error; afterwards the
      /// session reports closed, and the procedure is closed and dropped.
      /// </summary>
      public override void close(ref Status status)
      {
          m_ErrorSetter.copyStatus(status);
          //close all
          foreach (MockBaseData baseData in m_Data.Values)
          {
              baseData.close();
          }

          m_Data.Clear();
          m_ElementSpaces.Clear();
          if (m_Proc != null)
          {
              m_Proc.close();
              m_Proc = null;
          }
          m_changedData.Clear();
          m_changedElementSpaces.Clear();
          m_ErrorSetter.m_Closed = true;
      }

      /// <summary>
      /// Like close, but it keeps the procedure and leaves the session open.
      /// </summary>
      public override void closeAllData(ref Status status)
      {
          m_ErrorSetter.copyStatus(status);
          //close all
          foreach (MockBaseData baseData in m_Data.Values)
          {
              baseData.close();
          }
          m_Data.Clear();
          m_ElementSpaces.Clear();
          m_changedData.Clear();
          m_changedElementSpaces.Clear();
      }

      /// <summary>
      /// Reopens the session after close by clearing the closed flag.
      /// </summary>
      public void openSession()
      {
          m_ErrorSetter.m_Closed = false;
      }

       /// <summary>
       /// Throws on unknown names through getMockData.
       /// </summary>
       public void setChanged(String name)
       {
           getMockData(name).setChanged();
       }
    }
}
