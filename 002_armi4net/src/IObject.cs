namespace armi4net

{
	/// <summary>
	/// Common Interface for all Stubs and Skeletons.
	/// </summary>
	public interface IObject
	{
		/// <summary>
		/// Identifier of this object within the local runtime.
		/// </summary>
		int getLocalObjectId();

		void heartbeat();

		bool refersToSameObject(IObject otherObject);
	}
}
